using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The upgrades that belong to the player rather than to a vehicle or drone (the pickups).
	/// </summary>
	public class PlayerUpgrades : RakshaItem
	{
		public string id = string.Empty;

		public UpgradeItem[] upgradeOptions = new UpgradeItem[0];

		public PlayerUpgrades() {}
		public PlayerUpgrades(RakshaRoot root) : base(root) {}
	}
}
