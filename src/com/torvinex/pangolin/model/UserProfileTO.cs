using com.torvinex.pangolin.config;
using com.torvinex.pangolin.server;
using raksha;
using RakshaTO;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// The saved and sent form of a player profile. PlayerProfile and its components fill it in
	/// PopulateToTO and read it back in PopulateFromTO. Arrays start empty, so a TO that never had
	/// a list written (a fresh one, or a save from before the list existed) reads as empty.
	/// </summary>
	public class UserProfileTO : ProtoItem
	{
		public string LocalClide;
		public string ServerClide;
		public int Version;
		public string Name;
		public string ProfileImage;
		public bool RequireNewName;
		public bool IsInMaintenanceMode;
		public string DeeplinkRef;
		public long RegistrationDateTs;
		/// <summary>Unix seconds (UTC) of the last PopulateToTO.</summary>
		public int LastSaveSecs;

		public UpgradeItem[] ItemUpgrades = new UpgradeItem[0];
		public string[] CompletedTutorials = new string[0];
		public string[] AvailableVehicles = new string[0];
		public string[] CompletedOnboardingFlows = new string[0];
		public string[] RedeemedDeepLinkRewards = new string[0];

		public int LeagueTier;
		public int LeaguePosition;
		public bool LeagueBossKilled;

		public BoxedGachaRecordTO[] BoxedGachaRecords = new BoxedGachaRecordTO[0];
		/// <summary>Null when the save carries no counters; the profile then rebuilds them.</summary>
		public UserCounters Counters;

		// PlayerResources
		public Resource[] Resources = new Resource[0];
		public long KeyChargeTsMs;
		public float KeyChargeProgress;

		// PlayerStats
		public StatEntryTO[] Stats = new StatEntryTO[0];
		public StatEntryTO[] DayStats = new StatEntryTO[0];

		// PlayerSkins
		public string[] UnlockedSkins = new string[0];
		public string[] UnseenSkins = new string[0];

		// PlayerBuffs
		public ActiveBuffTO[] ActiveBuffs = new ActiveBuffTO[0];

		// PlayerGarage
		public VehicleProfileTO[] Vehicles = new VehicleProfileTO[0];
		public DroneProfileTO[] Drones = new DroneProfileTO[0];

		// PlayerMissions
		public MissionEntryTO[] Missions = new MissionEntryTO[0];
		public long JobChargeTsMs;
		public float JobChargeProgress;

		// PlayerEvents
		public EventEntryTO[] Events = new EventEntryTO[0];

		// PlayerAds
		public VideoEntryTO[] VideoEvents = new VideoEntryTO[0];
		/// <summary>Unix seconds (UTC) until which no video ad is offered.</summary>
		public int VideoAdsCooldown;

		// PlayerShop
		/// <summary>DateTime.ToBinary of the start of the shop cooldown.</summary>
		public long ShopCooldownStart;
		public ShopItemRecordTO[] ShopItemRecords = new ShopItemRecordTO[0];

		// PlayerSubscriptions
		public CurrentSubscription[] CurrentSubscriptions = new CurrentSubscription[0];
	}
}
