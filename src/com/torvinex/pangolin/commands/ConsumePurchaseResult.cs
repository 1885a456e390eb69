using raksha;

namespace com.torvinex.pangolin.commands
{
	public class ConsumePurchaseResult : ProtoItem
	{
		public PurchaseResult result;
		/// <summary>For a rejected purchase: whether the client may send it again.</summary>
		public bool retry;
		public string skuId;
		public string inAppPurchaseChestId;
		public string transactionId;
	}
}
