// Stand-in for the OpenIAB billing plug-in (OnePF): a purchase made at the app store. Serialize()
// gives the receipt JSON (itemType, orderId, sku, purchaseTime, developerPayload, appstoreName,
// token); Token is the Base64 of that JSON without the token field.
using System;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OnePF
{
	public class Purchase
	{
		internal readonly string itemType;
		internal readonly long purchaseTime;
		internal readonly string appstoreName;

		internal Purchase(string itemType, string orderId, string sku, string developerPayload, string appstoreName)
		{
			this.itemType = itemType;
			this.appstoreName = appstoreName;
			purchaseTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
			OrderId = orderId;
			Sku = sku;
			DeveloperPayload = developerPayload;
			if (orderId != null)
			{
				Token = Convert.ToBase64String(Encoding.UTF8.GetBytes(Receipt().ToString(Formatting.None)));
			}
		}

		/// <summary>Null for a purchase still waiting for approval.</summary>
		public string OrderId { get; private set; }

		/// <summary>The SKU id given to OpenIAB.mapSku.</summary>
		public string Sku { get; private set; }

		public string DeveloperPayload { get; private set; }

		/// <summary>Null for a purchase still waiting for approval.</summary>
		public string Token { get; private set; }

		public string Serialize()
		{
			JObject receipt = Receipt();
			receipt["token"] = Token;
			return receipt.ToString(Formatting.None);
		}

		public override string ToString()
		{
			return "Purchase(" + OrderId + ", " + Sku + ")";
		}

		private JObject Receipt()
		{
			return new JObject
			{
				{ "itemType", itemType },
				{ "orderId", OrderId },
				{ "sku", Sku },
				{ "purchaseTime", purchaseTime },
				{ "developerPayload", DeveloperPayload },
				{ "appstoreName", appstoreName }
			};
		}
	}
}
