using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Timeouts of the purchase calls.
	/// </summary>
	public class NetworkConfig : RakshaItem
	{
		public int StartPurchaseTimeout;

		public int ConsumePurchaseTimeout;

		public NetworkConfig() {}
		public NetworkConfig(RakshaRoot root) : base(root) {}
	}
}
