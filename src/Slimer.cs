using Lean;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The slime and the app around it. Sits on the slime object with QuestManager, SlimeCreator and
/// the slime's MeshRenderer, and wakes before Economics and AdManager, which read Instance in
/// their Awake and Start.
/// The slime is a small grid of vertices (vecData) that fingers push and that spring back; its
/// look is the stock texture recoloured in code, its decorations are child objects on vertices.
/// The app part: the main menu (the play view that earns credits), the busy overlay, notices, the
/// first-run onboarding hint, the gallery of saved slimes and the saved first-run time.
/// </summary>
public class Slimer : MonoBehaviour
{

  public const string DEFAULT_SLIME_NAME = "Classic";

  // The name of a greenscreen slime's texture (SlimeCreator.SetGreenscreen), saved as a PNG
  // beside the slime.
  const string USER_TEXTURE_NAME = "__user";

  public enum SlimeViewMode
  {
    CircleBowl,
    FullScreen,
    QuestBowl,
  }

  /// <summary>
  /// One vertex of the slime: its offset from its rest position and its velocity, in slime units
  /// (the slime spans -1..1).
  /// </summary>
  public struct Vertex
  {
    public Vector3 velocity;
    public Vector3 offset;
  }

  // Remote setting keys of the A/B flags (off by default).
  public const string AB_ECONOMICS_KEY = "EconomicsActive";
  public const string AB_LONG_LOCK_KEY = "LongLock";

  // PlayerPrefs keys
  public const string FIRST_RUN_TIME_KEY = "firstRunTime";
  public const string LAST_SESSION_TIME_KEY = "lastSessionTime";
  public const string APP_VERSION_KEY = "appVersion";
  public const string ONBOARD_DONE_KEY = "slimeOnboardDone";

  // The screen the slime is drawn on, in pixels. The slime is a circle at its centre.
  public const float SCREEN_WIDTH = 1080f;
  public const float SCREEN_HEIGHT = 1920f;
  public const float FULL_SCREEN_RADIUS = 450f;
  public const float BOWL_RADIUS = 300f;

  // Physics, in slime units and seconds.
  public const int GRID_SIZE = 9;
  const float SPRING = 40f;
  const float DAMPING = 4f;
  const float FINGER_RADIUS = 0.6f;
  const float PRESS_ACCEL = 8f;
  const float SWIPE_IMPULSE = 8f;
  const float MAX_OFFSET_SCALE = 2f;
  const float MOVE_SOUND_THRESHOLD = 0.5f;
  const float MOVE_SOUND_FULL = 5f;

  const float CHILD_SIZE = 0.06f;
  const float NOTIFICATION_SECONDS = 3f;
  const float BUSY_HIDE_DELAY = 0.25f;
  const int TEXTURE_SIZE = 32;

  protected static Slimer instance;
  public static Slimer Instance { get { return instance; } }

  public GameObject Bowl;
  public AudioSource audioSlimeMove;
  public AudioSource audioSlimeStart;
  public AudioSource audioSlimeStop;
  public AudioSource audioPour;
  public AudioSource audioDrip;

  public float physicsSpeed = 1f;
  public float relativeMovementConstraint = 0.1f;
  public bool isFixedDuringSwipe = true;
  public float refractionLevel = 1f;
  public float tightnessFactor = 1f;
  public float fingerPressStrength = 1f;

  public Vertex[] vecData;
  public int xmid;
  public int ymid;

  // Decorations: one entry per slot, null for a skipped slot.
  public int currentDecoIndex;
  public List<SlimeData> decoData = new List<SlimeData>();

  // The stock texture: each pixel's H, S, V, the texture's mean hue, and its pixels.
  public float[][] defaultHSVs;
  public float defaultTextureHue;
  public Color[] reusablePixels;
  public Color textureOverrideColor = Color.white;

  public string slimeName = DEFAULT_SLIME_NAME;
  public string slimeUUID = string.Empty;
  public string displayLabel = string.Empty;

  private DateTime firstRun;
  public DateTime firstRunTime
  {
    get { return firstRun; }
    set
    {
      firstRun = value;
      GameUtils.SetPrefsDate(FIRST_RUN_TIME_KEY, value);
      PlayerPrefs.Save();
    }
  }

  private AppState appState = AppState.Menu;
  private SlimeViewMode viewMode = SlimeViewMode.FullScreen;

  // What the main menu showed when a quest or the creator took over.
  private bool hasMenuSnapshot;
  private AppState menuState;
  private string menuSlimeName;

  private List<Func<bool>> activityFinalizers = new List<Func<bool>>();

  private GameObject canvas;
  private GameObject MainMenu;
  private GameObject BusyPanel;
  private GameObject NotificationPanel;
  private Text NotificationText;
  private GameObject OnboardPanel;
  private float notificationHideTime;
  private bool isAppInitialized;

  private MeshRenderer rend;
  private Texture2D slimeTexture;
  private Color[] colorPixels;
  private float defaultTextureSaturation;
  private float defaultTextureValue;
  private GameObject childrenRoot;
  private string protoName = DEFAULT_SLIME_NAME;
  private string soundMoveName;
  private string soundStartName;
  private string soundStopName;

  private Dictionary<LeanFinger, Vector2> touchingFingers = new Dictionary<LeanFinger, Vector2>();
  private List<LeanFinger> ignoredFingers = new List<LeanFinger>();
  private bool isSwiping;

