/*
 * Acts as the stereo's game-music input, playing tracks grouped into stations from the loaded
 * scriptable object. Prepare loads the stations, Activate picks a random station and track and
 * plays it, and the skip buttons step one station with a new track index. Tick moves on to the
 * next station whenever the music has stopped playing while the input is not paused, which keeps
 * playback continuous. Station changes and playback are skipped while the cached music-enabled
 * preference is false.
 */
using System;
using UnityEngine;

namespace MelvaRa
{
    public class SAStereoInputAppMusic : SAStereoInputBase
    {
        /// <summary>
        /// Null until Prepare finds the asset; Activate indexes it, so Prepare must run first, as
        /// DoInputChange does.
        /// </summary>
        Station[] stations;
        int CurrentStationIdx { get; set; }
        Station CurrentStation
        {
            get
            {
                return stations[CurrentStationIdx];
            }
        }

        int CurrentTrackIdx { get; set; }
        Track CurrentTrack
        {
            get
            {
                return CurrentStation.Tracks[CurrentTrackIdx];
            }
        }

        public bool IsPaused { get; private set;} = false;

        public override string InputName ()
        {
            return Lang.Tran("sastereo-gamemusic","Game Music");
        }

        public override void  Prepare()
        {
            base.Prepare();

            AppMusicScriptableObject appMusic = AppMusicScriptableObject.LoadAppMusic();
            if (appMusic != null)
            {
                stations = appMusic.Stations;
            }
        }

        public override void Activate()
        {
            base.Activate();
            
            // PlayTrack and Tick read MusicEnabledValueCached, so cached preferences are refreshed
            // on each activation.
            PlayerPrefKeys.RefreshCaches();
            // A pause from an earlier activation does not carry over: the track below plays.
            IsPaused = false;

            // Integer Range excludes its maximum: with 4 stations the index is 0 to 3.
            CurrentStationIdx = UnityEngine.Random.Range(0, stations.Length);
            CurrentTrackIdx = UnityEngine.Random.Range(0, CurrentStation.Tracks.Length);

            PlayTrack(randomiseStart:false);
        }

        public override void Deactivate()
        {
            base.Deactivate();

            // stop playing
            App.Instance.Sound.StopMusic();
        }

        public override bool IsPlaying()
        {
            return !IsPaused;
        }

        public override void PlayPauseButtonPressed()
        {
            App.Instance.Sound.ToggleMusicPaused();
            // Read back from the sound state after toggling instead of flipped locally, so it
            // matches the player.
            IsPaused = App.Instance.Sound.MusicState == Sound.MusicStates.Pause;
        }


        public void NextStation()
        {
            if (!PlayerPrefKeys.MusicEnabledValueCached)
            {
                // Music is off, so don't consider skipping station!
                return;
            }

            if (IsPaused)
            {
                //Don't skip tracks if the user is in the middle of listening...
                return;
            }

            // Repeat wraps both ways: with 3 stations, 2+1 gives 0 here and 0-1 gives 2 in
            // PrevStation.
            CurrentStationIdx = (int)Mathf.Repeat(CurrentStationIdx+1, stations.Length);

            // Offsets the old index by 1 to Count-1, then wraps into the new station's range: old
            // index 5, 4 tracks, offset 1 gives 6 % 4 = 2.
            CurrentTrackIdx = (CurrentTrackIdx + UnityEngine.Random.Range(1, CurrentStation.Tracks.Length)) % CurrentStation.Tracks.Length;

            PlayTrack();
        }
        public void PrevStation()
        {
            if (!PlayerPrefKeys.MusicEnabledValueCached)
            {
                // Music is off, so don't consider skipping station!
                return;
            }

            if (IsPaused)
            {
                //Don't skip tracks if the user is in the middle of listening...
                return;
            }

            CurrentStationIdx = (int)Mathf.Repeat(CurrentStationIdx-1, stations.Length);
            CurrentTrackIdx = (CurrentTrackIdx + UnityEngine.Random.Range(1, CurrentStation.Tracks.Length)) % CurrentStation.Tracks.Length;
            PlayTrack();
        }

        public override void SkipBackButtonPressed()
        {
            PrevStation();
        }

        public override void SkipNextButtonPressed()
        {
            NextStation();
        }

        public override void Tick(float deltaTime)
        {
            base.Tick(deltaTime);

            if (!PlayerPrefKeys.MusicEnabledValueCached)
            {
                // Music is off, so don't consider skipping station!
                return;
            }

            // A state other than Play while not paused means the track ended or was stopped, so
            // the next station starts.
            if(!IsPaused && App.Instance.Sound.MusicState != Sound.MusicStates.Play)
            {
                // Goes through NextStation, so its enabled and paused checks apply again.
                SkipNextButtonPressed();
            }
        }

        private void PlayTrack(bool randomiseStart = true, float crossFade = 0.65f)
        {
            if (!PlayerPrefKeys.MusicEnabledValueCached)
            {
                // We do not play... just because we want to change station/track we do not wish to alter music state.
                return;
            }

            // The track's Event string selects the music; the now-playing display follows.
            App.Instance.Sound.PlayMusic(CurrentTrack.Event);

            var displayEvent = new SAStereoDisplayUpdateEventNowPlaying()
            {
                trackName = CurrentTrack.Name,
                artist = CurrentTrack.Artist,
                sprite = CurrentStation.Icon
            };

            UpdateUIDisplays(displayEvent);

        }

        /// <summary>
        /// The display button has no effect for this input.
        /// </summary>
        public override void DisplayButtonPressed()
        {
        }
    }
}
