namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of foreshadowing tricks we use.
	/// </summary>
	public enum ForeshadowType
	{
		/// <summary>
		/// Appears on screen.
		/// </summary>
		Screen = 0,
		/// <summary>
		/// Appears in the world.
		/// </summary>
		World = 1
	}
}
