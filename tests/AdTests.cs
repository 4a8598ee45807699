using System;
using GoogleMobileAds.Api;
using UnityEngine;
using UnityEngine.Advertisements;
using Xunit;

public class AdTests : SceneTest
{
    const string Active = "\"EconomicsActive\": true";
    static readonly string[] QuestAndBack = { "tap Quest", "wait 1", "tap QuestCancel", "tap QuestCancelConfirm", "wait 1" };

    int Shown(string net) { return log.FindAll(l => l.Contains("using network: " + net)).Count; }
    static int Counter() { return PlayerPrefs.GetInt("AdCreateCounter"); }
    static void LongPlayer() { GameUtils.SetPrefsDate("firstRunTime", DateTime.UtcNow.AddHours(-9)); }

    // Job 5 (AdmobAds passes on the result it was given): outside the EU, with Unity Ads not ready, the
    // backup energy ad plays on AdMob; it hides the slime and silences the music, and its normal close
    // grants the energy (not "Ad is unavailable"); AdMob loads a new ad after the close.
    [Fact]
    public void AdMobBackupAdForEnergyFinishes()
    {
        GDPRValidation.isEU = false;
        Advertisement.testReady = false;
        MobileAds.testCloseFrames = 60;
        PlayerPrefs.SetInt("energy", 5);
        StartGame(Active + ", \"AdSecondaryProb\": 100");
        Do("tap Quest", "wait 4", "tap PlayButton");
        Assert.Contains("AwardButton [button]", Screen());
        Do("tap AwardButton", "wait 0.7");
        Assert.Equal(1, Shown("AdMob"));
        Assert.False(Find("Slime").GetComponent<MeshRenderer>().enabled);
        Assert.All(Find("MusicManager").GetComponents<AudioSource>(), a => Assert.Equal(0f, a.volume));
        Do("wait 1");
        Assert.Equal(15, Economics.Instance.Energy);
        Assert.DoesNotContain("unavailable", Screen());
        Assert.True(Find("Slime").GetComponent<MeshRenderer>().enabled);
        Assert.Equal("quest-game", MusicManager.Instance.TrackId);
        Assert.True(AdManager.Instance.IsAvailable(AdFlow.GetEnergyBackup));
        Assert.Empty(errors);
    }

    // Job 4 through the Quest button: the quest flow spends the create counter (one ad every 3), shows
    // no ad below level 4 and holds the ad slot while no network is ready (IronSource is left out with
    // AdThirdProb unset); a Failed ad with no error action goes on; then the gap blocks interstitials.
    [Fact]
    public void QuestAdsFollowTheCreateCounterAndTheGap()
    {
        LongPlayer();
        GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow.AddHours(-3));
        PlayerPrefs.SetInt("AdCreateCounter", 0);
        PlayerPrefs.SetInt(QuestManager.CURRENT_LEVEL_KEY, 2);
        StartGame();
        Do(QuestAndBack); Do(QuestAndBack); Do(QuestAndBack);
        Assert.Equal(2, Counter());
        Assert.Equal(0, Advertisement.testShowCount);

        PlayerPrefs.SetInt(QuestManager.CURRENT_LEVEL_KEY, 3);
        Advertisement.testReady = false;
        Do(QuestAndBack);
        Assert.Equal(2, Counter());

        Advertisement.testReady = true;
        Advertisement.testNextResult = ShowResult.Failed;
        Do("tap Quest", "wait 1");
        Assert.Equal(1, Advertisement.testShowCount);
        Assert.Equal(0, Counter());
        Assert.Contains("LevelPreviewNumber \"Level 4\"", Screen());

