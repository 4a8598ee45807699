/*
 * Wraps the IronSource SDK as an ad network that serves interstitials. The constructor initialises
 * the SDK, hooks the interstitial events and starts the first load. Show stores the caller's
 * callback in the per-type AdData. A later close or failure event then delivers the result through
 * a coroutine run on the AdManager component, and that coroutine loads the next ad. The stored
 * callback is cleared after it fires, so one show reports one result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

class IronSourceAds : IAdNetwork {
  #region CONSTANTS
  private const string APP_KEY = "YOUR_IRONSOURCE_APP_KEY";
  private const string UNIT_REWARDED = "DefaultRewardedVideo";
  private const string UNIT_INTERSTITIAL = "DefaultInterstitial";
  #endregion

  #region Fields
  /// <summary>
  /// Holds the pending callback per ad type; LoadInterstitial replaces the interstitial entry with
  /// a fresh AdData on every load.
  /// </summary>
  private readonly Dictionary<AdType, AdData> adData;
  /// <summary>
  /// Used only to reach its AdManager component, which runs the result coroutines.
  /// </summary>
  readonly GameObject gameObject;
  #endregion

  #region Lifecycle
  public IronSourceAds(GameObject gameObj) {
    gameObject = gameObj;

    IronSource.Agent.init(APP_KEY, IronSourceAdUnits.INTERSTITIAL, IronSourceAdUnits.REWARDED_VIDEO);
    adData = new Dictionary<AdType, AdData>();

    IronSourceEvents.onInterstitialAdReadyEvent += InterstitialAdReadyEvent;
    IronSourceEvents.onInterstitialAdLoadFailedEvent += InterstitialAdLoadFailedEvent;
    IronSourceEvents.onInterstitialAdShowSucceededEvent += InterstitialAdShowSucceededEvent;
    IronSourceEvents.onInterstitialAdShowFailedEvent += InterstitialAdShowFailedEvent;
    IronSourceEvents.onInterstitialAdClickedEvent += InterstitialAdClickedEvent;
    IronSourceEvents.onInterstitialAdOpenedEvent += InterstitialAdOpenedEvent;
    IronSourceEvents.onInterstitialAdClosedEvent += InterstitialAdClosedEvent;
    IronSource.Agent.setAdaptersDebug(true);

    // Loading here creates the interstitial entry in adData, which Show and FinalizeAdAndReload
    // index directly.
    LoadInterstitial();
  }
  #endregion

  #region Loading and status callbacks
  void InterstitialAdLoadFailedEvent (IronSourceError error) {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdLoadFailedEvent: " + error.getDescription() + " / " + error.getCode());
    }

    // A failed load waits ten seconds before reporting Failed and loading again, so failing loads
    // are retried at ten-second intervals rather than immediately.
    gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial, ShowResult.Failed));
  }

  void InterstitialAdShowSucceededEvent () {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdShowSucceededEvent");
    }
  }

  void InterstitialAdShowFailedEvent (IronSourceError error) {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdShowFailedEvent: " + error.getDescription());
    }

    gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial, ShowResult.Failed));
  }

  void InterstitialAdClickedEvent () {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdClickedEvent");
    }
  }

  void InterstitialAdClosedEvent () {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdClosedEvent");
    }

    // A closed ad reports Finished after one frame instead of the ten-second wait.
    gameObject.GetComponent<AdManager>().StartCoroutine(DelayedFinalizeAndReload(AdType.Interstitial, ShowResult.Finished, false));
  }

  void InterstitialAdReadyEvent () {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdReadyEvent");
    }
  }

  void InterstitialAdOpenedEvent () {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:InterstitialAdOpenedEvent");
    }
  }
  #endregion

  #region IAdNetwork implementation
  public string GetName() {
    return "IronSource";
  }

  public void OnApplicationPause (bool pauseStatus) {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:OnApplicationPause: " + pauseStatus);
    }

    IronSource.Agent.onApplicationPause(pauseStatus);
  }
  #endregion

  #region Cache
  private void LoadInterstitial() {
    if (AdManager.DEBUG_ADS_FORCE_SHOW) {
      Debug.Log(">>> IS:Loading interstitial...");
    }

    adData[AdType.Interstitial] = new AdData();
    IronSource.Agent.loadInterstitial();
  }

  private IEnumerator DelayedFinalizeAndReload(AdType type, ShowResult result, bool delay = true) {
    // Even without the delay it waits one frame before finalizing.
    if (delay) {
      yield return new WaitForSeconds(10);
    } else {
      yield return null;
    }

    FinalizeAdAndReload(type, result);
  }

  private void FinalizeAdAndReload (AdType type, ShowResult result) {
    // Clearing the callback after the call means a later event for the same ad cannot report a
    // second result.
    if (adData[type].callback != null) {
      adData[type].callback(result);
      adData[type].callback = null;
    }

    if (type == AdType.Interstitial) {
      LoadInterstitial();
    }
  }
  #endregion

  #region Public
  public bool IsReady(AdType type) {
    switch (type) {
      case AdType.Interstitial:
        if (AdManager.DEBUG_ADS_FORCE_SHOW) {
          Debug.Log(">>> IS:IsReady = " + IronSource.Agent.isInterstitialReady());
        }

        // Only interstitials are served; every other type reports not ready.
        return IronSource.Agent.isInterstitialReady();
      default:
        return false;
    }
  }

  public void Show(AdType type, Action<ShowResult> callback) {
    // When the ad is not ready the caller still gets Failed right away, so it receives a result
    // even when nothing is shown.
    if (!IsReady(type)) {
      Debug.LogError("Ad not ready: " + type);
      callback(ShowResult.Failed);
      return;
    }

    // The callback is stored before showing so the SDK's close or failure events can find it.
    adData[type].callback = callback;
    adData[type].isReady = false;

    switch (type) {
      case AdType.Interstitial:
        IronSource.Agent.showInterstitial();
        break;
      case AdType.Rewarded:
        IronSource.Agent.showRewardedVideo();
        break;
    }
  }
  #endregion
}
