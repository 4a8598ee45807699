/*
 * Covers two managers: AudioManager, which plays named clips on a fixed set of eight AudioSources,
 * and MusicManager, which fades tracks chosen by id. Audio and Music each create their manager
 * inside the scene-load callback and fill its clip or track list there before returning it.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class AudioTests : GameTest
{
    static AudioClip Clip(string name, float seconds)
    {
        // The sample count is seconds times the 44100 Hz rate, so 0.5 s gives 22050 samples, a
        // half-second mono clip.
        return AudioClip.Create(name, (int)(seconds * 44100), 1, 44100, false);
    }

    static ManagedAudioClip Managed(string name, float seconds, float volume = 1f)
    {
        ManagedAudioClip managed = new ManagedAudioClip();
        managed.name = name;
        managed.clip = Clip(name, seconds);
        managed.volume = volume;
        return managed;
    }

    AudioManager Audio(params ManagedAudioClip[] clips)
    {
        AudioManager audio = null;
        Engine.LoadScene(() =>
        {
            audio = new GameObject("AudioManager").AddComponent<AudioManager>();
            audio.clips = new List<ManagedAudioClip>(clips);
        });
        return audio;
    }

    [Fact]
    public void NamedClipPlaysOnFirstIdleOfEightSources()
    {
        AudioManager audio = Audio(Managed("Short", 0.5f, 0.4f), Managed("Long", 10f));
        AudioSource[] sources = audio.GetComponents<AudioSource>();
        Assert.Equal(8, sources.Length);

        // Short takes the first idle source, source 0, with its own volume of 0.4 applied.
        audio.Play("Short");
        Assert.True(sources[0].isPlaying);
        Assert.Equal("Short", sources[0].clip.name);
        Assert.Equal(0.4f, sources[0].volume);
        for (int i = 1; i < 8; i++) audio.Play("Long");
        Assert.All(sources, s => Assert.True(s.isPlaying));
        Assert.Equal("Long", sources[1].clip.name);

        // All eight sources are busy, so this ninth request is only logged, and source 0 keeps
        // Short.
        audio.Play("Long");
        Assert.Contains("No available sources to play audio clip: Long", log);
        Assert.Equal("Short", sources[0].clip.name);

        // After 0.6 s the 0.5 s Short clip has ended, so source 0 is idle again and takes the next
        // Long.
        Engine.Run(0.6f);
        audio.Play("Long");
        Assert.Equal("Long", sources[0].clip.name);
        Assert.True(sources[0].isPlaying);
        Assert.Empty(errors);
    }

    [Fact]
    public void UnknownNameOnlyWarns()
    {
        AudioManager audio = Audio(Managed("BtnClick", 0.2f));

        audio.Play("Nope");

        Assert.Contains("Missing audio clip name: Nope", log);
        Assert.All(audio.GetComponents<AudioSource>(), s => Assert.False(s.isPlaying));
        Assert.Empty(errors);
    }

    [Fact]
    public void DuplicateNameThrows()
    {
        // Two clips share one name, and the manager must report this through the error log during
        // scene load.
        Audio(Managed("BtnClick", 0.2f), Managed("BtnClick", 0.3f));

        Assert.Contains(errors, e => e.Contains("Duplicate clip name: BtnClick"));
    }

    [Fact]
    public void MusicFadesToTrackAfterItsDelay()
    {
        MusicManager music = Music();

        // The asserted values fit a one-second wait followed by a half-second ramp up to the
        // manager volume of 0.8. The track already plays at volume 0 before 1 s. At 1.2 s the ramp
        // is 0.2/0.5 done, giving 0.32, and by 1.6 s the volume is 0.8.
        music.FadeTo("quest", 1f, 0.5f);
        AudioSource quest = music.tracks[0].audioSource;
        Engine.Run(0.95f);
        Assert.True(quest.isPlaying);
        Assert.Equal(0f, quest.volume);
        Engine.Run(0.25f);
        Assert.InRange(quest.volume, 0.3f, 0.5f);
        Engine.Run(0.4f);

        Assert.Equal(0.8f, quest.volume, 3);
        Assert.Equal("quest", music.TrackId);
        Assert.Empty(errors);
    }

    [Fact]
    public void MusicFadesAllToSilenceAndStopsThem()
    {
        MusicManager music = Music();
        music.FadeTo("quest", 0f, 0.5f);
        Engine.Run(1f);

        // With no delay, the fade down from 0.8 takes 0.5 s: about 0.4 at 0.25 s, and by 0.6 s
        // every track is stopped at volume 0.
        music.FadeTo("", 0f, 0.5f);
        AudioSource quest = music.tracks[0].audioSource;
        Engine.RunFrames(1);
        Assert.InRange(quest.volume, 0.75f, 0.8f); // the fade starts from the present volume, with no jump
        Engine.Run(0.25f);
        Assert.True(quest.isPlaying);
        Assert.InRange(quest.volume, 0.2f, 0.6f);
        Engine.Run(0.35f);

        Assert.All(music.tracks, t => Assert.False(t.audioSource.isPlaying));
        Assert.All(music.tracks, t => Assert.Equal(0f, t.audioSource.volume));
        Assert.Equal("", music.TrackId);
        Assert.Empty(errors);
    }

    MusicManager Music()
    {
        MusicManager music = null;
        Engine.LoadScene(() =>
        {
            music = new GameObject("MusicManager").AddComponent<MusicManager>();
            // Tracks fade up to this volume, which is why the first music test ends at 0.8.
            music.volume = 0.8f;
            foreach (string id in new string[] { "quest", "menu" })
            {
                Track track = new Track();
                track.id = id;
                track.clip = Clip(id, 60f);
                music.tracks.Add(track);
            }
        });
        return music;
    }
}
