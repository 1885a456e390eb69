using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using OnePF;
using UnityEngine;

namespace com.torvinex.pangolin.iap
{
	/// <summary>The store of the platform the app runs on: the App Store on iOS, else Google Play.</summary>
	public class IapPlatform : IIapPlatform
	{
		private static bool IsIos
		{
			get { return Application.platform == RuntimePlatform.IPhonePlayer; }
		}

		public string GetPlatformSku(InAppPurchaseSkuTemplate sku)
		{
			return IsIos ? sku.appStoreSku : sku.googlePlaySku;
		}

		public string GetStoreId()
		{
			return IsIos ? OpenIAB_iOS.STORE : OpenIAB_Android.STORE_GOOGLE;
		}

		/// <summary>The store's key for checking receipts; the app ships none.</summary>
		public string GetStorePublicKey()
		{
			return string.Empty;
		}

		public StoreType GetStoreType()
		{
			return IsIos ? StoreType.AppStore : StoreType.GooglePlay;
		}
	}
}
