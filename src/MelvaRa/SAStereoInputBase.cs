/*
 * Shared base for stereo inputs: UpdateUIDisplays stores the newest display event, and Tick passes
 * it to the stereo once, but only while the input is active and Setup has supplied a stereo.
 * Activate sets the active flag and PrepareToDeactivate clears it, so an event stored while
 * inactive waits until the next activation. The other hooks do nothing by default, and the input
 * reports itself available and controllable.
 */
using System;
using System.Collections;
using TorviNex.Logger;
using UnityEngine;

namespace MelvaRa
{
	public abstract class SAStereoInputBase : iSAStereoInput
	{
		// Events
		public event Action<Boolean> OnPlaybackStateChanged;

		protected SAStereo				stereo;
		protected Boolean				isActive;
		protected SAStereoDisplayUpdateEventBase lastDisplayUpdateEvent;
		/// <summary>
		/// Holds the event waiting to be sent; Tick clears it after sending, while
		/// lastDisplayUpdateEvent keeps the most recent event.
		/// </summary>
		protected SAStereoDisplayUpdateEventBase displayEventToShow;
	
		public virtual IEnumerator Setup(SAStereo stereo)
		{
		 	this.stereo = stereo;
		 	yield return null;
		}

		public virtual void UpdateUIDisplays(SAStereoDisplayUpdateEventBase displayUpdateEvent)
		{
			lastDisplayUpdateEvent = displayUpdateEvent;
			displayEventToShow = displayUpdateEvent;
		}

		protected void TriggerPlaybackStateChanged(Boolean isPlaying)
		{
			if (OnPlaybackStateChanged != null) {
				OnPlaybackStateChanged(isPlaying);
			}
		}

		public abstract Boolean IsPlaying();

		public virtual Boolean IsAvailable()
	    {
	 		return true;
	    }
	
		public virtual String InputName()
		{
			return "BASE";
		}

		public virtual void Prepare()
		{
		}

		public virtual void Activate()
		{
			isActive = true;
		}

		public virtual void PrepareToDeactivate()
		{
			isActive = false;
		}

		public virtual void Deactivate()
		{
		
		}

		public virtual void PlayPauseButtonPressed()
		{
		}
	
		public virtual void SkipBackButtonPressed()
		{
		}

		public virtual void SkipNextButtonPressed()
		{
		}

		public virtual void Tick(float deltaTime)
		{
			if (isActive && stereo != null && displayEventToShow != null)
			{
				stereo.UpdateUIDisplays(displayEventToShow);
				
				// Clearing it means each event reaches the stereo at most once, and a newer
				// UpdateUIDisplays call before the next Tick replaces one not yet sent.
				displayEventToShow = null;
			}
		}

		public virtual void DisplayButtonPressed()
		{
		}

		public virtual void ApplicationPaused()
		{
		}
		
		public virtual void ApplicationResumed()
		{
		}
	
		public virtual Boolean RemoveAfterChange()
		{
			return false;
		}

		public virtual Boolean SupportsControls()
		{
			return true;
		}
	}
}
