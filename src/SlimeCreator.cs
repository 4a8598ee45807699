/*
 * Drives the step-by-step slime creation screen. The player picks a base, then a color (or a
 * gallery image for the green-screen base), up to two decorations and a label, with a stir
 * mini-game between picks; the result is then saved, or the session is cancelled and rolled back.
 * Button handlers check each pick against quest locks, time locks and purchases, set the State,
 * and start a coroutine that overrides the shared Slimer's physics, audio and material values and
 * restores them in a finally block. Each stir coroutine polls IsActive every frame, so setting
 * State.Inactive from a cancel or finalize path makes running animations stop at their next check
 * and skip the next step. Time locks are measured from slimer.firstRunTime and refreshed by Update
 * every frame, and their used flags are kept in PlayerPrefs.
 */
using Lean;
using NBidi;
using System;
using System.Collections;
using System.Collections.Generic;
using Tastybits.NativeGallery;
using UnityEngine;
using UnityEngine.UI;

public class SlimeCreator : MonoBehaviour
{

  /// <summary>
  /// Upper bound on decorations per slime. When a stir finishes, currentDecoIndex 0 moves on to a
  /// second pick, while index 1 (MAX_DECOS - 1) moves on to the label step.
  /// </summary>
  public const int MAX_DECOS = 2;

  /// <summary>
  /// Steps of one creation session in flow order. ProtoSelect leads to ColorSelect or, for the
  /// green-screen base, to GreenSelect, and decoration picking loops between ChildrenSelect and
  /// ChildrenStir. Inactive means no session is open, and every coroutine stops advancing once it
  /// sees it.
  /// </summary>
  protected enum State
  {
    Inactive,
    ProtoSelect,
    ProtoStir,
    GreenSelect,
    ColorSelect,
    ColorStir,
    ChildrenSelect,
    ChildrenStir,
    LabelSelect,
  }

  /// <summary>
  /// Current step; it is changed only through SetState, so each transition is logged and the
  /// per-state timer resets.
  /// </summary>
  protected State state;

  protected Slimer slimer;
  protected GameObject canvas;
  protected GameObject MainPanel;
  protected GameObject CreateLabelPanel;
  protected GameObject ElementUnavailablePanel;
  protected GameObject ElementDisabledPanel;
  protected GameObject QuestLockPanel;
  protected GameObject PurchaseAvailablePanel;
  protected GameObject PurchaseUnavailablePanel;
  protected GameObject PurchaseDonePanel;
  protected GameObject StirExamplePanel;
  protected GameObject GreenScreenOnboardPanel;

  /// <summary>
  /// Decoration picked in OnCreateChildren and read again in OnCreateChildColorDone; SetState
  /// clears it on every entry to ChildrenSelect.
  /// </summary>
  private CreateElementData selectedDecoElement;
  /// <summary>
  /// Palette entry chosen for the current decoration. Null means no color step happened, so
  /// OnCreateChildColorDone appends no color name and skips recoloring.
  /// </summary>
  private CreateColorData selectedDecoColor;
  /// <summary>
  /// Choices recorded for the CreateDone and CreateCancel analytics events. decos and decosColors
  /// grow as semicolon-terminated lists, such as "A;B;" after two decoration picks.
  /// </summary>
  protected string createProto;
  protected Color createColor;
  protected string createChild;
  protected string decos;
  protected string decosColors;

  protected Text ProtoNewTimerText;
  protected SliderEaser StirSlider;

  /// <summary>
  /// Seconds spent in the current state: Update adds frame time, and SetState reports it and resets
  /// it to zero.
  /// </summary>
  protected float timer;

  /// <summary>
  /// Set by OnCreateProto. When true, a decoration with children may apply its own audio and pulls
  /// physics speed 70% of the way toward its value instead of 30%.
  /// </summary>
  protected bool allowCreateChildOverride;
  protected bool createChildOverrideSound;

  /// <summary>
  /// Time-locked buttons registered by InitCreateElementDatas, in button order per type.
  /// UpdateNewElementData relies on that order to decide which locked entry of each type counts as
  /// the next unlock.
  /// </summary>
  public List<UnavailableElementData> UnavailableElements;

  /// <summary>
  /// Entry last matched by GetUnavailableElement or SetUnavailableElement; the countdown and days
  /// panels in UpdateNewElementData read it while they are open.
  /// </summary>
  private UnavailableElementData CurrentUnavailableElement;

  /// <summary>
  /// Set in Awake, so Instance is null until this component has woken.
  /// </summary>
  protected static SlimeCreator instance;
  public static SlimeCreator Instance { get { return instance; } }

  public bool IsActive { get { return state != State.Inactive; } }



  /// <summary>
  /// Copies the old flag into the key that GetNewIsUsedKey builds for a base with one lock minute,
  /// "NewProtoIsUsed01"; a missing old value writes 0.
  /// </summary>
  public void OnInit()
  {
    // MIGRATION: previously stored NewProtoIsUsed in NEWPROTOS0240 (for 0.24 version).
    PlayerPrefs.SetInt(GetNewIsUsedKey("proto", 1), PlayerPrefs.GetInt("NewProtoIsUsed", 0));
  }

  /// <summary>
  /// Registers time-locked bases and decorations under the type names "proto" and "child".
  /// OnCreateProto and OnCreateChildren pass these same strings when they look the entries up
  /// again.
  /// </summary>
  public void OnInitApp()
  {
    // Initialize unavailable create elements
    GameObject mainProtoParent = GameUtils.FindDeepChild(
      GameUtils.FindDeepChild(MainPanel, "ProtosScrollRect"), "ProtoButtons");
    InitCreateElementDatas(mainProtoParent.transform, "proto");
    InitCreateElementDatas(GameUtils.FindDeepChild(MainPanel, "CreateDecoButtons").transform, "child");
  }

  /// <summary>
  /// Caches the shared Slimer and every panel found by name under the scene's Canvas, and hides the
  /// overlays so that a session starts with only what OnCreateAfterAd turns on.
  /// </summary>
  public void Awake()
  {
    instance = this;
    slimer = GetComponent<Slimer>();

    canvas = GameObject.Find("Canvas");
    MainPanel = GameUtils.FindDeepChild(canvas, "CreatePanel").gameObject;
    MainPanel.SetActive(false);
    CreateLabelPanel = GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel");
    ElementUnavailablePanel = GameUtils.FindDeepChild(canvas, "ElementUnavailablePanel").gameObject;
    ElementUnavailablePanel.SetActive(false);
    ElementDisabledPanel = GameUtils.FindDeepChild(canvas, "ElementDisabledPanel").gameObject;
    ElementDisabledPanel.SetActive(false);
    QuestLockPanel = GameUtils.FindDeepChild(canvas, "QuestLockPanel").gameObject;
    QuestLockPanel.SetActive(false);

    PurchaseAvailablePanel = GameUtils.DeepChild(MainPanel, "PurchaseAvailablePanel");
    PurchaseAvailablePanel.SetActive(false);
    PurchaseUnavailablePanel = GameUtils.DeepChild(MainPanel, "PurchaseUnavailablePanel");
    PurchaseUnavailablePanel.SetActive(false);
    PurchaseDonePanel = GameUtils.DeepChild(MainPanel, "PurchaseDonePanel");
    PurchaseDonePanel.SetActive(false);

    ProtoNewTimerText = GameUtils.FindDeepChild(ElementUnavailablePanel, "ProtoNewTimer")
      .GetComponent<Text>();

    StirExamplePanel = GameUtils.FindDeepChild(MainPanel, "StirExamplePanel").gameObject;
    // A SliderEaser is added to the slider here; the stir coroutines drive it with Set and wait on
    // Finish.
    StirSlider = GameUtils.FindDeepChild(MainPanel, "StirSlider").AddComponent<SliderEaser>();

    GreenScreenOnboardPanel = GameUtils.FindDeepChild(canvas, "GreenScreenOnboardPanel").gameObject;
    GreenScreenOnboardPanel.SetActive(false);

    UnavailableElements = new List<UnavailableElementData>();

    SetState(State.Inactive);
  }

  /// <summary>
  /// Registers OnCreateFinalize so the Slimer can close an open session. It then builds the button
  /// rows from CreateData and adds nested preview copies.
  /// </summary>
  public void Start()
  {
    slimer.RegisterActivityFinalization(OnCreateFinalize);
    PopulateProtoButtons();
    PopulateProtoColorButtons();
    PopulateDecoButtons();
    PopulateDecoColorButtons();
    DuplicateDecoPreviews();
  }

