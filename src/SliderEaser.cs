using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Added to the StirSlider object (which holds a Slider). Set gives the target progress 0..1; the
/// shown value eases toward it each frame (or jumps), and Finish tells when the bar is full. The
/// shown value 0..1 is put on the slider across its minValue..maxValue.
/// </summary>
public class SliderEaser : MonoBehaviour {
  /// <summary>
  /// Share of the remaining distance covered per second (exponential ease).
  /// </summary>
  public float smoothing = 6f;

  /// <summary>
  /// Least speed in values per second, so the shown value arrives instead of creeping.
  /// </summary>
  public float minSpeed = 0.3f;

  /// <summary>
  /// Shown values this close to 1 count as the end.
  /// </summary>
  private const float END_EPSILON = 0.001f;

  private Slider slider;
  private float target;
  private float shown;

  void Awake() {
    slider = GetComponent<Slider>();
    shown = 0f;
    if (slider != null && slider.maxValue > slider.minValue) {
      shown = Mathf.Clamp01((slider.value - slider.minValue) / (slider.maxValue - slider.minValue));
    }
    target = shown;
  }

  /// <summary>
  /// Sets the target (clamped to 0..1). With animate the shown value eases toward it over the next
  /// frames; without, it jumps there now.
  /// </summary>
  public void Set(float value, bool animate) {
    target = Mathf.Clamp01(value);
    if (!animate) {
      shown = target;
      Show();
    }
  }

  /// <summary>
  /// True once the shown value has reached the end (1).
  /// </summary>
  public bool Finish() {
    return shown >= 1f - END_EPSILON;
  }

  void Update() {
    if (shown == target) {
      return;
    }

    float diff = target - shown;
    float step = Mathf.Max(Mathf.Abs(diff) * smoothing, minSpeed) * Time.deltaTime;
    if (Mathf.Abs(diff) <= step) {
      shown = target;
    } else {
      shown += diff > 0 ? step : -step;
    }
    Show();
  }

  private void Show() {
    if (slider != null) {
      slider.value = Mathf.Lerp(slider.minValue, slider.maxValue, shown);
    }
  }
}
