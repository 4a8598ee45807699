// Stand-in for the ironSource SDK's IronSource agent (global namespace): interstitials load at once; a shown one closes a few frames later.
using System;
using UnityEngine;

public class IronSource
{
    /// <summary>Test switch: false makes loadInterstitial fail (onInterstitialAdLoadFailedEvent).</summary>
    public static bool testReady = true;

    /// <summary>Test switch: true makes showInterstitial fail (onInterstitialAdShowFailedEvent) instead of opening.</summary>
    public static bool testShowFails = false;

    /// <summary>Test switch: frames between the opened/show-succeeded events and the closed event.</summary>
    public static int testCloseFrames = 3;

    private static IronSource agent = new IronSource();

    /// <summary>The SDK's agent object; there is one.</summary>
    public static IronSource Agent
    {
        get { return agent; }
    }

    private bool interstitialReady;

    private IronSource()
    {
    }

    public void init(string appKey, params string[] adUnits)
    {
    }

    public void setAdaptersDebug(bool enabled)
    {
    }

    public void onApplicationPause(bool isPaused)
    {
    }

    /// <summary>
    /// Answers at once: onInterstitialAdReadyEvent, or onInterstitialAdLoadFailedEvent when a test set
    /// IronSource.testReady to false.
    /// </summary>
    public void loadInterstitial()
    {
        if (testReady)
        {
            interstitialReady = true;
            IronSourceEvents.RaiseInterstitialAdReady();
        }
        else
        {
            interstitialReady = false;
            IronSourceEvents.RaiseInterstitialAdLoadFailed(new IronSourceError(509, "No ads to show (test: network not ready)"));
        }
    }

    public bool isInterstitialReady()
    {
        return interstitialReady;
    }

    /// <summary>
    /// Opened and show-succeeded at once, closed testCloseFrames frames later; with testShowFails (or
    /// nothing loaded) show-failed at once instead.
    /// </summary>
    public void showInterstitial()
    {
        if (testShowFails || !interstitialReady)
        {
            interstitialReady = false;
            IronSourceEvents.RaiseInterstitialAdShowFailed(new IronSourceError(520, "Show failed (test)"));
            return;
        }

        interstitialReady = false;
        IronSourceEvents.RaiseInterstitialAdOpened();
        IronSourceEvents.RaiseInterstitialAdShowSucceeded();
        Engine.AfterFrames(Math.Max(1, testCloseFrames), IronSourceEvents.RaiseInterstitialAdClosed);
    }

    /// <summary>
    /// The wrapper never reports a rewarded video ready and subscribes to no rewarded-video events, so
    /// this is not reached from the game; it only logs.
    /// </summary>
    public void showRewardedVideo()
    {
        Debug.Log("IronSource stand-in: showRewardedVideo (no rewarded video here)");
    }
}
