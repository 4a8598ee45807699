using System.Collections;
using UnityEngine;

/// <summary>
/// One coin of CoinCollector's pool. Fly waits a little, appears near the start, flies to the end
/// and hides again; the timings and jitter come from CoinCollector.Instance.
/// </summary>
public class FlyingCoin : MonoBehaviour {
  /// <summary>
  /// Counts flights; Hide and each new Fly bump it, so a running flight sees it changed and stops.
  /// </summary>
  private int flight;

  /// <summary>
  /// Hides the coin and stops its flight, if any.
  /// </summary>
  public void Hide() {
    ++flight;
    gameObject.SetActive(false);
  }

  /// <summary>
  /// Waits a random time up to maxWaitAppear, appears at from (jittered by up to xJitter and
  /// yJitter), waits a random time up to maxWaitFly, then flies to exactly to over a random time
  /// between minFlyDuration and maxFlyDuration, and hides. The flight runs on CoinCollector, which is
  /// active while coins fly, as a hidden coin cannot run coroutines itself.
  /// </summary>
  public void Fly(Vector3 from, Vector3 to) {
    ++flight;
    CoinCollector.Instance.StartCoroutine(FlyCR(flight, CoinCollector.Instance, from, to));
  }

  private IEnumerator FlyCR(int myFlight, CoinCollector collector, Vector3 from, Vector3 to) {
    float wait = UnityEngine.Random.Range(0f, collector.maxWaitAppear);
    for (float t = 0f; t < wait; t += Time.deltaTime) {
      yield return null;
      if (myFlight != flight) yield break;
    }

    Vector3 start = from + new Vector3(
      UnityEngine.Random.Range(-collector.xJitter, collector.xJitter),
      UnityEngine.Random.Range(-collector.yJitter, collector.yJitter),
      0f);
    transform.position = start;
    gameObject.SetActive(true);

    wait = UnityEngine.Random.Range(0f, collector.maxWaitFly);
    for (float t = 0f; t < wait; t += Time.deltaTime) {
      yield return null;
      if (myFlight != flight) yield break;
    }

    float duration = UnityEngine.Random.Range(collector.minFlyDuration, collector.maxFlyDuration);
    float elapsed = 0f;
    while (elapsed < duration) {
      yield return null;
      if (myFlight != flight) yield break;
      elapsed += Time.deltaTime;
      transform.position = Vector3.Lerp(start, to, Mathf.Clamp01(elapsed / duration));
    }

    transform.position = to;
    Hide();
  }
}
