namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The type of spawn mode the AI units use, so they can show up in different locations.
	/// </summary>
	public enum AISpawnMode
	{
		/// <summary>
		/// Normal lane spawning, in any road lane.
		/// </summary>
		StandardLanes = 0,
		/// <summary>
		/// Lanes on the right side of the screen.
		/// </summary>
		RightSideLanes = 1,
		/// <summary>
		/// Lanes on the bottom of the screen.
		/// </summary>
		BottomLanes = 2,
		/// <summary>
		/// Lanes on the left side of the screen.
		/// </summary>
		LeftSideLanes = 3,
	}
}
