using System;
using System.Runtime.InteropServices;
using UnityEngine;
using RenviDex;

namespace RenviDex
{
    public class SAAppleMusic : MonoBehaviour
    {
        private delegate void SAAppleMusicStatusCallback(int iosMusicStatus, int appleMusicStatus, int storeCountryCodeState, string musicStoreCountry);
        private delegate void SAAppleMusicPlaybackStateCallback(int playbackState);
        private delegate void SAAppleMusicPlaybackInfoCallback(string trackName, string artistName);

        public delegate void AppleMusicStateChanged(eIOSMusicLibraryStatus iosMusicStatus, eAppleMusicStatus appleMusicStatus, eStoreCountryCodeState storeCountryCodeState, string musicStoreCountry);
        public delegate void AppleMusicPlaybackStateChanged(ePlaybackState playbackState);
        public delegate void AppleMusicPlaybackInfoChanged(string trackName, string trackArtist);
        public delegate void AppleMusicInitialisationChanged(eAppleMusicInitialisationStatus initialisationStatus);

        public static event AppleMusicStateChanged OnAppleMusicStateChanged;
        public static event AppleMusicPlaybackStateChanged OnAppleMusicPlaybackStateChanged;
        public static event AppleMusicPlaybackInfoChanged OnAppleMusicPlaybackInfoChanged;
        public static event AppleMusicInitialisationChanged OnAppleMusicInitialisationChanged;

        public enum eFeaturesRequired
        {
            IOS_MUSIC_LIBRARY_AUTHORISATION = 0x1,
            APPLE_MUSIC_SUBSCRIPTION_STATUS = 0x2,
            MUSIC_STORE_COUNTRY_CODE = 0x4
        }

        public const int ALL_FEATURES_REQUIRED = (int)(eFeaturesRequired.IOS_MUSIC_LIBRARY_AUTHORISATION | eFeaturesRequired.APPLE_MUSIC_SUBSCRIPTION_STATUS | eFeaturesRequired.MUSIC_STORE_COUNTRY_CODE);

        private static eAppleMusicInitialisationStatus initialisationStatus;

        private static eIOSMusicLibraryStatus iosMusicStatus;
        private static eAppleMusicStatus appleMusicStatus;
        private static eStoreCountryCodeState storeCountryCodeStatus = eStoreCountryCodeState.STORE_COUNTRY_ERROR_UNKNOWN;
        private static string musicStoreCountry = String.Empty;

        private static ePlaybackState playbackState;
        private static string nowPlayingTrackName = String.Empty;
        private static string nowPlayingArtist = String.Empty;

        private static bool playbackStateRegistered;
        private static bool playbackInfoRegistered;

#if UNITY_IPHONE
    [DllImport("__Internal")]
    private static extern void SAStereo_checkAppleMusicAvailableWithCallback(int featuresRequired, SAAppleMusicStatusCallback callback);

    [DllImport("__Internal")]
    private static extern void SAStereo_initialiseAppleMusicWithCallback(int featuresRequired, SAAppleMusicStatusCallback callback, eDevicePlayer devicePlayer);

    [DllImport("__Internal")]
    private static extern void SAStereo_playPlaylist(string playlistID, bool shuffle);

    [DllImport("__Internal")]
    private static extern void SAStereo_showPlaylistInMusicApp(string playlistID);

    [DllImport("__Internal")]
    private static extern void SAStereo_pause();

    [DllImport("__Internal")]
    private static extern void SAStereo_stop();

    [DllImport("__Internal")]
    private static extern void SAStereo_resume();

    [DllImport("__Internal")]
    private static extern void SAStereo_nextTrack();

    [DllImport("__Internal")]
    private static extern void SAStereo_previousTrack();

    [DllImport("__Internal")]
    private static extern void SAStereo_registerForPlaybackInfoChanges(SAAppleMusicPlaybackInfoCallback callback);
    
    [DllImport("__Internal")]
    private static extern void SAStereo_registerForPlaybackStateChanges(SAAppleMusicPlaybackStateCallback callback);

