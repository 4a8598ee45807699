/*
 * Plays quest levels through the host's command line and checks the screen dump, saved prefs,
 * managers and log after each step. Each test stores a starting level with Begin, starts the
 * scene, then taps through the preview, play and result panels with the Proto, Color and Deco
 * helpers. The tests cover winning and losing a level, levels with decorations or a self-poured
 * base, the last level, running out of energy, the tutorial, cancelling, notifications and the
 * music switch.
 */
using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

public class QuestTests : SceneTest
{
    /// <summary>
    /// This is a remote-settings fragment that StartGame wraps in braces and writes to remote.json.
    /// It turns EconomicsActive on for the tests that check energy and credits.
    /// </summary>
    const string Active = "\"EconomicsActive\": true";

    /// <summary>
    /// Begin stores the level before the scene starts. The preview shows the stored value plus one,
    /// so Begin(1) previews "Level 2".
    /// </summary>
    void Begin(int level, string remote = null)
    {
        PlayerPrefs.SetInt(QuestManager.CURRENT_LEVEL_KEY, level);
        StartGame(remote);
    }

    /// <summary>
    /// Each helper taps one answer button, sends the touch command that step needs, then waits a
    /// second so the result labels are on screen. Deco also confirms the colour choice before the
    /// touch.
    /// </summary>
    string Proto(string name) { return Do("tap QuestProtoButton-" + name, "touch 14", "wait 1"); }
    string Color(string name) { return Do("tap QuestProtoColorButton-" + name, "touch 12", "wait 1"); }
    string Deco(string name) { return Do("tap QuestDecoButton-" + name, "tap QuestChildColorDone", "touch 8", "wait 1"); }
    static QuestManager Quest { get { return QuestManager.Instance; } }
    static string Music { get { return MusicManager.Instance.TrackId; } }

    [Fact] // job 1
    public void LevelPlayedRightMovesOnPaysSavesAndShowsTheReward()
    {
        // This gallery slime is saved before the game starts. Winning must leave exactly one entry
        // with this uuid, renamed to five digits, an underscore and the uuid.
        string uuid = "b70df161-6660-5eb4-b0be-4fc280cf1f91";
        SlimeStorage.SaveSlime(new SlimeData { name = "old_" + uuid, uuid = uuid });
        Begin(2, Active);
        int credits = Economics.Instance.Credits;
        Do("tap GetCoinsBtn", "wait 3.3");
        // After 3.3 seconds the splash is still fading, at an alpha from 0.1 to 0.8; 0.4 seconds
        // later it is gone.
        Assert.Matches("QuestSplash \\(alpha 0\\.[1-8]", Screen());
        Do("wait 0.4");
        Assert.DoesNotContain("QuestSplash", Screen());
        Do("tap PlayButton", "wait 1");
        Assert.Equal(90, Economics.Instance.Energy);
        Assert.Contains("QuestTipSnapshot", Screen());
        Assert.Equal("Glow", GameUtils.DeepChild<Text>(Find("TipSnapshotSlime"), "CanisterLabel").text);
        Do("wait 2");
        Proto("Glow");
        Color("None");
        string s = Screen();
        Assert.Contains("ProtoResult \"right\"", s);
        Assert.Contains("ProtoColorResult \"right\"", s);
        // A right answer moves the stored level from 2 to 3 and adds QuestLevelCredits to the
        // credits. After the reward, the next preview reads "Level 4".
        Assert.Equal(3, PlayerPrefs.GetInt(QuestManager.CURRENT_LEVEL_KEY));
        Assert.Equal(credits + Economics.Instance.QuestLevelCredits, Economics.Instance.Credits);
        SlimeData saved = Assert.Single(SlimeStorage.LoadGallery().FindAll(d => d.uuid == uuid));
        Assert.Matches("^\\d{5}_" + uuid + "$", saved.name);
        Do("tap Continue");
        Assert.Contains("Label \"Glow\"", Screen());
        Do("tap RewardContinue", "tap SkipSplash", "wait 1");
        Assert.Contains("LevelPreviewNumber \"Level 4\"", Screen());
        Assert.Empty(errors);
    }

    [Fact] // job 2
    public void LevelPlayedWrongMarksThePartsAndRetryPlaysItAgain()
    {
        Begin(1);
        Do("tap Quest", "tap SkipSplash", "wait 0.7");
        Assert.DoesNotContain("QuestSplash", Screen());
        Do("tap PlayButton", "wait 3");
        Proto("Galaxy");
        Do("tap QuestDecoButton-None", "wait 0.1");
        string s = Screen();
        Assert.Contains("ProtoResult \"wrong\"", s);
        Assert.Contains("DecoResult \"wrong\"", s);
        Assert.Contains("Retry [button]", s);
        Assert.DoesNotContain("Continue", s);
        // A wrong answer shows Retry but not Continue and leaves the stored level at 1, so Retry
        // previews the same "Level 2".
        Assert.Equal(1, PlayerPrefs.GetInt(QuestManager.CURRENT_LEVEL_KEY));
        Do("tap Retry", "wait 1");
        Assert.Contains("LevelPreviewNumber \"Level 2\"", Screen());
        Assert.Empty(errors);
    }

