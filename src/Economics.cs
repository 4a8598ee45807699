/*
 * Singleton that keeps the player's credits and energy in PlayerPrefs and drives the info panel
 * that displays them. Credits come from play activity (CalculateCredits each frame,
 * OnPlayFingerUp) and from quest awards. Energy is spent on quests and refilled on a timer stored
 * as a UTC date, and Update catches up missed refills every frame. Awake registers the instance,
 * finds the UI and settles the mode. Start then reads that mode to adjust costs and rewards and to
 * load saved values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[DisallowMultipleComponent]
public class Economics : MonoBehaviour {

    public enum Mode {
        Inactive = 0,
        Legacy = 10,
        Active = 20,
    }
    /// <summary>
    /// Static, starting as Inactive; Awake turns any mode other than Active into Legacy.
    /// </summary>
    public static Mode economicsMode = Mode.Inactive;

    public static Economics Instance;

    const float MOVEMENT_CREDIT_SECONDS = 10f;
    const int MOVEMENT_CREDIT = 2;
    const int FINGER_UP_CREDIT = 1;
    const int MAX_ENERGY = 100;
    const int ENERGY_REFILL_MINUTES = 15;
    const int ENERGY_ATTEMPT_COST = 20;
    const int ENERGY_REFILL_AMOUNT = 20;
    const int INITIAL_CREDIT_LEVELS = 1;
    const string ENERGY_LAST_REFILL_KEY = "energyLastRefill";
    TimeSpan EnergyRefillTimespanDef = new TimeSpan(0, ENERGY_REFILL_MINUTES, 0);
    TimeSpan EnergyRefillTimespanNoAds = new TimeSpan(0, 0, 1);

    public static Mode EconomicsMode {
        get {
            return economicsMode;
        }
    }

    /// <summary>
    /// Seconds of activity not yet turned into credits; the remainder carries over between frames.
    /// </summary>
    float subCredit = 0f;
    int lastPopCredits;
    float lastFingerUpCreditTime = 0f;

    float slimeMoveTime;
    public float SlimeMoveTime {
        get {
            return slimeMoveTime;
        }
    }

    GameObject InfoPanel;
    GameObject EnergyTimerPanel;
    Animator InfoPanelAnim;
    CreditTextView CreditText;
    CreditTextView EnergyText;
    Text EnergyTimer;
    Slimer slimer;

    /// <summary>
    /// With NoAds the refill period is one second; otherwise it is 20 energy every 15 minutes.
    /// </summary>
    TimeSpan EnergyRefillTimespan {
        get {
            return IAPManager.Instance.NoAds
                ? EnergyRefillTimespanNoAds
                : EnergyRefillTimespanDef;
        }
    }

    int credits = 0;
    public int Credits {
        get {
            return credits;
        }
        // Every change is written to the credits preference at once.
        private set {
            credits = value;
            PlayerPrefs.SetInt("credits", credits);
        }
    }

    public int Energy {
        get;
        private set;
    }

    public bool EnergyFull {
        get {
            return Energy >= MAX_ENERGY;
        }
    }

    public bool IsCurrencyActive {
        get {
            return (EconomicsMode != Mode.Inactive);
        }
    }

    // for all quest levels after legacy quests
    public int QuestLevelCredits {
        get;
        private set;
    }

    void Awake(){
        // A second instance throws, so only one may exist.
        if(Instance != null) {
            throw new ApplicationException("Duplicate Economics Instances found");
        }

        Instance = this;
        Transform canvas = GameObject.Find("Canvas").transform;
        InfoPanel = GameUtils.FindDeepChild(canvas, "InfoPanel").gameObject;

        CreditText = GameUtils.DeepChild<CreditTextView>(InfoPanel, "CreditText");
        EnergyText = GameUtils.DeepChild<CreditTextView>(InfoPanel, "EnergyText");
        EnergyTimerPanel = GameUtils.DeepChild(InfoPanel, "EnergyTimerPanel");
        EnergyTimer = GameUtils.DeepChild<Text>(InfoPanel, "EnergyTimer");

        InfoPanelAnim = InfoPanel.GetComponent<Animator>();

        // On first run the current time is stored, giving the refill timer a starting point.
        if(!PlayerPrefs.HasKey(ENERGY_LAST_REFILL_KEY)) {
            LastRefillTime = DateTime.UtcNow;
        }

        // Any mode other than Active becomes Legacy here, before Start reads it.
        if(EconomicsMode != Mode.Active) {
            economicsMode = Mode.Legacy;
            if(EconomicsMode == Mode.Inactive) {
                // remove badge area
                ZeroRectTransformHeight(
                    GameUtils
                        .DeepChild(GameObject.Find("Canvas"), "InfoPanelSizer")
                        .GetComponent<RectTransform>()
                );
                ZeroRectTransformHeight(InfoPanel.GetComponent<RectTransform>());
            } else {
                // use removing this badge area, but keep energy timer
                ZeroRectTransformHeight(
                    GameUtils
                        .DeepChild(GameObject.Find("Canvas"), "InfoPanelLegacySizer")
                        .GetComponent<RectTransform>()
                );
            }
        }

        slimer = Slimer.Instance;
    }

    void Start() {
        if(EconomicsMode != Mode.Active) {
            // Outside Active mode everything costs nothing. The reward overrides below index up to
            // 39, so there must be at least 40 quest levels.
            CreateData.Instance.ZeroAllCosts();
            // override quest rewards
            QuestData.Instance.levels[2].rewardType = ChallengeData.RewardType.Proto;
            QuestData.Instance.levels[9].rewardType = ChallengeData.RewardType.Deco;
            QuestData.Instance.levels[14].rewardType = ChallengeData.RewardType.Deco;
            QuestData.Instance.levels[19].rewardType = ChallengeData.RewardType.Proto;
            QuestData.Instance.levels[24].rewardType = ChallengeData.RewardType.Deco;
            QuestData.Instance.levels[29].rewardType = ChallengeData.RewardType.Deco;
            QuestData.Instance.levels[39].rewardType = ChallengeData.RewardType.Proto;
        }

        InfoPanel.SetActive(IsCurrencyActive);

        // all cost is zero before first quest
        int totalCost = CreateData.Instance.GetTotalCost();
        // gallery cost is zero on fresh save
        totalCost += Slimer.Instance.GetTotalGalleryCost();

        int questSteps = QuestData.Instance.levels.Count;
        // totalCost/questSteps is integer division, so the share is truncated before one level is
        // added: 250 over 40 levels gives 6 + 1 = 7.
        QuestLevelCredits = Mathf.CeilToInt(totalCost/questSteps + INITIAL_CREDIT_LEVELS);
        // A fresh save starts with one quest level's worth of credits.
        Credits = PlayerPrefs.GetInt("credits", QuestLevelCredits);

        Debug.Log("QuestLevelCredits = " + QuestLevelCredits);

        if(Slimer.Instance.IsVersionUpgradeRequired("3.2.0"))
        {
            CreateData.Instance.UnlockAll();
            PlayerPrefs.Save();
        }

        // the total cost last time it was checked
        int lastTotalCost = PlayerPrefs.GetInt("totalCost", 0);
        if(lastTotalCost != totalCost) {
            // Credits scale in proportion: 100 credits with the total rising from 200 to 300
            // become 150. A falling or first-recorded total leaves credits unchanged but is still
            // stored.
            if(lastTotalCost > 0 && lastTotalCost < totalCost) {
                // adjust existing credit retroactively since base costs went up
                Credits = (Credits * totalCost) / lastTotalCost;
            }

            // make sure it is saved
            PlayerPrefs.SetInt("totalCost", totalCost);
            PlayerPrefs.Save();
        }

        // A missing energy preference means a new save, which starts full.
        Energy = PlayerPrefs.GetInt("energy", MAX_ENERGY);

        lastPopCredits = Credits;
    }
    private void ZeroRectTransformHeight(RectTransform rt) {
        // Zeros the bottom and top offsets, leaving the rect's vertical extent to its anchors
        // alone.
        rt.offsetMin = new Vector2(rt.offsetMin.x, 0);
        rt.offsetMax = new Vector2(rt.offsetMax.x, 0);
    }

    void Update() {
        RefillEnergyByTimer();

        // Test key: spends one quest's energy cost when enough is available.
        if(GameUtils.isEditorKeyDown(KeyCode.E)) {
            if(Energy >= GetQuestEnergyCost()) {
                AddEnergy(-GetQuestEnergyCost());
            }
        }
    }

    public TimeSpan TimeToFullEnergy() {
        TimeSpan t = new TimeSpan(0);

        if(Energy < MAX_ENERGY) {
            t += GetNextRefillInterval(DateTime.UtcNow);
            // Counts the refills after the next one. From 50 energy, i takes 70 and 90 and adds
            // two periods, for 50→70→90→100.
            for(int i = Energy + ENERGY_REFILL_AMOUNT; i < MAX_ENERGY; i += ENERGY_REFILL_AMOUNT) {
                t += EnergyRefillTimespan;
            }
        }

        return t;
    }

    public void CalculateCredits(float totalSlimeVelocity) {
        if(!slimer.IsPlayAddingCredit()) {
            return;
        }

        // Activity means a finger on screen or, with the onboarding panel closed, total slime
        // velocity above 2.5.
        bool isActive = slimer.IsFingerActive || (!slimer.IsOnboardPanelActive && totalSlimeVelocity > 2.5f);

        if(isActive) {
            slimeMoveTime += Time.deltaTime;
            subCredit += Time.deltaTime;

            // Each stretch of more than 10 seconds of activity earns 2 credits, and the loop
            // handles a frame that crosses a period: 9.9 + 0.3 gives 2 credits and leaves 0.2.
            while(subCredit > MOVEMENT_CREDIT_SECONDS) {
                AddCredits(MOVEMENT_CREDIT);
                subCredit -= MOVEMENT_CREDIT_SECONDS;
            }
        }

        if(IsCurrencyActive && InfoPanel.activeSelf) {
            InfoPanelAnim.SetBool("IsActive", isActive);
        }
    }

    public void AddCredits(int count) {
        Credits += count;
        CreditText.Set(Credits);

        // A zero count still refreshes the display but skips the pop animation.
        if(count != 0) {
            if(IsCurrencyActive && InfoPanel.activeSelf) {
                InfoPanelAnim.SetTrigger("Pop");
            }

            lastPopCredits = Credits;
        }
    }

    public void OnPlayFingerUp() {
        if(!slimer.IsPlayAddingCredit()) {
            return;
        }

        // At most one finger-up credit per 2 seconds of game time.
        if(Time.time - lastFingerUpCreditTime > 2f) {
            AddCredits(FINGER_UP_CREDIT);
            lastFingerUpCreditTime = Time.time;
        }
    }

    public static string FormatCredit(int n) {
        return string.Format("{0:n0}", n);
    }

    internal void ResetInfoPanelAnim() {
        if(IsCurrencyActive) {
            InfoPanelAnim.SetBool("IsActive", false);
        }
    }

    internal void InfoPanelShow(bool isActive, bool showEnergy = true, bool showGetCoinsBtn = true) {
        InfoPanel.SetActive(IsCurrencyActive && isActive);
        GameUtils.DeepChild(InfoPanel, "CoinsPanel").SetActive(EconomicsMode != Mode.Inactive);
        // Energy is shown only in Active mode, whatever the caller asks.
        showEnergy &= EconomicsMode == Mode.Active;
        GameUtils.DeepChild(InfoPanel, "Energy").SetActive(showEnergy);
        // The get-coins button is hidden once quests are complete, when the current quest can't be
        // afforded, or outside Active mode.
        if(QuestManager.Instance.IsComplete
            || !IsEnergyForQuestAvailable()
            || EconomicsMode != Mode.Active
        ) {
            showGetCoinsBtn  = false;
        }
        GameUtils.DeepChild(InfoPanel, "GetCoinsBtn").SetActive(showGetCoinsBtn);
    }

    private DateTime LastRefillTime {
        get {
            // Falls back to the current time when no date is stored.
            return GameUtils.GetPrefsDate(ENERGY_LAST_REFILL_KEY, DateTime.UtcNow);
        }
        set {
            GameUtils.SetPrefsDate(ENERGY_LAST_REFILL_KEY, value);
        }
    }

    public TimeSpan GetNextRefillInterval(DateTime now) {
        // The result is negative when a refill is overdue; RefillEnergyByTimer relies on that
        // sign.
        TimeSpan t = now - LastRefillTime;
        return EnergyRefillTimespan - t;
    }

    private void RefillEnergyByTimer() {
        DateTime now = DateTime.UtcNow;
        int energy = Energy;

        // Catches up missed refills. With 40 energy and the last refill 40 minutes ago, it adds 20
        // twice and moves the stored time forward 15 minutes each time. It then stops with 80
        // energy and 5 minutes left.
        while(true) {
            // While energy is full the stored time keeps moving to now, so the countdown starts
            // only when energy drops below the maximum.
            if(energy >= MAX_ENERGY) {
                energy = MAX_ENERGY;
                LastRefillTime = now;
                break;
            }

            if(GetNextRefillInterval(now).TotalSeconds > 0) {
                break;
            }

            energy = Mathf.Min(MAX_ENERGY, energy + ENERGY_REFILL_AMOUNT);
            LastRefillTime += EnergyRefillTimespan;
        }

        // Called every frame even with a zero difference, which keeps the countdown text current.
        AddEnergy(energy - Energy);
    }

    public string GetEnergyTimerValue() {
        // One second is added so the last partial second reads 00:01 rather than 00:00. Minutes
        // and Seconds truncate, and any hours are dropped.
        TimeSpan t = GetNextRefillInterval(DateTime.UtcNow)
            .Add(new TimeSpan(0, 0, 1));
        return $"{t.Minutes:D2}:{t.Seconds:D2}";
    }

    public void AddEnergy(int count) {
        // Clamped to 0..100 and saved; at 100 the countdown panel is hidden.
        Energy = Mathf.Clamp(Energy + count, 0, MAX_ENERGY);
        PlayerPrefs.SetInt("energy", Energy);
        EnergyText.Set(Energy);

        if(Energy == MAX_ENERGY) {
            EnergyTimerPanel.SetActive(false);
        } else {
            EnergyTimer.text = GetEnergyTimerValue();
            EnergyTimerPanel.SetActive(true);
        }

        if(count > 0 && IsCurrencyActive && InfoPanel.activeSelf) {
            InfoPanelAnim.SetTrigger("EnergyPop");
        }
    }

    public int GetQuestEnergyCost() {
        if(EconomicsMode != Mode.Active) {
            return 0;
        }
        // Quest levels at index 0 to 9 cost 10 energy and later ones 20. Outside Active mode the
        // cost is 0, so EnergyBuyQuest always succeeds there.
        return QuestManager.Instance.CurrentLevelIndex < 10 ? 10 : 20;
    }

    internal bool IsEnergyForQuestAvailable() {
        return GetQuestEnergyCost() <= Energy;
    }

    internal bool EnergyBuyQuest() {
        if(!IsEnergyForQuestAvailable()) {
            return false;
        }
        AddEnergy(-GetQuestEnergyCost());
        return true;
    }

    internal void QuestCreditAward() {
        // Goes through the Credits setter, so it is saved, but unlike AddCredits it leaves
        // CreditText and the pop animation alone.
        Credits += QuestLevelCredits;
    }

    internal void EnergyAward() {
        // Gives back the current level's cost, which is 0 outside Active mode.
        AddEnergy(GetQuestEnergyCost());
    }
}
