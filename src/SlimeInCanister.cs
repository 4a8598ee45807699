using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slime picture in a canister with its name: the RawImage on this object shows the icon and a
/// Text child shows the label.
/// </summary>
public class SlimeInCanister : MonoBehaviour {
  public void Set(Texture2D icon, string label) {
    GetComponent<RawImage>().texture = icon;
    GetComponentInChildren<Text>(true).text = label;
  }
}