  private List<SlimeUIElement> gallery = new List<SlimeUIElement>();

  private UnityABTestData economicsTest;
  private UnityABTestData longLockTest;
  private string savedVersion;

  public bool IsLongLock { get { return longLockTest != null && longLockTest.Value; } }

  public bool IsOnboardPanelActive { get { return OnboardPanel != null && OnboardPanel.activeInHierarchy; } }

  /// <summary>
  /// A finger is held on the slime, and was not dropped by DisableFingers.
  /// </summary>
  public bool IsFingerActive
  {
    get
    {
      foreach (LeanFinger finger in LeanTouch.Fingers)
      {
        if (IsFingerOnSlime(finger))
        {
          return true;
        }
      }
      return false;
    }
  }

  /// <summary>
  /// The decoration entry of the current slot, or null.
  /// </summary>
  public SlimeData CurDeco
  {
    get
    {
      if (currentDecoIndex < 0 || currentDecoIndex >= decoData.Count)
      {
        return null;
      }
      return decoData[currentDecoIndex];
    }
  }

  public List<ChildSlime> CurChildren
  {
    get
    {
      SlimeData deco = CurDeco;
      return deco == null ? null : deco.children;
    }
  }

  public int ChildObjectCount
  {
    get
    {
      SlimeData deco = CurDeco;
      return deco == null ? 0 : Mathf.Max(0, deco.childCount);
    }
  }

  public static void AnalyticsEvent(string evt, Dictionary<string, object> parameters)
  {
    UnityEngine.Analytics.Analytics.CustomEvent(evt, parameters);
  }

  /// <summary>
  /// The finger's screen position falls inside the slime's circle (centred on the screen; radius
  /// 450 px in the full-screen view, 300 px in the bowls).
  /// </summary>
  public static bool IsTouchingSlime(LeanFinger finger)
  {
    if (instance == null || finger == null)
    {
      return false;
    }
    Vector2 p = instance.ScreenToSlime(finger.ScreenPosition);
    return p.sqrMagnitude <= 1f;
  }

  public void Awake()
  {
    instance = this;

    // A/B flags. The economics mode must be set before Economics wakes.
    economicsTest = new UnityABTestData(AB_ECONOMICS_KEY, "economics", false);
    if (economicsTest.Update())
    {
      Economics.economicsMode = Economics.Mode.Active;
    }
    longLockTest = new UnityABTestData(AB_LONG_LOCK_KEY, "longLock", false);
    longLockTest.Update();
    RemoteSettings.Updated += RemoteSettingsUpdated;

    // Saved times and version
    if (PlayerPrefs.HasKey(FIRST_RUN_TIME_KEY))
    {
      firstRun = GameUtils.GetPrefsDate(FIRST_RUN_TIME_KEY, DateTime.UtcNow);
    }
    else
    {
      firstRunTime = DateTime.UtcNow;
    }
    savedVersion = PlayerPrefs.GetString(APP_VERSION_KEY, string.Empty);
    PlayerPrefs.SetString(APP_VERSION_KEY, Application.version);

    // Scene objects
    canvas = GameObject.Find("Canvas");
    MainMenu = GameUtils.FindDeepChild(canvas, "MainMenu");
    BusyPanel = GameUtils.FindDeepChild(canvas, "BusyPanel");
    BusyPanel.SetActive(false);
    NotificationPanel = GameUtils.FindDeepChild(canvas, "NotificationPanel");
    NotificationText = GameUtils.DeepChild<Text>(NotificationPanel, "NotificationText");
    NotificationPanel.SetActive(false);
    OnboardPanel = GameUtils.FindDeepChild(canvas, "OnboardPanel");
    OnboardPanel.SetActive(false);

    // The slime's own objects
    rend = GetComponent<MeshRenderer>();
    if (rend.sharedMaterial == null)
    {
      rend.sharedMaterial = Resources.Load<Material>("Materials/Slime");
    }
    rend.material.SetFloat("_BumpScale", 1f);
    CreateStockTexture();
    rend.material.mainTexture = slimeTexture;

    childrenRoot = new GameObject("SlimeChildren");
    childrenRoot.transform.SetParent(transform, false);

    Bowl.SetActive(false);

    audioSlimeMove = CreateAudioSource(audioSlimeMove, "AudioSlimeMove", "SlimeMove");
    audioSlimeMove.loop = true;
    audioSlimeStart = CreateAudioSource(audioSlimeStart, "AudioSlimeStart", "SlimeStart");
    audioSlimeStop = CreateAudioSource(audioSlimeStop, "AudioSlimeStop", "SlimeStop");
    audioPour = CreateAudioSource(audioPour, "AudioPour", "SlimePour");
    audioDrip = CreateAudioSource(audioDrip, "AudioDrip", "SlimeDrip");

    xmid = GRID_SIZE / 2;
    ymid = GRID_SIZE / 2;
    vecData = new Vertex[GRID_SIZE * GRID_SIZE];

    foreach (SlimeData saved in SlimeStorage.LoadGallery())
    {
      gallery.Add(new SlimeUIElement(saved));
    }
  }

  public void Start()
  {
    ShowMainMenu(DEFAULT_SLIME_NAME, AppState.Menu);
    StartCoroutine(InitAppCR());
  }

