using System;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Type of difficulty scalings system we have.
	/// </summary>
	public enum DifficultyType
	{
		/// <summary>
		/// The difficulty is adjusted per level.
		/// </summary>
		Scaling = 0,
		/// <summary>
		/// The difficulty is fixed, and does not scale to the player's level.
		/// </summary>
		Fixed = 1
	}
}
