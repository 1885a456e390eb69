/*
 * Aux-in input that shows an AUX-IN message when activated and stops third-party audio through
 * RenviDex.SAAppleMusic when deactivated. It always reports playing, offers no transport controls
 * and asks to be removed after an input change.
 */
using System;

namespace MelvaRa
{
	// Plays sound via the AuxIn channel
	public class SAStereoInputDeviceThirdParty : SAStereoInputBase
	{
		public SAStereoInputDeviceThirdParty()
		{
		}

		public override String InputName()
		{
			return Lang.Tran("sastereo-thirdparty", "Third Party Audio");
		}

		public override void Prepare()
		{
			base.Prepare();
		}
		
		public override void Activate()
		{
			base.Activate();
			
			this.UpdateUIDisplays(new SAStereoDisplayUpdateEventTextMessage{text=Lang.Tran("sastereo-aux-in", "AUX-IN")});
		}

		public override Boolean RemoveAfterChange()
		{
			return true;
		}

		public override void Deactivate()
		{
			base.Deactivate();
			
			RenviDex.SAAppleMusic.StopThirdPartyAudio();
		}

		public override Boolean IsPlaying()
		{
			return true;
		}

		public override Boolean SupportsControls()
		{
			return false;
		}
	}
}
