using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// A subscription held by the player; timestamps are Unix milliseconds. consumedChests is a
	/// field so that it can be grown by ref.
	/// </summary>
	public class CurrentSubscription : ProtoItem
	{
		public string subscriptionConfigId;
		public long subscriptionStartTimestamp;
		public long subscriptionExpiryTimestamp;
		public string orderId;
		public ConsumedChest[] consumedChests = new ConsumedChest[0];
	}
}
