using System.Linq;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A weapon mount. upgradeRef is the upgrade slot that unlocks and levels it; weapons holds the
	/// weapon fitted at each upgrade level (index = level).
	/// </summary>
	public class WeaponHardpointItem : RakshaItem
	{
		public UpgradeType upgradeRef = UpgradeType.None;

		public string[] weapons_id = new string[0];

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public WeaponTemplate[] weapons
		{
			get
			{
				GameConfig config = GetDb<GameConfig>();
				return weapons_id.Select(id => config.GetWeaponDatabaseById(id)).ToArray();
			}
		}

		public WeaponHardpointItem() {}
		public WeaponHardpointItem(RakshaRoot root) : base(root) {}
	}
}
