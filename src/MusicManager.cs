/*
 * Crossfades looping music tracks chosen by id. Awake gives each track its own silent, looping
 * AudioSource and indexes the tracks by id. FadeTo picks the target track and snapshots every
 * track's volume. Update then ramps the target toward full volume and all the others toward
 * silence, and stops the others when the fade ends. The master volume scales every result.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class Track
{
    public string id;
    public AudioClip clip;
    [HideInInspector]
    public AudioSource audioSource;
    [HideInInspector]
    public float startVolume;
}

public class MusicManager : MonoBehaviour
{
    public const float DEFAULT_FADE_DURATION = 0.5f;

    public float volume = 1f;
    public List<Track> tracks = new List<Track>();

    protected bool inFade;

    protected Dictionary<string, Track> idToTrack = new Dictionary<string, Track> ();
    protected Track current;
    protected float fadeDuration;
    protected float timer;

    public static MusicManager Instance
    {
        get
        {
            return instance;
        }
    }

    public string TrackId
    {
        get
        {
            return current != null ? current.id : string.Empty;
        }
    }

    protected static MusicManager instance;

    public void Awake ()
    {
        instance = this;

        foreach (var track in tracks)
        {
            idToTrack [track.id] = track;
            // Создаём и настраиваем
            track.audioSource = gameObject.AddComponent<AudioSource> ();
            track.audioSource.clip = track.clip;
            track.audioSource.loop = true;
            track.audioSource.volume = 0f;
        }
    }

    /// <summary>
    /// An unknown or empty id fades everything out, because newCurrent stays null. Asking again for
    /// the current track while no fade is running does nothing. During a fade, the same request
    /// restarts the ramp from the current volumes.
    /// </summary>
    public void FadeTo (string trackID = "", float delay = 0f, float duration = DEFAULT_FADE_DURATION)
    {
        Track newCurrent = null;
        if (idToTrack.ContainsKey (trackID))
        {
            newCurrent = idToTrack [trackID];
        }

        if (newCurrent == current && !inFade)
        {
            return;
        }
        
        current = newCurrent;
        // A track that is still playing (faded out or mid-fade) goes on from where it is.
        if (current != null && !current.audioSource.isPlaying)
        {
            current.audioSource.Play ();
        }

        foreach (var track in tracks)
        {
            // Start volumes are stored relative to the master volume, because Update multiplies by
            // it again. For example, a master volume of 0.5 and a source volume of 0.25 give 0.5,
            // so the fade resumes from the level that is heard now.
            track.startVolume = volume > 0f ? track.audioSource.volume / volume : 0f;            
        }

        fadeDuration = duration;
        inFade = true;
        // The timer starts at minus the delay, so the ramp's elapsed time reaches zero only after
        // the delay has passed.
        timer = -delay;
    }

    public void Update ()
    {
        if (inFade)
        {
            timer += Time.deltaTime;
            foreach (var track in tracks)
            {
                track.audioSource.volume = Easings.Apply (track.startVolume, track == current ? 1f : 0f, timer, fadeDuration, EaseFunc.Linear) * volume;
            }
            // Останавливаем треки с нулевой громкостью
            if (timer >= fadeDuration)
            {
                foreach (var track in tracks)
                {
                    if (track != current)
                    {
                        track.audioSource.Stop ();
                    }
                }
                inFade = false;
            }
        }
    }
}
