using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A product of the app store.
	/// </summary>
	public class InAppPurchaseSkuTemplate : RakshaItem
	{
		public string id = string.Empty;

		/// <summary>
		/// Price in US cents, shown when the store gives no price and reported to analytics.
		/// </summary>
		public int nominalUsdCentsValue;

		public bool isSubscription;

		/// <summary>The product's id in each store; empty where it is not sold.</summary>
		public string googlePlaySku = string.Empty;

		public string appStoreSku = string.Empty;

		public InAppPurchaseSkuTemplate() {}
		public InAppPurchaseSkuTemplate(RakshaRoot root) : base(root) {}
	}
}
