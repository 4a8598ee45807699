/*
 * Plays named clips through a fixed pool of audio sources on one shared instance. Awake builds the
 * pool and a name-to-clip lookup before marking itself ready, so a Play call before that throws.
 * Play then picks the first idle source, and when every source is busy the clip is skipped with a
 * warning.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ManagedAudioClip {
    public string name;

    public AudioClip clip;

    [Range(0, 1)]
    public float volume = 1.0f;
}

public class AudioManager : MonoBehaviour {
    private const int MAX_AUDIO_SOURCES = 8;

    public List<ManagedAudioClip> clips;
    private Dictionary<string, ManagedAudioClip> nameToClip;

    private List<AudioSource> sources;
    private static AudioManager instance;
    public static AudioManager Instance { get { return instance; } }

    private bool isReady;

    void Awake() {
        // A second manager in the scene throws here, leaving the first one as Instance.
        if (instance != null)
            throw new Exception("Duplicate AudioSrc Objects");

        instance = this;
        isReady = false;

        sources = new List<AudioSource>();
        for (int i = 0; i < MAX_AUDIO_SOURCES; i++)
            sources.Add(gameObject.AddComponent<AudioSource>());

        nameToClip = new Dictionary<string, ManagedAudioClip>();
        foreach (var clip in clips) {
            // Names must be unique; a repeated name stops Awake before isReady becomes true, so
            // every later Play call throws.
            if (nameToClip.ContainsKey(clip.name))
                throw new ArgumentException("Duplicate clip name: " + clip.name);

            nameToClip[clip.name] = clip;
        }

        isReady = true;
    }

    public void PlayBtnClick() {
        Play("BtnClick");
    }

    public void PlayElementSelect() {
        Play("ElemSelect");
    }

    public void Play(string name) {
        if (!isReady)
            throw new ArgumentException("AudioManager not ready");

        if (!nameToClip.ContainsKey(name)) {
            Debug.LogWarning("Missing audio clip name: " + name);
            return;
        }

        // With eight sources, a ninth overlapping sound is dropped rather than cutting off one
        // already playing.
        foreach (var source in sources) {
            if (!source.isPlaying) {
                source.clip = nameToClip[name].clip;
                source.volume = nameToClip[name].volume;
                source.Play();
                return;
            }
        }

        Debug.LogWarning("No available sources to play audio clip: " + name);
    }
}
