using System.Collections;
using UnityEngine;

/// <summary>
/// The snapshot of the level's target slime shown when the player presses Play in the preview.
/// Show(delay) shows this object after the delay and calls QuestManager.Instance.OnPreviewPlayFinish,
/// which renders the slime into the snapshot and moves the quest on to the bowl; after its short
/// show it hides. A quest that has ended by then is not moved on.
/// </summary>
public class QuestTipSnapshot : MonoBehaviour {
  /// <summary>
  /// Seconds the snapshot stays on screen.
  /// </summary>
  public float showDuration = 1.5f;

  /// <summary>
  /// Counts shows; Hide and each Show bump it, so a pending show sees it changed and stops.
  /// </summary>
  private int showId;

  /// <summary>
  /// Shows the snapshot after delay seconds. The wait runs on QuestManager, as this object is hidden
  /// until then and a hidden object cannot run coroutines.
  /// </summary>
  public void Show(float delay) {
    ++showId;
    QuestManager.Instance.StartCoroutine(ShowCR(showId, delay));
  }

  /// <summary>
  /// Hides the snapshot and cancels a pending show.
  /// </summary>
  public void Hide() {
    ++showId;
    gameObject.SetActive(false);
  }

  private IEnumerator ShowCR(int myShow, float delay) {
    for (float t = 0f; t < delay; t += Time.deltaTime) {
      yield return null;
      if (myShow != showId || !QuestManager.Instance.IsActive) yield break;
    }

    gameObject.SetActive(true);
    QuestManager.Instance.OnPreviewPlayFinish();

    for (float t = 0f; t < showDuration; t += Time.deltaTime) {
      yield return null;
      if (myShow != showId) yield break;
    }

    Hide();
  }
}