    [DllImport("__Internal")]
    private static extern void SAStereo_pickMusicFromLibrary(bool downloadedSongsOnly, bool shuffle, eDevicePlayer devicePlayer);

    [DllImport("__Internal")]
    private static extern eDeviceMusicState SAStereo_getDeviceMusicState();

    [DllImport("__Internal")]
    private static extern void SAStereo_stopThirdPartyAudio();

    [DllImport("__Internal")]
    private static extern void SAStereo_fetchPlayerInfo();

    [DllImport("__Internal")]
    private static extern void SAStereo_fetchPlayerState();

    [DllImport("__Internal")]
    private static extern bool SAStereo_isMediaPickerActive();
#else

        static void SAStereo_checkAppleMusicAvailableWithCallback(int featuresRequired, SAAppleMusicStatusCallback callback)
        {
            Debug.Log("SAAppleMusic.SAStereo_checkAppleMusicAvailableWithCallback called");
        }

        static void SAStereo_initialiseAppleMusicWithCallback(int featuresRequired, SAAppleMusicStatusCallback callback, eDevicePlayer devicePlayer)
        {
            Debug.Log("SAAppleMusic.SAStereo_initialiseAppleMusicWithCallback called");
        }

        static void SAStereo_playPlaylist(string playlistID, bool shuffle)
        {
            Debug.Log("SAAppleMusic.SAStereo_playPlaylist called");
        }

        static void SAStereo_showPlaylistInMusicApp(string playlistID)
        {
            Debug.Log("SAAppleMusic.SAStereo_showPlaylistInMusicApp called");
        }

        static void SAStereo_pause()
        {
            Debug.Log("SAAppleMusic.SAStereo_pause called");
        }

        static void SAStereo_stop()
        {
            Debug.Log("SAAppleMusic.SAStereo_stop called");
        }

        static void SAStereo_resume()
        {
            Debug.Log("SAAppleMusic.SAStereo_resume called");
        }

        static void SAStereo_nextTrack()
        {
            Debug.Log("SAAppleMusic.SAStereo_nextTrack called");
        }

        static void SAStereo_previousTrack()
        {
            Debug.Log("SAAppleMusic.SAStereo_previousTrack called");
        }

        static void SAStereo_registerForPlaybackInfoChanges(SAAppleMusicPlaybackInfoCallback callback)
        {
            Debug.Log("SAAppleMusic.SAStereo_registerForPlaybackInfoChanges called");
        }

        static void SAStereo_registerForPlaybackStateChanges(SAAppleMusicPlaybackStateCallback callback)
        {
            Debug.Log("SAAppleMusic.SAStereo_registerForPlaybackStateChanges called");
        }

        static void SAStereo_pickMusicFromLibrary(bool downloadedSongsOnly, bool shuffle, eDevicePlayer devicePlayer)
        {
            Debug.Log("SAAppleMusic.SAStereo_pickMusicFromLibrary called");
        }

        static eDeviceMusicState SAStereo_getDeviceMusicState()
        {
            Debug.Log("SAAppleMusic.SAStereo_getDeviceMusicState called");
            return eDeviceMusicState.UNKNOWN_OR_ERROR;
        }

        static void SAStereo_stopThirdPartyAudio()
        {
            Debug.Log("SAAppleMusic.SAStereo_stopThirdPartyAudio called");
        }

        static void SAStereo_fetchPlayerInfo()
        {
            Debug.Log("SAAppleMusic.SAStereo_fetchPlayerInfo called");
        }

        static void SAStereo_fetchPlayerState()
        {
            Debug.Log("SAAppleMusic.SAStereo_fetchPlayerState called");
        }

        static bool SAStereo_isMediaPickerActive()
        {
            Debug.Log("SAAppleMusic.SAStereo_isMediaPickerActive called");
            return false;
        }

#endif

