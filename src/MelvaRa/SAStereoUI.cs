/*
 * Defines the display event types that stereo inputs send and the MonoBehaviour that renders them.
 * On Start it shows an initialising message and registers with SAStereo.Instance; if the singleton
 * is missing, a coroutine retries once a second. OnDestroy stops that retry and deregisters.
 * UpdateDisplay picks an overload by the event's runtime type, and each overload refreshes the
 * play/pause toggle, shows one of four panel roots and fills its labels. Button handlers forward
 * to the stereo and then refresh the toggle from its state.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TorviNex.Logger;
using UnityEngine;
using UnityEngine.UI;

namespace MelvaRa
{
	/// <summary>
	/// Empty base type; UpdateDisplay handles only the four subclasses below and ignores any other
	/// type.
	/// </summary>
	public abstract class SAStereoDisplayUpdateEventBase
	{
	}
	
	/// <summary>
	/// Fields default to empty strings and a null sprite, so an event with only some fields set
	/// blanks the rest on screen.
	/// </summary>
	public class SAStereoDisplayUpdateEventNowPlaying : SAStereoDisplayUpdateEventBase
	{
		public Sprite	sprite		= null;
		public String	trackName	= String.Empty;
		public String	artist		= String.Empty;
	}
	
	public class SAStereoDisplayUpdateEventNowPlayingWithButton : SAStereoDisplayUpdateEventBase
	{
		public String	trackName	= String.Empty;
		public String	artist		= String.Empty;
		public String	buttonText	= String.Empty;
	}
	
	public class SAStereoDisplayUpdateEventTextAndButton : SAStereoDisplayUpdateEventBase
	{
		public String	text		= String.Empty;
		public String	buttonText	= String.Empty;
	}
	
	public class SAStereoDisplayUpdateEventTextMessage : SAStereoDisplayUpdateEventBase
	{
		public String	text		= String.Empty;
	}

	public class SAStereoUI : MonoBehaviour, iStereoUI
	{
		/// <summary>
		/// Each state maps to one panel root in SetDisplayType.
		/// </summary>
		enum eDisplayState
		{
			SONG_DETAILS,
			SONG_DETAILS_WITH_BUTTON,
			TEXT_DETAILS,
			TEXT_AND_BUTTON,
		}

	 	[SerializeField]
		private GameObject		SongDetailsRoot;
		
		[SerializeField]
		private Text			SongDetails_RadioTrackLabel;
		
		[SerializeField]
		private Text			SongDetails_RadioArtist;
		
		[SerializeField]
		private Image			SongDetails_RadioStationIcon;

		[SerializeField]
		private GameObject		TextDetailsRoot;		
		
		[SerializeField]
		private Text			TextDetails_Label;

		[SerializeField]
		private GameObject		TextAndButtonRoot;		
		
		[SerializeField]
		private Text			TextAndButton_Label;
		
		[SerializeField]
		private Button			TextAndButton_Button;
		
		[SerializeField]
		private Text			TextAndButton_ButtonLabel;
		
		[SerializeField]
		private GameObject		SongDetailsWithButtonRoot;
		
		[SerializeField]
		private Text			SongDetailsWithButton_RadioTrackLabel;
		
		[SerializeField]
		private Text			SongDetailsWithButton_RadioArtist;
		
		[SerializeField]
		private Text			SongDetailsWithButton_ButtonText;

		/// <summary>
		/// SetInputs makes this interactable only when more than one input name is given.
		/// </summary>
		[SerializeField]
		private Button			SourceButton;

		[SerializeField]
		private Button			TogglingPlayButton;
		
		[SerializeField]
		private Button			TogglingPauseButton;
		
		[SerializeField]
		private GameObject		ControlsDisabled;
		
		[SerializeField]
		private GameObject		ControlsEnabled;
				
		[SerializeField]
		private GameObject		AppleMusicInputButtonImage;
		
		[SerializeField]
		private GameObject		InGameMusicInputButtonImage;
		
		/// <summary>
		/// Null until registration succeeds; while it is null every button handler does nothing.
		/// </summary>
		private SAStereo		stereo;
		private Coroutine		checkForStereoCoroutine;
		
		private eDisplayState	displayState;
		
	 	// special methods
		void Start ()
		{
			ShowInitialising();
			
			stereo = RegisterStereo();
			
			// When the singleton does not exist yet, registration is retried from a coroutine
			// instead of being given up.
			if (stereo == null)
			{
				checkForStereoCoroutine = StartCoroutine (CheckForStereo());
			}
		}

		void OnDestroy()
		{
			// Stopping the retry keeps it from registering this UI after it is destroyed.
			if (checkForStereoCoroutine != null) {
				StopCoroutine (checkForStereoCoroutine);
				checkForStereoCoroutine = null;
			}
			
			if (stereo != null) {
				stereo.DeregisterUI (this);
			}
		}
		
		private SAStereo RegisterStereo()
		{
			var stereoReference = SAStereo.Instance;
			
			if (stereoReference != null) {
				stereoReference.RegisterUI (this);
				return stereoReference;
			}

			return null;
		}
		
		private IEnumerator CheckForStereo()
		{
			// The first attempt runs as soon as the coroutine starts, and each failure waits 1.0 s
			// before the next.
			while (stereo == null)
			{		
				stereo = RegisterStereo();
				
				if (stereo == null)
				{
					yield return new WaitForSeconds(1.0f);
				}
			}
			
			// Clearing the handle tells OnDestroy there is no coroutine left to stop.
			checkForStereoCoroutine = null;
		}

		public void SetInputs(List<String> inputNames)
		{			
			if (SourceButton != null) {
				// A null list, or one with a single name, disables the source button because there
				// is nothing to switch to; two names enable it.
				SourceButton.interactable = inputNames != null && inputNames.Count > 1;
			}
		}
		
		public void SetCurrentInput(iSAStereoInput input)
		{
			// Any other input, null included, shows the in-game music image.
			var isAppMusicInput = input is SAStereoInputAppMusic;
			GameObjectUtils.SetActiveIfExists (AppleMusicInputButtonImage, isAppMusicInput);
			GameObjectUtils.SetActiveIfExists (InGameMusicInputButtonImage, !isAppMusicInput);
		}
		
		private void SetDisplayType(eDisplayState displayState)
		{
			// Every case sets all four roots, so one panel is visible after the call whatever was
			// shown before.
			switch(displayState)
			{
			case eDisplayState.SONG_DETAILS:
				{
					GameObjectUtils.SetActiveIfExists(SongDetailsRoot, true);
					GameObjectUtils.SetActiveIfExists(TextDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextAndButtonRoot, false);
					GameObjectUtils.SetActiveIfExists(SongDetailsWithButtonRoot, false);
				}
				break;
			case eDisplayState.SONG_DETAILS_WITH_BUTTON:
				{
					GameObjectUtils.SetActiveIfExists(SongDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextAndButtonRoot, false);
					GameObjectUtils.SetActiveIfExists(SongDetailsWithButtonRoot, true);
				}
				break;
			case eDisplayState.TEXT_DETAILS:
				{
					GameObjectUtils.SetActiveIfExists(SongDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextDetailsRoot, true);
					GameObjectUtils.SetActiveIfExists(TextAndButtonRoot, false);
					GameObjectUtils.SetActiveIfExists(SongDetailsWithButtonRoot, false);
				}
				break;
			case eDisplayState.TEXT_AND_BUTTON:
				{
					GameObjectUtils.SetActiveIfExists(SongDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextDetailsRoot, false);
					GameObjectUtils.SetActiveIfExists(TextAndButtonRoot, true);
					GameObjectUtils.SetActiveIfExists(SongDetailsWithButtonRoot, false);
				}
				break;
			}
		}
		
		private void SetTextDetailsLabel(String text)
		{
			if (TextDetails_Label != null) {
				TextDetails_Label.text = text;
			}
		}

		public void ShowInitialising()
		{
			// Called from Start before registration, when stereo is still null, so the toggle
			// shows the play button.
			SetDisplayType(eDisplayState.TEXT_DETAILS);
			
			UpdateDisplayForEvent(new SAStereoDisplayUpdateEventTextMessage{text=Lang.Tran("sastereo-initialising", "Initialising")});
		}
		
		private void UpdateDisplayForEvent(SAStereoDisplayUpdateEventNowPlaying nowPlayingEvent)
		{
			Logger.DebugCh("SAStereo", "UpdateDisplayForEvent - SAStereoDisplayUpdateEventNowPlaying "+nowPlayingEvent.artist+", "+nowPlayingEvent.trackName);
			if (nowPlayingEvent == null) {
				return;
			}
			
			// The playing state comes from the stereo, not from the event; with no stereo it
			// counts as not playing.
			UpdatePlayingState(stereo != null && stereo.IsPlaying());

			SetDisplayType(eDisplayState.SONG_DETAILS);
			
			if (SongDetails_RadioTrackLabel != null) {
				SongDetails_RadioTrackLabel.text = nowPlayingEvent.trackName;
			}
			
			if (SongDetails_RadioArtist != null) {
				SongDetails_RadioArtist.text = nowPlayingEvent.artist;
			}
			
			if (SongDetails_RadioStationIcon != null) {
				// A null sprite clears the station icon.
				SongDetails_RadioStationIcon.sprite = nowPlayingEvent.sprite;
			}
		}
		
		private void UpdateDisplayForEvent(SAStereoDisplayUpdateEventNowPlayingWithButton nowPlayingEventWithButton)
		{
			Logger.DebugCh("SAStereo", "UpdateDisplayForEvent - SAStereoDisplayUpdateEventNowPlayingWithButton "+nowPlayingEventWithButton.artist+", "+nowPlayingEventWithButton.trackName+", "+nowPlayingEventWithButton.buttonText);
			if (nowPlayingEventWithButton == null) {
				return;
			}
			
			UpdatePlayingState(stereo != null && stereo.IsPlaying());
			
			SetDisplayType(eDisplayState.SONG_DETAILS_WITH_BUTTON);
			
			if (SongDetailsWithButton_RadioTrackLabel != null) {
				SongDetailsWithButton_RadioTrackLabel.text = nowPlayingEventWithButton.trackName;
			}
			
			if (SongDetailsWithButton_RadioArtist != null) {
				SongDetailsWithButton_RadioArtist.text = nowPlayingEventWithButton.artist;
			}
			
			if (SongDetailsWithButton_ButtonText != null) {
				SongDetailsWithButton_ButtonText.text = nowPlayingEventWithButton.buttonText;
			}
		}
		
		public void UpdatePlayingState(Boolean isPlaying)
		{
			// The two buttons are mutually exclusive: playing shows pause, and stopped shows play.
			GameObjectUtils.SetActiveIfExists(TogglingPlayButton, !isPlaying);
			GameObjectUtils.SetActiveIfExists(TogglingPauseButton, isPlaying);
		}
		
		private void UpdateDisplayForEvent(SAStereoDisplayUpdateEventTextMessage textEvent)
		{
			Logger.DebugCh("SAStereo", "UpdateDisplayForEvent - SAStereoDisplayUpdateEventTextMessage "+textEvent);
			if (textEvent == null) {
				return;
			}

			UpdatePlayingState(stereo != null && stereo.IsPlaying());
			
			SetDisplayType(eDisplayState.TEXT_DETAILS);
			
			if (TextDetails_Label != null) {
				TextDetails_Label.text = textEvent.text;
			}
		}
		
		public void UpdateDisplayForEvent(SAStereoDisplayUpdateEventTextAndButton textAndButtonEvent)
		{
			Logger.DebugCh("SAStereo", "UpdateDisplayForEvent - SAStereoDisplayUpdateEventTextAndButton "+textAndButtonEvent);
			if (textAndButtonEvent == null) {
				return;
			}
			
			Logger.DebugCh("SAStereo", "UpdateDisplayForEvent 1 - SAStereoDisplayUpdateEventTextAndButton "+textAndButtonEvent);
			
			UpdatePlayingState(stereo != null && stereo.IsPlaying());
			
			SetDisplayType(eDisplayState.TEXT_AND_BUTTON);
			
			if (TextAndButton_Label != null) {
				Logger.DebugCh("SAStereo", "UpdateDisplayForEvent text = "+textAndButtonEvent.text);
				TextAndButton_Label.text = textAndButtonEvent.text;
			}
			
			if (TextAndButton_ButtonLabel != null) {
				Logger.DebugCh("SAStereo", "UpdateDisplayForEvent button = "+textAndButtonEvent.buttonText);
				TextAndButton_ButtonLabel.text = textAndButtonEvent.buttonText;
			}
		}

		/// <summary>
		/// Each event class derives directly from the base, so at most one branch matches; a null
		/// or unknown event changes nothing.
		/// </summary>
		public void UpdateDisplay(SAStereoDisplayUpdateEventBase updateEvent)
		{
			if (updateEvent is SAStereoDisplayUpdateEventNowPlaying) {
				UpdateDisplayForEvent ((SAStereoDisplayUpdateEventNowPlaying)updateEvent);
			} else if (updateEvent is SAStereoDisplayUpdateEventTextMessage) {
				UpdateDisplayForEvent ((SAStereoDisplayUpdateEventTextMessage)updateEvent);
			} else if (updateEvent is SAStereoDisplayUpdateEventTextAndButton) {
				UpdateDisplayForEvent ((SAStereoDisplayUpdateEventTextAndButton)updateEvent);
			} else if (updateEvent is SAStereoDisplayUpdateEventNowPlayingWithButton) {
				UpdateDisplayForEvent ((SAStereoDisplayUpdateEventNowPlayingWithButton)updateEvent);
			}
		}

		/// <summary>
		/// Unlike the event overloads, this leaves the play/pause toggle untouched.
		/// </summary>
		public void ShowText(String text)
		{
			SetDisplayType(eDisplayState.TEXT_DETAILS);
			SetTextDetailsLabel(text);
		}
		
		public void PlayPauseButtonPressed()
		{
			if (stereo != null) {
				stereo.PlayPauseButtonPressed();
				// The toggle shows whatever the stereo reports right after the press is forwarded.
				UpdatePlayingState(stereo.IsPlaying());
			}
		}
	
		public void SkipBackButtonPressed()
		{
			if (stereo != null) {
				stereo.SkipBackButtonPressed();
				UpdatePlayingState(stereo.IsPlaying());
			}
		}
	
		public void SkipNextButtonPressed()
		{	
			if (stereo != null) {
				stereo.SkipNextButtonPressed();
				UpdatePlayingState(stereo.IsPlaying());
			}
		}
	
		public void DisplayButtonPressed()
		{
			if (stereo != null) {
				stereo.DisplayButtonPressed();
				UpdatePlayingState(stereo.IsPlaying());
			}
		}
	
		public void InputButtonPressed()
		{
			if (stereo != null) {
				stereo.InputButtonPressed();
				UpdatePlayingState(stereo.IsPlaying());
			}
		}
		
		public void SetControls(bool enableControls)
		{
			// Exactly one of the enabled and disabled control groups is active.
			GameObjectUtils.SetActiveIfExists(ControlsEnabled, enableControls);
			GameObjectUtils.SetActiveIfExists(ControlsDisabled, !enableControls);
		}
		
	}
}
