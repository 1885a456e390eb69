namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of horizontal controls that a pickup can have.
	/// </summary>
	public enum HorizontalPickupMotionType
	{
		/// <summary>
		/// Pickup moves laterally following normal physics.
		/// </summary>
		Physics = 0,
		/// <summary>
		/// Pickup is horizontally fixed.
		/// </summary>
		Fixed = 1,
		/// <summary>
		/// Pickup moves horizontally in a curved path.
		/// </summary>
		Curve = 2
	}
}
