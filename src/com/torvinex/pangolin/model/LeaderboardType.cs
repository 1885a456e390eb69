namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// Types of leaderboards that can be displayed.
	/// </summary>
	public enum LeaderboardType
	{
		/// <summary>
		/// Global high score leaderboard.
		/// </summary>
		Global = 0
	}
}
