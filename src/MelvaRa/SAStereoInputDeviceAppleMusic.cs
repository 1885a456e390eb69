/*
 * Drives the iOS device music player through RenviDex.SAAppleMusic. Activate shows an initialising
 * message, subscribes to the playback, initialisation and status events, and then starts
 * initialisation for the chosen player. Deactivate removes those subscriptions and stops playback.
 * The callbacks turn the events into display events through UpdateUIDisplays, which the base Tick
 * forwards to the stereo, and they keep isPlaying current for the transport buttons. The display
 * button opens the library picker, asking for authorisation first when it has not been granted.
 */
using System;
using UnityEngine;
using TorviNex.Logger;

namespace MelvaRa
{
	// Plays sound from the device's music library
	public class SAStereoInputDeviceAppleMusic : SAStereoInputBase
	{
		// State
		private Boolean isPlaying;
		/// <summary>
		/// Fixed at construction; the parameterless constructor uses SYSTEM_PLAYER.
		/// </summary>
		private readonly RenviDex.eDevicePlayer devicePlayer;

		// Constructors
		public SAStereoInputDeviceAppleMusic(RenviDex.eDevicePlayer devicePlayer)
		{
			this.devicePlayer = devicePlayer;
		}

		public SAStereoInputDeviceAppleMusic()
		{
			this.devicePlayer = RenviDex.eDevicePlayer.SYSTEM_PLAYER;
		}

		// Properties
		public RenviDex.eDevicePlayer DevicePlayer
		{
			get { return devicePlayer; }
		}

		// Overrides
		public override Boolean IsAvailable()
		{
			// Available only when running as the iOS player.
			return Application.platform == RuntimePlatform.IPhonePlayer;
		}

		public override String InputName()
		{
			// MUSIC_PLAYER is labelled as the music library, and any other player, SYSTEM_PLAYER
			// included, is labelled as the iPod.
			return devicePlayer == RenviDex.eDevicePlayer.MUSIC_PLAYER ? Lang.Tran("sastereo-music-library", "Music Library") : Lang.Tran("sastereo-ipod", "iPod");
		}

		public override void Activate()
		{
			base.Activate();

			// We need to initialise the Music library
			this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextMessage{text=Lang.Tran("sastereo-initialising", "Initialising")});	// Just show we're initialising now
			Logger.LogCh("SAStereo", "SAStereoInputDeviceAppleMusic.Activate");

			// Each handler is removed before it is added, so a second Activate without a
			// Deactivate still leaves one subscription per event and no callback fires twice.
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackInfoChanged -= PlaybackInfoChanged;
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackInfoChanged += PlaybackInfoChanged;
			
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackStateChanged -= PlaybackStateChanged;
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackStateChanged += PlaybackStateChanged;
			
			RenviDex.SAAppleMusic.OnAppleMusicInitialisationChanged -= AppleMusicInitialisationChanged;
			RenviDex.SAAppleMusic.OnAppleMusicInitialisationChanged += AppleMusicInitialisationChanged;

			RenviDex.SAAppleMusic.OnAppleMusicStateChanged -= AppleMusicStateChanged;
			RenviDex.SAAppleMusic.OnAppleMusicStateChanged += AppleMusicStateChanged;
			
			
			// Initialisation starts only after the handlers are attached, so events it raises are
			// not missed.
			RenviDex.SAAppleMusic.InitialiseAppleMusic(0, devicePlayer);
		}

