// Stand-in for the OpenIAB billing plug-in (OnePF) and, behind it, the app store of this device.
// Every request is taken up by the store on a later frame (OpenIABEventManager.Update runs it) and
// answered through the OpenIABEventManager events, never inside the call itself.
// - init: billing is supported (billingSupportedEvent).
// - queryInventory: SKU details for the SKUs registered with mapSku for this device's store (the
//   store named in Options.storeKeys, else the one store SKUs were mapped for), each with a USD
//   price picked from a price list by a hash of the store SKU, plus the purchases owned and not
//   consumed.
// - purchaseProduct / purchaseSubscription: the store answers unpaid (purchaseFailedEvent, code 6,
//   not a cancel) unless a test has set it to paid. When paid it answers purchaseSucceededEvent with
//   a Purchase that has a fresh order id, the SKU (the id given to mapSku), the developer payload
//   and a token, and owns it until it is consumed. With Options.simulateAskToBuyInSandbox it answers
//   purchaseDeferredEvent instead, with nothing charged or owned. A SKU owned and not consumed
//   answers "already owned" (code 7).
// - consumeProduct: consumePurchaseSucceededEvent for an owned consumable, else
//   consumePurchaseFailedEvent (subscriptions are never consumed).
// - restoreTransactions: transactionRestoredEvent (with the SKU) for each owned purchase, then
//   restoreSucceededEvent.
// Purchase.Serialize() is the receipt JSON: itemType ("inapp" or "subs"), orderId, sku,
// purchaseTime (Unix ms), developerPayload, appstoreName, token; the token is the Base64 of that
// JSON without the token field.
//
// TEST HOOK (tests only; nothing in the game calls it): OpenIAB.TestSetPaid(bool paid) sets whether
// the store's purchases are paid. It starts unpaid. The store's state lives for the process.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace OnePF
{
	public static class OpenIAB
	{
		// Google Play Billing response codes, used as the error codes of the answers.
		internal const int ResultUserCanceled = 1;
		internal const int ResultBillingUnavailable = 3;
		internal const int ResultItemUnavailable = 4;
		internal const int ResultError = 6;
		internal const int ResultItemAlreadyOwned = 7;

		internal const string ItemTypeInApp = "inapp";
		internal const string ItemTypeSubs = "subs";

		private static readonly int[] PriceListCents = { 99, 199, 299, 499, 999, 1999, 4999, 9999 };

		/// <summary>Store name to (SKU to store SKU).</summary>
		private static readonly Dictionary<string, Dictionary<string, string>> skuMaps = new Dictionary<string, Dictionary<string, string>>();
		private static readonly List<Purchase> owned = new List<Purchase>();
		private static Options options;
		private static bool paid;

		/// <summary>For tests only: sets whether the store's purchases are paid (unpaid at first).</summary>
		public static void TestSetPaid(bool isPaid)
		{
			paid = isPaid;
		}

		public static void mapSku(string sku, string storeName, string storeSku)
		{
			Dictionary<string, string> map;
			if (!skuMaps.TryGetValue(storeName, out map))
			{
				map = new Dictionary<string, string>();
				skuMaps[storeName] = map;
			}
			map[sku] = storeSku;
		}

		public static void init(Options initOptions)
		{
			OpenIABEventManager.Post(() =>
			{
				options = initOptions ?? new Options();
				OpenIABEventManager.RaiseBillingSupported();
			});
		}

		/// <summary>Details of every mapped SKU, and the owned purchases.</summary>
		public static void queryInventory()
		{
			queryInventory(null);
		}

		/// <summary>Details of the given SKUs (ids or store SKUs) that are mapped, and the owned purchases.</summary>
		public static void queryInventory(string[] skus)
		{
			OpenIABEventManager.Post(() =>
			{
				if (options == null)
				{
					OpenIABEventManager.RaiseQueryInventoryFailed("Billing is not initialised");
					return;
				}
				Dictionary<string, string> map = ActiveSkuMap();
				var details = new Dictionary<string, SkuDetails>();
				foreach (string asked in skus ?? map.Keys.ToArray())
				{
					string sku = ResolveSku(asked);
					if (sku != null)
					{
						details[sku] = DetailsOf(sku, map[sku]);
					}
				}
				OpenIABEventManager.RaiseQueryInventorySucceeded(new Inventory(details, owned));
			});
		}

		public static void purchaseProduct(string sku, string developerPayload = "")
		{
			OpenIABEventManager.Post(() => Buy(sku, developerPayload, ItemTypeInApp));
		}

		public static void purchaseSubscription(string sku, string developerPayload = "")
		{
			OpenIABEventManager.Post(() => Buy(sku, developerPayload, ItemTypeSubs));
		}

		public static void consumeProduct(Purchase purchase)
		{
			OpenIABEventManager.Post(() =>
			{
				Purchase ownedPurchase = purchase == null ? null : owned.Find(p => p.OrderId == purchase.OrderId);
				if (options == null)
				{
					OpenIABEventManager.RaiseConsumePurchaseFailed("Billing is not initialised");
				}
				else if (ownedPurchase == null)
				{
					OpenIABEventManager.RaiseConsumePurchaseFailed("Item not owned: " + purchase);
				}
				else if (ownedPurchase.itemType == ItemTypeSubs)
				{
					OpenIABEventManager.RaiseConsumePurchaseFailed("A subscription cannot be consumed: " + ownedPurchase);
				}
				else
				{
					owned.Remove(ownedPurchase);
					OpenIABEventManager.RaiseConsumePurchaseSucceeded(ownedPurchase);
				}
			});
		}

		public static void restoreTransactions()
		{
			OpenIABEventManager.Post(() =>
			{
				if (options == null)
				{
					OpenIABEventManager.RaiseRestoreFailed("Billing is not initialised");
					return;
				}
				foreach (Purchase purchase in owned.ToArray())
				{
					OpenIABEventManager.RaiseTransactionRestored(purchase.Sku);
				}
				OpenIABEventManager.RaiseRestoreSucceeded();
			});
		}

		/// <summary>Receipts here are always current, so there is nothing to refresh.</summary>
		public static void RefreshReceipt()
		{
			Debug.Log("OpenIAB: RefreshReceipt (the receipt is current)");
		}

		private static void Buy(string askedSku, string developerPayload, string itemType)
		{
			string sku = ResolveSku(askedSku);
			if (options == null)
			{
				OpenIABEventManager.RaisePurchaseFailed(ResultBillingUnavailable, "Billing is not initialised");
			}
			else if (!paid)
			{
				OpenIABEventManager.RaisePurchaseFailed(ResultError, "Payment declined: the purchase of " + askedSku + " was not paid");
			}
			else if (sku == null)
			{
				OpenIABEventManager.RaisePurchaseFailed(ResultItemUnavailable, "Item unavailable: " + askedSku);
			}
			else if (owned.Exists(p => p.Sku == sku))
			{
				OpenIABEventManager.RaisePurchaseFailed(ResultItemAlreadyOwned, "Item already owned: " + sku);
			}
			else if (options.simulateAskToBuyInSandbox)
			{
				// Waiting for a parent's approval: nothing is charged or owned, and there is no order yet.
				OpenIABEventManager.RaisePurchaseDeferred(new Purchase(itemType, null, sku, developerPayload, StoreName()));
			}
			else
			{
				var purchase = new Purchase(itemType, "GPA." + Guid.NewGuid().ToString("N"), sku, developerPayload, StoreName());
				owned.Add(purchase);
				OpenIABEventManager.RaisePurchaseSucceeded(purchase);
			}
		}

		/// <summary>This device's store: the one given a key in the options, else the one store SKUs were mapped for.</summary>
		private static string StoreName()
		{
			if (options != null && options.storeKeys != null && options.storeKeys.Count > 0)
			{
				return options.storeKeys.Keys.First();
			}
			return skuMaps.Count == 1 ? skuMaps.Keys.First() : null;
		}

		private static Dictionary<string, string> ActiveSkuMap()
		{
			Dictionary<string, string> map;
			string store = StoreName();
			if (store == null || !skuMaps.TryGetValue(store, out map))
			{
				map = new Dictionary<string, string>();
			}
			return map;
		}

		/// <summary>The mapped SKU id for an id or a store SKU, or null when this store does not sell it.</summary>
		private static string ResolveSku(string asked)
		{
			if (asked == null)
			{
				return null;
			}
			Dictionary<string, string> map = ActiveSkuMap();
			if (map.ContainsKey(asked))
			{
				return asked;
			}
			return map.Where(pair => pair.Value == asked).Select(pair => pair.Key).FirstOrDefault();
		}

		/// <summary>The price comes from an FNV-1a hash of the store SKU, so a SKU always costs the same.</summary>
		private static SkuDetails DetailsOf(string sku, string storeSku)
		{
			uint hash = 2166136261;
			foreach (char c in storeSku ?? sku)
			{
				hash = (hash ^ c) * 16777619;
			}
			int cents = PriceListCents[hash % PriceListCents.Length];
			string value = (cents / 100m).ToString("0.00", CultureInfo.InvariantCulture);
			return new SkuDetails(sku, "$" + value, value, "USD", "US");
		}
	}

	/// <summary>Store names for Options.storeKeys and mapSku.</summary>
	public static class OpenIAB_Android
	{
		public const string STORE_GOOGLE = "com.google.play";
	}

	public static class OpenIAB_iOS
	{
		public const string STORE = "appstore";
	}
}
