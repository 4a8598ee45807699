/*
 * Wraps the Google Mobile Ads interstitial as one of AdManager's networks; other ad types are
 * never ready. The constructor initialises the SDK and calls LoadInterstitial, which waits on a
 * one-time GDPR check stored in PlayerPrefs and loads only when the stored flag says the user is
 * outside the EU. Show keeps the caller's callback in adData. A close or load failure goes through
 * DelayedFinalizeAndReload, run as a coroutine on AdManager, which runs that callback once,
 * destroys the ad and starts the next load.
 */
using GoogleMobileAds.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

class AdmobAds : IAdNetwork
{
    private const string PUBLISHER_ID = "pub-0000000000000000";
    private static string APP_ID = "ca-app-pub-0000000000000000~0000000000";
    /// <summary>
    /// Not const because debug mode swaps it in LoadInterstitial.
    /// </summary>
    private string INTERSTITIAL_ID = "ca-app-pub-0000000000000000/0000000000";

    /// <summary>
    /// PlayerPrefs flag, 1 for EU and 0 otherwise; it is absent until the GDPR check succeeds.
    /// </summary>
    private const string AD_IS_EU_KEY = "AdIsEU";

    private InterstitialAd interstitial;

    /// <summary>
    /// Per-type record of the pending show callback; an entry exists only after LoadInterstitial
    /// has passed its EU checks.
    /// </summary>
    private readonly Dictionary<AdType, AdData> adData;

    private readonly GameObject gameObject;

    public AdmobAds(GameObject gameObj)
    {
        this.gameObject = gameObj;

        adData = new Dictionary<AdType, AdData>();

        MobileAds.Initialize(APP_ID);

        LoadInterstitial();
    }

    public string GetName()
    {
        return "AdMob";
    }

    /// <summary>
    /// Returns true only once the EU flag is stored. Otherwise it starts the check and returns
    /// false; on success the flag is written and a finalize one frame later calls LoadInterstitial
    /// again, and on error the same retry waits 120 s.
    /// </summary>
    private bool InitEUStatus(AdType type)
    {
        if (!PlayerPrefs.HasKey(AD_IS_EU_KEY))
        {
            GDPRValidation.GDPRStatusCheck(gameObject.GetComponent<AdManager>(), PUBLISHER_ID, (isEU, error) =>
            {
                string evt = "AdGDPR";
                var parameters = new Dictionary<string, object>
                {
                        {"isEU", isEU},
                        {"error", error},
                };
                Slimer.AnalyticsEvent(evt, parameters);

                if (String.IsNullOrEmpty(error))
                {
                    PlayerPrefs.SetInt(AD_IS_EU_KEY, isEU ? 1 : 0);

                    AdManager.Instance.StartCoroutine(DelayedFinalizeAndReload(type, ShowResult.Failed, 0));
                }
                else
                {
                    AdManager.Instance.StartCoroutine(DelayedFinalizeAndReload(type, ShowResult.Failed, 120));
                }
            });

            return false;
        }

        return true;
    }

    private bool IsUserEU()
    {
        // A missing flag counts as EU.
        return PlayerPrefs.GetInt(AD_IS_EU_KEY, 1) == 1;
    }

    private void LoadInterstitial()
    {
        if (!InitEUStatus(AdType.Interstitial))
        {
            return;
        }

        // EU users get no interstitial load, so IsReady stays false and AdManager falls back to
        // another network.
        if (IsUserEU())
        {
            return;
        }

        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>> AM:Loading interstitial...");
        }

        // A fresh entry replaces the old one; on the reload path FinalizeAdAndReload has already
        // run the old callback.
        adData[AdType.Interstitial] = new AdData();

        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            INTERSTITIAL_ID = "ca-app-pub-3940256099942544/1033173712";
        }

        // Each load creates a new InterstitialAd with its own handlers; the previous one was
        // destroyed in FinalizeAdAndReload.
        this.interstitial = new InterstitialAd(INTERSTITIAL_ID);

        // Called when an ad request has successfully loaded.
        this.interstitial.OnAdLoaded += HandleOnAdLoaded;
        // Called when an ad request failed to load.
        this.interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        // Called when an ad is shown.
        this.interstitial.OnAdOpening += HandleOnAdOpened;
        // Called when the ad is closed.
        this.interstitial.OnAdClosed += HandleOnAdClosed;
        // Called when the ad click caused the user to leave the application.
        this.interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        this.interstitial.LoadAd(request);
    }

    public void OnApplicationPause(bool pauseStatus)
    {
    }

    #region Interstitial callback handlers

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:HandleAdLoaded event received");
        }
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:HandleFailedToReceiveAd with message: " + args.Message);
        }
        // Retries after 10 s; a pending Show callback, if any, receives Failed at that point.
        gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial, ShowResult.Failed, 10));
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:HandleAdOpened event received");
        }
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:HandleAdClosed event received");
        }
        // Every close is reported as Finished, one frame later.
        gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial, ShowResult.Finished, 0));
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:HandleAdLeavingApplication event received");
        }
    }
    #endregion

    #region interface IAdNetwork

    /// <summary>
    /// Only interstitials can be ready; a null or still-loading ad reports false.
    /// </summary>
    public bool IsReady(AdType type)
    {
        switch (type)
        {
            case AdType.Interstitial:
                bool isReadyInterstitial = this.interstitial != null && this.interstitial.IsLoaded();
                if (AdManager.DEBUG_ADS_FORCE_SHOW)
                {
                    Debug.Log(">>>>> AM:IsReady (Interstitial): " + isReadyInterstitial);
                }
                return isReadyInterstitial;
        }

        return false;
    }

    public void Show(AdType type, Action<ShowResult> callback)
    {
        // When the ad is not ready, the callback gets Failed at once, before Show returns;
        // otherwise it waits in adData until a close or load failure finalises it.
        if (!IsReady(type))
        {
            Debug.LogError("Ad not ready: " + type);

            callback(ShowResult.Failed);
            return;
        }

        adData[type].callback = callback;
        adData[type].isReady = false;

        switch (type)
        {
            case AdType.Interstitial:
                this.interstitial.Show();
                break;

            case AdType.Rewarded:

                break;
        }
    }
    #endregion

    private IEnumerator DelayedFinalizeAndReload(AdType type, ShowResult result, float delay = 10f)
    {
        if (AdManager.DEBUG_ADS_FORCE_SHOW)
        {
            Debug.Log(">>>>> AM:DelayedFinalizeAndReload: " + delay);
        }

        // Delays up to 0.1 s wait one frame; the finalize always runs from a coroutine on
        // AdManager, inside Unity's frame loop rather than inside the SDK event.
        if (delay > 0.1f)
        {
            yield return new WaitForSeconds(delay);
        }
        else
        {
            yield return null;
        }

        FinalizeAdAndReload(type, result);
    }

    /// <summary>
    /// The callback is cleared after its call so that a later finalize cannot run it twice, and the
    /// reload passes through the GDPR and EU checks again.
    /// </summary>
    private void FinalizeAdAndReload(AdType type, ShowResult result)
    {
        if (adData.ContainsKey(type))
        {
            if (adData[type].callback != null)
            {
                if (AdManager.DEBUG_ADS_FORCE_SHOW)
                {
                    Debug.Log(">>> AM:running callback");
                }
                adData[type].callback(result);
                adData[type].callback = null;
            }
        }

        switch (type)
        {
            case AdType.Interstitial:
                if (this.interstitial != null)
                {
                    this.interstitial.Destroy();
                }
                this.interstitial = null;
                this.LoadInterstitial();
                break;
        }
    }
}
