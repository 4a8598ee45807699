/*
 * Serializable color option: a named list of colors whose first entry, or clear when the list is
 * empty, is the main color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CreateColorData {
    public string colorName;
    public List<Color> colors;
    public Color buttonColor;
    public bool defaultColor;

    public Color mainColor {
        get {
            return  colors.Count > 0 ? colors[0] : Color.clear;
        }
    }
}
