namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of configurations for weapons. For internal use.
	/// </summary>
	public enum WeaponType
	{
		/// <summary>
		/// No member is 0, so a default-initialized WeaponType matches no named value.
		/// </summary>
		Projectile = 1,
		Laser = 2
	}
}
