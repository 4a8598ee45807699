using System;
using UnityEngine;
using Xunit;

public class EconomyTests : SceneTest
{
    const string Active = "\"EconomicsActive\": true";

    // Job 1: a finger moving on the slime in the main menu earns 2 credits per 10 s and 1 on lifting
    // (at most once every 2 s), counted up on CreditText; none in the quest or the creator.
    [Fact]
    public void PlayEarnsCreditsOnlyInTheMainMenu()
    {
        StartGame();
        Do("wait 1");
        Assert.Contains("CreditText \"1\"", Screen());
        Do("touch 10.5", "wait 1");
        Assert.Contains("CreditText \"4\"", Screen());
        Do("touch 0.5");
        Assert.Equal(4, Economics.Instance.Credits);
        Do("tap Quest", "wait 4", "touch 12", "tap QuestCancel", "tap QuestCancelConfirm", "wait 1");
        Do("tap Create", "wait 2", "touch 12");
        Assert.Equal(4, Economics.Instance.Credits);
        Assert.Empty(errors);
    }

    // Job 2: energy missed while closed is caught up 20 per 15 minutes (the clock keeping the progress
    // toward the next refill); full energy holds the clock, so spending starts a full interval.
    [Fact]
    public void EnergyRefillsEveryQuarterHourAndHoldsWhenFull()
    {
        PlayerPrefs.SetInt("energy", 30);
        GameUtils.SetPrefsDate("energyLastRefill", DateTime.UtcNow.AddMinutes(-31));
        StartGame(Active);
        Do("wait 1");
        Assert.Matches("EnergyText \"70\"\\s+EnergyTimerPanel\\s+EnergyTimer \"(14:00|13:59)\"", Screen());

        GameUtils.SetPrefsDate("energyLastRefill", DateTime.UtcNow.AddHours(-2));
        Do("wait 1");
        Assert.DoesNotContain("EnergyTimer", Screen());
        Do("tap Quest", "wait 4", "tap PlayButton", "tap QuestCancel", "tap QuestCancelConfirm", "wait 1");
        Assert.Contains("EnergyText \"90\"", Screen());
        Assert.Contains("EnergyTimer \"15:00\"", Screen());
        Assert.Empty(errors);
    }

    // Job 3 (Active): a fresh save shows one quest's credits; coins, energy and GetCoinsBtn in the main
    // menu, no GetCoinsBtn in the quest preview nor with too little energy for a quest.
    [Fact]
    public void ActiveStartAndInfoPanel()
    {
        StartGame(Active);
        Do("wait 1");
        int credits = Economics.Instance.QuestLevelCredits;
        Assert.True(credits > 1);
        string menu = Screen();
        Assert.Contains("CreditText \"" + credits + "\"", menu);
        Assert.Contains("EnergyText \"100\"", menu);
        Assert.Contains("GetCoinsBtn", menu);
        Do("tap Quest", "wait 4");
        Assert.Contains("EnergyText", Screen());
        Assert.DoesNotContain("GetCoinsBtn", Screen());
        Economics.Instance.AddEnergy(-95);
        Do("tap QuestCancel", "tap QuestCancelConfirm", "wait 1");
        Assert.Contains("MainMenu", Screen());
        Assert.DoesNotContain("GetCoinsBtn", Screen());
        Assert.Empty(errors);
    }

    // Job 3: Legacy mode (flag off) zeroes the costs, sets the fixed quest rewards and shows coins only.
    [Fact]
    public void LegacyStartZeroesCostsAndSetsRewards()
    {
        StartGame();
        Do("wait 1");
        Assert.Equal(0, CreateData.Instance.GetTotalCost());
        Assert.Equal(1, Economics.Instance.QuestLevelCredits);
        foreach (int i in new[] { 2, 19, 39 })
            Assert.Equal(ChallengeData.RewardType.Proto, QuestData.Instance.levels[i].rewardType);
        foreach (int i in new[] { 9, 14, 24, 29 })
            Assert.Equal(ChallengeData.RewardType.Deco, QuestData.Instance.levels[i].rewardType);
        string screen = Screen();
        Assert.Contains("CoinsPanel", screen);
        Assert.DoesNotContain("Energy", screen);
        Assert.DoesNotContain("GetCoinsBtn", screen);
    }

    // Job 3: saved credits scale up with a risen total cost; an upgrade from before 3.2.0 unlocks all.
    [Fact]
    public void SavedCreditsScaleAndOldVersionsUnlockAll()
    {
        int total = CreateData.Instance.GetTotalCost();
        PlayerPrefs.SetInt("credits", 30);
        PlayerPrefs.SetInt("totalCost", total / 2);
        PlayerPrefs.SetString("appVersion", "3.1.9");
        Application.version = "3.2.0";
        StartGame(Active);
        Do("wait 1");
        Assert.Equal(30 * total / (total / 2), Economics.Instance.Credits);
        Assert.Contains("CreditText \"" + Economics.Instance.Credits + "\"", Screen());
        foreach (CreateElementData e in CreateData.Instance.protos)
            Assert.True(e.IsPurchased && !e.IsLockedByQuest, e.elementName);
        foreach (CreateElementData e in CreateData.Instance.decos)
            Assert.True(e.IsPurchased && !e.IsLockedByQuest, e.elementName);
    }
}
