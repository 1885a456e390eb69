using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A road obstacle; it may carry weapons.
	/// </summary>
	public class ObstacleTemplate : RakshaItem
	{
		public WeaponHardpointItem[] weaponHardpoints = new WeaponHardpointItem[0];

		public float health;

		public ObstacleTemplate() {}
		public ObstacleTemplate(RakshaRoot root) : base(root) {}
	}
}
