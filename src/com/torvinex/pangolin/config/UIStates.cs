namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// UI states that the game can be in.
	/// </summary>
	public enum UIStates
	{
		/// <summary>
		/// UI is in editor/idle mode.
		/// </summary>
		None = 0,
		/// <summary>
		/// The main menu screen.
		/// </summary>
		MainMenu = 1,
		/// <summary>
		/// The garage screen.
		/// </summary>
		Garage = 2,
		/// <summary>
		/// The drones screeen.
		/// </summary>
		Drones = 3,
		/// <summary>
		/// The pickups screen.
		/// </summary>
		Pickups = 4,
		/// <summary>
		/// The shop screen.
		/// </summary>
		Shop = 5,
		/// <summary>
		/// Mission screen.
		/// </summary>
		Missions = 6,
		/// <summary>
		/// League screen.
		/// </summary>
		Leagues = 7,
		/// <summary>
		/// Options screen.
		/// </summary>
		Options = 8,
		/// <summary>
		/// Screen to alter the player's name.
		/// </summary>
		NameChange = 9,
		/// <summary>
		/// Screen to begin the tutorial.
		/// </summary>
		Tutorial = 10,
		/// <summary>
		/// Level Up! notice.
		/// </summary>
		LevelUp = 11,
		/// <summary>
		/// A basic dialog.
		/// </summary>
		BasicDialog = 12,
	}
}
