using System.Collections.Generic;
using UnityEngine;

// The background music: one track at a time (menu, battle, the battle's final wave), played through the
// sound manager's music source when music is on in the settings, paused while an ad or a pause runs.
// The tracks are the audio clips "Music/<track>" in Resources.
public class AudioPlayer
{
    public enum MusicTrack
    {
        None,
        Menu,
        Battle,
        FinalWave,
    }

    private static readonly AudioPlayer instance = new AudioPlayer();

    private readonly Dictionary<MusicTrack, AudioClip> clips = new Dictionary<MusicTrack, AudioClip>();
    private MusicTrack currentTrack = MusicTrack.None;
    private AudioSource source;
    private bool isPaused;

    private AudioPlayer() { }

    public static AudioPlayer Instance { get { return instance; } }

    private static bool IsMusicOn { get { return Settings.Instance.LocalSave.IsMusicOn; } }

    public void Init()
    {
        clips.Clear();
        foreach (MusicTrack track in System.Enum.GetValues(typeof(MusicTrack)))
        {
            if (track != MusicTrack.None)
            {
                clips[track] = Resources.Load<AudioClip>("Music/" + track);
            }
        }
    }

    public void PlayMusic(MusicTrack track)
    {
        bool isSameTrackPlaying = track == currentTrack && source != null && source.isPlaying;
        currentTrack = track;
        isPaused = false;

        if (!IsMusicOn)
        {
            StopSource();
            return;
        }

        if (isSameTrackPlaying)
        {
            return;
        }

        AudioClip clip;
        clips.TryGetValue(track, out clip);
        if (clip == null)
        {
            Debug.LogWarning("AudioPlayer: no music for " + track);
            StopSource();
            return;
        }

        source = SoundManager.Instance.PlayWWWMusic(clip);
    }

    public void StopMusic()
    {
        currentTrack = MusicTrack.None;
        isPaused = false;
        StopSource();
    }

    public void PauseMusic()
    {
        if (source != null && source.isPlaying)
        {
            source.Pause();
            isPaused = true;
        }
    }

    public void ResumeMusic()
    {
        if (!isPaused)
        {
            return;
        }

        isPaused = false;
        if (source != null && IsMusicOn)
        {
            source.UnPause();
        }
    }

    // After the music setting changed: plays the track if music is on, else stops.
    public void ApplyMusicSettings(MusicTrack track)
    {
        if (IsMusicOn)
        {
            PlayMusic(track);
        }
        else
        {
            currentTrack = track;
            StopSource();
        }
    }

    private void StopSource()
    {
        if (source != null)
        {
            source.Stop();
        }
    }
}
