// Stand-in for the OpenIAB billing plug-in (OnePF): the event manager component through which the
// app store answers. Requests made through OpenIAB wait in a queue and are run by this component's
// Update on a later frame than the one they were made in; their answers are raised as these events.
// Without an OpenIABEventManager in the scene nothing is answered, as with the real plug-in.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OnePF
{
	public class OpenIABEventManager : MonoBehaviour
	{
		public static event Action billingSupportedEvent;
		/// <summary>Never raised: billing is supported.</summary>
#pragma warning disable 67
		public static event Action<string> billingNotSupportedEvent;
#pragma warning restore 67
		public static event Action<Inventory> queryInventorySucceededEvent;
		public static event Action<string> queryInventoryFailedEvent;
		public static event Action<Purchase> purchaseSucceededEvent;
		public static event Action<Purchase> purchaseDeferredEvent;
		public static event Action<int, string> purchaseFailedEvent;
		public static event Action<Purchase> consumePurchaseSucceededEvent;
		public static event Action<string> consumePurchaseFailedEvent;
		public static event Action<string> transactionRestoredEvent;
		public static event Action restoreSucceededEvent;
		public static event Action<string> restoreFailedEvent;

		/// <summary>Requests waiting for the store, with the frame each was made in.</summary>
		private static readonly Queue<KeyValuePair<int, Action>> pending = new Queue<KeyValuePair<int, Action>>();

		/// <summary>True for the error codes that mean the player cancelled the purchase.</summary>
		public static bool IsPurchaseErrorCodeCancel(int errorCode)
		{
			return errorCode == OpenIAB.ResultUserCanceled;
		}

		internal static void Post(Action request)
		{
			pending.Enqueue(new KeyValuePair<int, Action>(Time.frameCount, request));
		}

		/// <summary>
		/// Runs the requests made on earlier frames, in order. An exception in an event handler is
		/// logged and the next request still runs, as with Unity's messages from the plug-in.
		/// </summary>
		private void Update()
		{
			while (pending.Count > 0 && pending.Peek().Key != Time.frameCount)
			{
				Action request = pending.Dequeue().Value;
				try
				{
					request();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
		}

		internal static void RaiseBillingSupported()
		{
			if (billingSupportedEvent != null)
			{
				billingSupportedEvent();
			}
		}

		internal static void RaiseQueryInventorySucceeded(Inventory inventory)
		{
			if (queryInventorySucceededEvent != null)
			{
				queryInventorySucceededEvent(inventory);
			}
		}

		internal static void RaiseQueryInventoryFailed(string error)
		{
			if (queryInventoryFailedEvent != null)
			{
				queryInventoryFailedEvent(error);
			}
		}

		internal static void RaisePurchaseSucceeded(Purchase purchase)
		{
			if (purchaseSucceededEvent != null)
			{
				purchaseSucceededEvent(purchase);
			}
		}

		internal static void RaisePurchaseDeferred(Purchase purchase)
		{
			if (purchaseDeferredEvent != null)
			{
				purchaseDeferredEvent(purchase);
			}
		}

		internal static void RaisePurchaseFailed(int errorCode, string error)
		{
			if (purchaseFailedEvent != null)
			{
				purchaseFailedEvent(errorCode, error);
			}
		}

		internal static void RaiseConsumePurchaseSucceeded(Purchase purchase)
		{
			if (consumePurchaseSucceededEvent != null)
			{
				consumePurchaseSucceededEvent(purchase);
			}
		}

		internal static void RaiseConsumePurchaseFailed(string error)
		{
			if (consumePurchaseFailedEvent != null)
			{
				consumePurchaseFailedEvent(error);
			}
		}

		internal static void RaiseTransactionRestored(string sku)
		{
			if (transactionRestoredEvent != null)
			{
				transactionRestoredEvent(sku);
			}
		}

		internal static void RaiseRestoreSucceeded()
		{
			if (restoreSucceededEvent != null)
			{
				restoreSucceededEvent();
			}
		}

		internal static void RaiseRestoreFailed(string error)
		{
			if (restoreFailedEvent != null)
			{
				restoreFailedEvent(error);
			}
		}
	}
}
