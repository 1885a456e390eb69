using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A vehicle: a player vehicle, a transformation or an NPC.
	/// </summary>
	public class VehicleTemplate : RakshaItem
	{
		public string id = string.Empty;

		public string name_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation name
		{
			get { return GetDb<LangConfig>().GetTranslationById(name_id); }
		}

		public string prefab = string.Empty;

		public string armorPrefab = string.Empty;

		/// <summary>
		/// Texture path of the specular map.
		/// </summary>
		public string specular = string.Empty;

		public LiveryTemplate[] liveries = new LiveryTemplate[0];

		public float health;

		/// <summary>
		/// Road speed before buffs.
		/// </summary>
		public float speed;

		/// <summary>
		/// How long a transformation lasts, in seconds.
		/// </summary>
		public float duration;

		public int droneCount;

		/// <summary>
		/// Null means the vehicle is unlocked for free.
		/// </summary>
		public Resource unlockCost;

		public VehicleUnlockRequirementOtherVehicle requireOtherVehicle;

		public VehicleUnlockRequirementPlayerLevel requirePlayerLevel;

		public VehicleUnlockRequirementStat requireStat;

		public UpgradeItem[] upgradeOptions = new UpgradeItem[0];

		public string defaultSkin_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public SkinConfig defaultSkin
		{
			get { return GetDb<GameConfig>().GetSkinConfigById(defaultSkin_id); }
		}

		/// <summary>
		/// Null for a vehicle without weapons.
		/// </summary>
		public WeaponSystemTemplate weaponSystem;

		/// <summary>
		/// Buff the vehicle starts every race with; null for none.
		/// </summary>
		public BuffTemplate activeBuff;

		/// <summary>
		/// Buffs granted by upgrade level; null for none.
		/// </summary>
		public LevelSystemTemplate levelSystem;

		public VehicleTemplate() {}
		public VehicleTemplate(RakshaRoot root) : base(root) {}
	}
}
