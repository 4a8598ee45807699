using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A button of the creator or the quest that stands for a base, a decoration or a colour. Its
/// children "Label" [Text], "Icon" [Image] and "TutorialBG" are optional.
/// </summary>
public class CreateElementButton : MonoBehaviour {
    public CreateElementData createElementData;
    public CreateColorData createColorData;

    /// <summary>
    /// Only the onboarding copy of a button shows the tutorial background.
    /// </summary>
    public bool ShowTutorialBG {
        set {
            GameObject bg = GameUtils.FindDeepChild(gameObject, "TutorialBG");
            if(bg != null) {
                bg.SetActive(value);
            }
        }
    }

    /// <summary>
    /// Shows a base or decoration. With a prefix the object is named prefix + "-" + elementName;
    /// with null the name stays.
    /// </summary>
    public void SetElementData(CreateElementData d, string namePrefix) {
        createElementData = d;
        if(d == null) {
            return;
        }

        Text label = GameUtils.DeepChild<Text>(gameObject, "Label");
        if(label != null) {
            label.text = d.buttonLabel;
        }
        Image icon = GameUtils.DeepChild<Image>(gameObject, "Icon");
        if(icon != null) {
            icon.sprite = d.buttonImage;
        }

        if(namePrefix != null) {
            gameObject.name = namePrefix + "-" + d.elementName;
        }
    }

    /// <summary>
    /// Shows a colour swatch in the button's own Image. Called again without a prefix after the
    /// colours changed; then the name stays.
    /// </summary>
    public void SetColorData(CreateColorData d, string namePrefix = null) {
        createColorData = d;
        if(d == null) {
            return;
        }

        Image image = GetComponent<Image>();
        if(image != null) {
            image.color = d.buttonColor;
        }
        Text label = GameUtils.DeepChild<Text>(gameObject, "Label");
        if(label != null) {
            label.text = d.colorName;
        }

        if(namePrefix != null) {
            gameObject.name = namePrefix + "-" + d.colorName;
        }
    }
}
