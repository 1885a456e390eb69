using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The weapon mounts of a vehicle.
	/// </summary>
	public class WeaponSystemTemplate : RakshaItem
	{
		public WeaponHardpointItem[] weaponHardpoints = new WeaponHardpointItem[0];

		public WeaponSystemTemplate() {}
		public WeaponSystemTemplate(RakshaRoot root) : base(root) {}
	}
}
