/*
 * Checks that MustInit makes an inactive object run its scripts, so that its CreditTextView sets
 * the text. Each listed object still keeps its own active flag.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MustInitTests : GameTest
{
    [Fact]
    public void WakesInactiveObjectsAndLeavesThemHidden()
    {
        GameObject hidden = null, shown = null;
        Engine.LoadScene(() =>
        {
            hidden = Make("EnergyText", null, typeof(Text), typeof(CreditTextView));
            hidden.GetComponent<Text>().text = "asleep";
            // The object is turned off before MustInit is added, so its text can only go from
            // "asleep" to "0" if MustInit wakes it.
            hidden.SetActive(false);
            shown = Make("Shown", null);
            MustInit mustInit = new GameObject("MustInit").AddComponent<MustInit>();
            mustInit.mustAwake = new List<GameObject> { hidden, shown };
        });

        Assert.Equal("0", hidden.GetComponent<Text>().text);
        Assert.False(hidden.activeSelf);
        Assert.True(shown.activeSelf);
        Assert.Empty(errors);
    }
}
