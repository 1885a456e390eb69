namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Represents the different types of lifetimes a certain buff can have.
	/// Used to calculate when the buffs must end.
	/// </summary>
	public enum BuffLifetimeType
	{
		/// <summary>
		/// Buff is timed, has duration.
		/// </summary>
		Timed = 0,
		/// <summary>
		/// Buff is permanent, and cannot expire.
		/// </summary>
		Permanent = 1,
		/// <summary>
		/// Buffs is single use, and will deactivate when the player taps the screen.
		/// </summary>
		SingleUse = 2
	}
}
