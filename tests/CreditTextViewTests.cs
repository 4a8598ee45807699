/*
 * Tests CreditTextView, which shows credits on a Text and counts up to a new value over several
 * frames. Calling Set with true as its second argument shows the value at once and stops any count
 * in progress.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class CreditTextViewTests : GameTest
{
    Text text;
    CreditTextView view;

    void Build()
    {
        Engine.LoadScene(() =>
        {
            GameObject go = Make("CreditText", null, typeof(Text), typeof(CreditTextView));
            text = go.GetComponent<Text>();
            view = go.GetComponent<CreditTextView>();
        });
    }

    [Fact]
    public void CountsToTheTargetInSteps()
    {
        Build();
        Assert.Equal("0", text.text);

        view.Set(700);
        List<string> shown = new List<string>();
        for (int i = 0; i < 30; i++)
        {
            Engine.RunFrames(1);
            // Records each distinct text only once, so the list shows the steps without repeats.
            if (shown.Count == 0 || shown[shown.Count - 1] != text.text) shown.Add(text.text);
        }

        Assert.Equal(new[] { "0", "100", "200", "300", "400", "500", "600", "700" }, shown);
        Assert.Empty(errors);
    }

    [Fact]
    public void SkipAnimJumpsAndEndsARunningCount()
    {
        Build();
        view.Set(700);
        Engine.RunFrames(4);
        // Four frames into the count toward 700, the text stands at 200.
        Assert.Equal("200", text.text);

        view.Set(50, true);
        Assert.Equal("50", text.text);
        Engine.RunFrames(30);

        Assert.Equal("50", text.text);
    }
}
