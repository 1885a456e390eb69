// Stand-in for the OpenIAB billing plug-in (OnePF): the app store's answer to queryInventory, the
// details of the SKUs asked for and the purchases owned and not consumed.
using System.Collections.Generic;
using System.Linq;

namespace OnePF
{
	public class Inventory
	{
		private readonly Dictionary<string, SkuDetails> details;
		private readonly List<Purchase> purchases;

		internal Inventory(Dictionary<string, SkuDetails> details, IEnumerable<Purchase> purchases)
		{
			this.details = new Dictionary<string, SkuDetails>(details);
			this.purchases = new List<Purchase>(purchases);
		}

		public bool HasDetails(string sku)
		{
			return sku != null && details.ContainsKey(sku);
		}

		/// <summary>Null when the store has no details for the SKU.</summary>
		public SkuDetails GetSkuDetails(string sku)
		{
			SkuDetails skuDetails;
			return sku != null && details.TryGetValue(sku, out skuDetails) ? skuDetails : null;
		}

		public List<Purchase> GetAllPurchases()
		{
			return new List<Purchase>(purchases);
		}

		public override string ToString()
		{
			return "Inventory(details: " + string.Join(", ", details.Values.Select(d => d.ToString()))
				+ "; purchases: " + string.Join(", ", purchases.Select(p => p.ToString())) + ")";
		}
	}
}
