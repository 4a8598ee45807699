/*
 * Runs a guess-the-slime puzzle. A level's target slime is shown full screen, and the player then
 * rebuilds it step by step by picking a base type, a base color and up to two decorations, each
 * with its own stirring or dropping animation. A single State value, changed only through
 * SetState, decides which panels, info bar, tip button and music are active. Update polls that
 * state every frame for the splash fade, the energy countdown and editor shortcuts. Control passes
 * from StartLevel through StartLevelAfterAd, ShowChallenge and OnPreviewPlay to
 * OnPreviewPlayFinish, then through the selection methods and stir coroutines, whose finally
 * blocks call the next step, and ends in ShowSummary, which scores the answers and on a pass
 * advances the level index saved in PlayerPrefs. Cancelling, or the Slimer finalizing its
 * activities, sets Inactive, and every running coroutine checks IsActive to stop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;
using Lean;

public class QuestManager : MonoBehaviour
{
	/// <summary>
	/// ToggleMusic stores 1 or 0 under this key. SetMusic and SetMusicSwitch read it with a default
	/// of 1, so music is on until the player turns it off.
	/// </summary>
	public const string QUEST_MUSIC_KEY = "QuestMusic";
	/// <summary>
	/// PlayerPrefs key for the zero-based index of the next level to play.
	/// PromoteLevelAndUnlockRewards advances it after a passed level.
	/// </summary>
	public const string CURRENT_LEVEL_KEY = "QuestCurrentLevel";
	/// <summary>
	/// CheckResults writes these markers into the results ChallengeData in place of element names,
	/// and the summary panel and the analytics breakdown receive them.
	/// </summary>
	public const string RIGHT = "right";
	public const string WRONG = "wrong";
	/// <summary>
	/// Marks a step the level did not ask about, so that step can neither pass nor fail the level.
	/// </summary>
	public const string NOT_APPLICABLE = "na";
	/// <summary>
	/// The splash stays fully opaque for this many seconds before UpdateSplashAnim starts fading
	/// it. InitOnboardCR reuses both constants as the delay and the length of its arrow fade-in.
	/// </summary>
	public const float SPLASH_SHOW_TIME = 3f;
	public const float SPLASH_FADE_OUT_TIME = 0.6f;

	/// <summary>
	/// Multiplier for stir lengths. Each StartLevel refreshes it from RemoteSettings, with the
	/// current value as fallback. At 1 the base and color stirs last 10 seconds and decorations
	/// take 300 steps.
	/// </summary>
	private float StirDurationFactor = 1;
	protected Slimer slimer;
	protected GameObject canvas;
	protected GameObject MainPanel;
	protected int currentLevelIndex;
	protected ChallengeData currentLevelData;
	protected SliderEaser StirSlider;
	protected GameObject StirExamplePanel;
	protected GameObject QuestTipButtonPanel;
	protected GameObject QuestOnboardPanel;
	protected GameObject QuestOnboardPanelOverlay;
	protected GameObject QuestNoEnergyPanel;
	protected CanvasGroup QuestMusicPanel;
	protected GameObject MusicOffButton;
	protected GameObject MusicOnButton;
	protected CanvasGroup QuestSplash;
	/// <summary>
	/// Set when a finger touches the slime during Preview or Complete. PreviewAnswer resets it, and
	/// it is reported in the level-done and cancel analytics events.
	/// </summary>
	protected bool previewPlayed;
	protected Animator PlayButtonPanel;
	protected QuestTipSnapshot tipSnapshot;
	/// <summary>
	/// Filled step by step with the element and color names the player picks. CheckResults then
	/// compares it field by field against currentLevelData.
	/// </summary>
	protected ChallengeData userAnswers;
	/// <summary>
	/// Built by CheckResults, with RIGHT, WRONG or NOT_APPLICABLE in each answer field and the
	/// overall verdict in levelName.
	/// </summary>
	protected ChallengeData results;
	/// <summary>
	/// True while the splash is on screen. UpdateSplashAnim measures its fade with the shared timer
	/// field.
	/// </summary>
	protected bool inSplash;
	/// <summary>
	/// True when the level offers no base-type choice, so the base stir runs on its own. In that
	/// case SetState keeps the tip button visible during ProtoStir.
	/// </summary>
	protected bool fastStir;
	/// <summary>
	/// Set by PromoteLevelAndUnlockRewards when an element was newly unlocked. OnPlayContinue then
	/// shows the Reward state once before starting the next level.
	/// </summary>
	protected bool rewardAfterSummary;
	/// <summary>
	/// Icon rendered from the target slime after the preview. It fills the tip canisters and is
	/// handed to the summary panel.
	/// </summary>
	private Texture2D levelSlimeIcon;
	private CreateColorData selectedDecoColor;
	/// <summary>
	/// Time.time when the tip panel was last opened. TipShowCR animates the panel in from this
	/// moment, and HideTipTimer keeps it open until two seconds after it.
	/// </summary>
	private float tipShowTime;

	/// <summary>
	/// Assigned in Awake, so the most recently awakened QuestManager is the one every caller
	/// reaches.
	/// </summary>
	protected static QuestManager instance;
	public static QuestManager Instance {
		get {
			return instance;
		}
	}

	/// <summary>
	/// Returns -999 while no quest runs, so callers can tell there is no level; otherwise returns
	/// the index loaded at level start.
	/// </summary>
	public int CurrentLevelIndex {
		get {
			return state == State.Inactive ? -999 : currentLevelIndex;
		}
	}
	public bool IsActive {
		get {
			return state != State.Inactive;
		}
	}

	/// <summary>
	/// The current step of the quest. Change it only through SetState, so that panels, info bar and
	/// music stay in step with it.
	/// </summary>
	public State state;

	/// <summary>
	/// SetState zeroes timer on a real state change, and the splash fade reads it. levelTimer is
	/// zeroed in StartLevelAfterAd and reported to analytics as the level's play time.
	/// </summary>
	protected float timer = 0;
	protected float levelTimer = 0;

	/// <summary>
	/// Listed in the order a level normally passes through. Complete replaces the puzzle when the
	/// saved index reaches the last level, and NoEnergy interrupts Preview.
	/// </summary>
	public enum State {
		Inactive,
		Preview,
		ProtoSelect,
		ProtoStir,
		ColorSelect,
		ColorStir,
		ChildrenSelect,
		ChildrenStir,
		Summary,
		Complete,
		Reward,
        NoEnergy,
    }

	/// <summary>
	/// Finds each UI piece once by name under QuestPanel on the Canvas and caches it, so every
	/// later method assumes these children exist. A SliderEaser is added to the stir slider at
	/// runtime. The method ends in Inactive, which hides the main panel.
	/// </summary>
	public void Awake () {
		instance = this;
		// Restores saved progress, starting at index 0 when nothing has been saved.
		currentLevelIndex = PlayerPrefs.GetInt (CURRENT_LEVEL_KEY, 0);
		this.slimer = GetComponent<Slimer> ();
		this.canvas = GameObject.Find ("Canvas");
		MainPanel = GameUtils.FindDeepChild (canvas, "QuestPanel").gameObject;
		this.StirSlider = GameUtils.FindDeepChild (MainPanel, "StirSlider").AddComponent<SliderEaser> ();
		this.StirExamplePanel = GameUtils.FindDeepChild (MainPanel, "StirExamplePanel").gameObject;
		this.PlayButtonPanel = GameUtils.FindDeepChild (MainPanel, "PlayButtonPanel").GetComponent<Animator> ();

		this.QuestTipButtonPanel = GameUtils.FindDeepChild (MainPanel, "QuestTipButtonPanel");
		this.QuestOnboardPanel = GameUtils.FindDeepChild (MainPanel, "QuestOnboardPanel");
		this.QuestOnboardPanelOverlay = GameUtils.FindDeepChild (MainPanel, "QuestOnboardPanelOverlay");

        this.QuestNoEnergyPanel = GameUtils.DeepChild(MainPanel, "QuestNoEnergyPanel");

        this.QuestSplash = GameUtils.FindDeepChild (MainPanel, "QuestSplash").GetComponent<CanvasGroup> ();
		this.QuestMusicPanel = GameUtils.FindDeepChild(MainPanel, "QuestMusicPanel").GetComponent<CanvasGroup> ();
		// The music panel is activated here and is afterwards hidden only through its CanvasGroup
		// alpha and raycast flags, never by deactivating it.
		QuestMusicPanel.gameObject.SetActive (true);
		this.MusicOnButton = GameUtils.FindDeepChild (MainPanel, "MusicOnButton");
		this.MusicOffButton = GameUtils.FindDeepChild (MainPanel, "MusicOffButton");

		this.tipSnapshot = GameUtils.FindDeepChild (MainPanel, "QuestTipSnapshot").GetComponent<QuestTipSnapshot> ();
		tipSnapshot.Hide ();

		// Must come after all the lookups above, because SetState toggles many of these panels.
		SetState (State.Inactive);
	}

	/// <summary>
	/// Registers OnQuestFinalize so the Slimer can end a running quest when it finalizes
	/// activities. Then clones each button list from its template and sets the music switch to the
	/// saved setting.
	/// </summary>
	public void Start() {
		slimer.RegisterActivityFinalization (OnQuestFinalize);
		
		PopulateProtoButtons ();
		PopulateProtoColorButtons ();
		PopulateDecoButtons ();
		PopulateDecoColorButtons ();
		DuplicateDecoPreviews ();

		SetMusicSwitch ();
	}

	/// <summary>
	/// Turns the saved index into a 1-based level number, capped at the last index. For example,
	/// with 10 levels and a saved index of 9 the result is min(9, 10) = 9.
	/// </summary>
	public int GetCurrentDisplayLevel() {
		int level = PlayerPrefs.GetInt (CURRENT_LEVEL_KEY, 0) + 1;
		return Mathf.Min (QuestData.Instance.levels.Count - 1, level);
	}

	/// <summary>
	/// The OnPlayFrom entry points differ only in the source reported to analytics. Each one shows
	/// the splash.
	/// </summary>
	public void OnPlayFromDIY() {
		StartLevel (QuestStartSource.DIY, true);
	}

	public void OnPlayFromGetCoins() {
		StartLevel (QuestStartSource.GetCoins, true);
	}

	public void OnPlayFromFunArea() {
		StartLevel (QuestStartSource.FunArea, true);
	}

	public void OnPlayFromGallery() {
		StartLevel (QuestStartSource.Gallery, true);
	}

	/// <summary>
	/// Ignored while a quest is already running. Otherwise the splash covers the screen while other
	/// activities finish.
	/// </summary>
	public void OnPlayFromNotification() {
		if (IsActive) {
			return;
		}

		StartCoroutine (OnPlayFromNotificationCR ());
	}

	/// <summary>
	/// Steps the finalize enumerator by hand, yielding one frame per step, so other activities end
	/// across frames before StartLevel runs. skipAd is set, so no ad is shown on this path.
	/// </summary>
	protected IEnumerator OnPlayFromNotificationCR() {
		slimer.BusyPanelShow (false);
		this.QuestSplash.gameObject.SetActive (true);
		this.QuestSplash.alpha = 1f;
		IEnumerator finalize = slimer.FinalizeAllActivities ();
		while (finalize.MoveNext ()) {
			yield return null;
		}
		StartLevel (QuestStartSource.Notification, true, skipAd: true);
		slimer.BusyPanelHide ();
	}

	public void OnPlayContinue() {
		CoinCollector.Instance.Hide ();
		// After a passed level that unlocked something, the first Continue shows the reward
		// screen. The next Continue, made from Reward, starts the next level without a splash.
		if (this.state == State.Summary && rewardAfterSummary) {
			SetState (State.Reward);
			AudioManager.Instance.Play ("Reward");
			return;
		}

		StartLevel (QuestStartSource.Success, false);
	}

	public void OnPlayRetry() {
		StartLevel (QuestStartSource.Retry, false);
	}

	/// <summary>
	/// Starts the quest timer, switches the app to the fun state behind a busy panel, and then
	/// reaches StartLevelAfterAd either directly or as the ad's success callback.
	/// </summary>
	public void StartLevel(QuestStartSource from, bool showSplash, bool skipAd=false) {
		AppTimer.Instance.Start (TimerSection.questTime);

		StirDurationFactor = RemoteSettings.GetFloat ("StirDurationFactor", StirDurationFactor);

		this.slimer.SetAppState (AppState.Fun);
		this.slimer.BusyPanelShow (false);

		Action success = () => {
			StartLevelAfterAd(from, showSplash);
		};

		// No ad is shown when the quest is complete, when skipAd is set, or when the player lacks
		// the energy for a quest. If ShowIfAvailable returns false because no ad is ready, success
		// runs right away.
		if (IsComplete || skipAd || !Economics.Instance.IsEnergyForQuestAvailable()) {
			success ();
		}
		else {
			if (!AdManager.Instance.ShowIfAvailable (AdFlow.Quest, success, null, null)) {
				success ();
			}
		}
	}

	/// <summary>
	/// True when the current index points at the final entry of the level list. StartLevelAfterAd
	/// shows the Complete state for that index instead of a puzzle.
	/// </summary>
	public bool IsComplete {
		get {
			return currentLevelIndex == QuestData.Instance.levels.Count - 1;
		}
	}

	/// <summary>
	/// Reloads the index from PlayerPrefs, so a level promoted in ShowSummary takes effect here. It
	/// then resets the answers and level timer, builds the preview, and shows either the splash or
	/// the play button.
	/// </summary>
	public void StartLevelAfterAd(QuestStartSource from, bool showSplash) {
		this.slimer.BusyPanelHide ();
		MainPanel.GetComponent<CanvasGroup> ().interactable = true;

		this.levelTimer = 0;
		this.currentLevelIndex = PlayerPrefs.GetInt (CURRENT_LEVEL_KEY, 0);
		this.currentLevelData = QuestData.Instance.levels [currentLevelIndex];
		this.userAnswers = new ChallengeData ();
		slimer.DisableMainUI ();

		ShowChallenge ();

		// With the splash, the play button waits off screen until UpdateSplashAnim triggers Appear
		// once the fade ends.
		if (showSplash) {
			PlayButtonPanel.SetTrigger ("OutOfFrame");
			this.QuestSplash.gameObject.SetActive (true);
			this.QuestSplash.alpha = 1f;
			this.inSplash = true;
		} else {
			PlayButtonPanel.SetTrigger ("Appear");
			this.QuestSplash.gameObject.SetActive (false);
			this.inSplash = false;
		}

		// ShowChallenge has already run even at completion. SetState(Complete) then hides the
		// preview panel and shows the completion panel instead.
		if (IsComplete) {
			SetState (State.Complete);

			AudioManager.Instance.Play ("Complete");

			string eventName = "QuestComplete";
			// fill analytics event parameters
			Dictionary<string, object> parametersComp = new Dictionary<string, object>();
			parametersComp.Add("startFrom", from.ToString());
			parametersComp.Add("levelIndex", currentLevelIndex.ToString());
			parametersComp.Add("StirDurationFactor", StirDurationFactor);
			Slimer.AnalyticsEvent(eventName, parametersComp);
		}
		else {
			string eventName = "QuestStartLevel";
			// fill analytics event parameters
			Dictionary<string, object> parameters = new Dictionary<string, object>();
			parameters.Add("startFrom", from.ToString());
			parameters.Add("energy", Economics.Instance.Energy);
			parameters.Add("levelIndex", currentLevelIndex.ToString());
			parameters.Add("levelName", currentLevelData.levelName);
			parameters.Add("StirDurationFactor", StirDurationFactor);
			Slimer.AnalyticsEvent(eventName, parameters);
		}
	}

	/// <summary>
	/// Spends quest energy first; if EnergyBuyQuest fails, the NoEnergy panel opens instead. On
	/// success the preview title and play button animate out and the tip snapshot appears.
	/// </summary>
	public void OnPreviewPlay() {
		if(!Economics.Instance.EnergyBuyQuest()) {
			NoEnergyPanelShow();
			return;
		}

		GameUtils.FindDeepChild (MainPanel, "PreviewTitle").GetComponent<Animator> ().SetTrigger ("Disappear");
		GameUtils.FindDeepChild (MainPanel, "PlayButtonPanel").GetComponent<Animator> ().SetTrigger ("Disappear");

		tipSnapshot.Show (0.2f);
	}

	/// <summary>
	/// The award button is shown only if either the main or the backup energy ad flow has an ad
	/// ready.
	/// </summary>
	private void NoEnergyPanelShow() {
		SetState(State.NoEnergy);
		bool adsAvailable = AdManager.Instance.IsAvailable(AdFlow.GetEnergy);
		if (!adsAvailable) {
			adsAvailable = AdManager.Instance.IsAvailable(AdFlow.GetEnergyBackup);
		}

		GameUtils.DeepChild(QuestNoEnergyPanel, "AwardButton").SetActive(adsAvailable);
		QuestNoEnergyPanel.SetActive(true);
	}

	/// <summary>
	/// Tries the main energy ad flow first and falls back to the backup flow. Only the backup call
	/// passes NoEnergyPanelClose as the last callback.
	/// </summary>
	public void OnEnergyAwardClick() {
		if (!AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergy, OnEnergyAwardWatchComplete, OnEnergyAwardError, null)) {
			AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, OnEnergyAwardWatchComplete, OnEnergyAwardError, NoEnergyPanelClose);
		}
	}

	/// <summary>
	/// ShowChallenge puts the state back to Preview and hides this panel before the energy is
	/// granted.
	/// </summary>
	private void OnEnergyAwardWatchComplete() {
		ShowChallenge();
		Economics.Instance.EnergyAward();
		AudioManager.Instance.Play("GetEnergy");
		QuestNoEnergyPanel.SetActive(false);
	}

	private void OnEnergyAwardError() {
		Slimer.Instance.ShowNotification("Ad is unavailable. Please try again later.");
		NoEnergyPanelClose();
	}

	/// <summary>
	/// Goes back to Preview. UpdateNoEnergy also calls this once enough energy has built up.
	/// </summary>
	public void NoEnergyPanelClose() {
		QuestNoEnergyPanel.SetActive(false);
		SetState(State.Preview);
	}

	/// <summary>
	/// Renders the 512-pixel icon while the target slime is still displayed, because ChangeSlime
	/// below replaces it. It then moves the object into the bowl view with the default slime and
	/// starts the base-type step.
	/// </summary>
	public void OnPreviewPlayFinish() {
		this.levelSlimeIcon = slimer.RenderSlimeIcon(512);
		GameUtils.FindDeepChild (MainPanel, "TipSlime").GetComponent<SlimeInCanister> ().Set (levelSlimeIcon, currentLevelData.levelName);
		GameUtils.FindDeepChild (MainPanel, "TipButtonSlime").GetComponent<SlimeInCanister> ().Set (levelSlimeIcon, currentLevelData.levelName);
		GameUtils.FindDeepChild (MainPanel, "TipSnapshotSlime").GetComponent<SlimeInCanister> ().Set (levelSlimeIcon, currentLevelData.levelName);

		this.slimer.Bowl.SetActive (true);
		this.transform.position = new Vector3 (0f, 0f, 40f);
		this.slimer.SetViewMode (Slimer.SlimeViewMode.QuestBowl);
		this.slimer.ChangeSlime (Slimer.DEFAULT_SLIME_NAME);

		ShowProtoSelection ();
	}

	/// <summary>
	/// Shows the target slime full screen with a 1-based level number and the level name. When the
	/// quest costs energy, the cost label appears next to a left-aligned Go text; with no cost the
	/// Go text is centered.
	/// </summary>
	protected void ShowChallenge() {
		SetState (State.Preview);
		tipSnapshot.Hide ();
		Application.targetFrameRate = 30;
		this.slimer.EnableSlimeGraphics ();
		PreviewAnswer ();
		GameUtils.FindDeepChild (MainPanel, "LevelPreviewNumber").GetComponent<Text> ().text = "Level "+(currentLevelIndex + 1);
		GameUtils.FindDeepChild (MainPanel, "LevelPreviewName").GetComponent<Text> ().text = currentLevelData.levelName;

		QuestNoEnergyPanel.SetActive(false);
		GameObject playButtonPanel = GameUtils.DeepChild(MainPanel, "ChallengePreviewPanel");

		if(Economics.Instance.GetQuestEnergyCost() > 0) {
			GameUtils.DeepChild<Text>(playButtonPanel, "GoText").alignment = TextAnchor.MiddleLeft;
			GameUtils.DeepChild(playButtonPanel, "EnergyCost").SetActive(true);                                      // show
			GameUtils.DeepChild<Text>(playButtonPanel, "EnergyCostText").text = Economics.FormatCredit(Economics.Instance.GetQuestEnergyCost());
		}
		else {
			GameUtils.DeepChild<Text>(playButtonPanel, "GoText").alignment = TextAnchor.MiddleCenter;
			GameUtils.DeepChild(playButtonPanel, "EnergyCost").SetActive(false);
		}
	}

	/// <summary>
	/// If the tip has been open for more than half a second, moving tipShowTime 5 seconds back
	/// makes HideTipTimer's two-second wait already over, so the tip fades at once. Example: opened
	/// at t=10 and tapped at t=11 gives tipShowTime 5, and 11-5=6 exceeds 2. Tapped at t=10.3
	/// instead, it waits until t=12.
	/// </summary>
	public void HideTip()
	{
		if (Time.time - tipShowTime > 0.5f) {
			tipShowTime -= 5f; // Hide immediately
		}
		StartCoroutine(HideTipTimer());
	}

	/// <summary>
	/// Waits out the two-second minimum and stops early if the panel was closed meanwhile. It then
	/// fades the alpha over 0.2 s and shrinks the inner panel with a sigmoid over roughly 0.12 s.
	/// </summary>
	private IEnumerator HideTipTimer()
	{
		var panel = GameUtils.FindDeepChild(MainPanel, "QuestTipPanel");
		while (Time.time - tipShowTime < 2f) {
			if (!panel.activeSelf) yield break;
			yield return null;
		}
		CanvasGroup cg = panel.GetComponent<CanvasGroup>();
		Transform innerPanel = GameUtils.FindDeepChild(panel.transform, "InnerPanel");
		var p = 0f;
		float fromA = cg.alpha;
		float fromS = innerPanel.localScale.x;
		do {
			p += Time.deltaTime;
			cg.alpha = Mathf.Lerp(fromA, 0f, p / 0.2f);
			innerPanel.localScale = Vector3.one *
				Mathf.Lerp(fromS, 0f, GameUtils.EaseSigmoid(p / 0.12f, 1f, 0.5f));
			yield return null;
		} while (p < 0.2f);
		// In a tutorial color step, closing the tip starts the button overlay, unless that overlay
		// is already showing.
		panel.SetActive(false);
		if (currentLevelData.isTutorial &&
			state == State.ColorSelect &&
			!QuestOnboardPanelOverlay.activeSelf) {
			StartCoroutine(InitOnboardCR());
		}
	}

	/// <summary>
	/// Progress is measured from tipShowTime over 0.2 s. The scale uses p*2-1, and Mathf.Lerp
	/// clamps t, so the panel holds at 0.8 for the first 0.1 s and then grows to 1 while the alpha
	/// rises the whole time.
	/// </summary>
	private IEnumerator TipShowCR()
	{
		var QuestTipPanel = GameUtils.FindDeepChild(MainPanel, "QuestTipPanel");
		CanvasGroup cg = QuestTipPanel.GetComponent<CanvasGroup>();
		Transform innerPanel = GameUtils.FindDeepChild(QuestTipPanel.transform, "InnerPanel");

		var p = 0f;
		do {
			if (!QuestTipPanel.activeSelf) yield break;
			p = (Time.time - tipShowTime) / 0.2f;
			cg.alpha = Mathf.Lerp(0f, 1f, p);
			innerPanel.localScale = Vector3.one * Mathf.Lerp(0.8f, 1f, p * 2 - 1);
			yield return null;
		} while (p < 1f);
	}
		
	/// <summary>
	/// Hides the onboarding description and arrow so they do not overlap the tip. The analytics
	/// event counts how often each level's tip is opened.
	/// </summary>
	public void ShowTip() {
		GameUtils.FindDeepChild(QuestOnboardPanel, "DescPanel").SetActive(false);
		tipShowTime = Time.time;
		GameObject questTipPanel = GameUtils.FindDeepChild (MainPanel, "QuestTipPanel");
		questTipPanel.SetActive (true);
		StartCoroutine(TipShowCR());
		GameUtils.FindDeepChild (QuestTipButtonPanel, "ArrowAnchor").SetActive (false);

		string eventName = "QuestTip";
		// fill analytics event parameters
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("levelIndex", currentLevelIndex.ToString());
		parameters.Add("levelName", currentLevelData.levelName);
		Slimer.AnalyticsEvent(eventName, parameters);
	}

	/// <summary>
	/// In the color step the tutorial first points the arrow at the tip button's Mask, and
	/// HideTipTimer starts the button overlay after the tip closes. In every other step the overlay
	/// starts at once.
	/// </summary>
	private void ShowOnboarding() {
		var isColorState = state == State.ColorSelect;
		var arrowAnchor = GameUtils.FindDeepChild(QuestTipButtonPanel, "ArrowAnchor");
		QuestOnboardPanel.SetActive(true);
		QuestOnboardPanelOverlay.SetActive(false);
		arrowAnchor.SetActive(false);
		if (isColorState) {
			GameUtils.FindDeepChild(QuestOnboardPanel, "DescPanel").SetActive(true);
			SetWorldPosByRectTransformCenter(arrowAnchor.transform,
				GameUtils.FindDeepChild(QuestTipButtonPanel, "Mask")
					.GetComponent<RectTransform>());
			arrowAnchor.SetActive(true);
		} else {
			StartCoroutine(InitOnboardCR());
		}
	}

	/// <summary>
	/// Clears the old clones and yields a frame; Destroy takes effect at the end of that frame. It
	/// then clones the active button whose data matches the level's answer onto the overlay, at the
	/// same world position and scale, and centers the arrow on it. The arrow stays invisible for
	/// SPLASH_SHOW_TIME and then fades in over SPLASH_FADE_OUT_TIME.
	/// </summary>
	protected IEnumerator InitOnboardCR() {
		// Show prototype button overlay
		Transform Clones = GameUtils.FindDeepChild(QuestOnboardPanelOverlay, "Clones").transform;
		GameUtils.FindDeepChild(QuestOnboardPanel, "DescPanel").SetActive(false);
		foreach (Transform child in Clones) {
			Destroy(child.gameObject);
		}
		var Arrow = GameUtils.FindDeepChild(QuestOnboardPanelOverlay, "Arrow").GetComponent<Image>();
		Arrow.SetAlpha(0);
		yield return null;
		CreateElementButton correctButton = null;
		QuestOnboardPanelOverlay.SetActive (true);
		var Description = GameUtils.FindDeepChild(QuestOnboardPanelOverlay, "Description").
			GetComponent<Text>();
		var ArrowAnchor = GameUtils.FindDeepChild(QuestOnboardPanelOverlay, "ArrowAnchor");
		ArrowAnchor.SetActive(true);
		// Only the three select states look up a button. Any other state leaves correctButton
		// null, which logs an error but still runs the arrow fade.
		switch (state) {
			case State.ProtoSelect:
				correctButton = GameUtils.FindDeepChildren<CreateElementButton>(this.MainPanel.transform).Find(b =>
					b.gameObject.activeSelf && b.createElementData.elementName == currentLevelData.protoAnswer);
				GameUtils.FindDeepChild(QuestOnboardPanelOverlay, "TipSlimeLabel").GetComponent<Text>();
				Description.text = "What is the slime type?";
				break;
			case State.ColorSelect:
				correctButton = GameUtils.FindDeepChildren<CreateElementButton>(this.MainPanel.transform).Find(b =>
					b.gameObject.activeSelf && b.createColorData.colorName == currentLevelData.protoColorAnswer);
				Description.text = "What is this slime's color?";
				break;
			case State.ChildrenSelect:
				correctButton = GameUtils.FindDeepChildren<CreateElementButton>(MainPanel.transform).Find(b =>
					b.gameObject.activeSelf && b.createElementData.elementName == currentLevelData.decoAnswer);
				Description.text = "Match the decoration";
				break;
		}
		if (correctButton != null) {
			var clone = Instantiate(correctButton);
			clone.ShowTutorialBG = true;
			clone.transform.SetParent(Clones);
			clone.transform.position = correctButton.transform.position;
			clone.transform.localScale = correctButton.transform.localScale;
			SetWorldPosByRectTransformCenter(ArrowAnchor.transform,
				clone.GetComponent<RectTransform>());
		} else {
			Debug.LogError("Cant find correct button to clone.");
		}
		yield return new WaitForSeconds(SPLASH_SHOW_TIME);
		{
			var p = 0f;
			while (p < SPLASH_FADE_OUT_TIME) {
				Arrow.SetAlpha(p/SPLASH_FADE_OUT_TIME);
				yield return null;
				p += Time.deltaTime;
			}
		}
		Arrow.SetAlpha(1);
	}

	/// <summary>
	/// GetWorldCorners fills bottom-left, top-left, top-right and bottom-right, so corners 0 and 2
	/// are opposite and their midpoint is the center. For example, corners (0,0) and (100,40) give
	/// (50,20), and z is kept. The transform is also moved last among its siblings so it draws on
	/// top.
	/// </summary>
	private static void SetWorldPosByRectTransformCenter(Transform t, RectTransform rt)
	{
		var ar = new Vector3[4];
		rt.GetWorldCorners(ar);
		var tx = t.position;
		t.SetAsLastSibling();
		tx.x = (ar[0].x + ar[2].x) * 0.5f;
		tx.y = (ar[0].y + ar[2].y) * 0.5f;
		t.position = tx;
	}
		
	/// <summary>
	/// Builds the target slime from the level's answers: the base type, the base color, then up to
	/// two decorations with their colors and sounds, and finally all child objects. The base color
	/// is the named color, or the type's own color when the answer is "None". currentDecoIndex is
	/// raised before the second decoration so it fills the second slot.
	/// </summary>
	protected void PreviewAnswer() {
		previewPlayed = false;
		this.slimer.SetViewMode (Slimer.SlimeViewMode.FullScreen);
		this.slimer.ChangeSlime (currentLevelData.protoAnswer);
		Color protoColor;
		if (currentLevelData.protoColorAnswer != "None") {
			protoColor = CreateData.Instance.allProtoColors [currentLevelData.protoColorAnswer].mainColor;
		}
		else {
			protoColor = CreateData.Instance.allProtos [currentLevelData.protoAnswer].color;
		}
		this.slimer.ChangeSlimeColor (protoColor);
		if (currentLevelData.HasDecoOptions && currentLevelData.decoAnswer != "None") {
			SlimeData decoData = SlimeStorage.GetSlimeData (currentLevelData.decoAnswer);
			decoData.ApplyChildren (this.slimer, true);
			// This can only lower physics speed: min(s, s + 0.7*(d - s)). For example, s=1 and
			// d=0.5 give 0.65, while d=2 leaves the speed at 1.
			slimer.physicsSpeed = Mathf.Min (slimer.physicsSpeed, Mathf.Lerp (slimer.physicsSpeed, decoData.physicsSpeed, 0.7f));
			var element = CreateData.Instance.allDecos[currentLevelData.decoAnswer];
			if (element.childOverrideSound)
			{
				decoData.ApplyAudio(slimer);
			}
			if (slimer.CurDeco.childMaterials != null) {
				CreateColorData color = CreateData.Instance.allDecoColors [currentLevelData.decoColorAnswer];
				if (!color.defaultColor) {
					// Copies at most as many colors as the decoration has child materials, and
					// each material keeps its own alpha.
					for (var i = 0; i < color.colors.Count; i++) {
						if (slimer.CurDeco.childMaterials.Length <= i) break;
						Color col = color.colors [i];
						col.a = slimer.CurDeco.childMaterials [i].color.a;
						slimer.CurDeco.childMaterials [i].color = col;
					}
				} else if (element.childAutoColor) {
					ApplyAutoColor ();
				}
			}
		}

		if (currentLevelData.HasDecoOptions2 && currentLevelData.decoAnswer2 != "None") {
			slimer.currentDecoIndex++;
			SlimeData decoData = SlimeStorage.GetSlimeData (currentLevelData.decoAnswer2);
			decoData.ApplyChildren (this.slimer, false);
			slimer.physicsSpeed = Mathf.Min (slimer.physicsSpeed, Mathf.Lerp (slimer.physicsSpeed, decoData.physicsSpeed, 0.7f));
			var element = CreateData.Instance.allDecos[currentLevelData.decoAnswer2];
			if (element.childOverrideSound)
			{
				decoData.ApplyAudio(slimer);
			}
			if (slimer.CurDeco.childMaterials != null) {
				CreateColorData color = CreateData.Instance.allDecoColors [currentLevelData.decoColorAnswer2];
				if (!color.defaultColor) {
					for (var i = 0; i < color.colors.Count; i++) {
						if (slimer.CurDeco.childMaterials.Length <= i) break;
						Color col = color.colors [i];
						col.a = slimer.CurDeco.childMaterials [i].color.a;
						slimer.CurDeco.childMaterials [i].color = col;
					}
				} else if (element.childAutoColor) {
					ApplyAutoColor ();
				}
			}
		}
		slimer.CreateAllChildObjects ();
	}

	/// <summary>
	/// Only opens the confirmation panel; OnQuestCancelConfirm does the actual teardown.
	/// </summary>
	public void OnQuestCancel() {
		GameUtils.FindDeepChild (MainPanel, "QuestCancelPanel").SetActive (true);
	}

	public void OnQuestCancelConfirm() {
		// StartCoroutine runs QuestFinalizeCR up to its first yield straight away, so the
		// analytics event records the state before this SetState(Inactive).
		StartCoroutine (QuestFinalizeCR (true));
		SetState (State.Inactive);
	}

	/// <summary>
	/// Callback registered in Start. Returns false when no quest is running; otherwise starts the
	/// teardown and returns true.
	/// </summary>
	public bool OnQuestFinalize() {
		if (!IsActive) return false;

		StartCoroutine (QuestFinalizeCR (false));
		SetState (State.Inactive);
		return true;
	}

	/// <summary>
	/// With no base-type choice, the answer type is stirred in automatically over 1 second with
	/// skipStir, so no finger is needed. Otherwise only the buttons named in protoOptions stay
	/// active and the list is re-laid out.
	/// </summary>
	protected void ShowProtoSelection() {
		if (!currentLevelData.HasProtoOptions) {
			CreateElementData ce = CreateData.Instance.allProtos [currentLevelData.protoAnswer];
			fastStir = true;
			SetState (State.ProtoStir);
			StartCoroutine (CreateProtoWithAnimation (ce, 1f, true));
		}
		else {
			SetState (State.ProtoSelect);
			foreach (var proto in GameUtils.FindDeepChild (MainPanel, "QuestProtoPanel").GetComponentsInChildren<CreateElementButton> (true)) {
				proto.gameObject.SetActive (currentLevelData.protoOptions.Contains(proto.createElementData.elementName));
			}
			GameUtils.FindDeepChild (MainPanel, "ProtosScrollRect").GetComponent<QuestHorizontalList> ().FixList ();
			if (currentLevelData.isTutorial) {
				ShowOnboarding();
			}
		}

	}

	/// <summary>
	/// Levels without color options go straight to the decoration step. Otherwise only the listed
	/// colors stay active.
	/// </summary>
	protected void ShowProtoColorsSelection() {
		if (!currentLevelData.HasProtoColorOptions) {
			ShowDecoSelection ();
		} else {
			SetState (State.ColorSelect);
			foreach (var protocolor in GameUtils.FindDeepChild (MainPanel, "QuestColorPanel").GetComponentsInChildren<CreateElementButton> (true)) {
				protocolor.gameObject.SetActive (currentLevelData.protoColorOptions.Contains (protocolor.createColorData.colorName));
			}
			GameUtils.FindDeepChild (MainPanel, "ColorScrollRect").GetComponent<QuestHorizontalList> ().FixList ();
			if (currentLevelData.isTutorial) {
				ShowOnboarding();
			}
		}
	}

	/// <summary>
	/// The slot is chosen by currentDecoIndex: 0 reads decoOptions and any other value reads
	/// decoOptions2. An empty list goes straight to the summary. The title gains " #1" or " #2"
	/// only on levels with a second decoration.
	/// </summary>
	protected void ShowDecoSelection() {
		var options = slimer.currentDecoIndex == 0 ? currentLevelData.decoOptions : currentLevelData.decoOptions2;
		if (options.Count == 0) {
			ShowSummary ();
		} else {
			SetState (State.ChildrenSelect);
			string txt = "Choose Decoration";
			if (currentLevelData.HasDecoOptions2) {
				txt += " #" + (slimer.currentDecoIndex + 1);
			}
			GameUtils.FindDeepChild (MainPanel, "QuestChildrenText").GetComponent<Text> ().text = txt;
			foreach (var deco in GameUtils.FindDeepChild (MainPanel, "QuestChildrenPanel").GetComponentsInChildren<CreateElementButton> (true)) {
				deco.gameObject.SetActive (options.Contains (deco.createElementData.elementName));
			}
			GameUtils.FindDeepChild (MainPanel, "ChildrenScrollRect").GetComponent<QuestHorizontalList> ().FixList ();
			if (currentLevelData.isTutorial) {
				ShowOnboarding();
			}
		}
	}

	/// <summary>
	/// Records the chosen type and runs a stir of 10 × StirDurationFactor seconds that advances
	/// only while a finger touches the slime.
	/// </summary>
	public void OnQuestProto(CreateElementButton button) {
		
		CreateElementData ce = button.createElementData;
		this.userAnswers.protoAnswer = ce.elementName;
		fastStir = false;
		SetState (State.ProtoStir);
		StartCoroutine (CreateProtoWithAnimation (ce, 10*StirDurationFactor, false));
	}

	/// <summary>
	/// Swaps in the chosen slime, then moves this object from z=6.5 back to the origin in stages,
	/// overriding physics, refraction, tightness, bump scale and sound pitch along the way. The
	/// stir time is split into three equal parts, which advance only while a finger is down unless
	/// skipStir is set. The finally block restores every override, so a cancel that turns IsActive
	/// false still puts them back.
	/// </summary>
	private IEnumerator CreateProtoWithAnimation(CreateElementData ce, float duration, bool skipStir) {
		yield return null;
		slimer.ChangeSlime (ce.elementName);
		Color protoColor;
		// When the player will still pick a color, or the level has none, the type's own color is
		// used. Otherwise the level's fixed color is applied now.
		if (currentLevelData.HasProtoColorOptions || currentLevelData.protoColorAnswer == "None") {
			protoColor = ce.color;
		}
		else {
			protoColor = CreateData.Instance.allProtoColors [currentLevelData.protoColorAnswer].mainColor;
		}
		this.slimer.ChangeSlimeColor (protoColor);
		Material mat = GetComponent<MeshRenderer> ().material;

		var oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
		bool oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
		var oldPhysicsSpeed = slimer.physicsSpeed;
		var oldRefractionLevel = slimer.refractionLevel;
		var oldAudioSlimeMovePitch = slimer.audioSlimeMove.pitch;
		// The move sound starts at 80% pitch and returns to its original pitch over parts two and
		// three.
		var audioStartPitch = slimer.audioSlimeMove.pitch*.8f;
		var oldTightnessFactor = slimer.tightnessFactor;
		var oldVerticalNormal = mat.GetFloat ("_BumpScale");
		var oldPosition = Vector3.zero;
		
		try {
			StirSlider.Set (0f, false);
			StirExamplePanel.SetActive(true);

			// Preparation

			var startNormalValue = oldVerticalNormal * 0;
			mat.SetFloat ("_BumpScale", startNormalValue);
			slimer.audioSlimeMove.pitch = audioStartPitch;

			Vector3 startPos = oldPosition + new Vector3 (0f, 0f, 6.5f);

			var PART_DURATION = duration / 3;
			 
			slimer.relativeMovementConstraint = .06f;
			slimer.isFixedDuringSwipe = false;
			slimer.physicsSpeed = 1f;
			slimer.refractionLevel = 1.2f;
			slimer.tightnessFactor = 1f;

			// The fill point is three quarters of the way from the start to the rest position,
			// z=1.625. With skipStir it is the rest position itself.
			Vector3 partFill = skipStir ? oldPosition : Vector3.Lerp (startPos, oldPosition, 0.75f);
			if(IsActive) yield return null;
			if(IsActive) yield return null;
			// Fill the bowl

			var elapsed = 0f;

			slimer.audioPour.Play ();

			// Filling lasts 2 s, or 0.7 s when automatic. The square root front-loads the motion:
			// halfway through the time, the object has covered 0.71 of the distance.
			var preStirDuration = skipStir ? 0.7f : 2f;
			while (elapsed < preStirDuration) {
				if (!IsActive) break;
				elapsed += Time.deltaTime;
				// While GameUtils.isEditorLeftShift is true, each loop adds 5 seconds so the stage
				// ends within a frame.
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				transform.position = Vector3.Lerp (startPos, partFill, Mathf.Pow (elapsed / preStirDuration, 0.5f));
				yield return null;
			}
				
			InitStirPanel (!skipStir, "TextProto");

			// total collects stirred time across all three parts, and the slider shows
			// total/duration. For example, 5 s stirred out of 10 shows 0.5.
			float total = 0;
			// 1st Part: Using Slimer
			elapsed = 0f;
			while (elapsed < PART_DURATION) {
				if (!IsActive) break;
				// Time counts only while a finger is on the slime, unless skipStir is set. The
				// first counted frame hides the stir example.
				if (skipStir || slimer.IsFingerActive) {
					elapsed += Time.deltaTime;
					total += Time.deltaTime;
					StirExamplePanel.SetActive (false);
				}
			
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				StirSlider.Set (total / duration, true);
				yield return null;
			}


			// 2nd Part: Adding spoon & back to Original
			elapsed = 0f;
			while (elapsed < PART_DURATION) {
				if (!IsActive) break;
				if (skipStir || slimer.IsFingerActive) {
					elapsed += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				slimer.refractionLevel = Mathf.Lerp (1.2f, oldRefractionLevel, elapsed / PART_DURATION);
				transform.position = Vector3.Lerp (partFill, (oldPosition + partFill) / 2f, GameUtils.EaseSigmoid (elapsed / PART_DURATION, 10f, 0.5f));
				// Dividing by 2 brings the pitch back only halfway during part two. Part three
				// covers the rest, starting from 0.5.
				slimer.audioSlimeMove.pitch = Mathf.Lerp (audioStartPitch, oldAudioSlimeMovePitch, elapsed / PART_DURATION / 2);
				mat.SetFloat ("_BumpScale", Mathf.Lerp (startNormalValue, oldVerticalNormal * 0.7f, elapsed / PART_DURATION));
				StirSlider.Set (total / duration, true);
				yield return null;
			}
			// Snaps bump and refraction to their exact values at the end of part two, in case the
			// loop stopped early.
			mat.SetFloat ("_BumpScale", oldVerticalNormal);
			slimer.refractionLevel = oldRefractionLevel;

			// 3rd Part: Stirring
			elapsed = 0f;
			while (elapsed < PART_DURATION) {
				if (!IsActive) break;
				if (skipStir || slimer.IsFingerActive) {
					elapsed += Time.deltaTime;
					total += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				// Physics speed eases from 1 to the old speed, with 0.38 as the floor.
				slimer.physicsSpeed = Mathf.Lerp (1f, Mathf.Max (oldPhysicsSpeed, .38f), elapsed / PART_DURATION);
				slimer.audioSlimeMove.pitch = Mathf.Lerp (audioStartPitch, oldAudioSlimeMovePitch, 0.5f + elapsed / PART_DURATION / 2);
				slimer.tightnessFactor = Mathf.Lerp (1f, oldTightnessFactor, elapsed / PART_DURATION);
				mat.SetFloat ("_BumpScale", Mathf.Lerp (oldVerticalNormal * 0.7f, oldVerticalNormal, elapsed / PART_DURATION));
				transform.position = Vector3.Lerp (
					(oldPosition + partFill) / 2f,
					oldPosition,
					GameUtils.EaseSigmoid(elapsed / PART_DURATION, 10f, 0.5f));
				StirSlider.Set (total / duration, true);
				yield return null;
			}

			// Waits for the slider's easing to report that it has finished before the finally
			// block runs.
			while (IsActive && !StirSlider.Finish ()) {
				yield return null;
			}
		} finally {
			slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
			slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
			slimer.physicsSpeed = oldPhysicsSpeed;
			slimer.refractionLevel = oldRefractionLevel;
			slimer.tightnessFactor = oldTightnessFactor;
			slimer.audioSlimeMove.pitch = oldAudioSlimeMovePitch;
			transform.position = oldPosition;
			mat.SetFloat ("_BumpScale", oldVerticalNormal);
			InitStirPanel (false);
			slimer.DisableFingers ();
			// The color step starts only if the quest was not cancelled during the stir.
			if (IsActive) ShowProtoColorsSelection ();
		}
	}

	/// <summary>
	/// Records the color. Choosing "None" skips the stir and only pauses half a second before the
	/// decoration step.
	/// </summary>
	public void OnQuestColor(CreateElementButton button) {
		this.userAnswers.protoColorAnswer = button.createColorData.colorName;
		SetState (State.ColorStir);
		if (button.createColorData.colorName == "None") {
			StartCoroutine (CreateColorNoneCR());
		} else {
			StartCoroutine (CreateColorWithAnimation (button.createColorData.mainColor, 10*StirDurationFactor));
		}
	}

	private IEnumerator CreateColorNoneCR() {
		// Wait for 0.5f seconds
		var endTime = Time.time+0.5f;
		while (Time.time < endTime) {
			if (!IsActive) break;
			if (GameUtils.isEditorLeftShift)
				break;
			yield return null;
		}
		if (IsActive) ShowDecoSelection ();
	}

	/// <summary>
	/// Applies the new color once to capture the resulting pixels, then restores the old pixels so
	/// the change can be revealed later. A spot material is added as an extra renderer material,
	/// grows as the drop spreads, and is faded out and removed. Exactly one renderer material is
	/// expected; with more, the method logs a warning and exits, and the finally block still moves
	/// on to decorations.
	/// </summary>
	private IEnumerator CreateColorWithAnimation(Color newColor , float duration) {
		var oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
		var oldPhysicsSpeed = slimer.physicsSpeed;
		bool oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
		try {
			StirSlider.Set (0f, false);
			StirExamplePanel.SetActive(true);
			// Preparation
			Renderer rend = GetComponent<Renderer>();
			// Requires the renderer's main texture to be a Texture2D.
			Texture2D tx = (Texture2D)rend.material.mainTexture;
			Color[] pixelsBefore = tx.GetPixels ();
			slimer.ChangeSlimeColor (newColor);
			Color[] pixelsAfter = tx.GetPixels ();
			// ChangeSlimeColor rewrote this texture. Restoring pixelsBefore keeps the old look
			// until part one ends.
			tx.SetPixels (pixelsBefore);
			tx.Apply();
			if(IsActive) yield return null;
			if (rend.materials.Length > 1) {
				Debug.LogWarning("Expected material count is 1");
				yield break;
			}
			Material[] materials = new Material[rend.materials.Length + 1];
			for (int i = 0; i < rend.materials.Length; i++) {
				materials[i] = rend.materials[i];
			}
			this.slimer.relativeMovementConstraint = .06f;
			this.slimer.isFixedDuringSwipe = false;
			this.slimer.physicsSpeed = Mathf.Max (oldPhysicsSpeed, .38f);
			const float MAX_ALPHA = 0.6f;
			Material colormat = Instantiate(Resources.Load("Materials/Spot", typeof(Material))) as Material;
			var hsv = GameUtils.GetColorHSV (newColor);
			// Saturation is multiplied by 1.7 and value is remapped as (v-0.2)*2, so a value of
			// 0.7 becomes 1.0 and 0.2 becomes 0.
			colormat.color = Color.HSVToRGB(hsv[0], hsv[1]*1.7f, (hsv[2]-0.2f)*2f);
			colormat.SetFloat("_AlphaFactor", MAX_ALPHA);
			materials[materials.Length - 1] = colormat;
			rend.materials = materials;
			float PART_DURATION = duration / 2;
			var elapsed = 0f;

			// Potion falls down
			slimer.vecData[slimer.vi(slimer.xmid, slimer.ymid)].velocity += new Vector3(0, 0, 0.2f);
			slimer.audioDrip.transform.SetWorldPosVals (transform.position.x, transform.position.y);
			slimer.audioDrip.Play ();
			while (elapsed < 1f) {
				if (!IsActive) break;
				// The 0.04 exponent makes the scale drop from 20 toward 4 almost at once: at
				// elapsed 0.1, 0.1^0.04 ≈ 0.912 and the scale is about 5.4. An offset of
				// (1-scale)/2 keeps the texture centered, for example -1.5 at scale 4.
				var scale = Mathf.Lerp(20f, 4f, Mathf.Pow(elapsed / 1f, 0.04f));
				colormat.mainTextureScale = new Vector2(scale, scale);
				var offset = (1f-scale)*0.5f;
				colormat.mainTextureOffset = new Vector2(offset, offset);
				yield return null;
				elapsed += Time.deltaTime;
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
			}
			InitStirPanel (true, "TextColor");
			var total = 0f;
			// 1st Part: Using Slimer
			elapsed = 0f;
			// With no finger down, part one still crawls on at 5% speed. With a 10-second stir,
			// each part is 5 s and would take 100 s unattended.
			while (elapsed < PART_DURATION) {
				if (!IsActive) break;
				if (slimer.IsFingerActive) {
					total += Time.deltaTime;
					elapsed += Time.deltaTime;
					StirExamplePanel.SetActive (false);
				} else {
					total += Time.deltaTime*0.05f;
					elapsed += Time.deltaTime*0.05f;
				}
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				{
					var scale = Mathf.Lerp(4f, 0.6f, GameUtils.EaseSigmoid(elapsed / PART_DURATION, 3f, -1f));
					colormat.mainTextureScale = new Vector2(scale, scale);
					var offset = (1f-scale)*0.5f;
					colormat.mainTextureOffset = new Vector2(offset, offset);
					// The spot alpha rises from 0.6 to 0.95 over the last quarter of part one, for
					// example from 3.75 s to 5 s when a part is 5 s long.
					var d0 = Mathf.Clamp01((elapsed - PART_DURATION * 0.75f) /
						(PART_DURATION * 0.25f));
					colormat.SetFloat("_AlphaFactor",
						Mathf.Lerp(MAX_ALPHA, 0.95f, d0));
				}

				StirSlider.Set (total / duration, true);
				yield return null;
			}
				
			// Reveals the new color captured earlier, just as the spot starts fading out in part
			// two.
			tx.SetPixels (pixelsAfter);
			tx.Apply();

			// 2nd Part: Adding spoon & Transparent Texture
			elapsed = 0f;
			while (elapsed < PART_DURATION) {
				if (!IsActive) break;
				if (slimer.IsFingerActive) {
					total += Time.deltaTime;
					elapsed += Time.deltaTime;
				}
				if (GameUtils.isEditorLeftShift)
					elapsed += 5;
				colormat.SetFloat("_AlphaFactor", Mathf.Lerp(0.95f, 0f,
					GameUtils.EaseSigmoid(elapsed / PART_DURATION, 8f, 0.3f)));
				StirSlider.Set (total / duration, true);
				yield return null;
			}

			// Drops the last material slot, which is where the spot material was added.
			materials = new Material[rend.materials.Length-1];
			for (int i = 0; i < materials.Length; i++) {
				materials[i] = rend.materials[i];

			}
			rend.materials = materials;
			Destroy (colormat);
			while (IsActive && !StirSlider.Finish ()) {
				yield return null;
			}
		} finally {
			// Overrides are restored and the flow continues only while the quest is active.
			if (IsActive) {
				this.slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
				this.slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
				this.slimer.physicsSpeed = oldPhysicsSpeed;
				InitStirPanel (false);
				slimer.DisableFingers ();
				ShowDecoSelection ();
			}
		}
	}

	/// <summary>
	/// Removes the newest decoData entry, if there is one, and closes the color panel. In tutorials
	/// the onboarding panels are shown again.
	/// </summary>
	public void OnQuestChildrenColorClose() {
		if (slimer.decoData.Count > 0) {
			slimer.decoData.RemoveAt (slimer.decoData.Count - 1);
		}
		GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel").SetActive (false);
		if (currentLevelData.isTutorial) {
			this.QuestOnboardPanel.SetActive(true);
			this.QuestOnboardPanelOverlay.SetActive(true);
		}
	}

	/// <summary>
	/// Records the decoration for the current slot. "None", or a decoration without child
	/// materials, skips straight to OnQuestChildColorDone. Otherwise a temporary apply fills the
	/// color panel, where only the slot's listed colors are active. The first active color is the
	/// default, with the correct color's button as fallback.
	/// </summary>
	public void OnQuestChildren(CreateElementButton button) {
		CreateElementData ce = button.createElementData;
		GameObject panel = GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel");
		selectedDecoColor = null;
		if (slimer.currentDecoIndex == 0)
			this.userAnswers.decoAnswer = ce.elementName;
		else
			this.userAnswers.decoAnswer2 = ce.elementName;
		if (ce.elementName == "None") {
			OnQuestChildColorDone ();
			return;
		}
		SlimeData deco = SlimeStorage.GetSlimeData (ce.elementName);
		deco.ApplyChildrenTemp (this.slimer);
		if (this.slimer.CurDeco.childMaterials == null || this.slimer.CurDeco.childMaterials.Length == 0) {
			OnQuestChildColorDone ();
			return;
		}
		var preview = GameUtils.FindDeepChild (panel, "Preview");
		// The first button found, counting inactive ones, has its color data overwritten below
		// with the decoration's own material colors.
		CreateElementButton colorButtonPrefab = panel.GetComponentsInChildren<CreateElementButton> (true) [0];
		CreateElementButton defaultOption = null;
		CreateElementButton correctOption = null;
		var correctColorName = slimer.currentDecoIndex == 0 ? currentLevelData.decoColorAnswer : currentLevelData.decoColorAnswer2;
		var options = slimer.currentDecoIndex == 0 ? currentLevelData.decoColorOptions : currentLevelData.decoColorOptions2;
		foreach (var color in panel.GetComponentsInChildren<CreateElementButton> (true)) {
			if (color.createColorData.colorName == correctColorName) {
				correctOption = color;
			}
			if (options.Contains (color.createColorData.colorName)) {
				color.gameObject.SetActive (true);
				if (defaultOption == null)
					defaultOption = color;
			} else {
				color.gameObject.SetActive (false);
			}
		}
		if (defaultOption == null) {
			defaultOption = correctOption;
		}
		var hasColorOptions = slimer.currentDecoIndex == 0 ? currentLevelData.HasDecoColorOptions : currentLevelData.HasDecoColorOptions2;
		// Single-color decorations, and slots without color options, hide the color list and
		// record the level's correct color, so the color cannot count as wrong.
		var skipColorSelection = ce.childSingleColor || !hasColorOptions;
		GameUtils.FindDeepChild (panel, "ChildColorScollRect").SetActive(!skipColorSelection);
		GameUtils.FindDeepChild (panel, "TitleChoose").SetActive(!skipColorSelection);
		GameUtils.FindDeepChild (panel, "TitleNoChoose").SetActive(skipColorSelection);
		if (skipColorSelection) {
			if (slimer.currentDecoIndex == 0) {
				this.userAnswers.decoColorAnswer = this.currentLevelData.decoColorAnswer;
			} else {
				this.userAnswers.decoColorAnswer2 = this.currentLevelData.decoColorAnswer2;
			}
		}
		// Fills three preview slots, D0 to D2. Slots beyond the material count get a clear color
		// and no texture and are hidden, and auto-color decorations preview in white. Images start
		// at alpha 0 and ChangeChildColorGrad fades them toward the chosen colors.
		for (var i = 0; i < 3; i++) {
			var c = Color.clear;
			Texture t = null;
			if (this.slimer.CurDeco.childMaterials.Length > i) {
				var material = this.slimer.CurDeco.childMaterials [i];
				c = material.color;
				t = material.mainTexture;
				c.a = 1.0f;
				if (ce.childAutoColor) {
					c = Color.white;
				}
			}
			colorButtonPrefab.createColorData.colors[i] = c;
			c.a = 0;
			var imgs = GameUtils.FindDeepChildren(preview.transform, "D" + i);
			foreach (var img in imgs) {
				if (img.childCount > 0) {
					// Maps childScale from 1–6 onto 0.4–1, clamped. For example, childScale 3.5
					// gives 0.7.
					img.localScale = Vector3.one * Mathf.Lerp (0.4f, 1f, (slimer.CurDeco.childScale - 1f) / 5f);
				}
				var rawImg = img.GetComponent<RawImage> ();
				rawImg.texture = t;
				rawImg.color = c;
				rawImg.gameObject.SetActive (t != null);
			}
		}

		colorButtonPrefab.SetColorData (colorButtonPrefab.createColorData);
		panel.SetActive (true);
		this.QuestOnboardPanel.SetActive(false);
		this.QuestOnboardPanelOverlay.SetActive (false);
		OnChangeChildColor (defaultOption);
		GameUtils.FindDeepChild (MainPanel, "ChildColorScollRect").GetComponent<QuestHorizontalList> ().FixList ();
	}

	/// <summary>
	/// Turns on the Selector of this button only, among its siblings, records the color for the
	/// current slot and starts the preview blend.
	/// </summary>
	public void OnChangeChildColor(CreateElementButton colorButton) {
		GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel").GetComponent<AudioSource> ().Play ();

		foreach (Transform child in colorButton.transform.parent) {
			child.Find ("Selector").gameObject.SetActive (child.gameObject == colorButton.gameObject);
		}
		selectedDecoColor = colorButton.createColorData;
		if (slimer.currentDecoIndex == 0) {
			this.userAnswers.decoColorAnswer = colorButton.createColorData.colorName;
		} else {
			this.userAnswers.decoColorAnswer2 = colorButton.createColorData.colorName;
		}
		StartCoroutine (ChangeChildColorGrad ());
	}

	/// <summary>
	/// Each frame blends the current image color toward the chosen color with p = (elapsed/0.5)^2,
	/// so the change speeds up over time. The frame that passes 0.5 s has p ≥ 1 and lands exactly
	/// on the target.
	/// </summary>
	private IEnumerator ChangeChildColorGrad() {
		var CreateChildrenColorPanel = GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel");
		GameObject Preview = GameUtils.FindDeepChild (CreateChildrenColorPanel, "Preview");
		List<Transform>[] elemLists = new List<Transform>[3];
		for (int i = 0; i < 3; i++) {
			elemLists [i] = GameUtils.FindDeepChildren (Preview.transform, "D" + i);
		}
		var startTime = Time.time;
		const float duration = 0.5f;
		do {
			yield return null;
			var p = Mathf.Pow((Time.time-startTime)/duration, 2f);
			for (int i = 0; i < 3; i++) {
				foreach (var w in elemLists[i]) {
					w.GetComponent<RawImage>().color = Color.Lerp(w.GetComponent<RawImage>().color, selectedDecoColor.colors [i], p);
				}
			}
		} while (Time.time - startTime < duration) ;
	}

	/// <summary>
	/// Chosen non-default colors are written to up to three child materials, keeping each alpha.
	/// Auto-coloring applies only when the decoration supports it and the chosen color is the
	/// default. The drop animation then gets 300 × StirDurationFactor steps.
	/// </summary>
	public void OnQuestChildColorDone() {
		SetState (State.ChildrenStir);
		bool autoColor = false;
		var decoAnswer = slimer.currentDecoIndex == 0 ? userAnswers.decoAnswer : userAnswers.decoAnswer2;
		var decoColorAnswer = slimer.currentDecoIndex == 0 ? userAnswers.decoColorAnswer : userAnswers.decoColorAnswer2;
		if (decoAnswer != "None") {
			CreateColorData decoColor = CreateData.Instance.allDecoColors [decoColorAnswer];
			autoColor = CreateData.Instance.allDecos [decoAnswer].childAutoColor && decoColor.defaultColor;
			if (!decoColor.defaultColor && slimer.CurDeco.childMaterials != null) {
				for (var i = 0; i < 3; i++) {
					if (slimer.CurDeco.childMaterials.Length <= i) break;
					Color c = decoColor.colors [i];
					c.a = slimer.CurDeco.childMaterials [i].color.a;
					slimer.CurDeco.childMaterials [i].color = c;
				}
			}
		}
		// allDecos must hold an entry named "None", because this lookup also runs when the player
		// picked None.
		var ch = CreateData.Instance.allDecos[decoAnswer];
		StartCoroutine (CreateChildObjectsWithAnimation (ch.elementName, (int)(300f * StirDurationFactor), autoColor,
			ch.childOverrideSound));
	}

	/// <summary>
	/// Randomizes the slime sound pitches by a factor between 0.8 and 1.2, then advances
	/// slimer.CreateChildObjects one step per frame while a finger is on the slime. The first touch
	/// fast-forwards frames/40+1 steps. Each new child is pushed along z and may play a drip, at
	/// most once every 1.2 s. The slider shows children made over the total. The finally block
	/// restores the overrides and moves to the second slot or to the summary.
	/// </summary>
	private IEnumerator CreateChildObjectsWithAnimation(string childname, int frames, bool autoColor, bool overrideSound) {
		SetState (State.ChildrenStir);
		GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel").SetActive (false);
		if (childname != "None") {
			yield return null;
			var sdata = SlimeStorage.GetSlimeData (childname);
			if (autoColor) {
				sdata.ApplyChildrenTemp (this.slimer);
			}
			if (sdata.childCount > 0) {
				if (overrideSound) {
					sdata.ApplyAudio(slimer);
				}

				slimer.physicsSpeed = Mathf.Min (slimer.physicsSpeed, Mathf.Lerp (slimer.physicsSpeed, sdata.physicsSpeed, 0.7f));
			}
		}
		var pitchFactor = UnityEngine.Random.Range (0.8f, 1.2f);
		slimer.audioSlimeMove.pitch *= pitchFactor;
		slimer.audioSlimeStart.pitch *= pitchFactor;
		slimer.audioSlimeStop.pitch *= pitchFactor;
		var oldRelativeMovementConstraint = slimer.relativeMovementConstraint;
		var oldIsFixedDuringSwipe = slimer.isFixedDuringSwipe;
		var oldPhysicsSpeed = slimer.physicsSpeed;
		var oldFingerPressStrength = slimer.fingerPressStrength;
		try {
			StirSlider.Set (0f, false);
			InitStirPanel (true, "TextChildren");
			StirExamplePanel.SetActive(true);
			if (autoColor) {
				ApplyAutoColor ();
			}
			this.slimer.relativeMovementConstraint = .01f;
			this.slimer.fingerPressStrength = 0f;
			this.slimer.physicsSpeed = Mathf.Max (oldPhysicsSpeed, .38f);
			this.slimer.isFixedDuringSwipe = false;
			var iter = slimer.CreateChildObjects (frames);
			float lastAudioTime = 0f;
			var curChildCount = 0;
			while (true) {
				// With no decoration, or one with zero children, the loop ends at once and the
				// slider wait below is skipped.
				if (slimer.CurDeco == null || slimer.CurDeco.childCount == 0) {
					break;
				}
				while (!slimer.IsFingerActive) {
					if (GameUtils.isEditorLeftShift || !IsActive)
						break;
					var isFingerDown = false;
					foreach (var finger in LeanTouch.Fingers) {
						if (finger.Down && Slimer.IsTouchingSlime (finger)) {
							isFingerDown = true;
							break;
						}
					}
					if (isFingerDown) {
						// Fast-forward at the beginning
						for (int i = 0; i <= frames/40; ++i) {
							if (!IsActive) break;
							iter.MoveNext ();
						}
						break;
					}
					yield return null;
				}
				if (!iter.MoveNext ())
					break;
				StirExamplePanel.SetActive (false);
				if (slimer.CurChildren != null && slimer.CurChildren.Count > curChildCount) {
					var child = slimer.CurChildren [slimer.CurChildren.Count - 1];
					if (!slimer.audioDrip.isPlaying && Time.time - lastAudioTime > 1.2f) {
						var pos = child.go.transform.position;
						slimer.audioDrip.transform.SetWorldPosVals (pos.x, pos.y);

						slimer.audioDrip.pitch = UnityEngine.Random.Range (0.8f, 1.2f);
						slimer.audioDrip.Play ();
						lastAudioTime = Time.time;
					}
					slimer.vecData [child.v].velocity += new Vector3(0, 0, 0.2f);
					curChildCount = slimer.CurChildren.Count;
				}

				if (slimer.CurChildren == null || slimer.ChildObjectCount == 0) {
					StirSlider.Set (0f, false);
				} else {
					StirSlider.Set ((float)slimer.CurChildren.Count / (float)slimer.ChildObjectCount, true);
				}
				if (!GameUtils.isEditorLeftShift && IsActive)
					yield return null;
			}

			if (!(slimer.CurDeco == null || slimer.CurDeco.childCount == 0)) {
				while (IsActive && !StirSlider.Finish ()) {
					yield return null;
				}
			}
		} finally {
			slimer.relativeMovementConstraint = oldRelativeMovementConstraint;
			slimer.isFixedDuringSwipe = oldIsFixedDuringSwipe;
			slimer.physicsSpeed = oldPhysicsSpeed;
			slimer.fingerPressStrength = oldFingerPressStrength;
			InitStirPanel (false);
			slimer.DisableFingers ();
			if (IsActive) {
				// Only the first slot, index 0, leads to a second decoration step, and only if a
				// decoration was applied. Every other case ends at the summary.
				if (slimer.CurDeco != null && slimer.currentDecoIndex < 1) {
					slimer.currentDecoIndex++;
					ShowDecoSelection ();
				} else {
					ShowSummary ();
				}
			}
		}
	}

	/// <summary>
	/// Shifts each child hue so the first child's hue lands on the slime's hue while the others
	/// keep their offsets. For example, child hues 0.2 and 0.3 with slime hue 0.6 become 0.6 and
	/// 0.7. Saturation and value gain slime×2−1, clamped to 0–1: a slime value of 0.5 leaves them
	/// unchanged, 1 adds 1 and 0 subtracts 1.
	/// </summary>
	private void ApplyAutoColor() {
		float firstH = 0f;
		var gColorHSV = GameUtils.GetColorHSV (slimer.textureOverrideColor);
		// 0-1
		Debug.Log (">>>>>>> new H: " + gColorHSV [0] + ", S: " + gColorHSV [1] + ", V: " + gColorHSV [2]);
		for (var i = 0; i < slimer.CurDeco.childMaterials.Length; i++) {
			var cMat = slimer.CurDeco.childMaterials [i];
			float[] currColorHSV = GameUtils.GetColorHSV (cMat.color);

			if (i == 0) {
				firstH = currColorHSV [0];
			}
			Debug.Log (">>>>>>> child H before: " + currColorHSV [0] + ", S: " + currColorHSV [1] + ", V: " + currColorHSV [2]);

			currColorHSV [0] = (currColorHSV [0] - firstH + gColorHSV [0]) % 1f;

			// overlay:  > 0.5 brighter, < 0.5 darker
			currColorHSV [1] = Mathf.Clamp01(currColorHSV [1]+gColorHSV [1]*2-1);
			currColorHSV [2] = Mathf.Clamp01(currColorHSV [2]+gColorHSV [2]*2-1);

			Debug.Log (">>>>>>> child H after : " + currColorHSV [0] + ", S: " + currColorHSV [1] + ", V: " + currColorHSV [2]);

			var newColor = Color.HSVToRGB (currColorHSV [0], currColorHSV [1], currColorHSV [2]);
			newColor.a = cMat.color.a;
			cMat.color = newColor;
		}
	}

	/// <summary>
	/// Scores the answers, sends the analytics event and shows the whole slime full screen. The
	/// summary is given the 1-based level number before a pass increments the index. A pass then
	/// promotes the level and saves the slime.
	/// </summary>
	protected void ShowSummary() {
		CheckResults ();

		// give analytics report
		var resBreakdown = this.results.protoAnswer + "-" + this.results.protoColorAnswer + 
			"-" + this.results.decoAnswer + "-" + this.results.decoColorAnswer + 
			"-" + this.results.decoAnswer2 + "-" + this.results.decoColorAnswer2;
		string eventName = "QuestLevelDone";
		// fill analytics event parameters
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("levelIndex", currentLevelIndex.ToString());
		parameters.Add("levelName", currentLevelData.levelName);
		parameters.Add("result", this.results.levelName);
		parameters.Add("breakdown", resBreakdown);
		parameters.Add("time", levelTimer);
		parameters.Add("previewPlayed", previewPlayed);
		parameters.Add("StirDurationFactor", StirDurationFactor);
		parameters.Add("energy", Economics.Instance.Energy);
		Slimer.AnalyticsEvent(eventName, parameters);

		slimer.SetViewMode (Slimer.SlimeViewMode.FullScreen);
		slimer.CreateAllChildObjects ();
		slimer.Bowl.SetActive (false);
		SetState (State.Summary);
		GameUtils.FindDeepChild (MainPanel, "QuestSummaryPanel").GetComponent<QuestSummaryPanel> ().ShowResults (results, levelSlimeIcon, currentLevelIndex+1, currentLevelData.levelName);
		if (this.results.levelName == RIGHT) {
			PromoteLevelAndUnlockRewards ();
			SaveQuestSlime ();
		}
	}

	/// <summary>
	/// Tags the current slime with the level's uuid and name. An existing deletable copy is removed
	/// and replaced; a non-deletable copy is kept and nothing new is saved. The file prefix is the
	/// level index in five digits, so 3 becomes "00003_".
	/// </summary>
	protected void SaveQuestSlime () {
		this.slimer.slimeUUID = currentLevelData.uuid;
		this.slimer.displayLabel = currentLevelData.levelName;
		bool exists = this.slimer.SlimeUuidExists (this.slimer.slimeUUID);
		if (exists) {
			SlimeUIElement elem = this.slimer.GetSlimeUIFromUuid (this.slimer.slimeUUID);
			if (elem.IsDeleteable) {
				this.slimer.DeleteSlime (elem);
				exists = false;
			}
		}
		if (!exists) {
			var prefix = currentLevelIndex.ToString ("D5") + "_";
			this.slimer.InitSlimeAndSave (false, true, true, prefix);
		}
	}

	/// <summary>
	/// Unlocks the answer type or decoration according to rewardType, and sets rewardAfterSummary
	/// only if QuestUnlock reports a new unlock. Credits are always awarded, and the index is
	/// incremented, wrapping to 0 past the end, before it is saved.
	/// </summary>
	protected void PromoteLevelAndUnlockRewards() {
		CreateElementData unlockedElement = null;
		rewardAfterSummary = false;
		switch (currentLevelData.rewardType) {
			case ChallengeData.RewardType.Proto:
				unlockedElement = CreateData.Instance.allProtos[currentLevelData.protoAnswer];
				break;
			case ChallengeData.RewardType.Deco:
				unlockedElement = CreateData.Instance.allDecos[currentLevelData.decoAnswer];
				break;
		}
		if (unlockedElement != null && unlockedElement.QuestUnlock()) {
			GameUtils.FindDeepChild (MainPanel, "RewardButtonIcon").GetComponent<CreateElementButton> ().SetElementData (unlockedElement, null);
			rewardAfterSummary = true;
		}

		Economics.Instance.QuestCreditAward ();
		currentLevelIndex++;
		if (currentLevelIndex >= QuestData.Instance.levels.Count) {
			currentLevelIndex = 0;
		} 
		PlayerPrefs.SetInt (CURRENT_LEVEL_KEY, currentLevelIndex);
		PlayerPrefs.Save ();
	}

	/// <summary>
	/// Each of the six answer fields is RIGHT or WRONG when the level offers that choice, and
	/// NOT_APPLICABLE otherwise; any WRONG fails the level. A decoration color is checked only when
	/// both the level and the player used a real decoration. For example, picking None where the
	/// answer is a decoration fails decoAnswer but leaves its color NOT_APPLICABLE.
	/// </summary>
	protected void CheckResults() {
		bool passForLevel = true;
		results = new ChallengeData ();
		if (currentLevelData.HasProtoOptions) {
			if (currentLevelData.protoAnswer == userAnswers.protoAnswer) {
				results.protoAnswer = RIGHT;
			} else {
				results.protoAnswer = WRONG;
				passForLevel = false;
			}
		}
		else {
			results.protoAnswer = NOT_APPLICABLE;
		}
		if (currentLevelData.HasProtoColorOptions) {
			if (currentLevelData.protoColorAnswer == userAnswers.protoColorAnswer) {
				results.protoColorAnswer = RIGHT;
			} else {
				results.protoColorAnswer = WRONG;
				passForLevel = false;
			}
		} else {
			results.protoColorAnswer = NOT_APPLICABLE;
		}
		if (currentLevelData.HasDecoOptions) {
			if (currentLevelData.decoAnswer == userAnswers.decoAnswer) {
				results.decoAnswer = RIGHT;
			} else {
				results.decoAnswer = WRONG;
				passForLevel = false;
			}
		}
		else {
			results.decoAnswer = NOT_APPLICABLE;
		}
		if (currentLevelData.HasDecoColorOptions && userAnswers.decoAnswer != "None" && currentLevelData.decoAnswer != "None") {
			if (currentLevelData.decoColorAnswer == userAnswers.decoColorAnswer) {
				results.decoColorAnswer = RIGHT;
			} else {
				results.decoColorAnswer = WRONG;
				passForLevel = false;
			}
		} else {
			results.decoColorAnswer = NOT_APPLICABLE;
		}
		if (currentLevelData.HasDecoOptions2) {
			if (currentLevelData.decoAnswer2 == userAnswers.decoAnswer2) {
				results.decoAnswer2 = RIGHT;
			} else {
				results.decoAnswer2 = WRONG;
				passForLevel = false;
			}
		}
		else {
			results.decoAnswer2 = NOT_APPLICABLE;
		}
		if (currentLevelData.HasDecoColorOptions2 && userAnswers.decoAnswer2 != "None" && currentLevelData.decoAnswer2 != "None") {
			if (currentLevelData.decoColorAnswer2 == userAnswers.decoColorAnswer2) {
				results.decoColorAnswer2 = RIGHT;
			} else {
				results.decoColorAnswer2 = WRONG;
				passForLevel = false;
			}
		} else {
			results.decoColorAnswer2 = NOT_APPLICABLE;
		}
		results.levelName = passForLevel ? RIGHT : WRONG;
	}

	/// <summary>
	/// Logs the answers given so far and blocks input on the panel. In the fun state it also hides
	/// the slime graphics and waits three frames, then deactivates the quest, hides the bowl and
	/// reverts the Slimer.
	/// </summary>
	private IEnumerator QuestFinalizeCR(bool shouldRevertState) {
		string eventName = "QuestCancel";
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters.Add("levelIndex", currentLevelIndex.ToString());
		parameters.Add("levelName", currentLevelData.levelName);
		parameters.Add("state", state.ToString());
		parameters.Add("proto", userAnswers.protoAnswer);
		parameters.Add("protoColor", userAnswers.protoColorAnswer);
		parameters.Add("deco", userAnswers.decoAnswer);
		parameters.Add("decoColor", userAnswers.decoColorAnswer);
		parameters.Add("deco2", userAnswers.decoAnswer2);
		parameters.Add("decoColor2", userAnswers.decoColorAnswer2);
		parameters.Add("time", levelTimer);
		parameters.Add("previewPlayed", previewPlayed);
		Slimer.AnalyticsEvent(eventName, parameters);

		this.transform.position = Vector3.zero;
		MainPanel.GetComponent<CanvasGroup> ().interactable = false;
		if (this.slimer.GetAppState () == AppState.Fun) {
			this.slimer.DisableSlimeGraphics ();
			yield return null;
			yield return null;
			yield return null;
		} 
		SetState (State.Inactive);
		slimer.Bowl.SetActive (false);
		slimer.RevertToPreviousState ();
	}

	/// <summary>
	/// Both timers advance every frame, whatever the state.
	/// </summary>
	public void Update() {
		timer += Time.deltaTime;
		levelTimer += Time.deltaTime;

		switch (state) {
			case State.ProtoSelect:
			case State.ColorSelect:
			case State.ChildrenSelect:
				// for testing only, immediately bypass any answer selection
				if (GameUtils.isEditorLeftControl) {
					// Editor shortcut: the level data itself becomes the answers, so the summary
					// always passes.
					userAnswers = currentLevelData;
					PreviewAnswer ();
					ShowSummary ();
				}
				break;

            case State.NoEnergy:
                UpdateNoEnergy();
                break;

			case State.Preview:
			case State.Complete:
				UpdateSplashAnim ();
				if (slimer.IsFingerActive) {
					previewPlayed = true;
				}
				break;
		}

		UpdateMusicPanel ();
	}

    /// <summary>
    /// Closes the panel as soon as a quest is affordable again; until then it refreshes the
    /// countdown text.
    /// </summary>
    private void UpdateNoEnergy()
    {
        if(Economics.Instance.IsEnergyForQuestAvailable()) {
            NoEnergyPanelClose();
            return;
        }

        GameUtils.DeepChild<Text>(QuestNoEnergyPanel, "EnergyTimer").text = Economics.Instance.GetEnergyTimerValue();
    }

    /// <summary>
    /// The splash stays opaque for 3 s and then fades over 0.6 s; at timer 3.3 the alpha is 0.5.
    /// After the fade the play button appears and the timer resets.
    /// </summary>
    protected void UpdateSplashAnim() {
		if (this.inSplash) {
			if (GameUtils.isEditorLeftShift)
				timer = SPLASH_SHOW_TIME + 3;
			if (timer >= SPLASH_SHOW_TIME) {
				float t = timer-SPLASH_SHOW_TIME;
				this.QuestSplash.alpha = Mathf.Lerp (1f, 0f, 
					t / SPLASH_FADE_OUT_TIME);
				if (t > SPLASH_FADE_OUT_TIME) {
					PlayButtonPanel.SetTrigger ("Appear");
					this.QuestSplash.gameObject.SetActive (false);
					this.inSplash = false;
					timer = 0f;
				}
			}
		}
	}

	/// <summary>
	/// Jumps straight to the start of the fade, which still plays in full.
	/// </summary>
	public void SkipSplash() {
		if (this.inSplash && this.timer < SPLASH_SHOW_TIME) {
			this.timer = SPLASH_SHOW_TIME;
		}
	}

	/// <summary>
	/// The timer resets only when the state actually changes. Every panel's visibility, the info
	/// bar, the tip controls and the music follow from the new state.
	/// </summary>
	protected void SetState(State state) {
		if (state != this.state) {
			timer = 0;
		}
		this.state = state;
		MainPanel.SetActive (state != State.Inactive);
		if (state == State.Inactive) {
			GameUtils.FindDeepChild(MainPanel, "QuestChildrenColorPanel").SetActive(false);
			GameUtils.FindDeepChild(MainPanel, "QuestCancelPanel").SetActive(false);
			GameUtils.FindDeepChild(MainPanel, "StirSlimePanel").SetActive(false);
		}
		// The preview panel stays visible under NoEnergy, so the energy panel opens on top of it.
		GameUtils.FindDeepChild (MainPanel, "ChallengePreviewPanel").SetActive (state == State.Preview || state == State.NoEnergy);
		GameUtils.FindDeepChild (MainPanel, "QuestProtoPanel").SetActive (state == State.ProtoSelect);
		GameUtils.FindDeepChild (MainPanel, "QuestColorPanel").SetActive (state == State.ColorSelect);
		GameUtils.FindDeepChild (MainPanel, "QuestChildrenPanel").SetActive (state == State.ChildrenSelect);
		if (state != State.ChildrenSelect) {
			GameUtils.FindDeepChild (MainPanel, "QuestChildrenColorPanel").SetActive(false);
		}
		GameUtils.FindDeepChild (MainPanel, "QuestSummaryPanel").SetActive (state == State.Summary);
		GameUtils.FindDeepChild (MainPanel, "QuestCompletePanel").gameObject.SetActive(state == State.Complete);
		GameUtils.FindDeepChild (MainPanel, "QuestRewardPanel").SetActive(state == State.Reward);
		// Preview and Summary share one info-bar setup and the other active states share another.
		// Inactive leaves the bar as it is.
		switch (state) {
			case State.Preview:
			case State.Summary:
				Economics.Instance.InfoPanelShow(true, true, false);
				break;

			case State.Inactive:
				break;

			default:
                Economics.Instance.InfoPanelShow(false, true, true);
				break;
		}
		// The tip button shows in the select states, and in ProtoStir only during an automatic
		// stir. Every other state hides the tip, the onboarding panels and the arrow.
		switch (state) {
			case State.ProtoStir:
				QuestTipButtonPanel.SetActive(fastStir);
				break;
			case State.ProtoSelect:
			case State.ColorSelect:
			case State.ChildrenSelect:
				QuestTipButtonPanel.SetActive(true);
				break;
				
			default:
				GameUtils.FindDeepChild (MainPanel, "QuestTipPanel").SetActive (false);
				QuestTipButtonPanel.SetActive(false);
				QuestOnboardPanel.SetActive (false);
				QuestOnboardPanelOverlay.SetActive (false);
				GameUtils.FindDeepChild (QuestTipButtonPanel, "ArrowAnchor").SetActive (false);
				break;
		}
		// Passes false, so entering Complete delays the music by 4.2 s.
		SetMusic (false);

		UpdateMusicPanel ();
	}

	/// <summary>
	/// Chooses the music group for the state. An empty group is used when music is off or in
	/// Summary, Reward and Inactive. Complete waits 4.2 s unless skipDelay is set by the toggle.
	/// The music switch accepts taps except in Summary, Reward, Inactive, Preview and NoEnergy.
	/// </summary>
	protected void SetMusic(bool skipDelay) {
		if (MusicManager.Instance == null) return;
		bool musicPanelInteractable = true;
		bool isMusicOn = PlayerPrefs.GetInt (QUEST_MUSIC_KEY, 1) == 1;
		float resumeDelay = 0f;
		string newGroup = string.Empty;
		switch (state) {
			case State.Summary:
			case State.Reward:
			case State.Inactive:
				musicPanelInteractable = false;
				break;

            case State.NoEnergy:
            case State.Preview:
                if (isMusicOn) {
                    newGroup = "quest-game";
                }
                musicPanelInteractable = false;
                break;

            case State.Complete:
				if (isMusicOn) {
					resumeDelay = skipDelay ? 0f : 4.2f;
					newGroup = "quest-game";
				}
				break;

			default:
				if (isMusicOn) {
					newGroup = "quest-game";
				}
				break;
		}
		MusicManager.Instance.FadeTo (newGroup, resumeDelay, 0.5f);
		QuestMusicPanel.interactable = musicPanelInteractable;
		QuestMusicPanel.blocksRaycasts = musicPanelInteractable;
	}

	protected void SetMusicSwitch() {
		var isMusicOn = PlayerPrefs.GetInt (QUEST_MUSIC_KEY, 1);
		MusicOffButton.SetActive (isMusicOn != 1);
		MusicOnButton.SetActive (isMusicOn == 1);
	}

	public void ToggleMusic(bool musicOn) {
		PlayerPrefs.SetInt (QUEST_MUSIC_KEY, musicOn ? 1 : 0);
		SetMusicSwitch ();
		SetMusic (true);
	}

	/// <summary>
	/// Runs every frame from Update. Hidden states set the alpha to 0 at once; other states fade it
	/// in by 0.1 a frame, about ten frames in all.
	/// </summary>
	public void UpdateMusicPanel() {
		switch (state) {
		case State.Summary:
		case State.Reward:
        case State.NoEnergy:
        case State.Inactive:
		case State.Preview:
			QuestMusicPanel.alpha = 0;
			break;

		default:
			if (QuestMusicPanel.alpha < 0.99f) {
				QuestMusicPanel.alpha += 0.1f;
			}
			break;
		}
	}

	/// <summary>
	/// Shows only the title child whose name matches. The default empty name hides every title.
	/// </summary>
	private void InitStirPanel(bool isActive, string titleObjName = "") {
		GameObject panel = GameUtils.FindDeepChild (MainPanel, "StirSlimePanel");
		panel.SetActive (isActive);
		Transform StirTitles = GameUtils.FindDeepChild (panel.transform, "Titles");
		foreach (Transform child in StirTitles) {
			child.gameObject.SetActive (child.name == titleObjName);
		}
	}

	/// <summary>
	/// Clones the template once per entry into the same parent and then destroys the template, so
	/// only real entries remain in the list.
	/// </summary>
	protected void PopulateProtoButtons() {
		List<CreateElementData> protos = CreateData.Instance.protos;
		var baseButton = GameUtils.FindDeepChild (MainPanel, "QuestProtoButtonBase");
		foreach (CreateElementData proto in protos) {
			GameObject o = GameObject.Instantiate (baseButton, baseButton.transform.parent);
			o.GetComponent<CreateElementButton> ().SetElementData (proto, "QuestProtoButton");
		}

		Destroy (baseButton);
	}

	/// <summary>
	/// Color buttons have their tutorial background switched off; InitOnboardCR turns it on only on
	/// its clones.
	/// </summary>
	protected void PopulateProtoColorButtons() {
		List<CreateColorData> protoColors = CreateData.Instance.protoColors;
		var baseButton = GameUtils.FindDeepChild (MainPanel, "QuestProtoColorButtonBase");
		foreach (CreateColorData color in protoColors) {
			GameObject o = GameObject.Instantiate (baseButton, baseButton.transform.parent);
			o.GetComponent<CreateElementButton> ().SetColorData (color, "QuestProtoColorButton");
			o.GetComponent<CreateElementButton>().ShowTutorialBG = false;
		}

		Destroy (baseButton);
	}

	protected void PopulateDecoButtons() {
		List<CreateElementData> decos = CreateData.Instance.decos;
		var baseButton = GameUtils.FindDeepChild (MainPanel, "QuestDecoButtonBase");
		foreach (CreateElementData deco in decos) {
			GameObject o = GameObject.Instantiate (baseButton, baseButton.transform.parent);
			o.GetComponent<CreateElementButton> ().SetElementData (deco, "QuestDecoButton");
			o.GetComponent<CreateElementButton>().ShowTutorialBG = false;
		}

		Destroy (baseButton);
	}

	protected void PopulateDecoColorButtons() {
		List<CreateColorData> decoColors = CreateData.Instance.decoColors;
		var baseButton = GameUtils.FindDeepChild (MainPanel, "QuestDecoColorButtonBase");
		foreach (CreateColorData color in decoColors) {
			GameObject o = GameObject.Instantiate (baseButton, baseButton.transform.parent);
			o.GetComponent<CreateElementButton> ().SetColorData (color, "QuestDecoColorButton");
		}

		Destroy (baseButton);
	}

	/// <summary>
	/// For each child of PreviewDecos, nests a same-named copy stretched over it, without Shadow or
	/// Outline. A name lookup therefore matches both the original and the copy, which is why
	/// OnQuestChildren scales only the images that have a child.
	/// </summary>
	protected void DuplicateDecoPreviews() {
		var baseParent = GameUtils.FindDeepChild (MainPanel, "PreviewDecos");
		foreach (Transform previewDeco in baseParent.transform) {
			var o = GameObject.Instantiate (previewDeco.gameObject);
			o.name = previewDeco.name;
			var rectTransform = o.GetComponent<RectTransform> ();
			rectTransform.SetParent (previewDeco, false);
			rectTransform.localRotation = Quaternion.identity;
			rectTransform.localScale = Vector3.one;
			rectTransform.anchorMax = Vector2.one;
			rectTransform.anchorMin = Vector2.zero;
			rectTransform.offsetMin = Vector2.zero;
			rectTransform.offsetMax = Vector2.zero;
			Destroy(o.GetComponent<Shadow>());
			Destroy(o.GetComponent<Outline>());
		}
	}
}
