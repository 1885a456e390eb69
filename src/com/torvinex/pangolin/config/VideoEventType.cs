namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The different types of events that can trigger a video to show up.
	/// </summary>
	public enum VideoEventType
	{
		/// <summary>
		/// Trigger right after the first race the player goes through.
		/// </summary>
		AfterFirstRace = 0,
		/// <summary>
		/// Trigger inside the main menu, maybe even to give the video reward directly.
		/// </summary>
		OnMainMenu = 1,
		/// <summary>
		/// Trigger the video in the results screen.
		/// </summary>
		OnRaceResults = 2,
		/// <summary>
		/// Trigger the video as an interstitial.
		/// </summary>
		Interstitial = 3,
		/// <summary>
		/// Trigger a video that offers an app to install.
		/// </summary>
		AppInstall = 4,
	}
}
