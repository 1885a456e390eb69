// Stand-in for the OpenIAB billing plug-in (OnePF): the options given to OpenIAB.init.
using System.Collections.Generic;

namespace OnePF
{
	public class Options
	{
		/// <summary>Purchases answer purchaseDeferredEvent (waiting for approval) instead of succeeding.</summary>
		public bool simulateAskToBuyInSandbox;

		/// <summary>Store name to the app's public key for that store; the first store named is this device's.</summary>
		public Dictionary<string, string> storeKeys = new Dictionary<string, string>();
	}
}
