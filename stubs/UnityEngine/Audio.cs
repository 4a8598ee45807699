// Stand-in for Unity's UnityEngine.AudioClip and AudioSource: silent; a source "plays" until its clip's length (scaled by pitch) has passed on the game clock, or for ever when looping.
using System;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        int m_Samples;
        int m_Channels = 1;
        int m_Frequency = 44100;

        AudioClip()
        {
        }

        public float length { get { return m_Frequency > 0 ? (float)m_Samples / m_Frequency : 0f; } }

        /// <summary>Unity's factory: a silent clip of lengthSamples samples at frequency Hz.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            if (frequency <= 0)
                throw new ArgumentException("AudioClip.Create: frequency must be positive");
            AudioClip clip = new AudioClip();
            clip.name = name;
            clip.m_Samples = lengthSamples;
            clip.m_Channels = channels;
            clip.m_Frequency = frequency;
            return clip;
        }

        /// <summary>Host side: a silent clip that lasts the given seconds.</summary>
        public static AudioClip Create(string name, float lengthSeconds)
        {
            return Create(name, (int)Math.Round(lengthSeconds * 44100.0), 1, 44100, false);
        }
    }

    public class AudioSource : Behaviour
    {
        [SerializeField] AudioClip m_Clip;
        [SerializeField] float m_Volume = 1f;
        [SerializeField] float m_Pitch = 1f;
        [SerializeField] bool m_Loop = false;

        bool played;
        float startTime;

        public AudioClip clip
        {
            get { return m_Clip; }
            set { m_Clip = value; }
        }

        public float volume
        {
            get { return m_Volume; }
            set { m_Volume = Mathf.Clamp01(value); }
        }

        public float pitch
        {
            get { return m_Pitch; }
            set { m_Pitch = value; }
        }

        public bool loop
        {
            get { return m_Loop; }
            set { m_Loop = value; }
        }

        public bool isPlaying
        {
            get
            {
                if (!played || m_Clip == null)
                    return false;
                if (m_Loop || m_Pitch == 0f)
                    return true;
                return Time.time < startTime + m_Clip.length / Math.Abs(m_Pitch);
            }
        }

        public void Play()
        {
            if (m_Clip == null)
                return;
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            played = true;
            startTime = Time.time;
        }

        public void Stop()
        {
            played = false;
        }

        // Unity stops a source when it or its object is disabled.
        void OnDisable()
        {
            played = false;
        }
    }
}
