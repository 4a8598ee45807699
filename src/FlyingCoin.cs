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
    CoinCollector collector = CoinCollector.Instance;
    MonoBehaviour runner = collector != null ? (MonoBehaviour)collector : this;
    runner.StartCoroutine(FlyCR(flight, collector, from, to));
  }

  private IEnumerator FlyCR(int myFlight, CoinCollector collector, Vector3 from, Vector3 to) {
    float xJitter = collector != null ? collector.xJitter : 0f;
    float yJitter = collector != null ? collector.yJitter : 0f;
    float minFlyDuration = collector != null ? collector.minFlyDuration : 0.3f;
    float maxFlyDuration = collector != null ? collector.maxFlyDuration : 0.9f;
    float maxWaitAppear = collector != null ? collector.maxWaitAppear : 0f;
    float maxWaitFly = collector != null ? collector.maxWaitFly : 0f;

    float wait = UnityEngine.Random.Range(0f, maxWaitAppear);
    for (float t = 0f; t < wait; t += Time.deltaTime) {
      yield return null;
      if (myFlight != flight) yield break;
    }

    Vector3 start = from + new Vector3(
      UnityEngine.Random.Range(-xJitter, xJitter),
      UnityEngine.Random.Range(-yJitter, yJitter),
      0f);
    transform.position = start;
    gameObject.SetActive(true);

    wait = UnityEngine.Random.Range(0f, maxWaitFly);
    for (float t = 0f; t < wait; t += Time.deltaTime) {
      yield return null;
      if (myFlight != flight) yield break;
    }

    float duration = UnityEngine.Random.Range(minFlyDuration, maxFlyDuration);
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
