namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Axis that the handling is applied to.
	/// </summary>
	public enum HandlingDirection
	{
		/// <summary>
		/// Handling is horizontal to the screen.
		/// </summary>
		Horizontal = 0,
		/// <summary>
		/// Handling is vertical to the screen.
		/// </summary> 
		Vertical = 1
	}
}