  /// <summary>
  /// The creator clones its buttons in its Start, which runs after this one, so it is
  /// initialised a frame later; the info panel too, once Economics has loaded its values.
  /// </summary>
  IEnumerator InitAppCR()
  {
    yield return null;

    if (SlimeCreator.Instance != null)
    {
      // OnInit is a migration from an earlier version: it runs on an upgrade only.
      if (IsVersionUpgradeRequired(Application.version))
      {
        SlimeCreator.Instance.OnInit();
      }
      SlimeCreator.Instance.OnInitApp();
    }
    isAppInitialized = true;
    if (Economics.Instance != null && MainMenu.activeSelf)
    {
      Economics.Instance.InfoPanelShow(true);
      Economics.Instance.AddCredits(0);
    }
  }

  public void OnDestroy()
  {
    RemoteSettings.Updated -= RemoteSettingsUpdated;
    if (instance == this)
    {
      instance = null;
    }
  }

  private void RemoteSettingsUpdated()
  {
    // The long-lock flag is read when the creator's buttons are initialised, so a fresh value
    // counts from this start on. The economics mode only changes on the next start.
    longLockTest.Update();
  }

  public void OnApplicationPause(bool pauseStatus)
  {
    if (pauseStatus)
    {
      GameUtils.SetPrefsDate(LAST_SESSION_TIME_KEY, DateTime.UtcNow);
      PlayerPrefs.Save();
    }
  }

  /// <summary>
  /// A fresh save is no upgrade; otherwise the version saved by the earlier run is compared with
  /// v part by part ("3.1.9" is older than "3.2.0").
  /// </summary>
  public bool IsVersionUpgradeRequired(string version)
  {
    if (string.IsNullOrEmpty(savedVersion))
    {
      return false;
    }
    return CompareVersions(savedVersion, version) < 0;
  }

  private static int CompareVersions(string a, string b)
  {
    string[] pa = a.Split('.');
    string[] pb = b.Split('.');
    for (int i = 0; i < Mathf.Max(pa.Length, pb.Length); i++)
    {
      int va = i < pa.Length ? ParseVersionPart(pa[i]) : 0;
      int vb = i < pb.Length ? ParseVersionPart(pb[i]) : 0;
      if (va != vb)
      {
        return va < vb ? -1 : 1;
      }
    }
    return 0;
  }

  private static int ParseVersionPart(string part)
  {
    int digits = 0;
    while (digits < part.Length && char.IsDigit(part[digits]))
    {
      digits++;
    }
    int value;
    return int.TryParse(part.Substring(0, digits), out value) ? value : 0;
  }

  #region App states and UI

  public void SetAppState(AppState state)
  {
    SnapshotMenu();
    appState = state;
  }

  public AppState GetAppState()
  {
    return appState;
  }

  /// <summary>
  /// Back to the state, the slime and the full-screen view from before the quest or the
  /// creator, with the main menu shown.
  /// </summary>
  public void RevertToPreviousState()
  {
    AppState state = hasMenuSnapshot ? menuState : AppState.Menu;
    string name = hasMenuSnapshot ? menuSlimeName : slimeName;
    ShowMainMenu(name, state);
  }

  /// <summary>
  /// Hides the main menu when a quest or the creator opens.
  /// </summary>
  public void DisableMainUI()
  {
    SnapshotMenu();
    MainMenu.SetActive(false);
    OnboardPanel.SetActive(false);
    if (Economics.Instance != null)
    {
      Economics.Instance.ResetInfoPanelAnim();
    }
  }

  private void SnapshotMenu()
  {
    if (!hasMenuSnapshot)
    {
      hasMenuSnapshot = true;
      menuState = appState;
      menuSlimeName = slimeName;
    }
  }

  private void ShowMainMenu(string name, AppState state)
  {
    hasMenuSnapshot = false;
    appState = state;
    Application.targetFrameRate = 60;
    transform.position = Vector3.zero;
    Bowl.SetActive(false);
    SetViewMode(SlimeViewMode.FullScreen);
    ChangeSlime(name);
    EnableSlimeGraphics();

    MainMenu.SetActive(true);
    OnboardPanel.SetActive(PlayerPrefs.GetInt(ONBOARD_DONE_KEY, 0) == 0);
    // At start the info panel waits for Economics' Start (InitAppCR).
    if (Economics.Instance != null && isAppInitialized)
    {
      Economics.Instance.InfoPanelShow(true);
    }
  }

  /// <summary>
  /// Credits are earned in the main menu's play view only.
  /// </summary>
  public bool IsPlayAddingCredit()
  {
    return appState == AppState.Menu
      && viewMode == SlimeViewMode.FullScreen
      && MainMenu.activeInHierarchy;
  }

  public void RegisterActivityFinalization(Func<bool> finalize)
  {
    activityFinalizers.Add(finalize);
  }

  /// <summary>
  /// Asks each registered activity to end, and waits a frame for each that was running.
  /// </summary>
  public IEnumerator FinalizeAllActivities()
  {
    foreach (Func<bool> finalize in activityFinalizers.ToArray())
    {
      if (finalize())
      {
        yield return null;
      }
    }
  }

  /// <summary>
  /// Shows the busy overlay on top of the UI; with autoHide it goes again after a moment.
  /// </summary>
  public void BusyPanelShow(bool autoHide)
  {
    BusyPanel.SetActive(true);
    BusyPanel.transform.SetAsLastSibling();
    if (autoHide)
    {
      StartCoroutine(DelayedHideBusyPanelCR());
    }
  }

  public void BusyPanelHide()
  {
    BusyPanel.SetActive(false);
  }

