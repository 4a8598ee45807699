using System;
using UnityEngine;

/// <summary>
/// Tweening between two values over a duration with an easing curve.
/// </summary>
public static class Easings {
    /// <summary>
    /// The value at time t of a tween from from to to lasting duration: from for t &lt;= 0 (a
    /// negative t holds the start), to for t &gt;= duration, the eased value in between.
    /// </summary>
    public static float Apply(float from, float to, float t, float duration, EaseFunc func) {
        if (t <= 0f) {
            return from;
        }
        if (t >= duration) {
            return to;
        }
        float p = t / duration;
        return from + (to - from) * Ease(p, func);
    }

    private static float Ease(float p, EaseFunc func) {
        switch (func) {
            case EaseFunc.SineEaseOut:
                return (float)Math.Sin(p * Math.PI * 0.5);
            case EaseFunc.Linear:
            default:
                return p;
        }
    }
}
