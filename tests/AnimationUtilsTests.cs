/*
 * Tests the animation-event handlers by calling them by name through SendMessage, as animation
 * events do. PlayAudio takes a slot index into audioSources, and Disable deactivates the popup.
 * Build gives the popup a one-second clip and a two-slot array whose second slot is null.
 */
using UnityEngine;
using Xunit;

public class AnimationUtilsTests : GameTest
{
    GameObject popup;
    AudioSource sound;

    void Build()
    {
        Engine.LoadScene(() =>
        {
            popup = new GameObject("Popup", typeof(AnimationUtils), typeof(AudioSource));
            sound = popup.GetComponent<AudioSource>();
            sound.clip = AudioClip.Create("Pop", 44100, 1, 44100, false);
            popup.GetComponent<AnimationUtils>().audioSources = new AudioSource[] { sound, null };
        });
    }

    [Fact]
    public void AnimationEventsPlayAudioAndDisable()
    {
        Build();

        popup.SendMessage("PlayAudio", 0);
        Assert.True(sound.isPlaying);
        popup.SendMessage("Disable");

        Assert.False(popup.activeSelf);
        Assert.Empty(errors);
    }

    [Fact]
    public void PlayAudioIgnoresBadSlotsAndDoesNotRestart()
    {
        Build();
        // Slot 1 is null and slot 2 is past the end of the array, so both calls must be skipped
        // without any error.
        popup.SendMessage("PlayAudio", 1);
        popup.SendMessage("PlayAudio", 2);
        Assert.False(sound.isPlaying);

        popup.SendMessage("PlayAudio", 0);
        Engine.Run(0.6f);
        // At 0.6 s the one-second clip is still playing, so this call must not restart it. By 1.2
        // s the clip has ended; a restart here would have kept it playing until 1.6 s.
        popup.SendMessage("PlayAudio", 0);
        Engine.Run(0.6f);

        Assert.False(sound.isPlaying);
        Assert.Empty(errors);
    }
}
