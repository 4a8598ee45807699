/*
 * Starts the full scene and checks the menu it lands on. It then checks that quitting and starting
 * again on the same save keeps credits, the music switch and the last session time.
 */
using UnityEngine;
using Xunit;

public class StartTests : SceneTest
{
    [Fact]
    public void SceneStartsAndShowsTheMainMenu()
    {
        StartGame();
        Engine.RunFrames(100);

        Assert.Empty(errors);
        Assert.Same(Slimer.Instance, Find("Slime").GetComponent<Slimer>());
        // After 100 frames, every MonoBehaviour on an active object must have run both Awake and
        // Start. The failure message names the script and its object.
        foreach (GameObject go in Engine.AllGameObjects())
            if (go.activeInHierarchy)
                foreach (MonoBehaviour script in go.GetComponents<MonoBehaviour>())
                    Assert.True(script.awoken && script.started, script.GetType().Name + " on " + go.name);
        string screen = Screen();
        Assert.Contains("MainMenu", screen);
        Assert.Contains("Create [button]", screen);
        Assert.Contains("Quest [button]", screen);
        Assert.DoesNotContain("QuestPanel", screen);
        Assert.DoesNotContain("CreatePanel", screen);
    }

    [Fact]
    public void QuitSavesWhatWasPlayed()
    {
        StartGame();
        Do("touch 5", "tap Quest", "tap SkipSplash", "wait 1", "tap PlayButton", "wait 3", "tap MusicOnButton");
        int credits = Economics.Instance.Credits;
        Assert.True(credits > 0);
        Restart();
        Assert.Equal(credits, Economics.Instance.Credits);
        // The default of 1 means a 0 here was really saved when MusicOnButton turned the music off
        // before quitting.
        Assert.Equal(0, PlayerPrefs.GetInt(QuestManager.QUEST_MUSIC_KEY, 1));
        Assert.True(PlayerPrefs.HasKey(Slimer.LAST_SESSION_TIME_KEY));
    }
}
