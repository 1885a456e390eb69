namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of health that a unit can have.
	/// </summary>
	public enum HealthType
	{
		/// <summary>
		/// The player's health is automatically scaled.
		/// </summary>
		Scaling = 0,
		/// <summary>
		/// The player's health is calculated at a multiplication rate of DPS level.
		/// </summary>
		DPSMultiplier = 1,
		/// <summary>
		/// The player's health is fixed.
		/// </summary>
		Fixed = 2
	}
}
