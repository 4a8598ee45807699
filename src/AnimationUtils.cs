/*
 * Deactivates this object or plays an indexed audio source, skipping bad indices, null entries and
 * sources already playing.
 */
using UnityEngine;

public class AnimationUtils : MonoBehaviour {
  public AudioSource[] audioSources;

  void Disable() {
    gameObject.SetActive(false);
  }

  void PlayAudio(int id) {
    if (audioSources.Length <= id)
      return;
    if (audioSources[id] == null)
      return;

    if (!audioSources[id].isPlaying)
      audioSources[id].Play();
  }
}