    [Fact] // job 3
    public void TwoDecorationsThenAutoPouredBaseAndNoneColour()
    {
        Begin(7);
        Do("tap Quest", "tap SkipSplash", "wait 1", "tap PlayButton", "wait 3");
        Proto("Butter");
        // This level asks for two decorations in turn. The second is coloured by hand with Red
        // instead of through Deco, and its colour is checked on its own.
        Assert.Contains("\"Choose Decoration #1\"", Screen());
        Deco("Beads");
        Assert.Contains("\"Choose Decoration #2\"", Screen());
        Do("tap QuestDecoButton-Stars", "tap QuestDecoColorButton-Red", "tap QuestChildColorDone", "touch 8", "wait 1");
        Assert.Contains("DecoColor2Result \"right\"", Screen());
        Do("tap Continue", "tap SkipSplash", "wait 1", "tap PlayButton", "wait 3");
        // The next level pours its base itself: there is no proto panel at first, the colour panel
        // appears only after three more seconds, and its ProtoResult is "na". Winning both levels
        // takes the stored level from 7 to 9.
        Assert.DoesNotContain("QuestProtoPanel", Screen());
        Do("wait 3");
        Assert.Contains("QuestColorPanel", Screen());
        Do("tap QuestProtoColorButton-None", "wait 0.6");
        string s = Screen();
        Assert.Contains("ProtoResult \"na\"", s);
        Assert.Contains("ProtoColorResult \"right\"", s);
        Assert.Equal(9, PlayerPrefs.GetInt(QuestManager.CURRENT_LEVEL_KEY));
        Assert.Empty(errors);
    }

    [Fact] // job 3: a decoration with no colours to pick (Foam), right and wrong
    public void FoamIsStirredInWithoutAColourPick()
    {
        // Level 33 opens straight on the decoration step after seven seconds. Foam takes no
        // colour, so DecoColorResult is "na".
        Begin(33);
        Do("tap Quest", "tap SkipSplash", "wait 1", "tap PlayButton", "wait 7", "tap QuestDecoButton-Foam", "touch 8", "wait 1");
        string s = Screen();
        Assert.Contains("DecoResult \"right\"", s);
        Assert.Contains("DecoColorResult \"na\"", s);
        Do("tap Continue", "tap SkipSplash", "wait 1");
        // Winning stores 34, which is shown as "Level 35". On that level two Foam picks are both
        // wrong, and Retry appears.
        Assert.Contains("LevelPreviewNumber \"Level 35\"", Screen());
        Do("tap PlayButton", "wait 3");
        Proto("Cloud");
        Color("Yellow");
        Do("tap QuestDecoButton-Foam", "touch 8", "wait 1", "tap QuestDecoButton-Foam", "touch 8", "wait 1");
        s = Screen();
        Assert.Contains("DecoResult \"wrong\"", s);
        Assert.Contains("Deco2Result \"wrong\"", s);
        Assert.Contains("Retry [button]", s);
        Assert.Empty(errors);
    }

    [Fact] // job 4
    public void LastLevelShowsTheCompletePanel()
    {
        // This is the last index in QuestData's level list, so tapping Quest opens the complete
        // panel instead of a preview.
        Begin(QuestData.Instance.levels.Count - 1);
        Do("tap Quest", "wait 4");
        string s = Screen();
        Assert.Contains("QuestCompletePanel", s);
        Assert.DoesNotContain("ChallengePreviewPanel", s);
        Do("tap QuestCompleteClose", "wait 1");
        Assert.Contains("MainMenu", Screen());
        Assert.Empty(errors);
    }

    [Fact] // job 5
    public void OutOfEnergyPanelAwardsFailsAndRefills()
    {
        // An energy of 5 is stored before the start, so PlayButton opens the no-energy panel.
        PlayerPrefs.SetInt("energy", 5);
        Begin(0, Active);
        // With no ad ready, the panel shows only the refill timer as mm:ss and no award button.
        Advertisement.testReady = false;
        Do("tap Quest", "tap SkipSplash", "wait 1", "tap PlayButton");
        string s = Screen();
        Assert.Matches("EnergyTimer \"\\d\\d:\\d\\d\"", s);
        Assert.DoesNotContain("AwardButton", s);
        Do("tap NoEnergyClose");
        Advertisement.testReady = true;
        // A failed ad shows "Ad is unavailable" and closes the panel. The next award leaves energy
        // at 15 and the quest in Preview.
        Advertisement.testNextResult = ShowResult.Failed;
        Do("tap PlayButton", "tap AwardButton", "wait 1");
        s = Screen();
        Assert.Contains("Ad is unavailable", s);
        Assert.DoesNotContain("QuestNoEnergyPanel", s);
        Do("tap PlayButton", "tap AwardButton", "wait 1");
        Assert.Equal(15, Economics.Instance.Energy);
        Assert.Equal(QuestManager.State.Preview, Quest.state);
        // Back at 5 energy, play is refused again. Moving the last refill 16 minutes back brings
        // energy to 25 within one short wait and closes the panel.
        Economics.Instance.AddEnergy(-10);
        Do("tap PlayButton");
        Assert.Equal(QuestManager.State.NoEnergy, Quest.state);
        GameUtils.SetPrefsDate("energyLastRefill", DateTime.UtcNow.AddMinutes(-16));
        Do("wait 0.1");
        Assert.Equal(25, Economics.Instance.Energy);
        Assert.DoesNotContain("QuestNoEnergyPanel", Screen());
        Assert.Empty(errors);
    }

