// Stand-in for the ironSource SDK's IronSourceEvents static interstitial events (raised by the IronSource stand-in).
using System;

public static class IronSourceEvents
{
    public static event Action onInterstitialAdReadyEvent;
    public static event Action<IronSourceError> onInterstitialAdLoadFailedEvent;
    public static event Action onInterstitialAdShowSucceededEvent;
    public static event Action<IronSourceError> onInterstitialAdShowFailedEvent;
    /// <summary>Never raised: nobody clicks an ad here.</summary>
#pragma warning disable 0067
    public static event Action onInterstitialAdClickedEvent;
#pragma warning restore 0067
    public static event Action onInterstitialAdOpenedEvent;
    public static event Action onInterstitialAdClosedEvent;

    /// <summary>
    /// Runs the handlers inside the IronSource stub's load call, so they fire before it returns;
    /// the SDK raises this event later, from a native callback.
    /// </summary>
    internal static void RaiseInterstitialAdReady()
    {
        if (onInterstitialAdReadyEvent != null) onInterstitialAdReadyEvent();
    }

    internal static void RaiseInterstitialAdLoadFailed(IronSourceError error)
    {
        if (onInterstitialAdLoadFailedEvent != null) onInterstitialAdLoadFailedEvent(error);
    }

    internal static void RaiseInterstitialAdShowSucceeded()
    {
        if (onInterstitialAdShowSucceededEvent != null) onInterstitialAdShowSucceededEvent();
    }

    internal static void RaiseInterstitialAdShowFailed(IronSourceError error)
    {
        if (onInterstitialAdShowFailedEvent != null) onInterstitialAdShowFailedEvent(error);
    }

    internal static void RaiseInterstitialAdOpened()
    {
        if (onInterstitialAdOpenedEvent != null) onInterstitialAdOpenedEvent();
    }

    internal static void RaiseInterstitialAdClosed()
    {
        if (onInterstitialAdClosedEvent != null) onInterstitialAdClosedEvent();
    }
}
