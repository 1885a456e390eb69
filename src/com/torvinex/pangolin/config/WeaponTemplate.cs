using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A weapon at one level. DPS = (baseDamage + projectile.damage) * numShots * rateOfFire.
	/// </summary>
	public class WeaponTemplate : RakshaItem
	{
		public string id = string.Empty;

		public string prefab = string.Empty;

		/// <summary>
		/// Livery and specular textures; null when the weapon is not tinted.
		/// </summary>
		public WeaponColorsTemplate Colors;

		/// <summary>
		/// Added to the owner's power rating.
		/// </summary>
		public float levelModifier;

		public float baseDamage;

		/// <summary>
		/// Shots per second.
		/// </summary>
		public float rateOfFire;

		public int numShots = 1;

		/// <summary>
		/// Null for a weapon that fires no projectile (a laser).
		/// </summary>
		public ProjectileTemplate projectile;

		/// <summary>
		/// How the projectiles pick their target.
		/// </summary>
		public TargetType targetType;

		public WeaponTemplate() {}
		public WeaponTemplate(RakshaRoot root) : base(root) {}
	}
}
