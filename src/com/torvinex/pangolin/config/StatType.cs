/*
 * Numbers each tracked player stat explicitly, so a stat keeps its value wherever it is declared.
 * Values fall into bands: gameplay counts below 100, currency stats from 100 to 130, further stats
 * from 150 to 189, and None at 1000.
 */
namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of stats that are tracked for the player.
	/// </summary>
	public enum StatType
	{
		TotalScore = 0,
		HighScore = 1,
		DistanceTravelled = 2,
		VehiclesDestroyed = 3,
		ObstaclesDestroyed = 4,
		PickupsCollected = 5,
		DistanceToBoss = 6,
		ShotsFired = 7,
		ShotsHit = 8,
		DistanceToTransformation = 9,
		GamesPlayed = 10,
		RivalsKilled = 11,
		Transformations = 12,
		/// <summary>
		/// Value 13 is not assigned, so casting 13 to StatType gives an undefined value.
		/// </summary>
		BossesKilled = 14,
		TimesDied = 15,
		TimeRacing = 16,
		Continues = 17,
		Sessions = 18,
		Level = 19,
		VehiclesCollided = 20,
		/// <summary>
		/// Value 21 is skipped as well; DroneUses follows VehiclesCollided at 20.
		/// </summary>
		DroneUses = 22,
		RocketsDodged = 23,
		RoadBlocksDodged = 24,
		/// <summary>
		/// Declared here but numbered 38, so Enum.GetValues, which sorts by value, places it after
		/// MissionsPendingResolution at 37.
		/// </summary>
		VehiclesDodged = 38,
		LeaguePromotions = 25,
		PickupTransformation = 26,
		PickupSpeedBoost = 27,
		PickupScoreMultiplier = 28,
		HighScoresBeaten = 29,
		VideoPromptsSeen = 30,
		VideoAdsWatched = 31,
		LeagueBossesKilled = 32,
		InterstitialsWatched = 33,
		MissionsCompleted = 34,
		MissionsRewarded = 35,
		NameChanges = 36,
		MissionsPendingResolution = 37,
		EventsActive = 39,
		EventsStarting = 40,
		EventsEnding = 41,
		//Currency earned
		SoftCurrency1Earned = 100,
		SoftCurrency2Earned = 101,
		PremiumCurrencyEarned = 102,
		XPEarned = 103,
		//Currency amounts
		SoftCurrency1Amount = 110,
		SoftCurrency2Amount = 111,
		SoftCurrency2MaxAmount = 112,
		PremiumCurrencyAmount = 113,
		EventCurrency1Amount = 114,
		PickupCurrency1Amount = 115,
		//Currency spent
		SoftCurrency1Spent = 120,
		SoftCurrency2Spent = 121,
		PremiumCurrencySpent = 122,
		SoftCurrency2Generated = 130,
		/// <summary>
		/// From here to MaxVehiclesDestroyed every value from 150 to 189 is used once.
		/// </summary>
		DronesUnlocked = 150,
		TransformationsUnlocked = 151,
		VehiclesUnlocked = 152,
		IAPSpend = 153,
		IAPCount = 154,
		MeanIAPSpend = 155,
		IAPBestSpend = 156,
		MaxDistanceTravelled_donotuse = 157,
		MaxVehiclesDestroyed_dontuse = 158,
		DronesStars = 159,
		/// <summary>
		/// Bundle numbers do not map linearly: IapBundle1 to 5 are 160 to 164, while IapBundle6 is
		/// 173.
		/// </summary>
		IapBundle1 = 160,
		IapBundle2 = 161,
		IapBundle3 = 162,
		IapBundle4 = 163,
		IapBundle5 = 164,
		ClientVersionMajor = 165,
		ClientVersionMinor = 166,
		ClientVersionBugfix = 167,
		ClientVersionBuild = 168,
		SoftCurrency1Bought = 169,
		SoftCurrency2Bought = 170,
		PremiumCurrencyBought = 171,
		EventCurrency1Bought = 172,
		IapBundle6 = 173,
		IapBundle7 = 174,
		IapBundle8 = 175,
		IapBundle9 = 176,
		IapBundle10 = 177,
		IapBundle11 = 178,
		IapBundle12 = 179,
		IapBundle13 = 180,
		IapBundle14 = 181,
		IapBundle15 = 182,
		MaxDistanceTravelled_alsodontuse = 183,
		MaxVehiclesDestroyed_alsodontuse = 184,
		AppleMusicSub = 185,
		AppleMusicGiftClaimed = 186,
		IsIosPlatform = 187,
		MaxDistanceTravelled = 188,
		MaxVehiclesDestroyed = 189,
		//Undefined
		None = 1000,
	}
}
