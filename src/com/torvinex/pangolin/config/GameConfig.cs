using System;
using System.Collections.Generic;
using System.Linq;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The game config database: settings and every template database. Templates refer to each
	/// other by id and resolve through the lookups here (GetDb&lt;GameConfig&gt;()).
	/// </summary>
	public class GameConfig : RakshaRoot
	{
		public string version = string.Empty;

		/// <summary>
		/// The client versions ("1.14.0") this config works with; empty for no bound.
		/// </summary>
		public string minimumClientVersion = string.Empty;

		public string maximumClientVersion = string.Empty;

		public GlobalConfig GlobalConfig;

		public MusicConfig MusicConfig;

		public SystemConfig SystemConfig;

		public ShopConfig ShopConfig;

		public NetworkConfig NetworkConfig;

		public VideoAdConstants VideoAdConstants;

		public BalanceConstants BalanceConstants;

		public VehicleTemplate[] PlayerVehicleDatabase = new VehicleTemplate[0];

		public VehicleTemplate[] TransformationVehicleDatabase = new VehicleTemplate[0];

		public VehicleTemplate[] NpcVehicleDatabase = new VehicleTemplate[0];

		public DroneTemplate[] DroneDatabase = new DroneTemplate[0];

		public WeaponTemplate[] WeaponDatabase = new WeaponTemplate[0];

		public MissionTemplate[] MissionDatabase = new MissionTemplate[0];

		public EventTemplate[] EventDatabase = new EventTemplate[0];

		public ChestTemplate[] ChestDatabase = new ChestTemplate[0];

		/// <summary>
		/// Rewards kept outside their chest; each belongs to the chest named by its chest_id.
		/// </summary>
		public Reward[] ChestTemplateItems = new Reward[0];

		public List<ShopItemTemplate> ShopItems = new List<ShopItemTemplate>();

		public InAppPurchaseSkuTemplate[] InAppPurchaseSkuDatabase = new InAppPurchaseSkuTemplate[0];

		public InAppPurchaseChestTemplate[] InAppPurchaseChestDatabase = new InAppPurchaseChestTemplate[0];

		public VideoEventTemplate[] VideoEventDatabase = new VideoEventTemplate[0];

		public SkinConfig[] SkinConfigs = new SkinConfig[0];

		public SubscriptionConfig[] SubscriptionConfigs = new SubscriptionConfig[0];

		public PlayerBuffTemplate[] PlayerBuffTemplates = new PlayerBuffTemplate[0];

		public Tag[] TagDatabase = new Tag[0];

		public TutorialTemplate[] TutorialDatabase = new TutorialTemplate[0];

		public PlayerLevelTemplate[] PlayerLevelDatabase = new PlayerLevelTemplate[0];

		public LeagueRoomTemplate[] LeagueRoomDatabase = new LeagueRoomTemplate[0];

		public DeeplinkRewardTemplate[] DeeplinkRewards = new DeeplinkRewardTemplate[0];

		public FeatureFlag[] FeatureFlags = new FeatureFlag[0];

		/// <summary>
		/// The zones of the road; a race runs in the first unless told otherwise.
		/// </summary>
		public ZoneTemplate[] ZoneDatabase = new ZoneTemplate[0];

		public string GetVersion()
		{
			return version;
		}

		public VehicleTemplate GetPlayerVehicleDatabaseById(string id)
		{
			return FindById(PlayerVehicleDatabase, id, v => v.id);
		}

		/// <summary>
		/// A vehicle of any kind: player vehicles first, then transformations, then NPCs.
		/// </summary>
		public VehicleTemplate GetVehicleById(string id)
		{
			return GetPlayerVehicleDatabaseById(id)
				?? FindById(TransformationVehicleDatabase, id, v => v.id)
				?? FindById(NpcVehicleDatabase, id, v => v.id);
		}

		public DroneTemplate GetDroneDatabaseById(string id)
		{
			return FindById(DroneDatabase, id, d => d.id);
		}

		public WeaponTemplate GetWeaponDatabaseById(string id)
		{
			return FindById(WeaponDatabase, id, w => w.id);
		}

		public MissionTemplate GetMissionDatabaseById(string id)
		{
			return FindById(MissionDatabase, id, m => m.id);
		}

		/// <summary>
		/// The missions with the given ids, in order; unknown ids are left out.
		/// </summary>
		public MissionTemplate[] GetMissionDatabaseList(string[] ids)
		{
			if (ids == null)
			{
				return new MissionTemplate[0];
			}
			return ids.Select(GetMissionDatabaseById).Where(m => m != null).ToArray();
		}

		public EventTemplate GetEventDatabaseById(string id)
		{
			return FindById(EventDatabase, id, e => e.id);
		}

		public ChestTemplate GetChestDatabaseById(string id)
		{
			return FindById(ChestDatabase, id, c => c.id);
		}

		public InAppPurchaseSkuTemplate GetInAppPurchaseSkuDatabaseById(string id)
		{
			return FindById(InAppPurchaseSkuDatabase, id, s => s.id);
		}

		public InAppPurchaseChestTemplate GetInAppPurchaseChestDatabaseById(string id)
		{
			return FindById(InAppPurchaseChestDatabase, id, c => c.id);
		}

		public VideoEventTemplate GetVideoEventDatabaseById(string id)
		{
			return FindById(VideoEventDatabase, id, v => v.id);
		}

		public SkinConfig GetSkinConfigById(string id)
		{
			return FindById(SkinConfigs, id, s => s.id);
		}

		public SubscriptionConfig GetSubscriptionConfigById(string id)
		{
			return FindById(SubscriptionConfigs, id, s => s.id);
		}

		public PlayerBuffTemplate GetPlayerBuffTemplateById(string id)
		{
			return FindById(PlayerBuffTemplates, id, b => b.Id);
		}

		public Tag GetTagDatabaseById(string id)
		{
			return FindById(TagDatabase, id, t => t.id);
		}

		/// <summary>
		/// The template of a player level, or null past the last one.
		/// </summary>
		public PlayerLevelTemplate GetPlayerLevel(int level)
		{
			return PlayerLevelDatabase == null ? null : PlayerLevelDatabase.FirstOrDefault(l => l != null && l.Level == level);
		}

		/// <summary>
		/// The league room of a tier, or null when the tier has none.
		/// </summary>
		public LeagueRoomTemplate GetLeagueRoom(int tier)
		{
			return LeagueRoomDatabase == null ? null : LeagueRoomDatabase.FirstOrDefault(r => r != null && r.Tier == tier);
		}

		/// <summary>
		/// The first item whose key is id; null for an empty id or no match.
		/// </summary>
		private static T FindById<T>(IEnumerable<T> items, string id, Func<T, string> key) where T : class
		{
			if (items == null || string.IsNullOrEmpty(id))
			{
				return null;
			}
			foreach (T item in items)
			{
				if (item != null && key(item) == id)
				{
					return item;
				}
			}
			return null;
		}
	}
}
