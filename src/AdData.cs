using System;
using UnityEngine.Advertisements;

/// <summary>
/// Per ad type state of a network wrapper: the pending show callback. A class, so that
/// adData[type].callback = ... changes the stored entry.
/// </summary>
public class AdData {
  public Action<ShowResult> callback;
  public bool isReady;
}
