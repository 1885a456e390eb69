using System.Globalization;
using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A mission: reach Amount to earn Rewards (scaled by the player's level when
	/// RewardsScaleWithLevel). Event missions may override the event's looks.
	/// </summary>
	public class MissionTemplate : RakshaItem
	{
		public string id = string.Empty;

		public string Name_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation Name
		{
			get { return GetDb<LangConfig>().GetTranslationById(Name_id); }
		}

		/// <summary>
		/// Its text takes the amount as {0}.
		/// </summary>
		public string Desc_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation Desc
		{
			get { return GetDb<LangConfig>().GetTranslationById(Desc_id); }
		}

		public long Amount;

		/// <summary>
		/// The stat whose rise since the mission started counts towards Amount.
		/// </summary>
		public StatType Stat;

		public Resource[] Rewards = new Resource[0];

		public bool RewardsScaleWithLevel;

		/// <summary>
		/// Null when the mission keeps the event's looks.
		/// </summary>
		public EventOverridesTemplate EventOverrides;

		/// <summary>
		/// Daily for the daily missions; event missions are named by their event.
		/// </summary>
		public MissionCategoryType Category;

		public MissionTemplate() {}
		public MissionTemplate(RakshaRoot root) : base(root) {}

		/// <summary>
		/// The target amount for display, with thousands separators ("12,500").
		/// </summary>
		public string GetAmountAsText()
		{
			return GetAmountAsText(Amount);
		}

		public string GetAmountAsText(long amount)
		{
			return amount.ToString("N0", CultureInfo.InvariantCulture);
		}
	}
}