  public IEnumerator DelayedHideBusyPanelCR()
  {
    yield return new WaitForSeconds(BUSY_HIDE_DELAY);
    BusyPanelHide();
  }

  /// <summary>
  /// A notice that hides itself after a few seconds.
  /// </summary>
  public void ShowNotification(string msg)
  {
    NotificationText.text = msg;
    NotificationPanel.SetActive(true);
    NotificationPanel.transform.SetAsLastSibling();
    notificationHideTime = Time.time + NOTIFICATION_SECONDS;
  }

  /// <summary>
  /// The main menu's Create button: the busy overlay, then the Create ad flow, or the creator at
  /// once when no ad shows.
  /// </summary>
  public void OnCreateStart()
  {
    BusyPanelShow(false);
    SlimeCreator creator = SlimeCreator.Instance;
    if (AdManager.Instance == null || !AdManager.Instance.ShowIfAvailable(AdFlow.Create, creator.OnCreateAfterAd))
    {
      creator.OnCreateAfterAd();
    }
  }

  /// <summary>
  /// Switches the main menu to that gallery slime through the Change ad flow.
  /// </summary>
  public void OnChangeSlime(string name)
  {
    BusyPanelShow(false);
    Action done = () =>
    {
      BusyPanelHide();
      ShowMainMenu(name, AppState.Menu);
    };
    if (AdManager.Instance == null || !AdManager.Instance.ShowIfAvailable(AdFlow.Change, done))
    {
      done();
    }
  }

  public IEnumerator MoveRectTransformToAnchoredPos(RectTransform rt, Vector2 pos, float duration, ScrollRect sr, EaseFunc ease)
  {
    Vector2 from = rt.anchoredPosition;
    float t = 0f;
    while (t < duration)
    {
      if (sr != null)
      {
        sr.velocity = Vector2.zero;
      }
      rt.anchoredPosition = new Vector2(
        Easings.Apply(from.x, pos.x, t, duration, ease),
        Easings.Apply(from.y, pos.y, t, duration, ease));
      yield return null;
      t += Time.deltaTime;
    }
    rt.anchoredPosition = pos;
    if (sr != null)
    {
      sr.velocity = Vector2.zero;
    }
  }

  #endregion

  #region The slime

  public void SetViewMode(SlimeViewMode mode)
  {
    viewMode = mode;
  }

  public void EnableSlimeGraphics()
  {
    rend.enabled = true;
    childrenRoot.SetActive(true);
  }

  public void DisableSlimeGraphics()
  {
    rend.enabled = false;
    childrenRoot.SetActive(false);
  }

  /// <summary>
  /// Applies the slime stored under that name (a preset or a gallery slime): stock texture in
  /// its colour (or its saved photo), its physics and sounds, its decorations (none for a
  /// preset), slot 0.
  /// </summary>
  public void ChangeSlime(string name)
  {
    SlimeData data = SlimeStorage.GetSlimeData(name);
    if (data == null)
    {
      Debug.LogWarning("No slime named " + name + ", using " + DEFAULT_SLIME_NAME);
      data = SlimeStorage.GetSlimeData(DEFAULT_SLIME_NAME);
    }

    ClearDecorations();
    currentDecoIndex = 0;
    ResetVertices();

    slimeName = data.name;
    protoName = string.IsNullOrEmpty(data.proto) ? data.name : data.proto;
    slimeUUID = data.uuid == null ? string.Empty : data.uuid;
    displayLabel = data.label == null ? string.Empty : data.label;

    physicsSpeed = data.physicsSpeed;
    tightnessFactor = data.tightnessFactor;
    relativeMovementConstraint = data.relativeMovementConstraint;
    isFixedDuringSwipe = data.isFixedDuringSwipe;
    fingerPressStrength = data.fingerPressStrength;
    refractionLevel = data.refractionLevel;

    audioSlimeMove.pitch = 1f;
    audioSlimeStart.pitch = 1f;
    audioSlimeStop.pitch = 1f;
    SlimeData baseData = data;
    if (!SlimeStorage.IsPreset(data.name))
    {
      baseData = SlimeStorage.GetSlimeData(protoName) ?? data;
    }
    SetSounds("SlimeMove", "SlimeStart", "SlimeStop");
    baseData.ApplyAudio(this);
    if (baseData != data)
    {
      data.ApplyAudio(this);
    }

    rend.material.mainTexture = slimeTexture;
    ChangeSlimeColor(data.color);
    string photoPath = PhotoPath(slimeUUID);
    if (File.Exists(photoPath))
    {
      Texture2D photo = new Texture2D(2, 2);
      photo.LoadImage(File.ReadAllBytes(photoPath));
      photo.name = USER_TEXTURE_NAME;
      photo.wrapMode = TextureWrapMode.Clamp;
      rend.material.mainTexture = photo;
    }

    // A gallery slime's decorations, with their saved colours.
    if (data.decoNames != null && data.decoNames.Count > 0)
    {
      int colorIndex = 0;
      for (int slot = 0; slot < data.decoNames.Count; slot++)
      {
        int colorCount = slot < data.decoColorCounts.Count ? data.decoColorCounts[slot] : 0;
        SlimeData deco = SlimeStorage.GetSlimeData(data.decoNames[slot]);
        if (deco != null)
        {
          SlimeData entry = deco.CreateDecorationEntry();
          for (int i = 0; i < colorCount && entry.childMaterials != null && i < entry.childMaterials.Length; i++)
          {
            if (colorIndex + i < data.decoMaterialColors.Count)
            {
              entry.childMaterials[i].color = data.decoMaterialColors[colorIndex + i];
            }
          }
          SetDecoration(slot, entry);
        }
        colorIndex += colorCount;
      }
      CreateAllChildObjects();
    }
  }

