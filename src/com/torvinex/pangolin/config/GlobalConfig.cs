using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Game-wide settings: the starting garage, save versions, recharge times, leaderboard and
	/// league limits, links, precache lists and the onboarding flows.
	/// </summary>
	public class GlobalConfig : RakshaItem
	{
		public string StartingVehicle_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public VehicleTemplate StartingVehicle
		{
			get { return GetDb<GameConfig>().GetPlayerVehicleDatabaseById(StartingVehicle_id); }
		}

		/// <summary>
		/// The player's own upgrades (the pickups).
		/// </summary>
		public PlayerUpgrades PlayerUpgradeSet;

		/// <summary>
		/// Saves older than this are discarded.
		/// </summary>
		public int MinimumSaveVersion;

		/// <summary>
		/// The version stamped on new saves.
		/// </summary>
		public int SaveVersion;

		/// <summary>
		/// Seconds to recharge one key (fuel, SoftCurrency2).
		/// </summary>
		public int KeyRechargeSeconds;

		/// <summary>
		/// Seconds to recharge one job.
		/// </summary>
		public int JobRechargeSeconds;

		/// <summary>
		/// Paths of the files checked by the profile counters.
		/// </summary>
		public string[] Table = new string[0];

		public TopLeaderboardConstants TopLeaderboardConstants;

		public int MaxPlayersPerRoom;

		/// <summary>
		/// Rivals shown on the league board while offline.
		/// </summary>
		public BotTemplate[] DefaultBots = new BotTemplate[0];

		public string TimedBoostBuffTag_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Tag TimedBoostBuffTag
		{
			get { return GetDb<GameConfig>().GetTagDatabaseById(TimedBoostBuffTag_id); }
		}

		public Resource RewardForRating;

		public string AndroidRatingURL = string.Empty;

		public string TermsAndConditionsUrl = string.Empty;

		public string PrivacyPolicyUrl = string.Empty;

		public LoadingScreenConfig LoadingScreenConfig;

		public string[] PreCacheSprites = new string[0];

		public string[] PreCacheTextures = new string[0];

		public string[] PreCacheDialogs = new string[0];

		public string ServerAwardedChestConfig_id = string.Empty;

		/// <summary>
		/// The chest shown when the server grants rewards of its own.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate ServerAwardedChestConfig
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(ServerAwardedChestConfig_id); }
		}

		public OnboardingFlowTemplate[] onboardingFlows = new OnboardingFlowTemplate[0];

		public GlobalConfig() {}
		public GlobalConfig(RakshaRoot root) : base(root) {}
	}
}
