using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Starts a subscription. The server fills in the order and the period (Unix milliseconds)
	/// when it grants a bought subscription.
	/// </summary>
	public class SubscriptionReward : Reward
	{
		public string subscriptionConfig_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public SubscriptionConfig subscriptionConfig
		{
			get { return GetDb<GameConfig>().GetSubscriptionConfigById(subscriptionConfig_id); }
		}

		public string orderId = string.Empty;

		public long subscriptionStartTimestamp;

		public long subscriptionExpiryTimestamp;

		public SubscriptionReward() {}
		public SubscriptionReward(RakshaRoot root) : base(root) {}
	}
}