  /// <summary>
  /// Recolours the slime texture from its stock pixels so that it shows c: each pixel keeps its
  /// offset in hue, saturation and value from the stock texture's mean, moved onto c.
  /// </summary>
  public void ChangeSlimeColor(Color c)
  {
    textureOverrideColor = c;
    float h, s, v;
    Color.RGBToHSV(c, out h, out s, out v);
    for (int i = 0; i < colorPixels.Length; i++)
    {
      float[] hsv = defaultHSVs[i];
      float nh = (hsv[0] - defaultTextureHue + h) % 1f;
      if (nh < 0f)
      {
        nh += 1f;
      }
      float ns = Mathf.Clamp01(hsv[1] - defaultTextureSaturation + s);
      float nv = Mathf.Clamp01(hsv[2] - defaultTextureValue + v);
      Color col = Color.HSVToRGB(nh, ns, nv);
      col.a = reusablePixels[i].a;
      colorPixels[i] = col;
    }
    slimeTexture.SetPixels(colorPixels);
    slimeTexture.Apply();
  }

  /// <summary>
  /// A size×size icon: the slime's current texture scaled into a circle, with a dot for each
  /// decoration child (the plain stand-in for a camera render).
  /// </summary>
  public Texture2D RenderSlimeIcon(int size)
  {
    Texture2D src = rend.material.mainTexture as Texture2D;
    if (src == null)
    {
      src = slimeTexture;
    }
    Color[] srcPixels = src.GetPixels();
    int sw = src.width;
    int sh = src.height;

    Color[] pixels = new Color[size * size];
    for (int y = 0; y < size; y++)
    {
      for (int x = 0; x < size; x++)
      {
        float dx = (x + 0.5f) / size * 2f - 1f;
        float dy = (y + 0.5f) / size * 2f - 1f;
        if (dx * dx + dy * dy > 1f)
        {
          pixels[y * size + x] = Color.clear;
          continue;
        }
        int sx = Mathf.Min(sw - 1, (int)((x + 0.5f) / size * sw));
        int sy = Mathf.Min(sh - 1, (int)((y + 0.5f) / size * sh));
        pixels[y * size + x] = srcPixels[sy * sw + sx];
      }
    }

    foreach (SlimeData deco in decoData)
    {
      if (deco == null || deco.children == null)
      {
        continue;
      }
      int radius = Mathf.Max(1, (int)(size * CHILD_SIZE * 0.5f * deco.childScale));
      for (int c = 0; c < deco.children.Count; c++)
      {
        Color col = Color.white;
        if (deco.childMaterials != null && deco.childMaterials.Length > 0)
        {
          col = deco.childMaterials[c % deco.childMaterials.Length].color;
          col.a = 1f;
        }
        Vector2 p = RestPosition(deco.children[c].v);
        int cx = (int)((p.x + 1f) * 0.5f * size);
        int cy = (int)((p.y + 1f) * 0.5f * size);
        for (int y = Mathf.Max(0, cy - radius); y <= Mathf.Min(size - 1, cy + radius); y++)
        {
          for (int x = Mathf.Max(0, cx - radius); x <= Mathf.Min(size - 1, cx + radius); x++)
          {
            if ((x - cx) * (x - cx) + (y - cy) * (y - cy) <= radius * radius)
            {
              pixels[y * size + x] = col;
            }
          }
        }
      }
    }

    Texture2D icon = new Texture2D(size, size);
    icon.name = "SlimeIcon";
    icon.SetPixels(pixels);
    icon.Apply();
    return icon;
  }

  /// <summary>
  /// The stock texture, a blank placeholder made in code: near white, with a slight gradient in
  /// hue, saturation and brightness so that recolouring has something to work on.
  /// </summary>
  private void CreateStockTexture()
  {
    slimeTexture = new Texture2D(TEXTURE_SIZE, TEXTURE_SIZE);
    slimeTexture.name = "SlimeStock";
    slimeTexture.wrapMode = TextureWrapMode.Clamp;

    int count = TEXTURE_SIZE * TEXTURE_SIZE;
    reusablePixels = new Color[count];
    colorPixels = new Color[count];
    defaultHSVs = new float[count][];
    float hueSum = 0f;
    float satSum = 0f;
    float valSum = 0f;
    for (int y = 0; y < TEXTURE_SIZE; y++)
    {
      for (int x = 0; x < TEXTURE_SIZE; x++)
      {
        float fx = x / (float)(TEXTURE_SIZE - 1);
        float fy = y / (float)(TEXTURE_SIZE - 1);
        float dx = fx * 2f - 1f;
        float dy = fy * 2f - 1f;
        float centre = Mathf.Clamp01(1f - (dx * dx + dy * dy) * 0.5f);
        Color col = Color.HSVToRGB(0.55f + 0.05f * fx, 0.08f + 0.1f * fy, 0.8f + 0.2f * centre);
        col.a = 1f;

        int i = y * TEXTURE_SIZE + x;
        reusablePixels[i] = col;
        defaultHSVs[i] = GameUtils.GetColorHSV(col);
        hueSum += defaultHSVs[i][0];
        satSum += defaultHSVs[i][1];
        valSum += defaultHSVs[i][2];
      }
    }
    defaultTextureHue = hueSum / count;
    defaultTextureSaturation = satSum / count;
    defaultTextureValue = valSum / count;

    slimeTexture.SetPixels(reusablePixels);
    slimeTexture.Apply();
  }