        [AOT.MonoPInvokeCallback(typeof(SAAppleMusicStatusCallback))]
        private static void AppleMusicStatusCallback(int _iosMusicStatus, int _appleMusicStatus, int _storeCountryCodeStatus, string _musicStoreCountry)
        {
            iosMusicStatus = (eIOSMusicLibraryStatus)_iosMusicStatus;
            appleMusicStatus = (eAppleMusicStatus)_appleMusicStatus;
            storeCountryCodeStatus = (eStoreCountryCodeState)_storeCountryCodeStatus;
            musicStoreCountry = _musicStoreCountry;

            Logger.DebugCh(MelvaRa.SAStereo.LogCh, "AppleMusicStatusCallback - iosMusicStatus=", iosMusicStatus, " appleMusicStatus=", appleMusicStatus, " storeCountryCodeState=", storeCountryCodeStatus, " musicStoreCountry=", musicStoreCountry, " playbackRegistered before=", playbackInfoRegistered);
            
            if (!playbackStateRegistered)
            {
                SAStereo_registerForPlaybackStateChanges(AppleMusicPlaybackStateCallback);
                playbackStateRegistered = true;
            }
            if(iosMusicStatus == eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED && !playbackInfoRegistered)
            {
                SAStereo_registerForPlaybackInfoChanges(AppleMusicPlaybackInfoCallback);    
                playbackInfoRegistered = true;
            }

            SetInitialisationStatus(eAppleMusicInitialisationStatus.COMPLETE);
            
            SAStereo_fetchPlayerState();
            if (OnAppleMusicStateChanged != null)
            {
                OnAppleMusicStateChanged(iosMusicStatus, appleMusicStatus, storeCountryCodeStatus, musicStoreCountry);
            }

            if (iosMusicStatus == eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED)
            {
                SAStereo_fetchPlayerInfo();
            }
        }

        [AOT.MonoPInvokeCallback(typeof(SAAppleMusicPlaybackStateCallback))]
        private static void AppleMusicPlaybackStateCallback(int _playbackState)
        {
            playbackState = (ePlaybackState)_playbackState;

            Logger.DebugCh(MelvaRa.SAStereo.LogCh, "AppleMusicPlaybackStateCallback - playbackState = ", playbackState);

            if (OnAppleMusicPlaybackStateChanged != null)
            {
                OnAppleMusicPlaybackStateChanged(playbackState);
            }

            if (iosMusicStatus == eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED)
            {
                SAStereo_fetchPlayerInfo();
            }
        }

        [AOT.MonoPInvokeCallback(typeof(SAAppleMusicPlaybackInfoCallback))]
        private static void AppleMusicPlaybackInfoCallback(string _trackName, string _artistName)
        {
            nowPlayingTrackName = _trackName;
            nowPlayingArtist = _artistName;

            Logger.DebugCh(MelvaRa.SAStereo.LogCh, "AppleMusicPlaybackInfoCallback", " TrackName:", _trackName, " Artist:", _artistName);
            if (OnAppleMusicPlaybackInfoChanged != null)
            {
                OnAppleMusicPlaybackInfoChanged(nowPlayingTrackName, nowPlayingArtist);
            }
        }

        private static void SetInitialisationStatus(eAppleMusicInitialisationStatus _initialisationStatus)
        {
            if (_initialisationStatus != initialisationStatus)
            {
                initialisationStatus = _initialisationStatus;
                if (OnAppleMusicInitialisationChanged != null)
                {
                    OnAppleMusicInitialisationChanged(_initialisationStatus);
                }
            }
        }

        public static eAppleMusicInitialisationStatus InitialisationStatus
        {
            get { return initialisationStatus; }
        }

        public static eIOSMusicLibraryStatus IosMusicStatus
        {
            get { return iosMusicStatus; }
        }

        public static eAppleMusicStatus AppleMusicStatus
        {
            get { return appleMusicStatus; }
        }

        public static eStoreCountryCodeState StoreCountryCodeStatus
        {
            get { return storeCountryCodeStatus; }
        }

        public static string MusicStoreCountry
        {
            get { return musicStoreCountry; }
        }

        public static ePlaybackState PlaybackState
        {
            get { return playbackState; }
        }

