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
}
