namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of drone placements the player can pick from.
	/// </summary>
	public enum DronePlacementType
	{
		/// <summary>
		/// The drones are linearly places, in columns relative to the screen size.
		/// </summary>
		Linear = 0,
		/// <summary>
		/// The drones are orbiting the player.
		/// </summary>
		Orbit = 1
	}
}
