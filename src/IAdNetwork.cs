using System;
using UnityEngine.Advertisements;

/// <summary>
/// One ad network behind AdManager (Unity Ads, AdMob, ironSource).
/// </summary>
public interface IAdNetwork {
  string GetName();

  bool IsReady(AdType type);

  /// <summary>
  /// Shows an ad of the type; callback gets how it ended.
  /// </summary>
  void Show(AdType type, Action<ShowResult> callback);

  void OnApplicationPause(bool pauseStatus);
}