  private AudioSource CreateAudioSource(AudioSource source, string objectName, string clipName)
  {
    if (source == null)
    {
      GameObject go = new GameObject(objectName, typeof(AudioSource));
      go.transform.SetParent(transform, false);
      source = go.GetComponent<AudioSource>();
      source.clip = LoadClip(clipName);
    }
    return source;
  }

  private static AudioClip LoadClip(string clipName)
  {
    return Resources.Load<AudioClip>("Sounds/" + clipName);
  }

  /// <summary>
  /// Sets the move, start and stop clips; an empty name keeps the current clip.
  /// </summary>
  internal void SetSounds(string move, string start, string stop)
  {
    if (!string.IsNullOrEmpty(move))
    {
      soundMoveName = move;
      bool playing = audioSlimeMove.isPlaying;
      audioSlimeMove.clip = LoadClip(move);
      if (playing)
      {
        audioSlimeMove.Play();
      }
    }
    if (!string.IsNullOrEmpty(start))
    {
      soundStartName = start;
      audioSlimeStart.clip = LoadClip(start);
    }
    if (!string.IsNullOrEmpty(stop))
    {
      soundStopName = stop;
      audioSlimeStop.clip = LoadClip(stop);
    }
  }

  #endregion

  #region Decorations

  /// <summary>
  /// Puts a decoration entry in a slot. The slots above it go (with their children); a slot below
  /// it that was skipped stays empty (null).
  /// </summary>
  internal void SetDecoration(int slot, SlimeData entry)
  {
    slot = Mathf.Max(0, slot);
    while (decoData.Count > slot)
    {
      RemoveChildren(decoData[decoData.Count - 1]);
      decoData.RemoveAt(decoData.Count - 1);
    }
    while (decoData.Count < slot)
    {
      decoData.Add(null);
    }
    decoData.Add(entry);
  }

  internal void ClearDecorations()
  {
    foreach (SlimeData deco in decoData)
    {
      RemoveChildren(deco);
    }
    decoData.Clear();
    // Children of entries that callers removed from decoData themselves.
    foreach (Transform child in childrenRoot.transform)
    {
      Destroy(child.gameObject);
    }
  }

  private void RemoveChildren(SlimeData deco)
  {
    if (deco == null || deco.children == null)
    {
      return;
    }
    foreach (ChildSlime child in deco.children)
    {
      if (child.go != null)
      {
        Destroy(child.go);
      }
    }
    deco.children.Clear();
  }

  /// <summary>
  /// Makes the current slot's children over that many steps: MoveNext makes the children due by
  /// then and returns false once all childCount of them exist.
  /// </summary>
  public IEnumerator CreateChildObjects(int frames)
  {
    return CreateChildObjectsFor(CurDeco, frames);
  }

  /// <summary>
  /// Makes every slot's missing children in one go.
  /// </summary>
  public void CreateAllChildObjects()
  {
    foreach (SlimeData deco in decoData.ToArray())
    {
      if (deco == null || deco.childCount <= 0)
      {
        continue;
      }
      if (deco.children != null && deco.children.Count >= deco.childCount)
      {
        continue;
      }
      IEnumerator steps = CreateChildObjectsFor(deco, 1);
      while (steps.MoveNext())
      {
      }
    }
  }

  private IEnumerator CreateChildObjectsFor(SlimeData deco, int frames)
  {
    if (deco == null)
    {
      yield break;
    }
    if (deco.children == null)
    {
      deco.children = new List<ChildSlime>();
    }
    RemoveChildren(deco);

    int count = Mathf.Max(0, deco.childCount);
    if (count == 0)
    {
      yield break;
    }
    frames = Mathf.Max(1, frames);
    for (int step = 1; step <= frames; step++)
    {
      int due = count * step / frames;
      while (deco.children.Count < due)
      {
        deco.children.Add(CreateChild(deco, deco.children.Count));
      }
      yield return null;
    }
  }

  private ChildSlime CreateChild(SlimeData deco, int index)
  {
    GameObject go = new GameObject("Child" + index, typeof(MeshRenderer));
    go.transform.SetParent(childrenRoot.transform, false);
    go.transform.localScale = Vector3.one * (CHILD_SIZE * deco.childScale);

    MeshRenderer childRenderer = go.GetComponent<MeshRenderer>();
    if (deco.childMaterials != null && deco.childMaterials.Length > 0)
    {
      childRenderer.materials = new Material[] { deco.childMaterials[index % deco.childMaterials.Length] };
    }
    else
    {
      childRenderer.materials = new Material[] { SlimeData.CreateChildMaterial(Color.white) };
    }

    // A random vertex inside the slime's circle.
    int v;
    Vector2 rest;
    do
    {
      v = Mathf.Min(vecData.Length - 1, (int)UnityEngine.Random.Range(0f, vecData.Length));
      rest = RestPosition(v);
    }
    while (rest.sqrMagnitude > 0.9f * 0.9f);

    go.transform.position = VertexWorldPosition(v);
    return new ChildSlime(go, v);
  }

  #endregion

  #region Gallery

