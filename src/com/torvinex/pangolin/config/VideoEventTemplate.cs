using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A video ad offer: when it can trigger (Event, Conditions, DailyCount), how long it stays
	/// offered and the cooldown after it (seconds), and the chest it rewards.
	/// </summary>
	public class VideoEventTemplate : RakshaItem
	{
		public string id = string.Empty;

		public VideoEventType Event;

		public bool IsInterstitial;

		/// <summary>
		/// Seconds the offer stays open; 0 for no timer.
		/// </summary>
		public int EventDuration;

		public int EventCooldown;

		/// <summary>
		/// Offers per day; 0 for no limit.
		/// </summary>
		public int DailyCount;

		public StatCondition[] Conditions = new StatCondition[0];

		public int Weighting = 1;

		public string Reward_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate Reward
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(Reward_id); }
		}

		public VideoEventTemplate() {}
		public VideoEventTemplate(RakshaRoot root) : base(root) {}
	}
}
