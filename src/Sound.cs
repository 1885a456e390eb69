using com.torvinex.audio;
using UnityEngine;

/// <summary>
/// The game's audio manager: one instance on a DontDestroyOnLoad object. Sound effects and music
/// are named by event id. Nothing is heard in this build; the music state is kept as a player
/// would keep it, and the stereo reads it to decide when to move on.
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
        music.Play(eventName);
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

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
