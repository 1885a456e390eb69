using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// A period chest claimed from a subscription, with the rewards it gave.
	/// </summary>
	public class ConsumedChest : ProtoItem
	{
		/// <summary>Unix milliseconds.</summary>
		public long consumeTimestamp;
		public Reward[] rewards = new Reward[0];
	}
}
