using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A chest sold for real money: the store product that buys it and the chest the server
	/// grants.
	/// </summary>
	public class InAppPurchaseChestTemplate : RakshaItem
	{
		public string id = string.Empty;

		public string sku_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public InAppPurchaseSkuTemplate sku
		{
			get { return GetDb<GameConfig>().GetInAppPurchaseSkuDatabaseById(sku_id); }
		}

		public string chest_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate chest
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(chest_id); }
		}

		/// <summary>
		/// Stat increased by one when the purchase succeeds; None for none.
		/// </summary>
		public StatType increaseStatOnSuccess = StatType.None;

		public InAppPurchaseChestTemplate() {}
		public InAppPurchaseChestTemplate(RakshaRoot root) : base(root) {}
	}
}
