using System;
using System.Collections.Generic;

namespace MelvaRa
{
	/// <summary>
	/// A display registered with SAStereo; the stereo pushes every change to it.
	/// </summary>
	public interface iStereoUI
	{
		void SetInputs(List<String> inputNames);
		void SetControls(Boolean enabled);
		void UpdateDisplay(SAStereoDisplayUpdateEventBase displayUpdateEvent);
		void SetCurrentInput(iSAStereoInput input);
		void UpdatePlayingState(Boolean isPlaying);
	}
}
