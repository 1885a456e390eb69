using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A subscription: the buff it keeps active and the chest it pays out, periodRedeemLimit
	/// times in every redeemPeriod (seconds) while it runs.
	/// </summary>
	public class SubscriptionConfig : RakshaItem
	{
		public string id = string.Empty;

		public string name_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation name
		{
			get { return GetDb<LangConfig>().GetTranslationById(name_id); }
		}

		public string playerBuff_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public PlayerBuffTemplate playerBuff
		{
			get { return GetDb<GameConfig>().GetPlayerBuffTemplateById(playerBuff_id); }
		}

		/// <summary>
		/// Seconds. A long, so that redeemPeriod * 1000 (milliseconds) cannot overflow.
		/// </summary>
		public long redeemPeriod;

		public int periodRedeemLimit;

		public string periodChest_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate periodChest
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(periodChest_id); }
		}

		public SubscriptionConfig() {}
		public SubscriptionConfig(RakshaRoot root) : base(root) {}
	}
}
