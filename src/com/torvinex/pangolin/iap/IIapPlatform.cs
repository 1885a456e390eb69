using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

namespace com.torvinex.pangolin.iap
{
	/// <summary>What differs between the app stores: their ids, keys and product ids.</summary>
	public interface IIapPlatform
	{
		string GetPlatformSku(InAppPurchaseSkuTemplate sku);
		string GetStoreId();
		string GetStorePublicKey();
		StoreType GetStoreType();
	}
}
