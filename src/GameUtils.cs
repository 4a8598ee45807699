using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Small helpers shared by the game's scripts: deep child lookups by name, PlayerPrefs dates,
/// editor-only key checks, an S-curve and colour conversion.
/// </summary>
public static class GameUtils {
    /// <summary>
    /// The first descendant of parent named name, searched depth-first in child order (a child,
    /// then its own descendants, then the next child). Inactive objects are searched too, so a
    /// panel can be found again after SetActive(false). Null if there is none.
    /// </summary>
    public static GameObject FindDeepChild(GameObject parent, string name) {
        if (parent == null) {
            return null;
        }
        Transform found = FindDeepChild(parent.transform, name);
        return found == null ? null : found.gameObject;
    }

    /// <summary>
    /// As FindDeepChild(GameObject, string), on transforms.
    /// </summary>
    public static Transform FindDeepChild(Transform parent, string name) {
        if (parent == null) {
            return null;
        }
        for (int i = 0; i < parent.childCount; ++i) {
            Transform child = parent.GetChild(i);
            if (child.name == name) {
                return child;
            }
            Transform found = FindDeepChild(child, name);
            if (found != null) {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Same search as FindDeepChild; null if absent.
    /// </summary>
    public static GameObject DeepChild(GameObject parent, string name) {
        return FindDeepChild(parent, name);
    }

    /// <summary>
    /// Same search as FindDeepChild; null if absent.
    /// </summary>
    public static Transform DeepChild(Transform parent, string name) {
        return FindDeepChild(parent, name);
    }

    /// <summary>
    /// The T component on the descendant named name; null if there is no such descendant or it has
    /// no T.
    /// </summary>
    public static T DeepChild<T>(GameObject parent, string name) where T : Component {
        GameObject child = FindDeepChild(parent, name);
        return child == null ? null : child.GetComponent<T>();
    }

    /// <summary>
    /// Every descendant named name (inactive ones too, and copies nested inside other matches), in
    /// depth-first child order; empty if none. The parent itself is not included.
    /// </summary>
    public static List<Transform> FindDeepChildren(Transform parent, string name) {
        var result = new List<Transform>();
        if (parent != null) {
            CollectByName(parent, name, result);
        }
        return result;
    }

    /// <summary>
    /// Every T component on the descendants of parent (inactive ones too), in depth-first child
    /// order; the parent's own components are not included.
    /// </summary>
    public static List<T> FindDeepChildren<T>(Transform parent) where T : Component {
        var result = new List<T>();
        if (parent != null) {
            result.AddRange(parent.GetComponentsInChildren<T>(true));
            result.RemoveAll(c => c.transform == parent);
        }
        return result;
    }

    private static void CollectByName(Transform parent, string name, List<Transform> result) {
        for (int i = 0; i < parent.childCount; ++i) {
            Transform child = parent.GetChild(i);
            if (child.name == name) {
                result.Add(child);
            }
            CollectByName(child, name, result);
        }
    }

    /// <summary>
    /// The date stored under key by SetPrefsDate, or def when nothing (or nothing readable) is
    /// stored. The stored value keeps its DateTimeKind (round-trip "o" format).
    /// </summary>
    public static DateTime GetPrefsDate(string key, DateTime def) {
        if (!PlayerPrefs.HasKey(key)) {
            return def;
        }
        DateTime value;
        if (DateTime.TryParse(PlayerPrefs.GetString(key, ""), CultureInfo.InvariantCulture,
                DateTimeStyles.RoundtripKind, out value)) {
            return value;
        }
        return def;
    }

    /// <summary>
    /// Stores the date under key as a string in round-trip "o" format (not saved to disk until
    /// PlayerPrefs.Save).
    /// </summary>
    public static void SetPrefsDate(string key, DateTime value) {
        PlayerPrefs.SetString(key, value.ToString("o", CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// GetKeyDown, but only in the editor (always false in a player).
    /// </summary>
    public static bool isEditorKeyDown(KeyCode key) {
        return Application.isEditor && Input.GetKeyDown(key);
    }

    /// <summary>
    /// Left shift held, in the editor only (test fast-forward).
    /// </summary>
    public static bool isEditorLeftShift {
        get { return Application.isEditor && Input.GetKey(KeyCode.LeftShift); }
    }

    /// <summary>
    /// Left control held, in the editor only.
    /// </summary>
    public static bool isEditorLeftControl {
        get { return Application.isEditor && Input.GetKey(KeyCode.LeftControl); }
    }

    /// <summary>
    /// An S-shaped ease from 0 to 1 for t in [0, 1] (t is clamped): a logistic curve
    /// 1 / (1 + e^(-a (t - b))) rescaled so that it is exactly 0 at t = 0 and 1 at t = 1.
    /// a is the steepness (larger = sharper step; a must be above 0, a near 0 gives a straight line),
    /// b is where the curve is steepest, in units of t: 0.5 is a symmetric S, values outside [0, 1]
    /// leave only one half of the S (b = -1 eases out, b = 2 eases in). Monotonically rising for any
    /// a > 0.
    /// </summary>
    public static float EaseSigmoid(float t, float a, float b) {
        t = Mathf.Clamp01(t);
        if (a <= 1e-4f) {
            return t;
        }
        double s0 = Logistic(0.0, a, b);
        double s1 = Logistic(1.0, a, b);
        double range = s1 - s0;
        if (range < 1e-9) {
            return t;
        }
        return Mathf.Clamp01((float)((Logistic(t, a, b) - s0) / range));
    }

    private static double Logistic(double t, double a, double b) {
        return 1.0 / (1.0 + Math.Exp(-a * (t - b)));
    }

    /// <summary>
    /// The colour's hue, saturation and value as {H, S, V}, each 0..1 (Color.RGBToHSV).
    /// </summary>
    public static float[] GetColorHSV(Color color) {
        float h, s, v;
        Color.RGBToHSV(color, out h, out s, out v);
        return new float[] { h, s, v };
    }

    /// <summary>
    /// Sets the transform's world x and y; z is kept. Called both as GameUtils.SetWorldPosVals(t, x, y)
    /// and as t.SetWorldPosVals(x, y).
    /// </summary>
    public static void SetWorldPosVals(this Transform t, float x, float y) {
        Vector3 pos = t.position;
        t.position = new Vector3(x, y, pos.z);
    }

    /// <summary>
    /// The text on one line: each line break ("\r\n", "\n" or "\r") becomes a single space, with the
    /// spaces around it trimmed. Null gives null.
    /// </summary>
    public static string ClearNewlines(string text) {
        if (text == null) {
            return null;
        }
        string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
        var parts = new List<string>();
        foreach (string line in lines) {
            string trimmed = line.Trim();
            if (trimmed.Length > 0) {
                parts.Add(trimmed);
            }
        }
        return string.Join(" ", parts.ToArray());
    }
}
