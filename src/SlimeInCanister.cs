using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A slime picture in a canister with its name: a RawImage (on this object or a child) shows the
/// icon and a Text child shows the label.
/// </summary>
public class SlimeInCanister : MonoBehaviour {
  public void Set(Texture2D icon, string label) {
    RawImage image = GetComponent<RawImage>();
    if (image == null) {
      image = GetComponentInChildren<RawImage>(true);
    }
    if (image != null) {
      image.texture = icon;
    }

    Text text = GetComponentInChildren<Text>(true);
    if (text != null) {
      text.text = label;
    }
  }
}
