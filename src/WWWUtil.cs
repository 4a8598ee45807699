using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Waits for a WWW download without the caller running a coroutine: a short-lived hidden helper
/// object runs the wait and is destroyed afterwards.
/// </summary>
public class WWWUtil : MonoBehaviour
{
  /// <summary>
  /// From the next frame on, waits until www is done, then calls done(www, ok) with ok true when the
  /// download had no error.
  /// </summary>
  public static void Wait(WWW www, Action<WWW, bool> done)
  {
    var runner = new GameObject("WWWUtil").AddComponent<WWWUtil>();
    runner.StartCoroutine(runner.WaitCR(www, done));
  }

  private IEnumerator WaitCR(WWW www, Action<WWW, bool> done)
  {
    do
    {
      yield return null;
    } while (!www.isDone);

    Destroy(gameObject);
    if (done != null)
    {
      done(www, string.IsNullOrEmpty(www.error));
    }
  }
}
