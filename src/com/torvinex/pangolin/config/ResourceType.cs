namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// All resources that the player can possibly own.
	/// </summary>
	public enum ResourceType
	{
		/// <summary>
		/// Unknown currency
		/// </summary>
		NA = 0,
		/// <summary>
		/// The premium currency the player owns.
		/// </summary>
		PremiumCurrency = 1,
		/// <summary>
		/// The first soft currency the player owns.
		/// </summary>
		SoftCurrency1 = 2,
		/// <summary>
		/// The player level currency.
		/// </summary>
		Level = 3,
		/// <summary>
		/// The player xp.
		/// </summary>
		Xp = 4,
		/// <summary>
		/// The second soft currency the player owns.
		/// </summary>
		SoftCurrency2 = 5,
		/// <summary>
		/// Star currency, for when you get stars for doing missions.
		/// </summary>
		MissionStars = 6,
		/// <summary>
		/// The add to show the maximum keys are available in the currencyUIControl, for easy read
		/// </summary>
		MaxSoftCurrency2 = 7,
		/// <summary>
		/// The add to say the player gets pickup currency 1 in race.
		/// </summary>
		PickupCurrency1 = 20,
		/// <summary>
		/// Event currency 1, only exists with events.
		/// </summary>
		EventCurrency1 = 30,
	}
}
