using System;
using UnityEngine.Advertisements;

/// <summary>
/// Per ad type state of a network wrapper: the pending show callback. A class, so that
/// adData[type].callback = ... changes the stored entry.
/// </summary>
public class AdData {
  public Action<ShowResult> callback;
  public bool isReady;
  /// <summary>
  /// Read by the first commit's AdmobAds (see GAPS 0.6); nothing assigns it, so it stays
  /// default(ShowResult).
  /// </summary>
  public ShowResult result;
}
