namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Where an obstacle is placed when it spawns.
	/// </summary>
	public enum ObstacleSpawnType
	{
		/// <summary>
		/// Spawns at a fixed position.
		/// </summary>
		FixedPosition = 0,
		/// <summary>
		/// Spawns at the player's position.
		/// </summary>
		PlayerPosition = 1,
		/// <summary>
		/// Spawns at a random position.
		/// </summary>
		RandomPosition = 2,
	}
}
