/*
 * Checks that UnityABTestData.Update returns the named remote setting when the file has it, and
 * the default given as the third argument when it does not.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class UnityABTestDataTests : GameTest
{
    /// <summary>
    /// Writes the JSON to the remote settings file, then loads an empty scene before any test data
    /// is made.
    /// </summary>
    void LoadRemoteSettings(string json)
    {
        RemoteSettings.file = Path.Combine(dataPath, "remote.json");
        File.WriteAllText(RemoteSettings.file, json);
        Engine.LoadScene(() => { });
    }

    [Fact]
    public void ReadsTheRemoteFlag()
    {
        LoadRemoteSettings("{\"newShop\": true, \"bigCoins\": false}");
        UnityABTestData shop = new UnityABTestData("newShop", "shop", false);
        UnityABTestData coins = new UnityABTestData("bigCoins", "coins", true);

        // Both remote values differ from their defaults, so each result can only come from the
        // file.
        Assert.True(shop.Update());
        Assert.False(coins.Update());
        Assert.Empty(errors);
    }

    [Fact]
    public void FallsBackToItsDefaultWhenTheSettingIsAbsent()
    {
        LoadRemoteSettings("{\"other\": false}");
        UnityABTestData test = new UnityABTestData("newShop", "shop", true);

        Assert.True(test.Update());
        Assert.Empty(errors);
    }
}
