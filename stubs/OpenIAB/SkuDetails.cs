// Stand-in for the OpenIAB billing plug-in (OnePF): the app store's price of one SKU.
namespace OnePF
{
	public class SkuDetails
	{
		private readonly string sku;

		internal SkuDetails(string sku, string price, string priceValue, string currencyCode, string storeCountry)
		{
			this.sku = sku;
			Price = price;
			PriceValue = priceValue;
			CurrencyCode = currencyCode;
			StoreCountry = storeCountry;
		}

		/// <summary>The price as shown to the player, such as "$0.99".</summary>
		public string Price { get; private set; }

		/// <summary>The amount alone, such as "0.99" (invariant culture).</summary>
		public string PriceValue { get; private set; }

		/// <summary>ISO 4217 code, such as "USD".</summary>
		public string CurrencyCode { get; private set; }

		/// <summary>ISO 3166 country of the store account, such as "US".</summary>
		public string StoreCountry { get; private set; }

		public override string ToString()
		{
			return sku + " " + Price;
		}
	}
}
