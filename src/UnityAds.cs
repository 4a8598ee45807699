/*
 * Adapts Unity Ads to the ad-network interface by mapping each ad type to a placement id and
 * passing the SDK's show result straight to the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Advertisements;

class UnityAds : IAdNetwork {
  private Dictionary<AdType, string> types;

  public UnityAds() {
    types = new Dictionary<AdType, string> () {
      { AdType.Rewarded, "rewardedVideo" },
      { AdType.Interstitial, "video" }
    };
  }

  public string GetName() {
    return "Unity";
  }

  public bool IsReady(AdType type) {
    // Types missing from the map throw; only Rewarded and Interstitial are mapped.
    return Advertisement.IsReady(types[type]);
  }

  public void OnApplicationPause(bool pauseStatus) {
  }

  public void Show(AdType type, Action<ShowResult> callback) {
    var options = new ShowOptions {
      resultCallback = res => {
        callback(res);
      }
    };

    Advertisement.Show(types[type], options);
  }
}
