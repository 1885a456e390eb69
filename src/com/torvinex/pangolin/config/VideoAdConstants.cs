using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Video ad pacing: the cooldown range (seconds) after each kind of offer and the most
	/// prompts a day.
	/// </summary>
	public class VideoAdConstants : RakshaItem
	{
		public MinMax AfterFirstRaceCooldown;

		public MinMax OnMainMenuCooldown;

		public MinMax OnRaceResultsCooldown;

		public MinMax OnInterstitialCooldown;

		public int MaxPrompts;

		public VideoAdConstants() {}
		public VideoAdConstants(RakshaRoot root) : base(root) {}
	}
}