		private void AppleMusicStateChanged(RenviDex.eIOSMusicLibraryStatus iosMusicStatus, RenviDex.eAppleMusicStatus appleMusicStatus, RenviDex.eStoreCountryCodeState storeCountryCodeState, string musicStoreCountry)
		{
			// Undetermined and denied both show the connect prompt, with buttonText left at its
			// empty default. Granted changes nothing here, because AppleMusicInitialisationChanged
			// shows Select Music when initialisation completes. Statuses not listed leave the
			// display as it is.
			switch (iosMusicStatus) {
			case RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_NOT_YET_DETERMINED:
			case RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_DENIED:
				this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextAndButton{text=Lang.Tran("sastereo-requestpermission", "Connect to Apple Music")});
				break;
			case RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED:
				break;
			case RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_NOT_AVAILABLE:
				this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextAndButton{text=Lang.Tran("sastereo-music-library-permission-error", "Music Library Permission Error")});
				break;
			}
		}

		public void AppleMusicInitialisationChanged(RenviDex.eAppleMusicInitialisationStatus initialisationStatus)
		{
			Logger.LogCh("SAStereo", "SAStereoInputDeviceAppleMusic.AppleMusicInitialisationChanged - "+initialisationStatus);
			// Only COMPLETE changes the display; every other status is only logged.
			if (initialisationStatus == RenviDex.eAppleMusicInitialisationStatus.COMPLETE)
			{
				if (RenviDex.SAAppleMusic.IosMusicStatus == RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED)
				{
					this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextAndButton{text=Lang.Tran("sastereo-selectmusic", "Select Music"), buttonText=Lang.Tran("sastereo-select", "Select")});
				}
				else
				{
					this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextAndButton{text=Lang.Tran("sastereo-requestpermission", "Connect to Apple Music")});
				}
			}
		}

		public override Boolean IsPlaying()
		{
			return isPlaying;
		}

		private void PlaybackStateChanged(RenviDex.ePlaybackState playbackState)
		{
			Logger.LogCh("SAStereo", "PlaybackStateChanged", playbackState);
			// Any state other than PLAYBACK_PLAYING counts as not playing.
			isPlaying = playbackState == RenviDex.ePlaybackState.PLAYBACK_PLAYING;
			TriggerPlaybackStateChanged(isPlaying);
		}
	
		private void PlaybackInfoChanged(String trackName, String trackArtist)
		{
			// Each track change replaces any pending display event, so only the latest track
			// reaches the stereo on the next Tick.
			var newEvent = new SAStereoDisplayUpdateEventNowPlayingWithButton();
			newEvent.trackName = trackName;
			newEvent.artist = trackArtist;
			newEvent.buttonText = Lang.Tran("sastereo-editplaylist", "EDIT");
			
			UpdateUIDisplays(newEvent);
		}
	
		public override void Deactivate()
		{
			base.Deactivate();
			
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackInfoChanged -= PlaybackInfoChanged;
			RenviDex.SAAppleMusic.OnAppleMusicPlaybackStateChanged -= PlaybackStateChanged;
			RenviDex.SAAppleMusic.OnAppleMusicInitialisationChanged -= AppleMusicInitialisationChanged;
			RenviDex.SAAppleMusic.OnAppleMusicStateChanged -= AppleMusicStateChanged;

			// We should stop the music player
			if (devicePlayer == RenviDex.eDevicePlayer.MUSIC_PLAYER)
			{
				// MUSIC_PLAYER is paused and SYSTEM_PLAYER has third-party audio stopped; any
				// other player value leaves playback alone.
				RenviDex.SAAppleMusic.Pause();
			}
			else if (devicePlayer == RenviDex.eDevicePlayer.SYSTEM_PLAYER)
			{
				RenviDex.SAAppleMusic.StopThirdPartyAudio();
			}
		}
	
		public override void PlayPauseButtonPressed()
		{
			// Chooses between pause and resume from the cached isPlaying, which changes only when
			// PlaybackStateChanged fires, so the press acts on the last reported state.
			if (isPlaying)
			{
				// We need to pause the track
				RenviDex.SAAppleMusic.Pause();
			}
			else
			{
				// We need to resume the track
				RenviDex.SAAppleMusic.Resume();
			}
		}
	
		public override void SkipBackButtonPressed()
		{
			RenviDex.SAAppleMusic.PreviousTrack();
		}
	
		public override void SkipNextButtonPressed()
		{	
			RenviDex.SAAppleMusic.NextTrack();
		}
	
		public override void Tick(float deltaTime)
		{
			base.Tick (deltaTime);
		}
	
		public override void DisplayButtonPressed()
		{
			// We only pop-up this menu when we have permission
			if (RenviDex.SAAppleMusic.IosMusicStatus == RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED)
			{
				RenviDex.SAAppleMusic.PickMusicFromLibrary(devicePlayer);
			}
			else
			{
				// Set to null first so the lambda can refer to itself and unsubscribe after the
				// first state change, whatever that status is.
				RenviDex.SAAppleMusic.AppleMusicStateChanged listener = null;
				listener = (RenviDex.eIOSMusicLibraryStatus iosStatus, RenviDex.eAppleMusicStatus appleMusicStatus, RenviDex.eStoreCountryCodeState countryCode, string musicStoreCountry) =>
				{
					// Opens the picker only if permission was granted and nothing is playing by
					// then; any other outcome just removes the listener.
					if (!isPlaying && iosStatus == RenviDex.eIOSMusicLibraryStatus.IOS_MUSIC_LIBRARY_AUTHORISATION_GRANTED)
					{
						RenviDex.SAAppleMusic.PickMusicFromLibrary(devicePlayer);
					}
					
					RenviDex.SAAppleMusic.OnAppleMusicStateChanged -= listener;
				};
				
				RenviDex.SAAppleMusic.OnAppleMusicStateChanged += listener;
				// The one-shot listener is attached before the request so it catches the status
				// change that results.
				RenviDex.SAAppleMusic.RequestMusicLibraryAuthorisation(devicePlayer);
			}
		}

		public override Boolean RemoveAfterChange()
		{
			return false;
		}
		
		public override void ApplicationPaused()
		{
		 	
		}
		
		public override void ApplicationResumed()
		{
		}
	}
}
