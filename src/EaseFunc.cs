/// <summary>
/// Easing curves for Easings.Apply.
/// </summary>
public enum EaseFunc {
    Linear,
    SineEaseOut
}