  /// <summary>
  /// Opens a new session. It resets all recorded choices, shows only the base picker, refreshes NEW
  /// badges, quest banners and purchase overlays, and places the default slime in the bowl at z 40
  /// until the base stir pours it in.
  /// </summary>
  public void OnCreateAfterAd()
  {
    slimer.DisableMainUI();
    Economics.Instance.InfoPanelShow(
        Economics.EconomicsMode == Economics.Mode.Active, false, true);
    SetState(State.ProtoSelect);
    slimer.displayLabel = string.Empty;

    createProto = string.Empty;
    // An all-zero color marks that no color has been picked yet; a palette pick or the override
    // color replaces it later.
    createColor = new Color(0, 0, 0, 0);
    createChild = string.Empty;
    decos = string.Empty;
    decosColors = string.Empty;

    MainPanel.SetActive(true);
    MainPanel.GetComponent<CanvasGroup>().interactable = true;
    slimer.Bowl.SetActive(true);
    slimer.EnableSlimeGraphics();
    slimer.ChangeSlime(Slimer.DEFAULT_SLIME_NAME);
    Application.targetFrameRate = 30;

    // Only the base picker starts visible; the later step panels are opened by the stir coroutines
    // and by SetState.
    GameUtils.FindDeepChild(MainPanel, "CreateProtoPanel").SetActive(true);
    GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel").SetActive(false);
    GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelOkButton").SetActive(false);
    GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelSkipButton").SetActive(true);
    GameUtils.FindDeepChild(MainPanel, "CreateDonePanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "LabelInput").GetComponent<InputField>().text = string.Empty;
    GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = string.Empty;

    // Hides every child of the Dialogs container so no popup from an earlier session stays open.
    foreach (Transform dlg in GameUtils.DeepChild(MainPanel.transform, "Dialogs"))
    {
      dlg.gameObject.SetActive(false);
    }

    NewElementsInit();
    InitLockedByQuest();
    InitPurchase(true);
    InitStirPanel(false);

    transform.position = new Vector3(0, 0, 40);
    slimer.SetViewMode(Slimer.SlimeViewMode.CircleBowl);

    Slimer.AnalyticsEvent("CreateStart", new Dictionary<string, object>
    {
      { "credits", Economics.Instance.Credits },
    });

    StartCoroutine(slimer.DelayedHideBusyPanelCR());

    AppTimer.Instance.Start(TimerSection.createTime);
  }

  /// <summary>
  /// Finds the base button whose data is the given element, lights its PurchaseDoneFX and eases the
  /// scroll content so the button sits centered. For example, take an 800-wide viewport, a 200-wide
  /// button at x 1000, content 3000 wide and content at position 0. The margin is 300 and the
  /// target is -1000 + 300 = -700, which lies inside the clamp range -2200..0. The easing time is
  /// the travel distance over the content width, here 700/3000, about 0.23 seconds.
  /// </summary>
  public void ScrollToElement(CreateElementData unlocked)
  {
    var scrollContent = GameUtils.FindDeepChild(MainPanel, "ProtoButtons").
      GetComponent<RectTransform>();
    CreateElementButton element = null;
    // Matching compares data references, not element names.
    foreach (RectTransform proto in scrollContent)
    {
      CreateElementButton btn = proto.GetComponent<CreateElementButton>();
      if (btn.createElementData == unlocked)
      {
        element = btn;
        break;
      }
    }
    if (element != null)
    {
      var rt = element.GetComponent<RectTransform>();
      var x = rt.anchoredPosition.x;

      Debug.Log(element.name + " - " + x);
      var button = GameUtils.DeepChild(element.gameObject, "PurchaseDoneFX");
      button.SetActive(true);
      ScrollRect sr = scrollContent.parent.GetComponent<ScrollRect>();
      // Zeroes the scroll velocity so inertia does not fight the scripted move.
      sr.velocity = Vector2.zero;
      var srWidth = sr.GetComponent<RectTransform>().rect.width;
      var margin = (srWidth - rt.rect.width) * 0.5f;

      var pos = scrollContent.anchoredPosition;
      x = -x + margin;
      // The clamp keeps the content from scrolling past either end: 0 is the left edge and
      // -(content width - viewport width) is the right one.
      x = Mathf.Clamp(x, -scrollContent.sizeDelta.x + srWidth, 0);

      pos.x = x;

      var duration = Vector2.Distance(scrollContent.anchoredPosition, pos) / scrollContent.rect.width * 1.0f;
      StartCoroutine(slimer.MoveRectTransformToAnchoredPos(scrollContent, pos, duration, sr, EaseFunc.SineEaseOut));
    }
  }

  public void OnCreateProtoNoOverride(string slimename)
  {
    throw new ArgumentException("Unsupported: OnCreateProtoNoOverride");
  }

  /// <summary>
  /// The checks run in order. A quest lock shows its panel, an active time lock shows the countdown
  /// or days panel, and an unpaid element shows the purchase panel. Only a pick that passes all
  /// three is marked used, loses its NEW badge and starts the ten-second stir.
  /// </summary>
  public void OnCreateProto(CreateElementButton button)
  {
    CreateElementData ce = button.createElementData;

    // Locked by quest
    if (ce.IsLockedByQuest)
    {
      ShowQuestLock(ce, true);
      return;
    }

    // Unavailable from NEW tag
    if (ce.lockMinutes > 0 && !GetUnavailableElement(ce, "proto"))
    {
      return;
    }

    // Not purchased
    if (!ce.IsPurchased)
    {
      ShowPurchaseLock(ce, "proto");
      return;
    }

    // Set used
    if (ce.lockMinutes > 0)
    {
      // For a time-locked base that is already available, this stores its used flag once.
      SetUnavailableElement(ce, "proto");
    }

    NewElementHide(button);

    // Create
    allowCreateChildOverride = true;
    SetState(State.ProtoStir);
    // Ten seconds of finger-down stirring, split into three equal parts of about 3.33 seconds
    // each.
    StartCoroutine(CreateProtoWithAnimation(ce, 10));
  }

  /// <summary>
  /// Swaps in the chosen base and pours it from z 6.5 toward the origin. Three stir parts follow,
  /// whose clock advances only while a finger is on the slime; they ease refraction, bump strength,
  /// audio pitch, physics speed and tightness back to the values cached before the overrides. The
  /// finally block restores every cached value and the position. It then moves to the color step,
  /// or to the green-screen flow for the "__greenscreen" base, but only while the session is still
  /// active.
  /// </summary>
  IEnumerator CreateProtoWithAnimation(CreateElementData ce, float duration)
  {
    GameUtils.FindDeepChild(MainPanel, "CreateProtoPanel").SetActive(false);

    yield return null;

    slimer.ChangeSlime(ce.elementName);
    // The green-screen base keeps its texture color untouched, because its look comes from the
    // user's image later.
    if (ce.elementName != "__greenscreen")
    {
      slimer.ChangeSlimeColor(ce.color);
    }
    createProto = ce.elementName;

    // Cache
    Material mat = GetComponent<MeshRenderer>().material;

    float oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
    bool oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
    float oldPhysicsSpeed = slimer.physicsSpeed;
    float oldRefractionLevel = slimer.refractionLevel;
    float oldAudioSlimeMovePitch = slimer.audioSlimeMove.pitch;
    // Stir audio starts at 80% of the normal pitch and climbs back during parts two and three.
    float startPitch = slimer.audioSlimeMove.pitch * 0.8f;
    float oldTightnessFactor = slimer.tightnessFactor;
    float oldVerticalNormal = mat.GetFloat("_BumpScale");
    Vector3 pos = Vector3.zero;

    try
    {
      StirSlider.Set(0, false);
      StirExamplePanel.SetActive(true);

      // Bump scale starts at zero, so the fresh slime looks flat until part two raises it.
      float startNormalValue = oldVerticalNormal * 0.0f;
      mat.SetFloat("_BumpScale", startNormalValue);
      slimer.audioSlimeMove.pitch = startPitch;

      Vector3 startPos = pos + new Vector3(0, 0, 6.5f);

      // Phase 1
      float PART_DURATION = duration / 3f;
      slimer.relativeMovementConstraint = 0.06f;
      slimer.isFixedDuringSwipe = false;
      slimer.physicsSpeed = 1f;
      slimer.refractionLevel = 1.2f;
      slimer.tightnessFactor = 1f;
      // Pour target three quarters of the way from the start: with startPos at z 6.5 and pos at
      // the origin, this is z 1.625.
      var partFill = Vector3.Lerp(startPos, pos, 0.75f);

      // Waits up to two frames for the new slime to settle, skipping them if the session was
      // already cancelled.
      if (IsActive) yield return null;
      if (IsActive) yield return null;

      float t = 0f;

      slimer.audioPour.Play();

      // Two-second pour that needs no touch. The square-root curve front-loads the motion: at t =
      // 0.5 the slime is already halfway, since (0.5/2)^0.5 = 0.5.
      while (t < 2.0f)
      {
        if (!IsActive) break;

        t += Time.deltaTime;
        // Holding left shift in the editor adds five seconds per frame, so this and each later
        // phase finishes within a frame or so.
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }

        transform.position = Vector3.Lerp(startPos, partFill, Mathf.Pow(t / 2.0f, 0.5f));
        yield return null;
      }

      InitStirPanel(true, "TextProto");

      // total sums stirring time across all three parts, and dividing it by the full duration
      // fills the slider; for example, 5 of 10 seconds shows half.
      float total = 0f;
      t = 0;
      // Part one counts only finger time, and the example panel hides at the first touch.
      while (t < PART_DURATION)
      {
        if (!IsActive) break;

        if (slimer.IsFingerActive)
        {
          t += Time.deltaTime;
          total += Time.deltaTime;
          StirExamplePanel.SetActive(false);
        }
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }
        StirSlider.Set((total) / duration, true);
        yield return null;
      }

      // Phase 2
      t = 0;
      while (t < PART_DURATION)
      {
        if (!IsActive) break;

        if (slimer.IsFingerActive)
        {
          t += Time.deltaTime;
          total += Time.deltaTime;
        }
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }

        // Part two eases refraction back from 1.2 and moves the slime halfway to rest along a
        // steep S-curve. It also raises pitch through the first half of its range and bump scale
        // to 70%.
        slimer.refractionLevel = Mathf.Lerp(1.2f, oldRefractionLevel, t / PART_DURATION);
        transform.position = Vector3.Lerp(partFill, (pos + partFill) / 2, GameUtils.EaseSigmoid(t / PART_DURATION, 10f, 0.5f));
        slimer.audioSlimeMove.pitch = Mathf.Lerp(startPitch, oldAudioSlimeMovePitch, (t / PART_DURATION) / 2f);
        mat.SetFloat("_BumpScale", Mathf.Lerp(startNormalValue, oldVerticalNormal * 0.7f, t / PART_DURATION));

        StirSlider.Set((total) / duration, true);
        yield return null;
      }

      // Snaps bump scale and refraction to their cached values in case part two ended early on a
      // cancel.
      mat.SetFloat("_BumpScale", oldVerticalNormal);
      slimer.refractionLevel = oldRefractionLevel;

      // Phase 3
      t = 0;
      while (t < PART_DURATION)
      {
        if (!IsActive) break;

        if (slimer.IsFingerActive)
        {
          t += Time.deltaTime;
          total += Time.deltaTime;
        }
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }

        // Part three eases physics speed from 1 to the cached speed, but not below 0.38. Pitch
        // covers the second half of its range, bump returns to full and the slime settles at the
        // origin.
        slimer.physicsSpeed = Mathf.Lerp(1f, Mathf.Max(oldPhysicsSpeed, 0.38f), t / PART_DURATION);

