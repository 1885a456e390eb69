using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Requires the player to have reached a level.
	/// </summary>
	public class VehicleUnlockRequirementPlayerLevel : RakshaItem
	{
		public int level;

		public VehicleUnlockRequirementPlayerLevel() {}
		public VehicleUnlockRequirementPlayerLevel(RakshaRoot root) : base(root) {}
	}
}
