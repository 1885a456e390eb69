using com.torvinex.pangolin.config;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class ConsumePurchaseResp : ProtoItem
	{
		/// <summary>One result per purchase found in the receipt; may be null.</summary>
		public ConsumePurchaseResult[] consumedPurchaseResults;
		/// <summary>Rewards granted for the accepted purchases; may be null.</summary>
		public Reward[] rewards;
	}
}
