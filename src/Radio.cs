using MelvaRa;
using UnityEngine;

/// <summary>
/// The in-game radio used where the stereo is not (App instantiates the "Radio" prefab): plays
/// the game's stations through Sound, one track at a time. Skipping runs through the current
/// station's tracks and on into the next or previous station.
/// </summary>
public class Radio : MonoBehaviour
{
    public const string LogCh = "Radio";

    public readonly Command<Track> OnTrackChanged = new Command<Track>();
    public readonly Command<Station> OnStationChanged = new Command<Station>();

    public Station CurrentStation { get; private set; }
    public Track CurrentTrack { get; private set; }
    public bool IsPaused { get; private set; }

    private Station[] stations;
    private int stationIdx;
    private int trackIdx;

    private void Start()
    {
        var appMusic = AppMusicScriptableObject.LoadAppMusic();
        stations = appMusic != null && appMusic.Stations != null
            ? System.Array.FindAll(appMusic.Stations, s => s != null && s.Tracks != null && s.Tracks.Length > 0)
            : new Station[0];

        if (stations.Length == 0)
        {
            Logger.WarnCh(LogCh, "No stations to play");
            return;
        }

        stationIdx = Random.Range(0, stations.Length);
        trackIdx = Random.Range(0, stations[stationIdx].Tracks.Length);
        PlayCurrent();
    }

    /// <summary>
    /// A track that has ended (music stopped while not paused) moves the radio on.
    /// </summary>
    private void Update()
    {
        if (CurrentTrack != null && !IsPaused && PlayerPrefKeys.MusicEnabledValueCached
            && App.Instance.Sound.MusicState == Sound.MusicStates.Stop)
        {
            NextTrack();
        }
    }

    public void NextTrack()
    {
        Skip(1);
    }

    public void PrevTrack()
    {
        Skip(-1);
    }

    public void PlayPause()
    {
        App.Instance.Sound.ToggleMusicPaused();
        IsPaused = App.Instance.Sound.MusicState == Sound.MusicStates.Pause;
    }

    /// <summary>
    /// Ignored while paused, as the stereo ignores its skips, so the play/pause icon stays true.
    /// </summary>
    private void Skip(int direction)
    {
        if (stations == null || stations.Length == 0 || IsPaused)
        {
            return;
        }

        trackIdx += direction;
        if (trackIdx >= stations[stationIdx].Tracks.Length)
        {
            stationIdx = (stationIdx + 1) % stations.Length;
            trackIdx = 0;
        }
        else if (trackIdx < 0)
        {
            stationIdx = (stationIdx + stations.Length - 1) % stations.Length;
            trackIdx = stations[stationIdx].Tracks.Length - 1;
        }

        PlayCurrent();
    }

    /// <summary>
    /// With music disabled the position still moves and the displays follow, but nothing plays.
    /// </summary>
    private void PlayCurrent()
    {
        Station station = stations[stationIdx];
        Track track = station.Tracks[trackIdx];

        if (PlayerPrefKeys.MusicEnabledValueCached)
        {
            App.Instance.Sound.PlayMusic(track.Event);
        }

        if (station != CurrentStation)
        {
            CurrentStation = station;
            OnStationChanged.Fire(station);
        }
        CurrentTrack = track;
        OnTrackChanged.Fire(track);
    }
}
