using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// An upgrade slot. In a template it holds the costs and limits; in the player's profile
	/// (PlayerProfile.ItemUpgrades) it records the level and stars reached.
	/// </summary>
	public class UpgradeItem : RakshaItem
	{
		public UpgradeType upgradeType = UpgradeType.None;

		public int level;

		public int stars;

		public int maxLevel;

		/// <summary>
		/// With stars, each star opens this many levels: the top level is stars * levelsPerStar - 1.
		/// </summary>
		public int levelsPerStar;

		/// <summary>
		/// Cost of leaving each level, indexed by the current level.
		/// </summary>
		public Resource[] levelCost = new Resource[0];

		/// <summary>
		/// Null means the upgrade is unlocked for free with its vehicle or drone.
		/// </summary>
		public Resource unlockCost;

		/// <summary>
		/// Sound played when the upgrade is bought; empty for none.
		/// </summary>
		public string sfx = string.Empty;

		public VehicleUnlockRequirementOtherVehicle requireOtherVehicle;

		public VehicleUnlockRequirementPlayerLevel requirePlayerLevel;

		public VehicleUnlockRequirementStat requireStat;

		public UpgradeItem() {}
		public UpgradeItem(RakshaRoot root) : base(root) {}
	}
}