        public static string NowPlayingTrackName
        {
            get { return nowPlayingTrackName; }
        }

        public static string NowPlayingArtist
        {
            get { return nowPlayingArtist; }
        }

        public static void InitialiseAppleMusic(int featuresRequired, eDevicePlayer devicePlayer)
        {
            SetInitialisationStatus(eAppleMusicInitialisationStatus.INITIALISING);

            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_initialiseAppleMusicWithCallback(featuresRequired, AppleMusicStatusCallback, devicePlayer);
            }
            else
            {
                SetInitialisationStatus(eAppleMusicInitialisationStatus.COMPLETE);
            }
        }

        public static void RequestMusicLibraryAuthorisation(eDevicePlayer devicePlayer)
        {
            SAStereo_initialiseAppleMusicWithCallback((int)(eFeaturesRequired.IOS_MUSIC_LIBRARY_AUTHORISATION), AppleMusicStatusCallback, devicePlayer);
        }

        public static void RequestAppleMusicSubscriptionStatusAuthorisation(eDevicePlayer devicePlayer)
        {
            SAStereo_initialiseAppleMusicWithCallback((int)(eFeaturesRequired.IOS_MUSIC_LIBRARY_AUTHORISATION | eFeaturesRequired.APPLE_MUSIC_SUBSCRIPTION_STATUS), AppleMusicStatusCallback, devicePlayer);
        }

        private static void UpsellCallback(eIOSMusicLibraryStatus iosMusicStatus, eAppleMusicStatus appleMusicStatus, eStoreCountryCodeState storeCountryCodeState, string musicStoreCountry)
        {
            Logger.LogCh("music status", "upsell callback. status:", appleMusicStatus.ToString("G"), GameConfigHandler.Instance.Data.MusicConfig, GameConfigHandler.Instance.Data.MusicConfig != null ? GameConfigHandler.Instance.Data.MusicConfig.AppleMusicUpsellUrl : null);
            OnAppleMusicStateChanged -= UpsellCallback;
            if (appleMusicStatus == eAppleMusicStatus.APPLE_MUSIC_SUBSCRIPTION_USER_NOT_SIGNED_IN &&
                GameConfigHandler.Instance.Data.MusicConfig != null && !string.IsNullOrEmpty(GameConfigHandler.Instance.Data.MusicConfig.AppleMusicUpsellUrl))
            {
                Logger.LogCh("music status", "opening url");
                Application.OpenURL(GameConfigHandler.Instance.Data.MusicConfig.AppleMusicUpsellUrl);
            }
        }

        public static void RequestAppleMusicAuthOrUpsell()
        {
            OnAppleMusicStateChanged += UpsellCallback;
            RequestAppleMusicSubscriptionStatusAuthorisation(eDevicePlayer.APPLICATION_PLAYER);
        }

        public static void PlayPlaylist(string playlistID, bool shuffle)
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_playPlaylist(playlistID, shuffle);
            }
        }

        public static void ShowPlaylistInMusicApp(string playlistID)
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_showPlaylistInMusicApp(playlistID);
            }
        }

        public static void Pause()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_pause();
            }
        }

        public static void Stop()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_stop();
            }
        }

        public static void Resume()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_resume();
            }
        }

        public static void NextTrack()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_nextTrack();
            }
        }

        public static void PreviousTrack()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_previousTrack();
            }
        }

        public static void PickMusicFromLibrary(eDevicePlayer devicePlayer)
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_pickMusicFromLibrary(false, true, devicePlayer);
            }
        }

        public static eDeviceMusicState GetDeviceMusicState()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                return SAStereo_getDeviceMusicState();
            }

            return eDeviceMusicState.NOT_PLAYING;
        }

        public static void StopThirdPartyAudio()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                SAStereo_stopThirdPartyAudio();
            }
        }

        public static bool IsMediaPickerActive()
        {
            if (RuntimePlatform.IPhonePlayer == Application.platform)
            {
                return SAStereo_isMediaPickerActive();
            }

            return false;
        }
    }
}
