using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of vertical motion that a pickup can have.
	/// </summary>
	public enum VerticalPickupMotionType
	{
		/// <summary>
		/// Pickup is following normal physics.
		/// </summary>
		Physics = 0,
		/// <summary>
		/// Pickup is following the wave's relative motion.
		/// </summary>
		Relative = 1,
		/// <summary>
		/// Pickup is fixed.
		/// </summary>
		Fixed = 2
	}
}
