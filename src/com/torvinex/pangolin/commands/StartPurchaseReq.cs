/*
 * Names the store and the in-app purchase chest to start buying.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class StartPurchaseReq : ProtoItem
	{
		public StoreType storeType;
		public string inAppPurchaseChestId;
	}
}
