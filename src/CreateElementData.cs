using System;
using UnityEngine;

/// <summary>
/// One base (proto) or decoration of the creator, as listed in CreateData.json. Purchases and quest
/// unlocks are kept in PlayerPrefs under the element's name.
/// </summary>
[Serializable]
public class CreateElementData {
    const string PURCHASED_KEY = "ElementPurchased.";
    const string QUEST_UNLOCKED_KEY = "ElementQuestUnlocked.";

    public string elementName;
    public string buttonLabel;
    public Color color = Color.white;
    public bool childAutoColor;
    public bool childOverrideSound;
    public bool childSingleColor;
    public bool showNewBannerUntilUsed;
    /// <summary>
    /// Zero-based quest level whose reward unlocks this element; -1 when no quest locks it.
    /// </summary>
    public int questLevelUnlocking = -1;
    /// <summary>
    /// Credits needed to buy the element; 0 means it is free.
    /// </summary>
    public int cost;
    /// <summary>
    /// Minutes after the first run before the element can be used; 0 means no time lock. The
    /// creator overwrites it in long-lock mode.
    /// </summary>
    public int lockMinutes;

    // The lock time read from the data, so that leaving long-lock mode can restore it.
    int dataLockMinutes = -1;
    bool longLock;
    Sprite buttonImageCache;
    bool buttonImageLoaded;

    /// <summary>
    /// True while lockMinutes holds a long-lock time set by the creator. Setting it false puts
    /// back the lock time from the data, so every run starts from the configured value.
    /// </summary>
    public bool isLongLock {
        get {
            return longLock;
        }
        set {
            if(dataLockMinutes < 0) {
                dataLockMinutes = lockMinutes;
            }
            if(!value) {
                lockMinutes = dataLockMinutes;
            }
            longLock = value;
        }
    }

    /// <summary>
    /// Remembers the lock time read from the data; called once the data is loaded.
    /// </summary>
    internal void OnLoaded() {
        dataLockMinutes = lockMinutes;
    }

    public bool IsUnlockedByQuest {
        get {
            return PlayerPrefs.GetInt(QUEST_UNLOCKED_KEY + elementName, 0) == 1;
        }
    }

    public bool IsLockedByQuest {
        get {
            return questLevelUnlocking >= 0 && !IsUnlockedByQuest;
        }
    }

    /// <summary>
    /// Marks the element unlocked by its quest level. True only when it was locked before, so the
    /// reward screen shows once.
    /// </summary>
    public bool QuestUnlock() {
        if(!IsLockedByQuest) {
            return false;
        }
        PlayerPrefs.SetInt(QUEST_UNLOCKED_KEY + elementName, 1);
        return true;
    }

    public bool IsPurchased {
        get {
            return cost <= 0 || PlayerPrefs.GetInt(PURCHASED_KEY + elementName, 0) == 1;
        }
    }

    /// <summary>
    /// Buys the element with credits. False, and nothing spent, when the credits are short.
    /// </summary>
    public bool Purchase() {
        if(IsPurchased) {
            return true;
        }
        if(Economics.Instance == null || Economics.Instance.Credits < cost) {
            return false;
        }
        Economics.Instance.AddCredits(-cost);
        MarkPurchased();
        PlayerPrefs.Save();
        return true;
    }

    internal void MarkPurchased() {
        PlayerPrefs.SetInt(PURCHASED_KEY + elementName, 1);
    }

    /// <summary>
    /// The button art from Resources/Buttons; null when there is none.
    /// </summary>
    public Sprite buttonImage {
        get {
            if(!buttonImageLoaded) {
                buttonImageCache = Resources.Load<Sprite>("Buttons/" + elementName);
                buttonImageLoaded = true;
            }
            return buttonImageCache;
        }
    }
}