    [Fact] // job 6 (started from the creator's quest-lock panel)
    public void TutorialPointsAtTheRightButtonsAndTheTipHides()
    {
        // There is no Begin here: the quest is reached from the creator. The onboarding overlay
        // shows a clone of the Jelly button and places its arrow at the real button's position.
        StartGame();
        Do("tap Create", "wait 2", "tap CreateProtoButton-Glow", "tap GotoQuest", "tap SkipSplash", "wait 1", "tap PlayButton", "wait 3");
        GameObject overlay = Find("QuestOnboardPanelOverlay");
        GameObject clone = GameUtils.DeepChild(overlay, "Clones").transform.GetChild(0).gameObject;
        Assert.Equal("QuestProtoButton-Jelly(Clone)", clone.name);
        Assert.True(GameUtils.DeepChild(clone, "TutorialBG").activeSelf);
        Assert.Equal(Find("QuestProtoButton-Jelly").transform.position, GameUtils.DeepChild(overlay, "Arrow").transform.position);
        Proto("Jelly");
        Assert.False(overlay.activeSelf);
        // The tip panel is still up one second after TipHide and gone 1.5 seconds later. Each
        // later step again offers a cloned button to pick.
        Do("tap TipButton", "tap TipHide", "wait 1");
        Assert.True(Find("QuestTipPanel").activeSelf);
        Do("wait 1.5");
        Assert.False(Find("QuestTipPanel").activeSelf);
        Assert.Contains("QuestProtoColorButton-Blue(Clone)", Screen());
        Color("Blue");
        Assert.Contains("QuestDecoButton-Beads(Clone)", Screen());
        // On the second tip, TipHide tapped after a one-second wait has closed the panel within
        // 0.3 seconds.
        Do("tap TipButton", "wait 1", "tap TipHide", "wait 0.3");
        Assert.False(Find("QuestTipPanel").activeSelf);
        Assert.Empty(errors);
    }

    [Fact] // job 7
    public void CancelReturnsToTheMenuAndANotificationEndsTheCreator()
    {
        Begin(1);
        Do("tap Quest", "tap SkipSplash", "wait 1", "tap PlayButton", "tap QuestCancel", "tap QuestCancelConfirm", "wait 2");
        Assert.False(Quest.IsActive);
        Assert.Contains("MainMenu", Screen());
        Do("tap Create", "wait 2");
        // This is called directly while the creator is open. It must close CreatePanel, preview
        // the stored level and log the start with startFrom=Notification.
        Quest.OnPlayFromNotification();
        Do("wait 1");
        string s = Screen();
        Assert.DoesNotContain("CreatePanel", s);
        Assert.Contains("LevelPreviewNumber \"Level 2\"", s);
        Assert.Contains("QuestStartLevel {startFrom=Notification", string.Join("\n", log));
        Assert.Empty(errors);
    }

    [Fact] // job 8
    public void MusicPlaysInPlayStatesAndTheSwitchIsRemembered()
    {
        Begin(13);
        Do("tap Quest", "tap SkipSplash", "wait 1");
        // The quest track plays from the preview into play. MusicOnButton stops it, leaving
        // TrackId empty, and MusicOffButton starts it again.
        Assert.Equal("quest-game", Music);
        Do("tap PlayButton", "wait 7");
        Assert.Equal("quest-game", Music);
        Do("tap MusicOnButton");
        Assert.Equal("", Music);
        Do("tap MusicOffButton");
        Assert.Equal("quest-game", Music);
        Do("tap QuestDecoButton-None");
        // Finishing the level stops the track even though the switch is on.
        Assert.Equal("", Music);
        string s = Screen();
        Assert.Contains("DecoResult \"right\"", s);
        Assert.Contains("Continue [button]", s);
        // Switching music off, cancelling and reopening the quest stores 0 under QUEST_MUSIC_KEY,
        // keeps the track silent and shows MusicOffButton.
        Do("tap Continue", "tap PlayButton", "wait 3", "tap MusicOnButton", "tap QuestCancel", "tap QuestCancelConfirm", "wait 1", "tap Quest", "wait 1");
        Assert.Equal(0, PlayerPrefs.GetInt(QuestManager.QUEST_MUSIC_KEY));
        Assert.Equal("", Music);
        Assert.Contains("MusicOffButton", Screen());
        Assert.Empty(errors);
    }
}
