/*
 * Builds the whole play scene in code, in one fixed sequence. Build first creates the Slime object
 * and its three scripts, then the audio and music managers, Economics and AdManager, then the
 * Canvas and each panel under it. Make creates every UI object with a RectTransform under a
 * parent, and Btn, Txt, ElementTemplate and the other helpers add components and persistent
 * onClick listeners on top of it. The static audioManager is set early in Build and read by every
 * button helper. Later builders find earlier objects by name, and many panels are switched off
 * right after being filled, so they start inactive.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

/// <summary>
/// The scene, built in code as the Unity scene would hold it: every object and component the
/// scripts look up (shared/SCENE.md), blank placeholder art, and each button's persistent onClick
/// set to the handler the scripts offer for it. No scene file is written.
/// </summary>
public static class Scene
{
	/// <summary>
	/// Screen size of the stand-in display. The Canvas covers it with its centre at the screen's
	/// centre, so world positions of UI objects are screen pixels; anchoredPosition is the offset
	/// from the parent's centre.
	/// </summary>
	public const float ScreenWidth = 1080f;
	/// <summary>
	/// Commands.SlimePoint halves both constants, so a touch lands at (540, 960), which is the
	/// Canvas centre.
	/// </summary>
	public const float ScreenHeight = 1920f;

	/// <summary>
	/// Both fields are assigned in Build. Canvas is the parent that every panel builder passes to
	/// Make, so it must be set before BuildMainUI runs.
	/// </summary>
	public static GameObject Slime;
	public static GameObject Canvas;

	/// <summary>
	/// Btn, ElementTemplate and PurchasePanel add this as the first persistent onClick target, so
	/// it must be assigned before the first UI builder runs.
	/// </summary>
	static AudioManager audioManager;

	/// <summary>Loads the scene through the engine: builds it, then wakes every active object.</summary>
	public static void Load()
	{
		// Build is passed to the engine rather than called here, so the engine runs it. Objects
		// left inactive when Build returns are not woken, which is why CoinCollector relies on
		// MustInit.
		Engine.LoadScene(Build);
	}

	/// <summary>
	/// Objects are created in the order below. Commands.FindActive returns the first active match
	/// in creation order, so where names repeat (ProtoText, ChildrenText, EnergyTimer, Label,
	/// ArrowAnchor), the object made by the earlier builder wins.
	/// </summary>
	public static void Build()
	{
		// The slime comes first, so that Slimer wakes before Economics and AdManager.
		Slime = new GameObject("Slime");
		// Slimer, QuestManager and SlimeCreator share the one Slime object. The builders below
		// receive these references to use as onClick targets.
		Slimer slimer = Slime.AddComponent<Slimer>();
		QuestManager quest = Slime.AddComponent<QuestManager>();
		SlimeCreator creator = Slime.AddComponent<SlimeCreator>();
		Slime.AddComponent<MeshRenderer>();
		// The Bowl is a separate root object, not a child of Slime, and it has a plain Transform
		// because it is not made through Make.
		slimer.Bowl = new GameObject("Bowl", typeof(MeshRenderer));

		// Managers (not UI).
		audioManager = new GameObject("AudioManager").AddComponent<AudioManager>();
		audioManager.clips = new List<ManagedAudioClip>();
		// These names label the short clips that buttons reach through PlayBtnClick and
		// PlayElementSelect.
		foreach (string clip in new string[] { "BtnClick", "ElemSelect", "Reward", "Complete", "GetEnergy", "BuyDIYElement" })
		{
			ManagedAudioClip managed = new ManagedAudioClip();
			managed.name = clip;
			// A 0.2-second clip gives Clip 8820 samples at 44100 Hz.
			managed.clip = Clip(clip, 0.2f);
			audioManager.clips.Add(managed);
		}

		MusicManager music = new GameObject("MusicManager").AddComponent<MusicManager>();
		Track track = new Track();
		track.id = "quest-game";
		// A 60-second clip gives 2,646,000 samples, the only long clip in the scene.
		track.clip = Clip("quest-game", 60f);
		music.tracks = new List<Track>();
		music.tracks.Add(track);

		new GameObject("Economics").AddComponent<Economics>();
		new GameObject("AdManager").AddComponent<AdManager>();

		// The UI.
		Canvas = new GameObject("Canvas", typeof(RectTransform), typeof(UnityEngine.Canvas));
		RectTransform canvasRect = (RectTransform)Canvas.transform;
		canvasRect.sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
		// The Canvas is 1080 by 1920 and its centre is placed at (540, 960). World positions of
		// its children therefore match screen pixels.
		canvasRect.position = new Vector3(ScreenWidth / 2, ScreenHeight / 2, 0);

		// BuildCoinCollector must come after BuildQuestPanel and BuildInfoPanel, because it looks
		// up SummaryIcon and CreditText by name.
		BuildMainUI(slimer, quest);
		BuildQuestPanel(quest);
		BuildCreatePanel(creator);
		BuildCreateDialogs(creator);
		BuildInfoPanel(quest);
		BuildCoinCollector();
		BuildDebugPanel();
		BuildIAPTestPanel();
	}

	// ---------------------------------------------------------------------------------------------
	// Main menu and the Slimer's overlays

	static void BuildMainUI(Slimer slimer, QuestManager quest)
	{
		GameObject menu = Make("MainMenu", Canvas);
		Btn("Create", menu, slimer, "OnCreateStart");
		Btn("Quest", menu, quest, "OnPlayFromFunArea");

		// These three overlays are built and then deactivated. Commands.Print stops at any object
		// whose activeSelf is false, so the screen command lists none of them at start.
		GameObject busy = Make("BusyPanel", Canvas, typeof(Image));
		busy.SetActive(false);

		GameObject notification = Make("NotificationPanel", Canvas, typeof(Image));
		Txt("NotificationText", notification);
		notification.SetActive(false);

		GameObject onboard = Make("OnboardPanel", Canvas);
		Txt("OnboardText", onboard, "Touch the slime");
		onboard.SetActive(false);
	}

	// ---------------------------------------------------------------------------------------------
	// Canvas/QuestPanel (QuestManager)

	static void BuildQuestPanel(QuestManager quest)
	{
		GameObject panel = Make("QuestPanel", Canvas, typeof(CanvasGroup));
		Stretch(panel);

		GameObject splash = Make("QuestSplash", panel, typeof(CanvasGroup), typeof(Image));
		Stretch(splash);
		// SkipSplash sits inside QuestSplash, so it can be tapped only while the splash is active.
		Btn("SkipSplash", splash, quest, "SkipSplash");
		splash.SetActive(false);

		StirPanels(panel);

		// Preview: level title, the Play button (Go, energy cost).
		GameObject preview = Make("ChallengePreviewPanel", panel);
		GameObject title = Make("PreviewTitle", preview, typeof(Animator));
		Txt("LevelPreviewNumber", title);
		Txt("LevelPreviewName", title);
		GameObject playPanel = Make("PlayButtonPanel", preview, typeof(Animator));
		// Btn returns the Button, so .gameObject is needed to nest GoText and EnergyCost inside
		// the Play button.
		GameObject play = Btn("PlayButton", playPanel, quest, "OnPreviewPlay").gameObject;
		Txt("GoText", play, "Go");
		GameObject cost = Make("EnergyCost", play, typeof(Image));
		Txt("EnergyCostText", cost);

		GameObject noEnergy = Make("QuestNoEnergyPanel", panel, typeof(Image));
		Txt("NoEnergyText", noEnergy, "Out of energy");
		Txt("EnergyTimer", noEnergy);
		Btn("AwardButton", noEnergy, quest, "OnEnergyAwardClick");
		Btn("NoEnergyClose", noEnergy, quest, "NoEnergyPanelClose");
		noEnergy.SetActive(false);

		// The target slime's snapshot, shown after Play; it calls OnPreviewPlayFinish.
		GameObject snapshot = Make("QuestTipSnapshot", panel, typeof(QuestTipSnapshot));
		Canister("TipSnapshotSlime", snapshot);

		// The tip button (with the target slime) and the tip panel.
		GameObject tipButtons = Make("QuestTipButtonPanel", panel);
		GameObject tip = Btn("TipButton", tipButtons, quest, "ShowTip").gameObject;
		Canister("TipButtonSlime", tip);
		// Size puts the Mask 160 by 160, offset 400 right and 700 up from the centre of
		// QuestTipButtonPanel.
		Size(Make("Mask", tipButtons, typeof(Image)), 160, 160, 400, 700);
		Make("ArrowAnchor", tipButtons, typeof(Image));
		tipButtons.SetActive(false);

		GameObject tipPanel = Make("QuestTipPanel", panel, typeof(CanvasGroup));
		GameObject inner = Make("InnerPanel", tipPanel, typeof(Image));
		Canister("TipSlime", inner);
		Btn("TipHide", inner, quest, "HideTip");
		tipPanel.SetActive(false);

		// Tutorial onboarding: the hint, and the overlay with a copy of the right button.
		GameObject onboard = Make("QuestOnboardPanel", panel);
		GameObject desc = Make("DescPanel", onboard, typeof(Image));
		Txt("DescText", desc, "Tap the tip to see the slime");
		onboard.SetActive(false);

		GameObject overlay = Make("QuestOnboardPanelOverlay", panel, typeof(Image));
		Stretch(overlay);
		Make("Clones", overlay);
		Txt("Description", overlay);
		// The inner Make runs first and creates an ArrowAnchor under the overlay; Arrow is then
		// made inside it. This is a second ArrowAnchor, separate from the one in
		// QuestTipButtonPanel.
		Make("Arrow", Make("ArrowAnchor", overlay), typeof(Image));
		Txt("TipSlimeLabel", overlay);
		overlay.SetActive(false);

		// Leaving the quest.
		Btn("QuestCancel", panel, quest, "OnQuestCancel");
		GameObject cancel = Make("QuestCancelPanel", panel, typeof(Image));
		Txt("QuestCancelText", cancel, "Leave the quest?");
		Btn("QuestCancelConfirm", cancel, quest, "OnQuestCancelConfirm");
		// The target is the panel's own GameObject. The boxed false is not null, so Listen takes
		// its one-argument branch and SetActive(false) is called.
		Btn("QuestCancelBack", cancel, cancel, "SetActive", false);
		cancel.SetActive(false);

		// Music switch.
		GameObject musicPanel = Make("QuestMusicPanel", panel, typeof(CanvasGroup));
		// Both music buttons pass a boxed bool, so each one calls ToggleMusic with its own value,
		// even though one of them is false.
		Btn("MusicOnButton", musicPanel, quest, "ToggleMusic", false);
		Btn("MusicOffButton", musicPanel, quest, "ToggleMusic", true);

		// Selection panels with their button templates.
		GameObject protoPanel = Make("QuestProtoPanel", panel);
		Txt("QuestProtoText", protoPanel, "Choose Slime");
		// HorizontalList returns the inner list, so the template becomes a child of ProtosList,
		// which is a grandchild of ProtosScrollRect.
		GameObject protoList = HorizontalList("ProtosScrollRect", protoPanel);
		ElementTemplate("QuestProtoButtonBase", protoList, quest, "OnQuestProto");

		GameObject colorPanel = Make("QuestColorPanel", panel);
		Txt("QuestColorText", colorPanel, "Choose Color");
		GameObject colorList = HorizontalList("ColorScrollRect", colorPanel);
		ElementTemplate("QuestProtoColorButtonBase", colorList, quest, "OnQuestColor");

		GameObject childrenPanel = Make("QuestChildrenPanel", panel);
		Txt("QuestChildrenText", childrenPanel, "Choose Decoration");
		GameObject childrenList = HorizontalList("ChildrenScrollRect", childrenPanel);
		ElementTemplate("QuestDecoButtonBase", childrenList, quest, "OnQuestChildren");

		// ChildColorPanel calls this lambda with the new panel. Its name becomes ChildColorList
		// after HorizontalList strips the ScollRect suffix.
		GameObject childColorPanel = ChildColorPanel("QuestChildrenColorPanel", panel, p => HorizontalList("ChildColorScollRect", p),
			"QuestDecoColorButtonBase", quest);
		Btn("QuestChildColorDone", childColorPanel, quest, "OnQuestChildColorDone");
		Btn("QuestChildrenColorClose", childColorPanel, quest, "OnQuestChildrenColorClose");
		childColorPanel.SetActive(false);

		// The end of a level.
		GameObject summary = Make("QuestSummaryPanel", panel, typeof(Image), typeof(QuestSummaryPanel));
		Txt("SummaryLevelNumber", summary);
		Txt("SummaryLevelName", summary);
		Make("SummaryIcon", summary, typeof(RawImage));
		// There are six result texts: one base and one colour, then two decorations, each with its
		// colour.
		foreach (string result in new string[] { "ProtoResult", "ProtoColorResult", "DecoResult", "DecoColorResult", "Deco2Result", "DecoColor2Result" })
			Txt(result, summary);
		Btn("Continue", summary, quest, "OnPlayContinue");
		Btn("Retry", summary, quest, "OnPlayRetry");

		GameObject complete = Make("QuestCompletePanel", panel, typeof(Image));
		Txt("QuestCompleteText", complete, "All levels done!");
		// Closing the complete panel reuses the same handler as confirming a quest cancel.
		Btn("QuestCompleteClose", complete, quest, "OnQuestCancelConfirm");

		GameObject reward = Make("QuestRewardPanel", panel, typeof(Image));
		Txt("QuestRewardText", reward, "Unlocked!");
		GameObject rewardIcon = Make("RewardButtonIcon", reward, typeof(Image));
		// The reward icon gets a CreateElementButton with empty data but no Button component, so
		// it cannot be tapped.
		ElementButton(rewardIcon);
		Txt("Label", rewardIcon);
		Make("Icon", rewardIcon, typeof(Image));
		Btn("RewardContinue", reward, quest, "OnPlayContinue");
	}

	// ---------------------------------------------------------------------------------------------
	// Canvas/CreatePanel (SlimeCreator)

	static void BuildCreatePanel(SlimeCreator creator)
	{
		GameObject panel = Make("CreatePanel", Canvas, typeof(CanvasGroup));
		Stretch(panel);

		StirPanels(panel);
		Btn("CreateCancel", panel, creator, "OnCreateCancel");

		// Bases: ProtoButtons sits directly in a ScrollRect, its direct children are the buttons.
		GameObject protoPanel = Make("CreateProtoPanel", panel);
		Txt("CreateProtoText", protoPanel, "Choose Slime");
		// This ScrollRect is 1080 by 240, placed 700 below the panel centre.
		GameObject protoScroll = Size(Make("ProtosScrollRect", protoPanel, typeof(ScrollRect)), ScreenWidth, 240, 0, -700);
		GameObject protoButtons = Make("ProtoButtons", protoScroll, typeof(HorizontalLayoutGroup));
		Size(protoButtons, ScreenWidth, 200, 0, 0);
		// Setting the content makes ProtoButtons the layout that the ScrollRect moves.
		protoScroll.GetComponent<ScrollRect>().content = (RectTransform)protoButtons.transform;
		GameObject proto = ElementTemplate("CreateProtoButtonBase", protoButtons, creator, "OnCreateProto");
		((RectTransform)proto.transform).pivot = new Vector2(0, 0.5f); // left-pivoted: ScrollToElement reads x as the left edge
		ElementBadges(proto);

		GameObject colorPanel = Make("CreateColorPanel", panel);
		Txt("CreateColorText", colorPanel, "Choose Color");
		// Colour buttons sit straight in a layout group, with no ScrollRect around them.
		GameObject colorButtons = Make("CreateColorButtons", colorPanel, typeof(HorizontalLayoutGroup));
		ElementTemplate("CreateProtoColorButtonBase", colorButtons, creator, "OnCreateColor");

		GameObject childrenPanel = Make("CreateChildrenPanel", panel);
		Txt("CreateChildrenText", childrenPanel, "Choose Decoration");
		GameObject decoButtons = Make("CreateDecoButtons", childrenPanel, typeof(HorizontalLayoutGroup));
		GameObject deco = ElementTemplate("CreateDecoButtonBase", decoButtons, creator, "OnCreateChildren");
		ElementBadges(deco);

		// This lambda makes the ChildColorScollRect object without a ScrollRect and returns the
		// CreateDecoColorButtons layout inside it, which becomes the template's parent.
		GameObject childColorPanel = ChildColorPanel("CreateChildrenColorPanel", panel,
			p => Make("CreateDecoColorButtons", Make("ChildColorScollRect", p), typeof(HorizontalLayoutGroup)), "CreateDecoColorButtonBase", creator);
		Btn("CreateChildColorDone", childColorPanel, creator, "OnCreateChildColorDone");
		Button back = Btn("CreateChildColorCancel", childColorPanel, creator, "OnCancelChildColor");
		// The back button then has three listeners, added in order: the click sound,
		// OnCancelChildColor, then hiding the panel.
		back.onClick.AddPersistentListener(childColorPanel, "SetActive", false);

		// The label, then the finished slime.
		GameObject label = Make("CreateLabelPanel", panel, typeof(Image));
		Make("SlimeImage", label, typeof(RawImage));
		GameObject input = Make("LabelInput", label, typeof(Image), typeof(InputField));
		InputField field = input.GetComponent<InputField>();
		// Commands.TypeText sets field.text, which fires this listener, and then invokes onEndEdit
		// itself, which reaches OnChangeCreateLabel.
		field.onValueChanged.AddPersistentListener(creator, "OnChangeLabelText");
		field.onEndEdit.AddPersistentListener(creator, "OnChangeCreateLabel");
		Txt("DisplayText", label);
		// OK and Skip both finish labelling through the same handler.
		Btn("CreateLabelOkButton", label, creator, "OnCreateLabelComplete");
		Btn("CreateLabelSkipButton", label, creator, "OnCreateLabelComplete");

		GameObject done = Make("CreateDonePanel", panel, typeof(Image));
		Make("DoneSlimeImage", done, typeof(RawImage));
		GameObject labelBackground = Make("LabelBackground", done, typeof(Image));
		Txt("LabelText", labelBackground);
		Btn("Done", done, creator, "OnCreateDone");

		// Every direct child of Dialogs is closed when the creator starts.
		GameObject dialogs = Make("Dialogs", panel);
		Stretch(dialogs);

		GameObject cancel = Make("CreateCancelPanel", dialogs, typeof(Image));
		Txt("CreateCancelText", cancel, "Leave the creator?");
		Btn("CreateCancelConfirm", cancel, creator, "OnCreateCancelConfirm");
		Btn("CreateCancelBack", cancel, cancel, "SetActive", false);
		cancel.SetActive(false);

		Make("EmptyPanel", dialogs, typeof(Image)).SetActive(false);

		// Only the available panel gets a Title and a BuyButton. The other two hold only the
		// image, label, price and close button.
		PurchasePanel("PurchaseAvailablePanel", dialogs, true, true);
		PurchasePanel("PurchaseUnavailablePanel", dialogs, false, false);
		PurchasePanel("PurchaseDonePanel", dialogs, false, false);
	}

	/// <summary>
	/// Builds one of the purchase dialogs. The title flag adds a Title text, the buy flag adds a
	/// BuyButton, and every panel gets a close button and starts inactive.
	/// </summary>
	static void PurchasePanel(string name, GameObject parent, bool title, bool buy)
	{
		GameObject panel = Make(name, parent, typeof(Image));
		if (title)
			Txt("Title", panel);
		Make("Image", panel, typeof(Image));
		Txt("Label", panel);
		Txt("Price", panel);
		if (buy)
		{
			// The buy button's handler is set by SlimeCreator at run time (AddListener).
			GameObject buyButton = Make("BuyButton", panel, typeof(Image), typeof(Button));
			buyButton.GetComponent<Button>().onClick.AddPersistentListener(audioManager, "PlayBtnClick");
		}
		// Replace swaps each occurrence of Panel in the name; for example PurchaseAvailablePanel
		// gives PurchaseAvailableClose. The target is the panel itself.
		Btn(name.Replace("Panel", "Close"), panel, panel, "SetActive", false);
		panel.SetActive(false);
	}

	// ---------------------------------------------------------------------------------------------
	// Panels under Canvas that the creator opens

	static void BuildCreateDialogs(SlimeCreator creator)
	{
		// These panels are children of Canvas, not of CreatePanel/Dialogs, so closing the Dialogs
		// children does not touch them.
		GameObject unavailable = Make("ElementUnavailablePanel", Canvas, typeof(Image));
		Txt("ProtoNewTimer", unavailable);
		Txt("ProtoText", unavailable, "New slime coming in");
		Txt("ChildrenText", unavailable, "New decoration coming in");
		Btn("ElementUnavailableClose", unavailable, unavailable, "SetActive", false);

		GameObject disabled = Make("ElementDisabledPanel", Canvas, typeof(Image));
		Txt("ProtoText", disabled, "New slime coming in");
		Txt("ChildrenText", disabled, "New decoration coming in");
		Txt("DaysText", disabled);
		Txt("DaysTextSuffix", disabled);
		Btn("ElementDisabledClose", disabled, disabled, "SetActive", false);

		GameObject questLock = Make("QuestLockPanel", Canvas, typeof(Image));
		Txt("ProtoText", questLock, "Locked slime");
		Txt("DecoText", questLock, "Locked decoration");
		Txt("Description", questLock);
		// GotoQuest is handled by SlimeCreator, not by QuestManager.
		Btn("GotoQuest", questLock, creator, "GotoQuest");
		Btn("QuestLockClose", questLock, questLock, "SetActive", false);

		GameObject greenScreen = Make("GreenScreenOnboardPanel", Canvas, typeof(Image));
		Txt("GreenScreenText", greenScreen, "Pick a picture for your slime");
		Btn("GreenScreenLoad", greenScreen, creator, "OnGreenscreenLoad");
		Btn("GreenScreenCancel", greenScreen, creator, "OnGreenscreenCancel");
	}

	// ---------------------------------------------------------------------------------------------
	// Canvas/InfoPanel (Economics)

	static void BuildInfoPanel(QuestManager quest)
	{
		GameObject info = Make("InfoPanel", Canvas, typeof(Animator), typeof(InfoPanel));
		// With the Canvas centre at y 960, y 880 with height 160 spans 800 to 960 above the
		// centre, so the panel's top edge meets the top of the screen.
		Size(info, ScreenWidth, 160, 0, 880);

		GameObject coins = Make("CoinsPanel", info, typeof(Image));
		// This is made with Make rather than Txt, so the Text starts with its default value and
		// carries a CreditTextView.
		Make("CreditText", coins, typeof(Text), typeof(CreditTextView));

		GameObject energy = Make("Energy", info, typeof(Image));
		Make("EnergyText", energy, typeof(Text), typeof(CreditTextView));
		GameObject timerPanel = Make("EnergyTimerPanel", energy);
		Txt("EnergyTimer", timerPanel);

		Btn("GetCoinsBtn", info, quest, "OnPlayFromGetCoins");

		// Both sizers copy the InfoPanel rectangle but are siblings under Canvas, not children of
		// it.
		Size(Make("InfoPanelLegacySizer", Canvas), ScreenWidth, 160, 0, 880);
		Size(Make("InfoPanelSizer", Canvas), ScreenWidth, 160, 0, 880);
	}

	// ---------------------------------------------------------------------------------------------
	// Flying coins: the collector starts inactive and MustInit wakes it.

	static void BuildCoinCollector()
	{
		GameObject collectorObj = Make("CoinCollector", Canvas);
		Stretch(collectorObj);
		GameObject coin = Make("FlyingCoin", collectorObj, typeof(Image), typeof(FlyingCoin));
		CoinCollector collector = collectorObj.AddComponent<CoinCollector>();
		// The coin template is a child of the collector, so deactivating the collector also hides
		// the template.
		collector.coinBase = coin.GetComponent<FlyingCoin>();
		// FindDeepChild searches by name under Canvas, so SummaryIcon and CreditText must already
		// exist.
		collector.flyFrom = GameUtils.FindDeepChild(Canvas, "SummaryIcon");
		collector.flyTo = GameUtils.FindDeepChild(Canvas, "CreditText");
		collectorObj.SetActive(false);

		// MustInit is an active root object, so it is woken at load, and its mustAwake list points
		// at the inactive collector.
		MustInit mustInit = new GameObject("MustInit").AddComponent<MustInit>();
		mustInit.mustAwake = new List<GameObject>();
		mustInit.mustAwake.Add(collectorObj);
	}

	// ---------------------------------------------------------------------------------------------
	// Developer panels

	static void BuildDebugPanel()
	{
		GameObject debug = Make("DebugPanel", Canvas);
		GameObject alert = Make("DebugAlert", debug, typeof(Image));
		Txt("DebugAlertText", alert);
		alert.SetActive(false);

		// With a null target, Btn adds only the click sound. The debug handlers are attached at
		// the end, once DebugPanel exists.
		Btn("DebugOpen", debug, null, null);
		GameObject infoPanel = Make("DebugInfoPanel", debug, typeof(Image));
		Txt("FPSLabel", infoPanel);
		Txt("MEMLabel", infoPanel);
		Txt("TierLabel", infoPanel);
		Txt("TimeLabel", infoPanel);
		Btn("DebugClose", infoPanel, null, null);
		Btn("DebugToggleLog", infoPanel, null, null);

		GameObject log = Make("LogPanel", debug, typeof(Image));
		GameObject scroll = Make("LogScrollRect", log, typeof(ScrollRect));
		// Txt's object always has a RectTransform, because Make creates one, so the cast succeeds.
		scroll.GetComponent<ScrollRect>().content = (RectTransform)Txt("LogText", scroll).transform;

		DebugPanel panel = debug.AddComponent<DebugPanel>();
		Listen(GameUtils.FindDeepChild(debug, "DebugOpen"), panel, "Open");
		Listen(GameUtils.FindDeepChild(debug, "DebugClose"), panel, "Close");
		Listen(GameUtils.FindDeepChild(debug, "DebugToggleLog"), panel, "ToggleLog");
	}

	static void BuildIAPTestPanel()
	{
		GameObject iap = Make("IAPTestPanel", Canvas, typeof(Image));
		Txt("AdsLabel", iap);
		Txt("CoinsLabel", iap);
		// The IAPTestPanel component is added before its buttons, so each Btn call has a target.
		IAPTestPanel panel = iap.AddComponent<IAPTestPanel>();
		Btn("NoAdsButton", iap, panel, "BuyNoAds");
		Btn("Buy10", iap, panel, "Buy10");
		Btn("Buy50", iap, panel, "Buy50");
		Btn("ClearAll", iap, panel, "ClearAll");
		Btn("RestoreButton", iap, panel, "RestorePurchases");
	}

	// ---------------------------------------------------------------------------------------------
	// Shared parts

	/// <summary>StirSlider, and StirSlimePanel with StirExamplePanel and Titles: one set each in QuestPanel and CreatePanel.</summary>
	static void StirPanels(GameObject panel)
	{
		// StirSlider is a direct child of the panel and starts active; the rest of the stir set
		// starts hidden.
		Make("StirSlider", panel, typeof(Slider));
		GameObject stir = Make("StirSlimePanel", panel);
		GameObject example = Make("StirExamplePanel", stir, typeof(Image));
		Txt("StirExampleText", example, "Stir the slime with your finger");
		example.SetActive(false);
		GameObject titles = Make("Titles", stir);
		Txt("TextProto", titles, "Stir the slime");
		Txt("TextColor", titles, "Stir in the color");
		Txt("TextChildren", titles, "Stir in the decoration");
		stir.SetActive(false);
	}

	/// <summary>
	/// A decoration colour panel (QuestPanel's and CreatePanel's): the colour list that list builds in it, first, as
	/// its first button is the one the quest uses as preview swatch; the colour template with its Selector; the titles
	/// and the decoration preview.
	/// </summary>
	static GameObject ChildColorPanel(string name, GameObject parent, Func<GameObject, GameObject> list, string template, Object target)
	{
		GameObject panel = Make(name, parent, typeof(Image), typeof(AudioSource));
		// The colour panel plays its own 0.2-second clip through an AudioSource on the panel.
		panel.GetComponent<AudioSource>().clip = Clip("ChildColor", 0.2f);
		GameObject color = ElementTemplate(template, list(panel), target, "OnChangeChildColor");
		// Selector is a child of the template, so every clone copies its own Selector, inactive.
		Make("Selector", color, typeof(Image)).SetActive(false);
		Txt("TitleChoose", panel, "Choose Color");
		Txt("TitleNoChoose", panel, "Decoration");
		DecoPreview(panel);
		return panel;
	}

	/// <summary>Preview/PreviewDecos/D0..D2: the decoration preview of a colour panel.</summary>
	static void DecoPreview(GameObject colorPanel)
	{
		GameObject preview = Make("Preview", colorPanel);
		GameObject decos = Make("PreviewDecos", preview);
		for (int i = 0; i < 3; i++)
			Size(Make("D" + i, decos, typeof(RawImage), typeof(Shadow), typeof(Outline)), 120, 120, (i - 1) * 130, 0);
	}

	/// <summary>A QuestHorizontalList whose first child is the list with a HorizontalLayoutGroup.</summary>
	static GameObject HorizontalList(string name, GameObject parent)
	{
		GameObject scroll = Make(name, parent);
		// The list holder is 610 by 240, placed 700 below its parent's centre.
		Size(scroll, 610, 240, 0, -700);
		// For example, ProtosScrollRect becomes ProtosList and ChildColorScollRect becomes
		// ChildColorList.
		GameObject list = Make(name.Replace("ScrollRect", "").Replace("ScollRect", "") + "List", scroll, typeof(HorizontalLayoutGroup));
		list.GetComponent<HorizontalLayoutGroup>().spacing = 20;
		// QuestHorizontalList is added after its list child exists, so that child is already the
		// first child.
		scroll.AddComponent<QuestHorizontalList>();
		return list;
	}

	/// <summary>
	/// A CreateElementButton template: its persistent onClick passes the button's own
	/// CreateElementButton, which Instantiate remaps to each clone.
	/// </summary>
	static GameObject ElementTemplate(string name, GameObject parent, Object target, string method)
	{
		GameObject go = Make(name, parent, typeof(Image), typeof(Button));
		// Element buttons are 200 by 200; plain Btn buttons are 200 by 100.
		Size(go, 200, 200, 0, 0);
		CreateElementButton element = ElementButton(go);
		Make("TutorialBG", go, typeof(Image)).SetActive(false);
		Txt("Label", go);
		Make("Icon", go, typeof(Image));
		Button button = go.GetComponent<Button>();
		// The select sound is added first, so it plays before the handler receives the button.
		button.onClick.AddPersistentListener(audioManager, "PlayElementSelect");
		button.onClick.AddPersistentListener(target, method, element);
		return go;
	}

	/// <summary>
	/// A CreateElementButton as the Unity scene holds it: Unity's serializer gives its
	/// [Serializable] data fields empty instances, never null (the quest's onboarding reads
	/// createColorData on element buttons and createElementData on colour buttons).
	/// </summary>
	static CreateElementButton ElementButton(GameObject go)
	{
		CreateElementButton element = go.AddComponent<CreateElementButton>();
		element.createElementData = new CreateElementData();
		element.createColorData = new CreateColorData();
		// The colour list starts empty rather than null, so code that reads colors finds a list
		// with zero entries.
		element.createColorData.colors = new List<Color>();
		return element;
	}

	/// <summary>The target slime's icon with its name (SlimeInCanister).</summary>
	static void Canister(string name, GameObject parent)
	{
		GameObject go = Make(name, parent, typeof(RawImage), typeof(SlimeInCanister));
		Txt("CanisterLabel", go);
	}

	/// <summary>The badges the creator shows on base and decoration buttons, and the CanvasGroup that dims a time-locked one.</summary>
	static void ElementBadges(GameObject button)
	{
		// Commands.Print shows this group's alpha whenever it is below 0.999.
		button.AddComponent<CanvasGroup>();
		Txt("NewBadge", button, "NEW").SetActive(false);
		Make("UnavailableBadge", button, typeof(Image)).SetActive(false);
		Make("LockedByQuest", button, typeof(Image)).SetActive(false);
		GameObject lockPurchase = Make("LockPurchase", button, typeof(Image));
		Txt("Value", lockPurchase);
		lockPurchase.SetActive(false);
		Make("PurchaseDoneFX", button, typeof(Image)).SetActive(false);
	}

	// ---------------------------------------------------------------------------------------------
	// Helpers

	/// <summary>A UI object (RectTransform) under parent, with the given components.</summary>
	public static GameObject Make(string name, GameObject parent, params Type[] components)
	{
		// Every UI object gets a RectTransform here, which is what makes the RectTransform casts
		// in Size, Stretch and elsewhere succeed.
		GameObject go = new GameObject(name, typeof(RectTransform));
		if (parent != null)
			go.transform.SetParent(parent.transform, false);
		foreach (Type type in components)
			go.AddComponent(type);
		return go;
	}

	static GameObject Txt(string name, GameObject parent, string text = "")
	{
		GameObject go = Make(name, parent, typeof(Text));
		// The default empty text makes Commands.Print show only the object's name, without quotes.
		go.GetComponent<Text>().text = text;
		return go;
	}

	/// <summary>A button whose persistent onClick plays the click sound, then calls target.method(arg).</summary>
	static Button Btn(string name, GameObject parent, Object target, string method, object arg = null)
	{
		GameObject go = Make(name, parent, typeof(Image), typeof(Button));
		Size(go, 200, 100, 0, 0);
		Button button = go.GetComponent<Button>();
		// The click sound is added before the handler, so it is the first persistent listener.
		button.onClick.AddPersistentListener(audioManager, "PlayBtnClick");
		if (target != null)
			Listen(go, target, method, arg);
		return button;
	}

	static void Listen(GameObject buttonObj, Object target, string method, object arg = null)
	{
		Button button = buttonObj.GetComponent<Button>();
		// Only null selects the no-argument call; a boxed false or 0 still passes its value.
		if (arg == null)
			button.onClick.AddPersistentListener(target, method);
		else
			button.onClick.AddPersistentListener(target, method, arg);
	}

	static GameObject Size(GameObject go, float width, float height, float x, float y)
	{
		RectTransform rt = (RectTransform)go.transform;
		rt.sizeDelta = new Vector2(width, height);
		// anchoredPosition is measured from the parent's centre. For example, (0, -700) is 700
		// pixels below it.
		rt.anchoredPosition = new Vector2(x, y);
		return go;
	}

	/// <summary>Fills the parent: stretched anchors, zero offsets.</summary>
	static void Stretch(GameObject go)
	{
		RectTransform rt = (RectTransform)go.transform;
		rt.anchorMin = Vector2.zero;
		rt.anchorMax = Vector2.one;
		rt.sizeDelta = new Vector2(ScreenWidth, ScreenHeight);
	}

	static AudioClip Clip(string name, float seconds)
	{
		// Samples are seconds × 44100, truncated by the cast, in one channel at 44.1 kHz and not
		// streamed. For example, 0.2 seconds gives 8820 samples.
		return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
	}
}
