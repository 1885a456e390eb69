using com.torvinex.audio;
using UnityEngine;

/// <summary>
/// The game's audio manager: one instance on a DontDestroyOnLoad object. Sound effects and music
/// are named by event id; a music event is the AudioClip at that Resources path. Nothing is heard
/// in this build; the music state is kept as a player would keep it, music stops when its clip has
/// played to the end, and the stereo reads the state to decide when to move on.
/// </summary>
public class Sound : MonoBehaviour
{
    public const string LogCh = "Sound";

    public enum MusicStates
    {
        Stop,
        Play,
        Pause
    }

    private static Sound instance;

    private readonly MusicChannel music = new MusicChannel();

    public MusicStates MusicState
    {
        get
        {
            if (music.CurrentEvent == null)
            {
                return MusicStates.Stop;
            }
            return music.IsPaused ? MusicStates.Pause : MusicStates.Play;
        }
    }

    public static Sound EnsureInitialized()
    {
        if (instance == null)
        {
            var go = new GameObject("Sound");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Sound>();
        }
        return instance;
    }

    public void Play(string sfxId)
    {
        if (!string.IsNullOrEmpty(sfxId))
        {
            Logger.DebugCh(LogCh, "Play sfx ", sfxId);
        }
    }

    /// <summary>
    /// Starts the event's music at once, replacing any music playing or paused.
    /// </summary>
    public void PlayMusic(string eventName)
    {
        music.Play(eventName, Resources.Load<AudioClip>(eventName).length);
        Logger.DebugCh(LogCh, "Play music ", eventName);
    }

    public void StopMusic()
    {
        if (music.CurrentEvent != null)
        {
            Logger.DebugCh(LogCh, "Stop music ", music.CurrentEvent);
        }
        music.Stop();
    }

    /// <summary>
    /// Pauses playing music and resumes paused music; stopped music stays stopped.
    /// </summary>
    public void ToggleMusicPaused()
    {
        SetMusicPaused(!music.IsPaused);
    }

    public void SetMusicPaused(bool paused)
    {
        if (music.SetPaused(paused))
        {
            Logger.DebugCh(LogCh, paused ? "Pause music " : "Resume music ", music.CurrentEvent);
        }
    }

    private void Update()
    {
        music.Advance(Time.unscaledDeltaTime);
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