  /// <summary>
  /// Stores the current slime (base, colour, decorations with their colours, label, physics) in
  /// the gallery under prefix + uuid; a new uuid only when asked (a quest sets slimeUUID first).
  /// Without save it joins the gallery for this run only; with it, a greenscreen photo is saved too.
  /// </summary>
  public void InitSlimeAndSave(bool newUuid, bool save, bool isDeleteable = true, string prefix = "")
  {
    if (newUuid || string.IsNullOrEmpty(slimeUUID))
    {
      slimeUUID = Guid.NewGuid().ToString("N");
    }

    SlimeData data = new SlimeData();
    data.name = prefix + slimeUUID;
    data.proto = protoName;
    data.uuid = slimeUUID;
    data.label = displayLabel == null ? string.Empty : displayLabel;
    data.isDeleteable = isDeleteable;
    data.cost = 0;
    data.color = textureOverrideColor;
    data.physicsSpeed = physicsSpeed;
    data.tightnessFactor = tightnessFactor;
    data.relativeMovementConstraint = relativeMovementConstraint;
    data.isFixedDuringSwipe = isFixedDuringSwipe;
    data.fingerPressStrength = fingerPressStrength;
    data.refractionLevel = refractionLevel;
    data.soundMove = soundMoveName;
    data.soundStart = soundStartName;
    data.soundStop = soundStopName;
    foreach (SlimeData deco in decoData)
    {
      data.decoNames.Add(deco == null ? "None" : deco.name);
      int colorCount = (deco == null || deco.childMaterials == null) ? 0 : deco.childMaterials.Length;
      data.decoColorCounts.Add(colorCount);
      for (int i = 0; i < colorCount; i++)
      {
        data.decoMaterialColors.Add(deco.childMaterials[i].color);
      }
    }

    slimeName = data.name;
    gallery.RemoveAll(e => e.slimeName == data.name);
    gallery.Add(new SlimeUIElement(data));
    if (save)
    {
      SlimeStorage.SaveSlime(data);
      Texture2D photo = rend.material.mainTexture as Texture2D;
      if (photo != null && photo.name == USER_TEXTURE_NAME)
      {
        File.WriteAllBytes(PhotoPath(slimeUUID), photo.EncodeToPNG());
      }
    }
  }

  /// <summary>
  /// Where a greenscreen slime's photo is kept: a PNG named by the slime's uuid.
  /// </summary>
  private static string PhotoPath(string uuid)
  {
    return Path.Combine(Application.persistentDataPath, uuid + ".png");
  }

  public bool SlimeUuidExists(string uuid)
  {
    return GetSlimeUIFromUuid(uuid) != null;
  }

  public SlimeUIElement GetSlimeUIFromUuid(string uuid)
  {
    return gallery.Find(e => e.uuid == uuid);
  }

  public void DeleteSlime(SlimeUIElement element)
  {
    if (element == null || !element.IsDeleteable)
    {
      return;
    }
    gallery.Remove(element);
    SlimeStorage.DeleteSlime(element.slimeName);
  }

  /// <summary>
  /// The summed cost of the gallery's slimes. Slimes made in the creator or a quest cost
  /// nothing, so this is 0 on a fresh save.
  /// </summary>
  public int GetTotalGalleryCost()
  {
    int total = 0;
    foreach (SlimeUIElement element in gallery)
    {
      total += element.cost;
    }
    return total;
  }

  #endregion

  #region Touch and physics

  /// <summary>
  /// Ignores the fingers that are down now until they lift.
  /// </summary>
  public void DisableFingers()
  {
    foreach (LeanFinger finger in LeanTouch.Fingers)
    {
      if (!finger.Up && !ignoredFingers.Contains(finger))
      {
        ignoredFingers.Add(finger);
      }
    }
    touchingFingers.Clear();
    isSwiping = false;
  }

  public int vi(int x, int y)
  {
    return y * GRID_SIZE + x;
  }

  public void Update()
  {
    float dt = Time.deltaTime;

    UpdateFingers(dt);
    float totalVelocity = UpdatePhysics(dt * physicsSpeed);
    PlaceChildren();
    UpdateMoveSound(totalVelocity);

    if (Economics.Instance != null)
    {
      Economics.Instance.CalculateCredits(totalVelocity);
    }

    if (NotificationPanel.activeSelf && Time.time >= notificationHideTime)
    {
      NotificationPanel.SetActive(false);
    }
  }

  private bool IsFingerOnSlime(LeanFinger finger)
  {
    return !finger.Up
      && (finger.Set || finger.Down)
      && !ignoredFingers.Contains(finger)
      && IsTouchingSlime(finger);
  }

  private void UpdateFingers(float dt)
  {
    List<LeanFinger> fingers = LeanTouch.Fingers;

    ignoredFingers.RemoveAll(f => f.Up || !fingers.Contains(f));

    Dictionary<LeanFinger, Vector2> touching = new Dictionary<LeanFinger, Vector2>();
    bool swiping = false;
    foreach (LeanFinger finger in fingers)
    {
      if (!IsFingerOnSlime(finger))
      {
        continue;
      }

      Vector2 p = ScreenToSlime(finger.ScreenPosition);
      Vector2 last;
      if (!touchingFingers.TryGetValue(finger, out last))
      {
        last = p;
        OnSlimeTouchStart();
      }
      Vector2 delta = p - last;
      if (delta.sqrMagnitude > 1e-6f)
      {
        swiping = true;
      }
      PushVertices(p, delta, dt);
      touching[finger] = p;
    }

    foreach (LeanFinger finger in touchingFingers.Keys)
    {
      if (touching.ContainsKey(finger))
      {
        continue;
      }
      audioSlimeStop.Play();
      bool lifted = finger.Up || !finger.Set || !fingers.Contains(finger);
      if (lifted && Economics.Instance != null)
      {
        Economics.Instance.OnPlayFingerUp();
      }
    }

    touchingFingers = touching;
    isSwiping = swiping;
  }

