using System;
using UnityEngine;
using Xunit;

public class IAPTests : SceneTest
{
    // The IAP test panel's purchases through the store: unpaid ones change nothing; paid ones show "NoAds"
    // with the button off and 60 coins, stop every ad and refill energy every second; ClearAll clears both.
    [Fact]
    public void TestPanelBuysThroughTheStore()
    {
        StartGame("\"EconomicsActive\": true");
        Do("tap NoAdsButton", "tap Buy10", "wait 0.1");
        Assert.Contains("AdsLabel \"Ads\"\n  CoinsLabel \"0\"\n  NoAdsButton [button]\n", Screen());

        BillingStore.MarkPaid(IAPManager.PRODUCT_NO_ADS);
        BillingStore.MarkPaid(IAPManager.PRODUCT_COINS_10, true);
        BillingStore.MarkPaid(IAPManager.PRODUCT_COINS_50, true);
        Do("tap NoAdsButton", "tap Buy10", "tap Buy50", "wait 0.1");
        Assert.Contains("AdsLabel \"NoAds\"\n  CoinsLabel \"60\"\n  NoAdsButton [button, not interactable]", Screen());
        Assert.False(AdManager.Instance.IsAvailable(AdFlow.GetEnergy));

        Do("tap Quest", "wait 4", "tap PlayButton");
        Assert.Contains("EnergyTimer \"00:01\"", Screen());
        GameUtils.SetPrefsDate("energyLastRefill", DateTime.UtcNow.AddSeconds(-1));
        Do("wait 0.1");
        Assert.Equal(100, Economics.Instance.Energy);

        Do("tap ClearAll", "wait 0.1");
        Assert.Contains("AdsLabel \"Ads\"\n  CoinsLabel \"0\"\n  NoAdsButton [button]\n", Screen());
        Assert.Empty(errors);
    }
}