        slimer.audioSlimeMove.pitch = Mathf.Lerp(startPitch, oldAudioSlimeMovePitch, 0.5f + (t / PART_DURATION) / 2f);
        slimer.tightnessFactor = Mathf.Lerp(1f, oldTightnessFactor, t / PART_DURATION);
        mat.SetFloat("_BumpScale", Mathf.Lerp(oldVerticalNormal * 0.7f, oldVerticalNormal, t / PART_DURATION));
        transform.position = Vector3.Lerp((pos + partFill) / 2, pos, GameUtils.EaseSigmoid(t / PART_DURATION, 10f, 0.5f));

        StirSlider.Set((total) / duration, true);
        yield return null;
      }

      // Lets the slider's easing reach its end before moving on, unless the session was cancelled.
      while (IsActive && !StirSlider.Finish())
      {
        yield return null;
      }

    }
    finally
    {
      // Restore
      slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
      slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
      slimer.physicsSpeed = oldPhysicsSpeed;
      slimer.refractionLevel = oldRefractionLevel;
      slimer.tightnessFactor = oldTightnessFactor;
      slimer.audioSlimeMove.pitch = oldAudioSlimeMovePitch;
      // The slime is left at the origin even when the pour was interrupted.
      transform.position = pos;
      mat.SetFloat("_BumpScale", oldVerticalNormal);
      InitStirPanel(false);

      // Releases touches so that a finger held through the stir does not carry into the next step.
      slimer.DisableFingers();
      if (ce.elementName != "__greenscreen")
      {
        // A cancelled session (IsActive false) skips the next-step transition and leaves the
        // finalize path in control.
        if (IsActive)
        {
          SetState(State.ColorSelect);
          GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(true);
        }
      }
      else
      {
        if (IsActive)
        {
          OnCreateGreenscreen();
        }
      }
    }
  }

  /// <summary>
  /// Shows the green-screen onboarding only until OnGreenscreenLoad has stored the GreenScreen flag
  /// once; later picks open the image picker straight away.
  /// </summary>
  private void OnCreateGreenscreen()
  {
    if (PlayerPrefs.GetInt("GreenScreen", 0) == 0)
    {
      GreenScreenOnboardPanel.SetActive(true);
    }
    else
    {
      OnGreenscreenLoad();
    }
  }

  /// <summary>
  /// Skips the color step: the state becomes GreenSelect, and the gallery on mobile or a file
  /// dialog elsewhere supplies the image that SetGreenscreen applies.
  /// </summary>
  public void OnGreenscreenLoad()
  {
    PlayerPrefs.SetInt("GreenScreen", 1);

    SetState(State.GreenSelect);
    GreenScreenOnboardPanel.SetActive(false);
    if (Application.isMobilePlatform)
    {
      LoadMobileImage(false);
    }
    else
    {
      LoadDebugImage(false);
    }
  }

  /// <summary>
  /// Closes the onboarding panel and hands control to slimer.OnCreateStart.
  /// </summary>
  public void OnGreenscreenCancel()
  {
    GreenScreenOnboardPanel.SetActive(false);
    slimer.OnCreateStart();
  }

  /// <summary>
  /// Without a NativeGalleryController instance, nothing opens. Only a non-null image from the
  /// gallery callback is passed to SetGreenscreen; the video and orientation arguments go unused.
  /// </summary>
  private void LoadMobileImage(bool isVideo)
  {
    var nativeGalleryController = NativeGalleryController.instance;
    if (nativeGalleryController == null)
    {
      return;
    }

    NativeGalleryController.instance.isVideoAllowed = isVideo;
    NativeGalleryController.OpenGallery((tex, videoWWW, orientation) =>
    {
      if (tex != null)
      {
        SetGreenscreen(tex);
      }
    });
  }

  /// <summary>
  /// Non-mobile path: an empty file name, a failed load or a missing texture all go to
  /// SetGreenscreen(null), which cancels the session.
  /// </summary>
  private void LoadDebugImage(bool isVideo)
  {
    // Debug
    var filename = DebugFileDialog.OpenDialog(isVideo ? DebugFileDialog.OpenDialogType.Video : DebugFileDialog.OpenDialogType.Image);
    if (filename == string.Empty)
    {
      SetGreenscreen(null);
      return;
    }
    var www = new WWW("file://" + filename);
    WWWUtil.Wait(www, (w, www_ok) =>
    {
      Debug.Log("Finished loading: " + w.url + ", size=" + w.bytesDownloaded + ", ok=" + www_ok);
      if (www_ok)
      {
        if (w.texture != null)
        {
          SetGreenscreen(www.texture);
        }
        else
        {
          SetGreenscreen(null);
        }
      }
      else
      {
        SetGreenscreen(null);
      }

    });
  }

  /// <summary>
  /// Turns a picked image into the slime texture. The image is cropped and scaled to the current
  /// main texture's size, then each pixel is averaged half and half with the Slimer's reusable
  /// pixel at the same index. For example, image pixel (1,0,0,1) with base pixel (0,0,1,1) gives
  /// (0.5,0,0.5,1). This index pairing needs the scaled image to have as many pixels as
  /// slimer.reusablePixels. A null image cancels the whole session.
  /// </summary>
  private void SetGreenscreen(Texture2D texture)
  {
    if (texture == null)
    {
      OnCreateCancelConfirm();
      return;
    }

    var rend = GetComponent<MeshRenderer>();

    texture = TextureScaler.CropAndScale(texture, rend.material.mainTexture.width, rend.material.mainTexture.height);
    texture.wrapMode = TextureWrapMode.Clamp;
    texture.name = "__user";

    Color[] pixels = texture.GetPixels();
    float[][] hsvLookup = slimer.defaultHSVs;
    float h0 = slimer.defaultTextureHue;

    Color[] rgb0 = slimer.reusablePixels;
    for (int i = 0; i < pixels.Length; i++)
    {
      float new_H, new_S, new_V;
      Color.RGBToHSV(pixels[i], out new_H, out new_S, out new_V);
      new_H = (hsvLookup[i][0] - h0 + new_H) % 1.0f;

      var col0 = rgb0[i];
      var col1 = pixels[i];
      pixels[i] = (col0 + 1.0f * col1) / 2;
    }

    texture.SetPixels(pixels);

    texture.Apply();

    // Replaces the main texture on the material instance, then opens the decoration picker
    // directly, since green-screen sessions never pass through the color step.
    rend.material.mainTexture = texture;

    GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(true);
  }

  /// <summary>
  /// The palette's "None" entry keeps the slime's current override color and skips the stir; any
  /// other color starts a ten-second color stir.
  /// </summary>
  public void OnCreateColor(CreateElementButton button)
  {
    if (button.createColorData.colorName == "None")
    {
      StartCoroutine(CreateColorNoneCR());
    }
    else
    {
      createColor = button.createColorData.mainColor;
      SetState(State.ColorStir);
      StartCoroutine(CreateColorWithAnimation(createColor, 10));
    }
  }

  /// <summary>
  /// Records slimer.textureOverrideColor as the chosen color and moves straight to ChildrenSelect,
  /// which shows the decoration panel. The half-second loop afterwards only waits and changes
  /// nothing.
  /// </summary>
  IEnumerator CreateColorNoneCR()
  {
    GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);
    createColor = slimer.textureOverrideColor;
    SetState(State.ChildrenSelect);

    float endTime = Time.time + 0.5f;
    while (Time.time < endTime)
    {
      if (!IsActive)
      {
        break;
      }
      if (GameUtils.isEditorLeftShift)
      {
        break;
      }
      yield return null;
    }
  }

  /// <summary>
  /// Applies the new color to the texture only to capture the result, puts the old pixels back, and
  /// overlays a tinted "Spot" material that spreads from the middle while the player stirs. After
  /// part two the recolored pixels are swapped in under the overlay. Part three fades the overlay
  /// out, and then it is removed and destroyed. The finally block restores the three cached physics
  /// values and moves to ChildrenSelect if the session is still active.
  /// </summary>
  IEnumerator CreateColorWithAnimation(Color newColor, float duration)
  {
    float oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
    float oldPhysicsSpeed = slimer.physicsSpeed;
    bool oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;

    try
    {
      StirSlider.Set(0, false);
      GameUtils.FindDeepChild(MainPanel, "CreateColorPanel").SetActive(false);
      StirExamplePanel.SetActive(true);

      Renderer rend = GetComponent<Renderer>();
      Texture2D tx = (Texture2D)rend.material.mainTexture;
      // Snapshots of the pixels before and after ChangeSlimeColor, so the new look can be revealed
      // later without recomputing it.
      Color[] pixelsBefore = tx.GetPixels();
      slimer.ChangeSlimeColor(newColor);
      Color[] pixelsAfter = tx.GetPixels();
      tx.SetPixels(pixelsBefore);
      tx.Apply();

      if (IsActive) yield return null;

      // NOTE: Make sure that materials are created sequentially so that the latest material is the last one
      if (rend.materials.Length > 1)
      {
        Debug.LogWarning("Expected material count is 1");
        yield break;
      }
      // Copies the material array with one extra slot at the end for the overlay. With one base
      // material, the overlay lands at index 1, and the removal after part three drops that last
      // slot.
      Material[] materials = new Material[rend.materials.Length + 1];
      int i;
      for (i = 0; i < rend.materials.Length; i++)
      {
        materials[i] = rend.materials[i];
      }

      slimer.relativeMovementConstraint = 0.06f;
      slimer.isFixedDuringSwipe = false;
      slimer.physicsSpeed = Mathf.Max(oldPhysicsSpeed, 0.38f);
      const float MAX_ALPHA = 0.6f;

      var colormat = Instantiate<Material>(Resources.Load<Material>("Materials/Spot"));
      var hsv = GameUtils.GetColorHSV(newColor);
      // The overlay tint multiplies saturation by 1.7 and maps value v to (v - 0.2) * 2, so a
      // value of 0.6 becomes 0.8 and 0.2 becomes 0.
      colormat.color = Color.HSVToRGB(hsv[0], hsv[1] * 1.7f, (hsv[2] - 0.2f) * 2);
      colormat.SetFloat("_AlphaFactor", MAX_ALPHA);

      materials[i] = colormat;
      rend.materials = materials;

      float PART_DURATION = duration / 2f;
      float t = 0;

      // Nudge slime once
      slimer.vecData[slimer.vi(slimer.xmid, slimer.ymid)].velocity += new Vector3(0, 0, 0.2f);

      // The drip sound is placed at the slime's position before it plays.
      var dripPos = transform.position;
      GameUtils.SetWorldPosVals(slimer.audioDrip.transform, dripPos.x, dripPos.y);
      slimer.audioDrip.Play();

      // Phase 1, mark center
      while (t < 1.0f)
      {
        if (!IsActive) break;

        // The 0.04 exponent makes the overlay shrink almost at once. After 0.01 seconds the curve
        // is already about 0.83, giving a scale near 6.7 on its way from 20 to 4.
        float scale = Mathf.Lerp(20f, 4f, Mathf.Pow(t / 1.0f, 0.04f));
        colormat.mainTextureScale = new Vector2(scale, scale);

        // An offset of (1 - scale) / 2 keeps the spot centered while the tiling changes; at scale
        // 4 the offset is -1.5.
        float offset = (1 - scale) * 0.5f;
        colormat.mainTextureOffset = new Vector2(offset, offset);

        yield return null;

        t += Time.deltaTime;
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }
      }

      InitStirPanel(true, "TextColor");

      float total = 0f;

      // Phase 2, spread around
      t = 0;
      while (t < PART_DURATION)
      {
        if (!IsActive) break;

        if (slimer.IsFingerActive)
        {
          total += Time.deltaTime;
          t += Time.deltaTime;
          StirExamplePanel.SetActive(false);
        }
        else
        {
          // Without a finger, the clock still creeps at 5% speed, so the spread slowly proceeds
          // even when untouched.
          total += Time.deltaTime * 0.05f;
          t += Time.deltaTime * 0.05f;
        }
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }

        // Tiling shrinks from 4 to 0.6 along an S-curve, so the spot widens to cover the slime.
        float scale = Mathf.Lerp(4f, 0.6f, GameUtils.EaseSigmoid(t / PART_DURATION, 3f, -1f));
        colormat.mainTextureScale = new Vector2(scale, scale);

        float offset = (1 - scale) * 0.5f;
        colormat.mainTextureOffset = new Vector2(offset, offset);

        // d0 stays 0 for the first three quarters of the part and ramps to 1 over the last
        // quarter, raising alpha from 0.6 to 0.95. With a 5-second part, t = 4.375 gives d0 = 0.5
        // and alpha 0.775.
        float d0 = Mathf.Clamp01((t - (PART_DURATION * 0.75f)) / (PART_DURATION * 0.25f));
        colormat.SetFloat("_AlphaFactor", Mathf.Lerp(MAX_ALPHA, MAX_ALPHA + 0.35f, d0));

        StirSlider.Set((total) / duration, true);
        yield return null;
      }

      // Swaps in the captured recolored pixels while the overlay is at its most opaque, so the
      // overlay covers the change.
      tx.SetPixels(pixelsAfter);
      tx.Apply();

      // Phase 3, scale out alpha
      t = 0;
      while (t < PART_DURATION)
      {
        if (!IsActive) break;

        if (slimer.IsFingerActive)
        {
          total += Time.deltaTime;
          t += Time.deltaTime;
        }
        if (GameUtils.isEditorLeftShift)
        {
          t += 5f;
        }

        // Part three fades the overlay from 0.95 to 0 along an S-curve, advancing only while the
        // player stirs.
        float alpha = GameUtils.EaseSigmoid(t / PART_DURATION, 8f, 0.3f);
        alpha = Mathf.Lerp(MAX_ALPHA + 0.35f, 0f, alpha);
        colormat.SetFloat("_AlphaFactor", alpha);

        StirSlider.Set((total) / duration, true);
        yield return null;
      }

      // Drops the last material, which is the overlay added above, and then destroys the
      // instantiated overlay material.
      materials = new Material[rend.materials.Length - 1];
      for (i = 0; i < materials.Length; i++)
      {
        materials[i] = rend.materials[i];
      }
      rend.materials = materials;
      Destroy(colormat);

      while (IsActive && !StirSlider.Finish())
      {
        yield return null;
      }
    }
    finally
    {
      // Restore
      slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
      slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
      slimer.physicsSpeed = oldPhysicsSpeed;
      InitStirPanel(false);

      // Only an active session moves on; the physics values are restored either way.
      if (IsActive)
      {
        SetState(State.ChildrenSelect);
      }
      slimer.DisableFingers();
    }
  }

  /// <summary>
  /// Runs the same quest, time-lock and purchase checks as OnCreateProto, with type "child" (and
  /// "deco" for purchase analytics), then records the decoration. The "None" entry, or a decoration
  /// without child materials, goes straight to OnCreateChildColorDone with no color. Otherwise the
  /// decoration is applied to the Slimer, and the default palette button and preview slots are
  /// filled from up to three child materials. The color panel then opens with the default color
  /// selected.
  /// </summary>
  public void OnCreateChildren(CreateElementButton button)
  {
    selectedDecoElement = button.createElementData;

    // Locked by quest
    if (selectedDecoElement.IsLockedByQuest)
    {
      ShowQuestLock(selectedDecoElement, false);
      return;
    }

    // Unavailable from NEW tag
    if (selectedDecoElement.lockMinutes > 0 &&
        !GetUnavailableElement(selectedDecoElement, "child"))
    {
      return;
    }

    // Not purchased
    if (!selectedDecoElement.IsPurchased)
    {
      ShowPurchaseLock(selectedDecoElement, "deco");
      return;
    }

    // Set used
    if (selectedDecoElement.lockMinutes > 0)
    {
      SetUnavailableElement(selectedDecoElement, "child");
    }

    NewElementHide(button);

    // Create
    CreateElementButton defColorBtn;

    GameObject colorPanel;

    {
      colorPanel = GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel");
      selectedDecoColor = null;
      createChild = selectedDecoElement.elementName;
      // The element name is appended even for the "None" entry, so the analytics list records
      // every pick.
      decos = decos + createChild + ";";
      if (selectedDecoElement.buttonLabel == "None")
      {
        createChild = string.Empty;
      }

      createChildOverrideSound = selectedDecoElement.childOverrideSound;

      if (createChild == string.Empty)
      {
        OnCreateChildColorDone();
        return;
      }

      SlimeData childSlime = SlimeStorage.GetSlimeData(createChild);
      // Applies the decoration to the Slimer now, so CurDeco holds its child materials for the
      // checks and previews below.
      childSlime.ApplyChildrenTemp(slimer);

      if (slimer.CurDeco.childMaterials == null || slimer.CurDeco.childMaterials.Length == 0)
      {
        OnCreateChildColorDone();
        return;
      }

      // Single-color decorations hide the palette and the choose title and show the no-choice
      // title instead.
      GameUtils.FindDeepChild(colorPanel, "ChildColorScollRect").SetActive(!selectedDecoElement.childSingleColor);
      GameUtils.FindDeepChild(colorPanel, "TitleChoose").SetActive(!selectedDecoElement.childSingleColor);
      GameUtils.FindDeepChild(colorPanel, "TitleNoChoose").SetActive(selectedDecoElement.childSingleColor);

      GameObject preview = GameUtils.FindDeepChild(colorPanel, "Preview");

      defColorBtn = GameUtils.FindDeepChild(colorPanel, "CreateDecoColorButton-Default").GetComponent<CreateElementButton>();

      // Three color slots, one per child material; slots without a material stay clear, get no
      // texture and are hidden below.
      for (int i = 0; i < 3; i++)
      {
        Color col = Color.clear;
        Texture tex = null;

        if (slimer.CurDeco.childMaterials.Length > i)
        {
          Material mat = slimer.CurDeco.childMaterials[i];

          col = mat.color;
          tex = mat.mainTexture;
          // The button color is made opaque, and auto-color decorations show white as their
          // default instead.
          col.a = 1f;

          if (selectedDecoElement.childAutoColor)
          {
            col = Color.white;
          }
        }

        defColorBtn.createColorData.colors[i] = col;

        // Force transparency for deco preview
        Color colTransparent = col;
        // Previews start fully transparent so that ChangeChildColorGrad, started by
        // OnChangeChildColor below, can fade them in.
        colTransparent.a = 0f;

        // Apply to preview obj colors
        var elements = GameUtils.FindDeepChildren(preview.transform, "D" + i);
        foreach (Transform element in elements)
        {
          if (element.childCount > 0)
          {
            // Only elements with children are scaled, and the nested copy follows through its
            // parent's scale. The scale maps childScale 1..6 to 0.4..1, so childScale 3.5 gives
            // 0.7; the lerp clamps outside that range.
            element.localScale = Vector3.one * Mathf.Lerp(0.4f, 1, (slimer.CurDeco.childScale - 1) / 5);
          }

          RawImage rawImage = element.GetComponent<RawImage>();
          rawImage.texture = tex;
          rawImage.color = colTransparent;
          // Should only show per-child deco slot if there's texture
          rawImage.gameObject.SetActive(tex != null);
        }
      }

      // Re-applies the edited color data so the button shows the three colors just written.
      defColorBtn.SetColorData(defColorBtn.createColorData);

      colorPanel.SetActive(true);

      OnChangeChildColor(defColorBtn);
    }
  }

  /// <summary>
  /// Drops the most recently added decoData entry, if there is one.
  /// </summary>
  public void OnCancelChildColor()
  {
    if (slimer.decoData.Count > 0)
    {
      slimer.decoData.RemoveAt(slimer.decoData.Count - 1);
    }
  }

  /// <summary>
  /// Plays the panel's sound, shows the Selector child only on the tapped button among its
  /// siblings, stores its palette and starts the preview fade.
  /// </summary>
  public void OnChangeChildColor(CreateElementButton colorButton)
  {
    GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").GetComponent<AudioSource>().Play();

    foreach (Transform colorChildren in colorButton.transform.parent)
    {
      colorChildren.Find("Selector").gameObject.SetActive(colorChildren.gameObject == colorButton.gameObject);
    }

    selectedDecoColor = colorButton.createColorData;

    StartCoroutine(ChangeChildColorGrad());
  }

  /// <summary>
  /// Fades every preview slot toward its color in the selected palette over half a second. Each
  /// frame lerps from the current color by f = (elapsed / 0.5)^2, so the steps grow: at 0.25
  /// seconds, f is 0.25. Once elapsed reaches 0.5, f is at least 1 and the lerp lands exactly on
  /// the target. The do-while guarantees at least one update.
  /// </summary>
  IEnumerator ChangeChildColorGrad()
  {
    GameObject CreateChildrenColorPanel = GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel");
    GameObject Preview = GameUtils.FindDeepChild(CreateChildrenColorPanel, "Preview");

    List<Transform>[] elemLists = new List<Transform>[3];
    for (int i = 0; i < 3; i++)
    {
      elemLists[i] = GameUtils.FindDeepChildren(Preview.transform, "D" + i);
    }

    float startTime = Time.time;
    float duration = 0.5f;

    do
    {
      yield return null;
      float f = Mathf.Pow((Time.time - startTime) / duration, 2f);

      for (int i = 0; i < 3; i++)
      {
        foreach (Transform elemObj in elemLists[i])
        {
          RawImage image = elemObj.GetComponent<RawImage>();
          image.color = Color.Lerp(image.color, selectedDecoColor.colors[i], f);
        }
      }
    }
    while ((Time.time - startTime) < duration);

    yield break;
  }

  /// <summary>
  /// Finishes the decoration pick. It records the color name when a palette was used, decides on
  /// auto-coloring, and writes a non-default palette into the live child materials, keeping each
  /// material's alpha. It then starts the 300-frame child creation.
  /// </summary>
  public void OnCreateChildColorDone()
  {
    SetState(State.ChildrenStir);

    bool isAutoColor = false;
    if (selectedDecoColor != null)
    {
      decosColors = decosColors + selectedDecoColor.colorName + ";";

      // Edge case 1: child has autocolor and child decoration color is the default
      isAutoColor = selectedDecoElement.childAutoColor && selectedDecoColor.defaultColor;

      // Edge case 2: child decoration has materials and a non-default color is selected
      // In this scenario we apply user color (from the color palette) upon selection.
      // This is different from Sprinkles & Glitter, which are colored when slime gets the deco.
      if (!selectedDecoColor.defaultColor && slimer.CurDeco.childMaterials != null)
      {
        for (int i = 0; i < 3; ++i)
        {
          if (slimer.CurDeco.childMaterials.Length <= i)
          {
            break;
          }

          Color col = selectedDecoColor.colors[i];
          col.a = slimer.CurDeco.childMaterials[i].color.a;
          slimer.CurDeco.childMaterials[i].color = col;
        }
      }
    }

    StartCoroutine(CreateChildObjectsWithAnimation(createChild, 300, isAutoColor, createChildOverrideSound));
  }

  /// <summary>
  /// Grows the decoration's child objects on the slime while the player stirs. After the first
  /// touch it drives slimer.CreateChildObjects one step per frame and fills the slider with created
  /// children over total children. The child's effect on physics speed is applied before the speed
  /// is cached, so it survives the restore in finally. The finally block then returns to
  /// ChildrenSelect for another decoration, or moves to LabelSelect with a rendered 256-pixel icon.
  /// </summary>
  IEnumerator CreateChildObjectsWithAnimation(string childname, int frames, bool autoColor, bool overrideSound)
  {
    GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "CreateChildrenColorPanel").SetActive(false);

    if (childname != string.Empty)
    {
      yield return null;

      SlimeData childSlime = SlimeStorage.GetSlimeData(childname);
      if (autoColor)
      {
        childSlime.ApplyChildrenTemp(slimer);
      }

      // Children is the only decoration that updates the physics speed.
      if (childSlime.childCount > 0)
      {
        if (allowCreateChildOverride)
        {
          if (overrideSound) { childSlime.ApplyAudio(slimer); }
          // The min keeps the speed from rising. With speed 1 and a child speed of 0.5 this gives
          // 0.65 (0.85 in the else branch), and a faster child leaves the speed unchanged.
          slimer.physicsSpeed = Mathf.Min(slimer.physicsSpeed,
            Mathf.Lerp(slimer.physicsSpeed, childSlime.physicsSpeed, 0.7f));
        }
        else
        {
          slimer.physicsSpeed = Mathf.Min(slimer.physicsSpeed,
            Mathf.Lerp(slimer.physicsSpeed, childSlime.physicsSpeed, 0.3f));
        }
      }
    }

    // One random factor between 0.8 and 1.2 scales the move, start and stop sounds together, so
    // their pitches stay in step.
    float pitchFactor = UnityEngine.Random.Range(0.8f, 1.2f);
    slimer.audioSlimeMove.pitch *= pitchFactor;
    slimer.audioSlimeStart.pitch *= pitchFactor;
    slimer.audioSlimeStop.pitch *= pitchFactor;

    float oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
    bool oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
    float oldPhysicsSpeed = slimer.physicsSpeed;
    float oldFingerPressStrength = slimer.fingerPressStrength;

    try
    {
      StirSlider.Set(0, false);
      InitStirPanel(true, "TextChildren");
      StirExamplePanel.SetActive(true);

      // Auto color requires adjustment to the color palette.
      if (autoColor)
      {
        // Shifts every child material so the first one takes the override color's hue, which keeps
        // the hue gaps between materials. Saturation and value move by 2c - 1 of the override's
        // own value. For example, a first hue of 0.1 with override hue 0.6 turns a second material
        // at 0.3 into 0.8. Saturation 0.5 with override saturation 0.75 becomes 1.0.
        float firstH = 0.0f;
        float[] col0_hsv = GameUtils.GetColorHSV(slimer.textureOverrideColor);
        Debug.Log(">>>>>>> new H: " + col0_hsv[0] + ", S: " + col0_hsv[1] + ", V: " + col0_hsv[2]);

        for (int matIdx = 0; matIdx < slimer.CurDeco.childMaterials.Length; matIdx++)
        {
          Material mat = slimer.CurDeco.childMaterials[matIdx];

          float[] col1_hsv = GameUtils.GetColorHSV(mat.color);
          if (matIdx == 0)
          {
            firstH = col1_hsv[0];
          }

          Debug.Log(">>>>>>> child H before: " + col1_hsv[0] + ", S: " + col1_hsv[1] + ", V: " + col1_hsv[2]);

          col1_hsv[0] = (col1_hsv[0] - firstH + col0_hsv[0]) % 1f;
          col1_hsv[1] = Mathf.Clamp01(col1_hsv[1] + col0_hsv[1] * 2 - 1);
          col1_hsv[2] = Mathf.Clamp01(col1_hsv[2] + col0_hsv[2] * 2 - 1);

          Debug.Log(">>>>>>> child H after : " + col1_hsv[0] + ", S: " + col1_hsv[1] + ", V: " + col1_hsv[2]);

          // Cannot set hsv property directly, so get rgb format, set it and convert back
          Color col = Color.HSVToRGB(col1_hsv[0], col1_hsv[1], col1_hsv[2]);
          col.a = mat.color.a;
          mat.color = col;
        }
      }

      // Phase 1
      slimer.relativeMovementConstraint = 0.01f;
      // Press strength is zero during this stir and is restored from the cached value in finally.
      slimer.fingerPressStrength = 0f;

      slimer.physicsSpeed = Mathf.Max(oldPhysicsSpeed, 0.38f);

      slimer.isFixedDuringSwipe = false;

      // Each MoveNext advances child creation by one step; a false result means creation is
      // complete.
      var enumerator = slimer.CreateChildObjects(frames);

      float lastAudioTime = 0f;
      int curChildCount = 0;

      while (true)
      {
        // Stops at once when there is no decoration or it has no children to create.
        if (slimer.CurDeco == null || slimer.CurDeco.childCount == 0) break;

        // Wait for first touch
        while (!slimer.IsFingerActive)
        {
          // Left shift in the editor, or a cancel, ends the wait for a touch.
          if (GameUtils.isEditorLeftShift || !IsActive) break;

          bool isFingerDown = false;
          foreach (LeanFinger leanFinger in LeanTouch.Fingers)
          {
            if (leanFinger.Down && Slimer.IsTouchingSlime(leanFinger))
            {
              isFingerDown = true;
              break;
            }
          }
          // A finger landing on the slime runs frames / 40 + 1 steps at once, which is 8 steps for
          // the 300 frames used here, so the first touch gives a visible burst.
          if (isFingerDown)
          {
            // Fast forward about 1/40 of the frames for the next update.
            for (int i = 0; i <= frames / 40; ++i)
            {
              if (!IsActive) { break; }
              enumerator.MoveNext();
            }
            break;
          }
          yield return null;
        }

        // Simulate until there's nothing more to create
        if (!enumerator.MoveNext()) { break; }


        StirExamplePanel.SetActive(false);

        // Each newly created child gets a small z kick at its vertex. It also plays a drip at its
        // position, at most once per 1.2 seconds and never over a drip that is still playing.
        if (slimer.CurChildren != null && slimer.CurChildren.Count > curChildCount)
        {
          ChildSlime child = slimer.CurChildren[slimer.CurChildren.Count - 1];

          if (!slimer.audioDrip.isPlaying && (Time.time - lastAudioTime) > 1.2f)
          {
            Vector3 c_pos = child.go.transform.position;
            GameUtils.SetWorldPosVals(slimer.audioDrip.transform, c_pos.x, c_pos.y);
            slimer.audioDrip.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
            slimer.audioDrip.Play();
            lastAudioTime = Time.time;
          }

          slimer.vecData[child.v].velocity += new Vector3(0, 0, 0.2f);
          curChildCount = slimer.CurChildren.Count;
        }

        // The slider shows created children over total children; for example, 12 of 40 fills 0.3.
        if (slimer.CurChildren == null || slimer.ChildObjectCount == 0)
        {
          StirSlider.Set(0, false);
        }
        else
        {
          StirSlider.Set(((float)slimer.CurChildren.Count) / (float)slimer.ChildObjectCount, true);
        }

        // With left shift held in the editor, the loop runs without yielding and finishes creation
        // in one frame.
        if (!GameUtils.isEditorLeftShift && IsActive) yield return null;
      }

      // The slider wait is skipped when the decoration had nothing to create.
      if (slimer.CurDeco != null && slimer.CurDeco.childCount != 0)
      {
        while (IsActive && !StirSlider.Finish())
        {
          yield return null;
        }
      }
    }
    finally
    {
      // Restore
      slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
      slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
      slimer.physicsSpeed = oldPhysicsSpeed;
      slimer.fingerPressStrength = oldFingerPressStrength;

      InitStirPanel(false);

      if (IsActive)
      {
        // With MAX_DECOS at 2, the first decoration (index 0) advances the index and returns to
        // picking. The second decoration, or a missing CurDeco, leads to the label step.
        if (slimer.CurDeco != null && slimer.currentDecoIndex < (MAX_DECOS - 1))
        {
          ++slimer.currentDecoIndex;
          SetState(State.ChildrenSelect);
        }
        else
        {
          SetState(State.LabelSelect);

          // One rendered icon serves both the label panel and the done panel.
          Texture2D slimeIcon = slimer.RenderSlimeIcon(256);
          GameUtils.FindDeepChild(CreateLabelPanel, "SlimeImage").GetComponent<RawImage>().texture = slimeIcon;
          GameUtils.FindDeepChild(MainPanel, "DoneSlimeImage").GetComponent<RawImage>().texture = slimeIcon;

          CreateLabelPanel.SetActive(true);

          slimer.displayLabel = string.Empty;
        }
      }
      slimer.DisableFingers();
    }
  }

  /// <summary>
  /// Called while typing. It clears the preview text and shows OK for a label with non-space
  /// characters and Skip otherwise, so exactly one of the two is visible.
  /// </summary>
  public void OnChangeLabelText(string label)
  {
    GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = string.Empty;
    GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelOkButton").SetActive(!string.IsNullOrEmpty(label.Trim()));
    GameUtils.FindDeepChild(CreateLabelPanel, "CreateLabelSkipButton").SetActive(string.IsNullOrEmpty(label.Trim()));
  }

  /// <summary>
  /// Stores the trimmed label on the Slimer and displays it converted from logical to visual order
  /// by NBidi, so right-to-left text reads correctly in a Unity Text.
  /// </summary>
  public void OnChangeCreateLabel(string label)
  {
    label = label.Trim();

    slimer.displayLabel = label;
    GameUtils.FindDeepChild(MainPanel, "DisplayText").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(label);
  }

  /// <summary>
  /// Shows the final label and its background only when the label is non-blank, then swaps the
  /// label panel for the done panel.
  /// </summary>
  public void OnCreateLabelComplete()
  {
    GameUtils.FindDeepChild(MainPanel, "LabelText").GetComponent<Text>().text = NBidi.NBidi.LogicalToVisual(slimer.displayLabel.Trim());
    GameUtils.FindDeepChild(MainPanel, "LabelBackground").SetActive(!string.IsNullOrEmpty(slimer.displayLabel.Trim()));
    GameUtils.FindDeepChild(MainPanel, "CreateLabelPanel").SetActive(false);
    GameUtils.FindDeepChild(MainPanel, "CreateDonePanel").SetActive(true);
  }

  public void OnCreateCancel()
  {
    GameUtils.FindDeepChild(MainPanel, "CreateCancelPanel").SetActive(true);
  }

  /// <summary>
  /// StartCoroutine runs CreateFinalizeCR up to its first yield right away, so the cancel event
  /// reports the step the player was on. The Inactive state stops running stir coroutines at their
  /// next check, and ReverseState runs once the panels are closed.
  /// </summary>
  public void OnCreateCancelConfirm()
  {
    StartCoroutine(CreateFinalizeCR(ReverseState));
    SetState(State.Inactive);
  }

  public void ReverseState()
  {
    slimer.RevertToPreviousState();
  }

  // Un-graceful exit
  public bool OnCreateFinalize()
  {
    // Returns false when no session is open, so the Slimer knows nothing was closed; unlike a
    // confirmed cancel, this path runs no ReverseState callback.
    if (!IsActive) { return false; }

    StartCoroutine(CreateFinalizeCR());
    SetState(State.Inactive);
    return true;
  }

  // Graceful exit
  public void OnCreateDone()
  {
    // Saves the created slime through InitSlimeAndSave and logs the base, the color as an RGB hex
    // string, the decorations and the label. It then switches to a full-screen view of the new
    // slime.
    SetState(State.Inactive);
    slimer.InitSlimeAndSave(true, true);
    MainPanel.SetActive(false);
    slimer.Bowl.SetActive(false);

    Slimer.AnalyticsEvent("CreateDone", new Dictionary<string, object>
    {
      { "proto", createProto },
      { "color", ColorUtility.ToHtmlStringRGB(createColor) },
      { "decos", decos },
      { "decosColors", decosColors },
      { "hasLabel", !string.IsNullOrEmpty(slimer.displayLabel) },
      { "label", slimer.displayLabel },
    });

    slimer.SetViewMode(Slimer.SlimeViewMode.FullScreen);
    slimer.OnChangeSlime(slimer.slimeName);
  }

  /// <summary>
  /// Logs the cancelled choices and disables input on the main panel. When the app is in menu
  /// state, it shows the empty panel and hides slime graphics for three frames before closing. It
  /// then hides the panel and bowl, cancels the create ad flow and runs the optional callback.
  /// </summary>
  IEnumerator CreateFinalizeCR(Action callback = null)
  {
    // The state is read before any yield, so it is the step the player left from.
    var state_str = this.state.ToString();
    Slimer.AnalyticsEvent("CreateCancel", new Dictionary<string, object>
    {
      { "state", state_str },
      { "proto", createProto },
      { "color", ColorUtility.ToHtmlStringRGB(createColor) },
      { "decos", decos },
      { "decosColors", decosColors },
      { "hasLabel", !string.IsNullOrEmpty(slimer.displayLabel) },
      { "label", slimer.displayLabel },
    });

    // Cancel slime creator animations
    GreenScreenOnboardPanel.SetActive(false);
    transform.position = Vector3.zero;

    MainPanel.GetComponent<CanvasGroup>().interactable = false;

    // Outside the menu state this coroutine never yields, so it completes inside StartCoroutine;
    // the caller's SetState(Inactive) afterwards then finds the state already Inactive and does
    // nothing.
    if (slimer.GetAppState() == AppState.Menu)
    {
      GameUtils.DeepChild(MainPanel, "EmptyPanel").SetActive(true);

      slimer.DisableSlimeGraphics();

      yield return null;
      yield return null;
      yield return null;
    }

    SetState(State.Inactive);
    MainPanel.SetActive(false);
    slimer.Bowl.SetActive(false);

    AdManager.Instance.Cancel(AdFlow.Create);

    if (callback != null)
    {
      callback();
    }

    yield break;
  }

  /// <summary>
  /// Stores a per-name flag so that NewElementsInit keeps this element's NEW badge hidden in later
  /// sessions.
  /// </summary>
  private void NewElementHide(CreateElementButton button)
  {
    PlayerPrefs.SetInt("NewElementOld." + button.createElementData.elementName, 1);
    GameObject newBadge = GameUtils.FindDeepChild(button.gameObject, "NewBadge");
    if (newBadge != null)
    {
      newBadge.SetActive(false);
    }
  }

  /// <summary>
  /// The badge shows for an element that was never used and either is flagged show-until-used
  /// without a quest lock, or has been unlocked by a quest. While the panel is open,
  /// UpdateNewElementData overwrites the badge on time-locked buttons every frame.
  /// </summary>
  private void NewElementsInit()
  {
    foreach (CreateElementButton button in GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform))
    {
      GameObject newBadge = GameUtils.FindDeepChild(button.gameObject, "NewBadge");
      if (newBadge != null)
      {
        newBadge.SetActive(((button.createElementData.showNewBannerUntilUsed && !button.createElementData.IsLockedByQuest)
          || button.createElementData.IsUnlockedByQuest) && PlayerPrefs.GetInt("NewElementOld." + button.createElementData.elementName, 0) == 0);
      }
    }
  }

  private void InitStirPanel(bool isActive, string titleObjName = "")
  {
    GameObject panel = GameUtils.FindDeepChild(MainPanel, "StirSlimePanel");
    panel.SetActive(isActive);
    Transform titles = GameUtils.FindDeepChild(panel.transform, "Titles");
    foreach (Transform tObj in titles)
    {
      // NOTE: titleObjName defaults to empty so all title objects 
      // won't be active unless title name is specified.
      tObj.gameObject.SetActive(tObj.name == titleObjName);
    }
  }

  /// <summary>
  /// Shows the quest banner on each button whose element is quest-locked.
  /// </summary>
  protected void InitLockedByQuest()
  {
    foreach (CreateElementButton button in GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform))
    {
      GameObject questBanner = GameUtils.FindDeepChild(button.gameObject, "LockedByQuest");
      if (questBanner != null)
      {
        questBanner.SetActive(button.createElementData.IsLockedByQuest);
      }

    }
  }

  /// <summary>
  /// Refreshes the purchase overlays on every button. resetIndicators hides all purchase flashes, a
  /// given name lights the flash on that element, and unbought elements show the lock with their
  /// formatted cost. Buttons without data or without a lock object are skipped after the reset.
  /// </summary>
  private void InitPurchase(bool resetIndicators, string purchasedElementName = "")
  {
    foreach (CreateElementButton button in GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform))
    {
      CreateElementData ced = button.createElementData;
      GameObject LockPurchase = GameUtils.DeepChild(button.gameObject, "LockPurchase");
      GameObject doneObj = GameUtils.DeepChild(button.gameObject, "PurchaseDoneFX");
      if (resetIndicators && doneObj != null)
      {
        doneObj.SetActive(false);
      }
      if (ced == null || LockPurchase == null) { continue; }

      if (doneObj != null && purchasedElementName != string.Empty && ced.elementName == purchasedElementName)
      {
        doneObj.SetActive(true);
      }

      bool isLocked = !ced.IsPurchased;
      LockPurchase.SetActive(isLocked);
      if (isLocked)
      {
        var costObj = GameUtils.FindDeepChild(LockPurchase, "Value");
        costObj.GetComponent<Text>().text = Economics.FormatCredit(ced.cost);
      }
    }
  }

  /// <summary>
  /// Hides every unavailable badge under the parent and registers each button with a positive
  /// lockMinutes in UnavailableElements. The index counts every child, including children without a
  /// button.
  /// </summary>
  private void InitCreateElementDatas(Transform elementParent, string typeName)
  {
    int idx = 0;
    // In long-lock mode only the last eight bases are time-locked; decorations keep their
    // configured lockMinutes. With 20 buttons, indexes 0–11 are open, 12 opens after 60 minutes,
    // 13 after one day (1440 minutes), and 19 after seven days. With fewer than eight children
    // this count is negative, and every child falls in the last branch.
    int firstLongLockCount = elementParent.childCount - 8;
    foreach (Transform elemObj in elementParent)
    {
      GameObject badge = GameUtils.FindDeepChild(elemObj.gameObject, "UnavailableBadge");
      if (badge != null)
      {
        badge.SetActive(false);
      }

      CreateElementButton button = elemObj.GetComponent<CreateElementButton>();
      CreateElementData ce = button == null ? null : button.createElementData;
      if (ce != null)
      {
        ce.isLongLock = false; // Reset between runs
        if (slimer.IsLongLock && typeName == "proto")
        {
          if (idx < firstLongLockCount)
          {
            ce.lockMinutes = 0;
          }
          else if (idx == firstLongLockCount)
          {
            ce.lockMinutes = 60;
            ce.isLongLock = true;
            // The notification debug flag shrinks the locks to minutes: 1 for the first
            // long-locked base, then 2, 3 and so on.
            if (NotifHelper.DEBUG_NOTIFICATION)
            {
              ce.lockMinutes = 1;
            }
          }
          else
          {
            ce.lockMinutes = 1440 * (idx - firstLongLockCount);
            ce.isLongLock = true;
            if (NotifHelper.DEBUG_NOTIFICATION)
            {
              ce.lockMinutes = idx - firstLongLockCount + 1;
            }
          }
        }

        if (ce.lockMinutes > 0)
        {
          UnavailableElements.Add(CreateUnavailableElementData(button, typeName));
        }
      }

      idx++;
    }
  }

  /// <summary>
  /// Recomputes every time lock from slimer.firstRunTime each frame. While the create panel is
  /// open, the first still-locked entry of each type stays enabled with its unavailable badge, and
  /// every entry after it of the same type is marked disabled. In long-lock mode, locked buttons
  /// fade to 25% alpha; otherwise disabled buttons are hidden. It also drives the open countdown or
  /// days panel for CurrentUnavailableElement and closes it once that element unlocks.
  /// </summary>
  private void UpdateNewElementData()
  {
    DateTime utcTime = DateTime.UtcNow;

    Dictionary<string, bool> isDisabled = new Dictionary<string, bool>();
    foreach (UnavailableElementData uel in UnavailableElements)
    {
      // For example, with lockMinutes 60 and firstRunTime 45 minutes ago, 900 seconds remain; the
      // max keeps a passed deadline at 0.
      uel.secondsLeft = Mathf.Max(0, (int)(slimer.firstRunTime.AddMinutes(uel.lockMinutes) - utcTime).TotalSeconds);
      uel.isAvailable = uel.secondsLeft <= 0;
      uel.isEnabled = true;

      if (MainPanel.activeSelf)
      {
        // isEnabled is read before this entry adds its own type to isDisabled, so the first locked
        // entry of a type stays enabled.
        uel.isEnabled = !isDisabled.ContainsKey(uel.elementType);

        CanvasGroup canvasGroup = uel.buttonObj.GetComponent<CanvasGroup>();
        if (slimer.IsLongLock)
        {
          canvasGroup.alpha = uel.isAvailable ? 1f : 0.25f;
        }
        else
        {
          uel.buttonObj.SetActive(uel.isEnabled);
        }

        GameObject unavailableBadge = GameUtils.FindDeepChild(uel.buttonObj, "UnavailableBadge");
        GameObject newBadge = GameUtils.FindDeepChild(uel.buttonObj, "NewBadge");

        if (!uel.isAvailable)
        {
          isDisabled[uel.elementType] = true;
        }

        unavailableBadge.SetActive(!uel.isAvailable && uel.isEnabled);
        // NEW shows on an unlocked entry until SetUnavailableElement stores its used flag.
        newBadge.SetActive(uel.isAvailable && PlayerPrefs.GetInt(GetNewIsUsedKey(uel.elementType, uel.lockMinutes), 0) == 0);
      }
    }

    if (ElementUnavailablePanel.activeSelf)
    {
      var uel = CurrentUnavailableElement;
      if (uel.isAvailable)
      {
        ElementUnavailablePanel.SetActive(false);
        return;
      }
      else
      {
        // Tap shift to countdown for test
        if (GameUtils.isEditorLeftShift && Input.GetKeyDown(KeyCode.LeftShift))
        {
          // Editor shortcut: moves firstRunTime back so this element counts as unlocked on the
          // next frame.
          slimer.firstRunTime = utcTime.AddMinutes(-uel.lockMinutes);
          return;
        }

        // Splits the remaining seconds for display, so 3725 becomes 01:02:05. Hours do not wrap,
        // so 30 hours show as 30.
        int seconds = uel.secondsLeft % 60;
        int minutes = uel.secondsLeft / 60 % 60;
        int hours = uel.secondsLeft / 3600;
        ProtoNewTimerText.text = string.Format("{0:D2}:{1:D2}:{2:D2}", hours, minutes, seconds);
      }
    }

    if (ElementDisabledPanel.activeSelf)
    {
      var uel = CurrentUnavailableElement;
      if (uel.isAvailable)
      {
        ElementDisabledPanel.SetActive(false);
        return;
      }
      else
      {
        // Tap shift to countdown for test
        if (GameUtils.isEditorLeftShift && Input.GetKeyDown(KeyCode.LeftShift))
        {
          slimer.firstRunTime = utcTime.AddMinutes(-uel.lockMinutes);
          return;
        }

        // Whole days left, rounded up: 90000 seconds is about 1.04 days and shows as 2 days, while
        // exactly 86400 shows as 1 day.
        int numDays = Mathf.CeilToInt(uel.secondsLeft / (float)(24 * 60 * 60));
        GameUtils.FindDeepChild(ElementDisabledPanel, "DaysText").GetComponent<Text>().text = numDays.ToString();
        GameUtils.FindDeepChild(ElementDisabledPanel, "DaysTextSuffix").
          GetComponent<Text>().text = numDays == 1 ? "day" : "days";
      }
    }
  }

  /// <summary>
  /// Snapshot of a button's lock data, with newlines stripped from the label for display.
  /// </summary>
  private UnavailableElementData CreateUnavailableElementData(CreateElementButton btn, string elemType)
  {
    int lockMinutes = btn.createElementData.lockMinutes;
    return new UnavailableElementData
    {
      lockMinutes = lockMinutes,
      buttonObj = btn.gameObject,
      elementType = elemType,
      elemName = GameUtils.ClearNewlines(btn.createElementData.buttonLabel),
      elemPic = btn.createElementData.buttonImage
    };
  }

  /// <summary>
  /// The level shown is one-based: questLevelUnlocking 0 reads as level 1.
  /// </summary>
  protected void ShowQuestLock(CreateElementData ced, bool isProto)
  {
    QuestLockPanel.SetActive(true);
    GameUtils.FindDeepChild(QuestLockPanel, "ProtoText").SetActive(isProto);
    GameUtils.FindDeepChild(QuestLockPanel, "DecoText").SetActive(!isProto);
    GameUtils.FindDeepChild(QuestLockPanel, "Description").GetComponent<Text>().text
      = string.Format("To unlock, complete level {0}\nin Lu-Lu's Slime Quest", ced.questLevelUnlocking + 1);
  }

  /// <summary>
  /// Fills a purchase panel with the element's image and label and, when the panel has a price
  /// field, its cost with group separators (1500 as 1,500 in an English culture). It then shows the
  /// panel.
  /// </summary>
  private void InitPurchasePanel(GameObject panel, CreateElementData ced)
  {
    GameUtils.DeepChild<Image>(panel, "Image").sprite = ced.buttonImage;
    GameUtils.DeepChild<Text>(panel, "Label").text = ced.buttonLabel;
    Text priceObj = GameUtils.DeepChild<Text>(panel, "Price");
    if (priceObj != null)
    {
      priceObj.text = ced.cost.ToString("N0");
    }
    panel.SetActive(true);
  }

  /// <summary>
  /// Shows the buy panel when credits cover the cost, and the not-enough-credits panel otherwise.
  /// The buy button's listeners are cleared first, so each tap purchases only the element shown
  /// last.
  /// </summary>
  protected void ShowPurchaseLock(CreateElementData ced, string elemType)
  {
    bool isAvailable = Economics.Instance.Credits >= ced.cost;
    GameObject panelToShow = isAvailable ? PurchaseAvailablePanel : PurchaseUnavailablePanel;

    InitPurchasePanel(panelToShow, ced);

    GameUtils.DeepChild<Text>(PurchaseAvailablePanel, "Title").text =
      elemType == "proto" ? "Get Slime" : "Get Decoration";


    Button buyBtn = GameUtils.DeepChild<Button>(panelToShow, "BuyButton");
    if (buyBtn != null)
    {
      buyBtn.onClick.RemoveAllListeners();
      buyBtn.onClick.AddListener(() =>
      {
        OnPurchase(ced, elemType);
      });
    }

    AnalyticsPurchase("BuyElementInit", ced, elemType, new Dictionary<string, object>
    {
      { "IsAvailable", isAvailable },
    });
  }


  /// <summary>
  /// Base event fields are type, name, cost and current credits; extra entries are added on top and
  /// replace any base field with the same key.
  /// </summary>
  private void AnalyticsPurchase(string eventName, CreateElementData ced, string elemType,
    Dictionary<string, object> extraParams = null)
  {
    var evtParams = new Dictionary<string, object>
    {
      { "type", elemType },
      { "name", ced.elementName },
      { "cost", ced.cost },
      { "credits", Economics.Instance.Credits },
    };
    if (extraParams != null)
    {
      foreach (var kv in extraParams)
      {
        evtParams[kv.Key] = kv.Value;
      }
    }
    Slimer.AnalyticsEvent(eventName, evtParams);
  }

  /// <summary>
  /// On success, the overlays are refreshed with this element's purchase flash, the done panel
  /// opens and the purchase is logged. On failure, the lock panel is shown again, which re-checks
  /// the player's credits.
  /// </summary>
  private void OnPurchase(CreateElementData ced, string elemType)
  {
    PurchaseAvailablePanel.SetActive(false);
    if (ced.Purchase())
    {
      AudioManager.Instance.Play("BuyDIYElement");
      InitPurchase(false, ced.elementName);
      InitPurchasePanel(PurchaseDonePanel, ced);
      AnalyticsPurchase("BuyElementDone", ced, elemType);
    }
    else
    {
      // Shouldn't ever hit this, we ensure funds before allowing user to purchase.
      // But we leave it here just in case.
      AnalyticsPurchase("BuyElementError", ced, elemType);
      ShowPurchaseLock(ced, elemType);
    }
  }

  /// <summary>
  /// Works only from an open session: it closes the session like a cancel, then GotoQuestHandler
  /// hides the quest-lock panel and calls QuestManager.OnPlayFromDIY.
  /// </summary>
  public void GotoQuest()
  {
    if (state != State.Inactive)
    {
      StartCoroutine(CreateFinalizeCR(GotoQuestHandler));
      SetState(State.Inactive);
    }
  }

  public void GotoQuestHandler()
  {
    QuestLockPanel.SetActive(false);
    QuestManager.Instance.OnPlayFromDIY();
  }

  // Wrapper: load current element lock state.
  private bool GetUnavailableElement(CreateElementData ce, string elemType)
  {
    // Entries are matched by type and lockMinutes, not by name, so elements that share both
    // resolve to the same entry. Returning true lets the pick continue, including when no entry
    // exists, in which case an error is logged. While still locked, it logs the event and opens
    // the countdown panel for an enabled entry or the days panel for a disabled one, with base or
    // decoration wording.
    CurrentUnavailableElement = null;
    foreach (UnavailableElementData uel in UnavailableElements)
    {
      if (uel.elementType == elemType && uel.lockMinutes == ce.lockMinutes)
      {
        CurrentUnavailableElement = uel;
        break;
      }
    }
    if (CurrentUnavailableElement == null)
    {
      Debug.LogError("Unable to find UnavailableElementData for: " + ce.elementName + ": " + elemType + ", " + ce.lockMinutes);
      return true;
    }

    DateTime utcTime = DateTime.UtcNow;
    int secondsLeft = Mathf.Max(0, (int)(slimer.firstRunTime.AddMinutes(ce.lockMinutes) - utcTime).TotalSeconds);
    bool isAvailable = secondsLeft <= 0;
    if (isAvailable)
    {
      // Continue creation
      return true;
    }

    Slimer.AnalyticsEvent("ElementLock", new Dictionary<string, object>());

    // Reject creation
    GameObject panelToShow = CurrentUnavailableElement.isEnabled ? ElementUnavailablePanel : ElementDisabledPanel;
    panelToShow.SetActive(true);

    bool isProto = elemType == "proto";
    GameUtils.FindDeepChild(panelToShow, "ProtoText").SetActive(isProto);
    GameUtils.FindDeepChild(panelToShow, "ChildrenText").SetActive(!isProto);

    return false;
  }

  // Wrapper: set element lock state.
  private void SetUnavailableElement(CreateElementData ce, string elemType)
  {
    // Uses the same type-and-lockMinutes lookup. Once the lock has passed, it stores the used flag
    // once and logs an unlock event that first time; the flag removes the NEW badge in
    // UpdateNewElementData.
    CurrentUnavailableElement = null;
    foreach (UnavailableElementData uel in UnavailableElements)
    {
      if (uel.elementType == elemType && uel.lockMinutes == ce.lockMinutes)
      {
        CurrentUnavailableElement = uel;
        break;
      }
    }
    if (CurrentUnavailableElement == null)
    {
      Debug.LogError("Unable to find UnavailableElementData for: " + ce.elementName + ": " + elemType + ", " + ce.lockMinutes);
      return;
    }

    DateTime utcTime = DateTime.UtcNow;
    int secondsLeft = Mathf.Max(0, (int)(slimer.firstRunTime.AddMinutes(ce.lockMinutes) - utcTime).TotalSeconds);
    bool isAvailable = secondsLeft <= 0;
    if (isAvailable)
    {
      // Mark used
      if (PlayerPrefs.GetInt(GetNewIsUsedKey(elemType, ce.lockMinutes), 0) == 0)
      {
        // track time to unlock an element in analytics
        Slimer.AnalyticsEvent("ElementUnlock", new Dictionary<string, object>
        {
          { "name", ce.elementName },
          { "lockMinutes", ce.lockMinutes },
          { "type", elemType },
        });

        PlayerPrefs.SetInt(GetNewIsUsedKey(elemType, ce.lockMinutes), 1);
      }
    }
  }

  /// <summary>
  /// Builds the PlayerPrefs key from the capitalized type and the minutes padded to at least two
  /// digits: ("proto", 1) gives "NewProtoIsUsed01" and ("child", 1440) gives "NewChildIsUsed1440".
  /// </summary>
  string GetNewIsUsedKey(string elemType, int lockMinutes)
  {
    string elem = elemType.Substring(0, 1).ToUpper() + elemType.Substring(1);
    return "New" + elem + "IsUsed" + lockMinutes.ToString("00");
  }

  /// <summary>
  /// Lock state refreshes every frame, even between sessions; the MainPanel and panel checks inside
  /// limit the UI work to what is open.
  /// </summary>
  public void Update()
  {
    UpdateNewElementData();

    timer += Time.deltaTime;
  }

  /// <summary>
  /// Calls with the current state do nothing. Leaving any active state logs the old state as
  /// endState, the new one as startState and the seconds spent. Entering ChildrenSelect clears the
  /// selected decoration, shows its panel and titles it with the one-based decoration number.
  /// </summary>
  protected void SetState(State state)
  {
    if (state == this.state) { return; }

    if (this.state != State.Inactive)
    {
      Slimer.AnalyticsEvent("CreateStateChange", new Dictionary<string, object>
      {
        { "endState", this.state.ToString() },
        { "startState", state.ToString() },
        { "time", timer },
      });
    }

    switch (state)
    {
      case State.ProtoSelect:
        break;

      case State.ChildrenSelect:
        selectedDecoElement = null;
        GameUtils.FindDeepChild(MainPanel, "CreateChildrenPanel").SetActive(true);

        var text = "Choose Decoration #" + (slimer.currentDecoIndex + 1);
        GameUtils.FindDeepChild(MainPanel, "CreateChildrenText").GetComponent<Text>().text = text;
        break;
    }

    this.state = state;
    timer = 0.0f;
  }

  /// <summary>
  /// Clones the template once per data entry into the template's parent, then destroys the template
  /// so only data-backed buttons remain; the three Populate methods below work the same way.
  /// </summary>
  protected void PopulateProtoButtons()
  {
    List<CreateElementData> entries = CreateData.Instance.protos;
    GameObject createButtonBase = GameUtils.FindDeepChild(MainPanel, "CreateProtoButtonBase");
    foreach (CreateElementData entry in entries)
    {
      GameObject createButton = GameObject.Instantiate(createButtonBase, createButtonBase.transform.parent);
      createButton.GetComponent<CreateElementButton>().SetElementData(entry, "CreateProtoButton");
    }
    Destroy(createButtonBase);
  }

  /// <summary>
  /// Color buttons take palette data through SetColorData instead of element data.
  /// </summary>
  protected void PopulateProtoColorButtons()
  {
    List<CreateColorData> entries = CreateData.Instance.protoColors;
    GameObject createButtonBase = GameUtils.FindDeepChild(MainPanel, "CreateProtoColorButtonBase");
    foreach (CreateColorData entry in entries)
    {
      GameObject createButton = GameObject.Instantiate(createButtonBase, createButtonBase.transform.parent);
      createButton.GetComponent<CreateElementButton>().SetColorData(entry, "CreateProtoColorButton");
    }
    Destroy(createButtonBase);
  }

  protected void PopulateDecoButtons()
  {
    List<CreateElementData> entries = CreateData.Instance.decos;
    GameObject createButtonBase = GameUtils.FindDeepChild(MainPanel, "CreateDecoButtonBase");
    foreach (CreateElementData entry in entries)
    {
      GameObject createButton = GameObject.Instantiate(createButtonBase, createButtonBase.transform.parent);
      createButton.GetComponent<CreateElementButton>().SetElementData(entry, "CreateDecoButton");
    }
    Destroy(createButtonBase);
  }

  protected void PopulateDecoColorButtons()
  {
    List<CreateColorData> entries = CreateData.Instance.decoColors;
    GameObject createButtonBase = GameUtils.FindDeepChild(MainPanel, "CreateDecoColorButtonBase");
    foreach (CreateColorData entry in entries)
    {
      GameObject createButton = GameObject.Instantiate(createButtonBase, createButtonBase.transform.parent);
      createButton.GetComponent<CreateElementButton>().SetColorData(entry, "CreateDecoColorButton");
    }
    Destroy(createButtonBase);
  }

  /// <summary>
  /// Gives each preview slot a nested copy with the same name, stretched to fill its parent and
  /// stripped of Shadow and Outline. Because the names match, lookups by name find the original and
  /// the copy alike.
  /// </summary>
  protected void DuplicateDecoPreviews()
  {
    GameObject previewDecos = GameUtils.FindDeepChild(MainPanel, "PreviewDecos");
    foreach (Transform origDeco in previewDecos.transform)
    {
      GameObject copyDeco = GameObject.Instantiate(origDeco.gameObject);
      copyDeco.name = origDeco.name;
      RectTransform rtCopy = copyDeco.GetComponent<RectTransform>();
      rtCopy.SetParent(origDeco, false);
      rtCopy.localRotation = Quaternion.identity;
      rtCopy.localScale = Vector3.one;
      rtCopy.anchorMax = Vector2.one;
      rtCopy.anchorMin = Vector2.zero;
      rtCopy.offsetMin = Vector2.zero;
      rtCopy.offsetMax = Vector2.zero;
      GameObject.Destroy(copyDeco.GetComponent<Shadow>());
      GameObject.Destroy(copyDeco.GetComponent<Outline>());
    }
  }
}