  private void OnSlimeTouchStart()
  {
    audioSlimeStart.Play();
    if (PlayerPrefs.GetInt(ONBOARD_DONE_KEY, 0) == 0)
    {
      PlayerPrefs.SetInt(ONBOARD_DONE_KEY, 1);
      PlayerPrefs.Save();
    }
    OnboardPanel.SetActive(false);
  }

  /// <summary>
  /// The vertices within FINGER_RADIUS of the finger are pressed in and dragged along with its
  /// movement, more the nearer they are.
  /// </summary>
  private void PushVertices(Vector2 p, Vector2 delta, float dt)
  {
    if (fingerPressStrength <= 0f)
    {
      return;
    }
    for (int i = 0; i < vecData.Length; i++)
    {
      Vector2 rest = RestPosition(i);
      float dx = rest.x + vecData[i].offset.x - p.x;
      float dy = rest.y + vecData[i].offset.y - p.y;
      float dist = Mathf.Sqrt(dx * dx + dy * dy);
      if (dist >= FINGER_RADIUS)
      {
        continue;
      }
      float w = (1f - dist / FINGER_RADIUS) * fingerPressStrength;
      vecData[i].velocity += new Vector3(
        delta.x * SWIPE_IMPULSE * w,
        delta.y * SWIPE_IMPULSE * w,
        -PRESS_ACCEL * w * dt);
    }
  }

  /// <summary>
  /// Each vertex springs back to rest (tightnessFactor) and is damped; its offset stays within
  /// relativeMovementConstraint of the slime's size. Returns the sum of the vertex speeds.
  /// </summary>
  private float UpdatePhysics(float dt)
  {
    float spring = SPRING * tightnessFactor;
    float damping = Mathf.Max(0f, 1f - DAMPING * dt);
    float maxOffset = Mathf.Max(0f, relativeMovementConstraint * MAX_OFFSET_SCALE);
    float total = 0f;

    for (int i = 0; i < vecData.Length; i++)
    {
      Vector3 velocity = vecData[i].velocity;
      Vector3 offset = vecData[i].offset;

      velocity = (velocity + offset * (-spring * dt)) * damping;
      offset = offset + velocity * dt;

      float length = offset.magnitude;
      if (length > maxOffset)
      {
        offset = length > 0f ? offset * (maxOffset / length) : Vector3.zero;
        velocity = velocity * 0.5f;
      }

      vecData[i].velocity = velocity;
      vecData[i].offset = offset;
    }

    if (isFixedDuringSwipe && isSwiping)
    {
      int mid = vi(xmid, ymid);
      vecData[mid].velocity = Vector3.zero;
      vecData[mid].offset = Vector3.zero;
    }

    for (int i = 0; i < vecData.Length; i++)
    {
      total += vecData[i].velocity.magnitude;
    }
    return total;
  }

  private void ResetVertices()
  {
    for (int i = 0; i < vecData.Length; i++)
    {
      vecData[i].velocity = Vector3.zero;
      vecData[i].offset = Vector3.zero;
    }
  }

  private void PlaceChildren()
  {
    foreach (SlimeData deco in decoData)
    {
      if (deco == null || deco.children == null)
      {
        continue;
      }
      foreach (ChildSlime child in deco.children)
      {
        if (child.go != null)
        {
          child.go.transform.position = VertexWorldPosition(child.v);
        }
      }
    }
  }

  private void UpdateMoveSound(float totalVelocity)
  {
    if (totalVelocity > MOVE_SOUND_THRESHOLD && rend.enabled)
    {
      audioSlimeMove.volume = Mathf.Clamp01(totalVelocity / MOVE_SOUND_FULL);
      if (!audioSlimeMove.isPlaying)
      {
        audioSlimeMove.Play();
      }
    }
    else if (audioSlimeMove.isPlaying)
    {
      audioSlimeMove.Stop();
    }
  }

  /// <summary>
  /// A screen position in slime units: the slime is the unit circle around the screen's centre.
  /// </summary>
  private Vector2 ScreenToSlime(Vector2 screen)
  {
    float radius = viewMode == SlimeViewMode.FullScreen ? FULL_SCREEN_RADIUS : BOWL_RADIUS;
    return new Vector2((screen.x - SCREEN_WIDTH * 0.5f) / radius, (screen.y - SCREEN_HEIGHT * 0.5f) / radius);
  }

  private Vector2 RestPosition(int i)
  {
    int x = i % GRID_SIZE;
    int y = i / GRID_SIZE;
    return new Vector2(x * 2f / (GRID_SIZE - 1) - 1f, y * 2f / (GRID_SIZE - 1) - 1f);
  }

  private Vector3 VertexWorldPosition(int i)
  {
    Vector2 rest = RestPosition(i);
    Vector3 offset = vecData[i].offset;
    Vector3 pos = transform.position;
    return new Vector3(pos.x + rest.x + offset.x, pos.y + rest.y + offset.y, pos.z + offset.z);
  }

  #endregion
}
