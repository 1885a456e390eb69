using System;
using System.Collections;

namespace MelvaRa
{
	/// <summary>
	/// A music source the stereo can switch to. SAStereo creates inputs with new() and calls Setup
	/// before the input is offered.
	/// </summary>
	public interface iSAStereoInput
	{
		event Action<Boolean> OnPlaybackStateChanged;

		IEnumerator Setup(SAStereo stereo);
		String InputName();
		Boolean IsPlaying();
		Boolean SupportsControls();
		Boolean RemoveAfterChange();

		void Prepare();
		void Activate();
		void PrepareToDeactivate();
		void Deactivate();

		void PlayPauseButtonPressed();
		void SkipBackButtonPressed();
		void SkipNextButtonPressed();
		void DisplayButtonPressed();

		void Tick(float deltaTime);

		void ApplicationPaused();
		void ApplicationResumed();
	}
}