        Do("tap QuestCancel", "tap QuestCancelConfirm", "wait 1");
        Do(QuestAndBack); Do(QuestAndBack); Do(QuestAndBack);
        Assert.Equal(1, Advertisement.testShowCount);
        Assert.Equal(0, Counter());
        Assert.Empty(errors);
    }

    // Counter seeds for the first ad (2 creates, 3 changes, 2 fun actions) after a 4-hour break; AdMob
    // stays unused in the EU (the answer stored) and the fallback takes Unity Ads, and the music playing
    // before the ad comes back after it; Cancel gives a create back.
    [Fact]
    public void FourHourBreakResetsCountersAndCancelGivesACreateBack()
    {
        GameUtils.SetPrefsDate("lastSessionTime", DateTime.UtcNow.AddHours(-5));
        PlayerPrefs.SetInt("AdCreateCounter", 0);
        PlayerPrefs.SetInt("AdChangeCounter", 0);
        PlayerPrefs.SetInt("AdFunCounter", 0);
        StartGame("\"AdSecondaryProb\": 100");
        Do("wait 1");
        Assert.Equal(new[] { 1, 2, 1, 1 }, new[] { Counter(), PlayerPrefs.GetInt("AdChangeCounter"),
            PlayerPrefs.GetInt("AdFunCounter"), PlayerPrefs.GetInt("AdIsEU") });
        MusicManager.Instance.FadeTo("quest-game");
        AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, () => { });
        Assert.Equal(1, Shown("Unity"));
        Do("wait 1");
        Assert.Equal("quest-game", MusicManager.Instance.TrackId);

        Do("tap Create", "wait 1", "tap CreateCancel", "tap CreateCancelConfirm", "wait 1");
        Assert.Equal(0, Counter());
        Assert.Empty(errors);
    }

    // The network rolled by AdSecondaryProb (AdMob), then the fallback in priority order (Unity Ads, then
    // IronSource with AdThirdProb 0); AdMob reloads 10 s after a failed load; an IronSource show failure
    // reaches the error action 10 s later and IronSource loads again.
    [Fact]
    public void NetworkChoiceFallbackAndReloads()
    {
        GDPRValidation.isEU = false;
        LongPlayer();
        StartGame("\"AdSecondaryProb\": 100, \"AdThirdProb\": 0");
        Do("wait 1");
        Slimer.Instance.OnChangeSlime(Slimer.DEFAULT_SLIME_NAME);
        MobileAds.testReady = false;
        Do("wait 1");
        Assert.Equal(1, Shown("AdMob"));
        Action ok = () => { };
        int failed = 0;
        AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, ok);
        Advertisement.testReady = false;
        Do("wait 1");
        AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, ok);
        Assert.Equal(new[] { 1, 1 }, new[] { Shown("Unity"), Shown("IronSource") });

        MobileAds.testReady = true;
        IronSource.testShowFails = true;
        Do("wait 11");
        AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, ok);
        Assert.Equal(2, Shown("AdMob"));
        MobileAds.testReady = false;
        Do("wait 1");
        AdManager.Instance.ShowIfAvailable(AdFlow.GetEnergyBackup, ok, () => failed++);
        Do("wait 9");
        Assert.Equal(0, failed);
        Do("wait 2");
        Assert.Equal(1, failed);
        Assert.True(IronSource.Agent.isInterstitialReady());
    }

    // Rewarded energy ads through the no-energy panel: Failed reaches the error action and blocks
    // rewarded ads for 90 s (the backup interstitial then plays, Skipped reaching its skip action); after
    // that a Skipped rewarded ad with no skip action grants the energy, the gap not applying.
    [Fact]
    public void RewardedResultsAndTheBlockAfterAFailure()
    {
        PlayerPrefs.SetInt("energy", 5);
        StartGame(Active);
        Advertisement.testNextResult = ShowResult.Failed;
        Do("tap Quest", "wait 4", "tap PlayButton", "tap AwardButton", "wait 1");
        Assert.Contains("Ad is unavailable", Screen());
        Assert.DoesNotContain("QuestNoEnergyPanel", Screen());

        Advertisement.testNextResult = ShowResult.Skipped;
        Do("tap PlayButton", "tap AwardButton", "wait 1");
        Assert.Equal("video", Advertisement.testLastPlacement);
        Assert.DoesNotContain("QuestNoEnergyPanel", Screen());
        Assert.Equal(5, Economics.Instance.Energy);

        Do("wait 86");
        Assert.False(AdManager.Instance.IsAvailable(AdFlow.GetEnergy));
        Do("wait 3");
        Advertisement.testNextResult = ShowResult.Skipped;
        Do("tap PlayButton", "tap AwardButton", "wait 1");
        Assert.Equal("rewardedVideo", Advertisement.testLastPlacement);
        Assert.Equal(15, Economics.Instance.Energy);
        Assert.Empty(errors);
    }
}
