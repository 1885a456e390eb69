using System;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of target selection we can have for targeted projectiles.
	/// </summary>
	public enum TargetType
	{
		/// <summary>
		/// Target a specified vector.
		/// </summary>
		Fixed = 0,
		/// <summary>
		/// Player will select the target themselved.
		/// </summary>
		Input = 1,
		/// <summary>
		/// Projectile will be an homing one, seeking the nearest target.
		/// </summary>
		HomingNearest = 2,
		/// <summary>
		/// Projectile will be an homing one, seeking the furthest target.
		/// </summary>
		HomingFurthest = 3,
		/// <summary>
		/// Projectile will be an homing one, seeking a random target.
		/// </summary>
		HomingRandom = 4,
		/// <summary>
		/// Projectile will pick a random target.
		/// </summary>
		Random = 5
	}
}
