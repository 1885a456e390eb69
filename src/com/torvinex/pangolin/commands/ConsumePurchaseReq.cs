/*
 * Request carrying a store receipt as JSON, with its store, currency, local price and locale.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class ConsumePurchaseReq : ProtoItem
	{
		public StoreType storeType;
		public string currencyCode;
		public string localPrice;
		public string storeLocale;
		public string receiptJson;
	}
}
