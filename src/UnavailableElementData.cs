using UnityEngine;

/// <summary>
/// A create element (base or decoration) that is time-locked: its button and how long until it
/// becomes available. A class, so entries can be changed inside a foreach over the list.
/// </summary>
public class UnavailableElementData
{
  public int lockMinutes;
  public GameObject buttonObj;
  /// <summary>
  /// "proto" or "child".
  /// </summary>
  public string elementType;
  public string elemName;
  public Sprite elemPic;
  public int secondsLeft;
  public bool isAvailable;
  public bool isEnabled;
}
