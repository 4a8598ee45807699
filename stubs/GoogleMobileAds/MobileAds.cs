// Stand-in for Google Mobile Ads' GoogleMobileAds.Api.MobileAds (no network: Initialize does nothing; holds the test switches).
using System;

namespace GoogleMobileAds.Api
{
    public static class MobileAds
    {
        /// <summary>Test switch: false makes every InterstitialAd.LoadAd fail (OnAdFailedToLoad).</summary>
        public static bool testReady = true;

        /// <summary>Test switch: frames between Show (OnAdOpening) and OnAdClosed.</summary>
        public static int testCloseFrames = 3;

        public static void Initialize(string appId)
        {
        }
    }
}
