/*
 * Tests DebugPanel on a hand-built hierarchy of named children: an alert with text, an info panel
 * with four labels, and a log scroll view. The labels stay empty until Open. Log messages are
 * appended with a colour per type, and the static ShowDevAlert can open the panel from outside.
 */
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DebugPanelTests : GameTest
{
    GameObject canvas, debug;
    DebugPanel panel;

    static Text Txt(string name, GameObject parent)
    {
        return Make(name, parent, typeof(Text)).GetComponent<Text>();
    }

    void Build(bool active = true)
    {
        Engine.LoadScene(() =>
        {
            canvas = Make("Canvas", null);
            debug = Make("DebugPanel", canvas);
            GameObject alert = Make("DebugAlert", debug);
            Txt("DebugAlertText", alert);
            alert.SetActive(false);
            GameObject info = Make("DebugInfoPanel", debug);
            foreach (string label in new string[] { "FPSLabel", "MEMLabel", "TierLabel", "TimeLabel" }) Txt(label, info);
            GameObject scroll = Make("LogScrollRect", Make("LogPanel", debug), typeof(ScrollRect));
            Txt("LogText", scroll);
            panel = debug.AddComponent<DebugPanel>();
            // The component is added before the object is deactivated, so Build(false) gives a
            // panel that starts hidden.
            debug.SetActive(active);
        });
    }

    string Label(string name)
    {
        return GameUtils.FindDeepChild(debug, name).GetComponent<Text>().text;
    }

    [Fact]
    public void ShowsFpsMemoryAndTimeAfterAnIntervalWhileOpen()
    {
        Build();
        Engine.Run(1f);
        // Before Open, the labels stay empty.
        Assert.Equal("", Label("FPSLabel"));

        panel.Open();
        Engine.Run(0.1f);
        Assert.Equal("", Label("FPSLabel"));
        // The labels fill between 0.1 and 0.25 s after opening, and the 1.25 s run time shows as
        // 0:01.
        Engine.Run(0.15f);

        Assert.Equal("FPS: 60.00", Label("FPSLabel"));
        Assert.Matches(new Regex(@"^MB: \d+\.\d\d$"), Label("MEMLabel"));
        Assert.Equal("Time: 0:01", Label("TimeLabel"));
        Assert.Empty(errors);
    }

    [Fact]
    public void LogLinesAreColouredByType()
    {
        Build();
        ScrollRect scroll = debug.GetComponentInChildren<ScrollRect>(true);
        // Starts scrolled to the top so that the later move to the bottom can be seen.
        scroll.normalizedPosition = new Vector2(0.5f, 1f);

        Debug.Log("hello");
        Debug.LogWarning("careful");
        Debug.LogError("broken");
        debug.SetActive(false);
        // Logged while the panel is inactive, so this message must not appear in the text.
        Debug.Log("unseen");

        Assert.Equal("<color='#0600BA'>LOG: hello\n</color><color='#00BA3C'>WARNING: careful\n</color>"
            + "<color='#FF0000'>ERROR: broken\n</color>", Label("LogText"));
        // New lines scroll the log to the bottom while keeping the horizontal position.
        Assert.Equal(new Vector2(0.5f, 0f), scroll.normalizedPosition);
    }

    [Fact]
    public void ShowDevAlertJoinsAlerts()
    {
        Build(false);

        DebugPanel.ShowDevAlert("no ads");
        DebugPanel.ShowDevAlert("no store");

        // Showing an alert activates the hidden panel.
        Assert.True(debug.activeSelf);
        Assert.True(GameUtils.FindDeepChild(debug, "DebugAlert").activeSelf);
        // A later alert is appended after a comma instead of replacing the first.
        Assert.Equal("ALERT: no ads, no store", Label("DebugAlertText"));
        Assert.Empty(errors);
    }
}
