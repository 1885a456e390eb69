using UnityEngine;
using System.Collections;
using System;			   // IntPtr
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Diagnostics;
using TorviNex.Analytics;
using UnityEngine.UI;
using UnityEngine.Events;
using raksha;
using com.torvinex.network;
using com.torvinex.rpc;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;
using OnePF;

using SpaceRpc = com.torvinex.rpc;
using NetworkConnection = com.torvinex.rpc.Connection;
using com.torvinex.pangolin;
using com.torvinex.pangolin.iap;
using com.torvinex.unityui;

/// <summary>
/// Static IAP flow: maps and loads store SKUs and prices, asks the server before each store
/// purchase, and has the server verify and reward every purchase before it is consumed at the
/// store.
/// </summary>
public static class PangolinIAP
{
	public static void Initialise()
	{
		// This is also true for an empty SKU database, so IAP then stays uninitialised and
		// billingSupported stays false.
		if( GameConfigHandler.Instance.Data.InAppPurchaseSkuDatabase.All( sku => string.IsNullOrEmpty(		//Check whether SKU's exist for this build
			iapPlatform.GetPlatformSku( sku ) ) ) )
		{
			Logger.InfoCh( "iap", "Not initializing IAP, no SKUs for this platform" );					//Don't initialise IAP if we have no SKUs
			return;
		}
		Logger.InfoCh( "iap", "Initialize", alreadyInitialised );
		// The guard also keeps the event handlers below from being subscribed twice, which would
		// run each handler twice per store event.
		if( !alreadyInitialised )																		//If already intialized don't reinitialize
		{
			alreadyInitialised = true;

			GetOrCreateStaticGameObject<OpenIABEventManager>( "OpenIABEventManager" );					//Ensures there is an OpenIABEventManger object in our scene

			foreach( var sku in GameConfigHandler.Instance.Data.InAppPurchaseSkuDatabase )				//Grab each SKU
			{
				var platformSku = iapPlatform.GetPlatformSku( sku );									//Gets the OpenIAB SKU for this store
				if( !string.IsNullOrEmpty( platformSku ) )
				{
					Logger.InfoCh( "iap", "Map SKU", platformSku, "->", sku.id );						//Map our SKUs to that of IAB's
					// The mapping is registered before OpenIAB.init, so queries and purchases can
					// use the internal SKU ids.
					OpenIAB.mapSku( sku.id, iapPlatform.GetStoreId(), platformSku );
				}
				else
				{
					Logger.InfoCh( "iap", "No platform SKU for " + sku.id );
				}
			}

			OpenIABEventManager.billingSupportedEvent += OnBillingSupportedEvent;
			OpenIABEventManager.billingNotSupportedEvent += OnBillingNotSupportedEvent;
			OpenIABEventManager.queryInventorySucceededEvent += OnQueryInventorySucceededEvent;
			OpenIABEventManager.queryInventoryFailedEvent += OnQueryInventoryFailedEvent;
			OpenIABEventManager.purchaseSucceededEvent += OnPurchaseSucceededEvent;
			OpenIABEventManager.purchaseDeferredEvent += OnPurchaseDeferredEvent;
			OpenIABEventManager.purchaseFailedEvent += OnPurchaseFailedEvent;
			OpenIABEventManager.consumePurchaseSucceededEvent += OnConsumeSucceededEvent;
			OpenIABEventManager.consumePurchaseFailedEvent += OnConsumeFailedEvent;
			OpenIABEventManager.restoreFailedEvent += OnRestoreFailedEvent;
			OpenIABEventManager.transactionRestoredEvent += OnTransactionRestoredEvent;
			OpenIABEventManager.restoreSucceededEvent += OnRestoreSucceededEvent;

			Options options = new Options ();
			options.simulateAskToBuyInSandbox = DeviceSettings.SimulateAskToBuyInSandbox;
			options.storeKeys = new Dictionary<string,string>() { { iapPlatform.GetStoreId(), iapPlatform.GetStorePublicKey() } };		//Load our public key into IAB
            OpenIAB.init( options );												//Initialize OpenIAB now
			App.Instance.Network.OnNetworkStateChanged += HandleNetworkStateChanged;
		}
		else if( billingSupported && App.Instance.Network.State == NetworkManager.NetworkState.Connected )   //If we are reinitializing but already know we have support for IAP query the inventory
		{
			QueryInventory();
		}
    }

	/// <summary>
	/// Subscribed once in Initialise. Inventory is queried again only once billing support is
	/// known.
	/// </summary>
	static void HandleNetworkStateChanged( NetworkManager.NetworkState networkState )
	{
        if ( billingSupported && networkState == NetworkManager.NetworkState.Connected )  //If we knew we had support for IAP but had lost our connection we should query the inventory quick!
		{
			QueryInventory();
		}
	}

	static T GetOrCreateStaticGameObject<T>( string name ) where T : MonoBehaviour								//Ensure a GameObject exists that has a certain behaviour
    {
		// The leading "/" makes Find match only a root-level object.
		var go = GameObject.Find( "/" + name ) ?? new GameObject( "OpenIABEventManager" );
        // The object survives scene loads so store callbacks keep arriving. DontSave keeps it out
        // of saved scenes.
        UnityEngine.Object.DontDestroyOnLoad( go );
        go.hideFlags = HideFlags.DontSave;
        return go.AddMissingComponent<T>();
    }

	public static void ConsumeEverythingWithoutAnyReward()															//Used to consume all IAP transactions without any reward (useful for debugging)
	{
		OpenIAB.queryInventory();																					//Query the inventory
		OpenIABEventManager.queryInventorySucceededEvent += ConsumeEverythingWithoutAnyReward_OnInventoryQueried;	//Sub to the event queried a instance of a method
		OpenIABEventManager.queryInventoryFailedEvent += ConsumeEverythingWithoutAnyReward_OnInventoryFailed;		//Sub to the event failing instance of a method
	}

	/// <summary>
	/// Both handlers unsubscribe each other, so this runs at most once per
	/// ConsumeEverythingWithoutAnyReward call. Purchases are consumed at the store only, with no
	/// server call.
	/// </summary>
	static void ConsumeEverythingWithoutAnyReward_OnInventoryQueried( Inventory inventory )							//Defines what happens on query succeeding
	{
        OpenIABEventManager.queryInventorySucceededEvent -= ConsumeEverythingWithoutAnyReward_OnInventoryQueried;
        OpenIABEventManager.queryInventoryFailedEvent -= ConsumeEverythingWithoutAnyReward_OnInventoryFailed;
		Logger.DebugCh( "iap", "Got inventory: ", inventory );	

		var purchases = inventory.GetAllPurchases();																//Grab all purchases
		foreach( var purchase in purchases )																		//Iterate through purchases
		{
			Logger.DebugCh( "iap", "Consume purchase: ", purchase );
			OpenIAB.consumeProduct( purchase );																		//Consume each purchase
		}
		Logger.DebugCh( "iap", "Finished ConsumeEverythingWithoutAnyReward_OnInventoryQueried " );
	}

	static void ConsumeEverythingWithoutAnyReward_OnInventoryFailed( string obj )									//Defines what happens on query failing
	{
		OpenIABEventManager.queryInventorySucceededEvent -= ConsumeEverythingWithoutAnyReward_OnInventoryQueried;
		OpenIABEventManager.queryInventoryFailedEvent -= ConsumeEverythingWithoutAnyReward_OnInventoryFailed;
		Logger.ErrorCh( "iap", LOGCODE.IAP_CONSUMEALL_INVENTORYFAILED, "Failed to query inventory: ", obj );
	}

	static void OnBillingSupportedEvent()																			//Defines what happens if our billing is supported (ie the store is available)
	{
		Logger.DebugCh( "iap", "Billing supported event" );
		// Until this event arrives, StartPurchaseTask refuses to start purchases.
		billingSupported = true;

        if ( App.Instance.Network.State == NetworkManager.NetworkState.Connected )  
		{
			QueryInventory();																						//If our network state is connected then query the inventory
		}
	}

	static void QueryInventory()																					//Grab all SKUs for purchases so we can show them in the menu
	{
		// Internal ids are queried because they were mapped to platform SKUs in Initialise. SKUs
		// with no platform SKU are left out.
		string[] skusToQuery = GameConfigHandler.Instance.Data.InAppPurchaseSkuDatabase															//Map the configured SKUs to the platform
			.Where( skuConfig => !string.IsNullOrEmpty( iapPlatform.GetPlatformSku( skuConfig ) ) )
			.Select( skuConfig => skuConfig.id )
			.ToArray();
			
		Logger.InfoCh( "iap", "Querying inventory of IAPs: ", string.Join( ", ", skusToQuery ) );

		OpenIAB.queryInventory( skusToQuery );
	}

	static void OnBillingNotSupportedEvent( string errorMessage )													//Defines what happens if our store is not available
	{
		billingSupported = false;
		Logger.WarnCh( "iap", "Got OnBillingNotSupportedEvent ", errorMessage );
	}

	static void OnQueryInventorySucceededEvent( Inventory inventory )												//Defines what happens when our query of available products succeeds
	{
		Logger.InfoCh( "iap", "Got OnQueryInventorySucceededEvent ", inventory );

		foreach( InAppPurchaseSkuTemplate sku in GameConfigHandler.Instance.Data.InAppPurchaseSkuDatabase )											//Iterate through our SKU's
		{
			var hasDetails = inventory.HasDetails( sku.id );																						//Check whether the store has details on our SKU's
			if( hasDetails )
			{
				var skuDetails = inventory.GetSkuDetails( sku.id );
				Logger.InfoCh( "iap", "SKU ", sku.id, " price=", skuDetails.Price, "from", skuDetails );											
				// Prices is keyed by the internal SKU id. A later query overwrites the earlier
				// entry.
				Prices[sku.id] = skuDetails;																									//If it has details then add them to the internal dictionary
			}
			else if( !string.IsNullOrEmpty( iapPlatform.GetPlatformSku( sku ) ) )																//We don't have details but it has a platform SKU so warn
			{
                Logger.WarnCh( "iap", "SKU " + sku.id + " has NO details" );
			}
		}

		var purchases = inventory.GetAllPurchases();																							//Now that we're happy with our SKU prices grab any unconsumed purchases
		foreach( var purchase in purchases )																									//Iterate the unconsumed purchases
		{
            Consume( purchase, true, false );																									//Consume it, we don't know if it's user initiated or not
			// A purchase returned by the store is consumed above, so it is dropped from the
			// awaiting list to keep the loop below from sending it to the server a second time.
			var existing = purchasesAwaitingPriceInfo.Find( p => p.OrderId == purchase.OrderId );												//Check whether we had to wait for the price
			if( existing != null )
			{
				purchasesAwaitingPriceInfo.Remove( existing );
			}
		}

		// Consume_Sequence always yields before it can add to purchasesAwaitingPriceInfo, so this
		// loop is not modified while it runs and the Clear below happens before any purchase still
		// missing a price is re-added.
		foreach( var purchase in purchasesAwaitingPriceInfo )																					//OrderIds for which we don't yet have price information
		{
            Consume( purchase, true, false);
		}
		purchasesAwaitingPriceInfo.Clear();																										//Clear the awaiting list
	}

	static void OnQueryInventoryFailedEvent( string errorMessage )																	//Defines what happens if our SKU query fails
	{
		Logger.WarnCh( "iap", "Got OnQueryInventoryFailedEvent ", errorMessage );
	}

    public static string GetDeveloperPayload(this InAppPurchaseChestTemplate iapChest)											//Gets the player's id to send to the server (so it knows who we are)
    {
        // The returned id is the developer payload. Subscription receipts are later compared
        // against ServerClide.
        string clide = App.Instance.Profile.ServerClide;
        if( string.IsNullOrEmpty( clide ) )
        {
            clide = App.Instance.Profile.LocalClide;
            Logger.WarnCh( "iap", "IAP will probably fail because we don't have a network clide. using local clide", clide );
        }
        return clide;
    }

	public static string GetPriceStr(this InAppPurchaseSkuTemplate sku)																//Gets the full price as a string 
	{
		string skuStr = null;

		SkuDetails skuDetails;
		if( Prices.TryGetValue( sku.id, out skuDetails ) )																			//Use the store price if we have one
		{
			skuStr = skuDetails.Price;
		}

		if( string.IsNullOrEmpty( skuStr ) )
		{
			// Example: 499 cents becomes "$4.99". "N2" uses the current culture, so 123456 cents
			// shows as "$1,234.56" under en-US.
			skuStr = "$" + ( sku.nominalUsdCentsValue / 100f ).ToString( "N2" );													//As a fallback use the USD nominal price
		}

		return skuStr;
    }

	static SkuDetails GetPrice(Purchase purchase)																					//Gets the store price details for a purchase
    {
        SkuDetails price;
        // The purchase SKU may be either the internal id or the platform SKU, so a second lookup
        // goes through the config. Null is returned when neither matches.
        if( !Prices.TryGetValue( purchase.Sku, out price ) ) 
        {
			InAppPurchaseSkuTemplate skuTemplate = GetSkuTemplateByStoreSku( purchase.Sku );										//Fall back to looking the SKU up by its platform SKU
			if( skuTemplate == null )
			{
				return price;
			}
			Prices.TryGetValue( skuTemplate.id, out price );
		}
		return price;
    }

	static InAppPurchaseSkuTemplate GetSkuTemplateByStoreSku(string skuId)															//Searches each SKU to find the internal SKU matching the platform SKU
	{
		// Returns null when no config matches. If two configs share a platform SKU, the first one
		// wins.
		return GameConfigHandler.Instance.Data.InAppPurchaseSkuDatabase.FirstOrDefault( config => ( iapPlatform.GetPlatformSku( config ) == skuId ) );
	}
	
	public static void StartPurchase(InAppPurchaseChestTemplate iapChest, string trafficSource)										//Entry point to start purchasing a chest
	{
		App.Instance.StartCoroutine( StartPurchaseTask( iapChest, trafficSource ) );
	}

	/// <summary>
	/// The flow runs throttle, billing check, connect, server start check, analytics, then the
	/// store purchase. The store result arrives later through the OpenIAB events.
	/// </summary>
	public static IEnumerator StartPurchaseTask(InAppPurchaseChestTemplate iapChest, string trafficSource)							//Coroutine which purchases a chest
    {
        Logger.DebugCh( "iap", "Start purchase task ", ( iapChest != null ) ? iapChest.id : "NO CHEST", " traffic source ", trafficSource );
		var now = DateTime.Now;
		// lastStartPurchaseTime starts as DateTime.MinValue, so the first call always passes.
		if( (now-lastStartPurchaseTime).TotalSeconds < 2 )		//To prevent buy menus from popping up spamming "Buy" (on the level up menu and the specific IAP menu)
		{
			Logger.DebugCh( "iap", "StartPurchaseTask too soon since last call. CANCELLED." );
			yield break;
		}

		// The time is stored before the billing and network checks, so a refused attempt also
		// starts the 2-second window.
		lastStartPurchaseTime = now;
		if( !billingSupported )																									//Exit if billing is not supported on the platform we're playing on
		{
			Logger.DebugCh( "iap", "StartPurchaseTask billingSupported was false, backing out & displaying dialog" );
			BasicDialog.AppendSequence( Lang.Tran( "iap-not-supported", "Sorry, in app purchases are not supported" ) );			//Backing out and warning user
			yield break;
		}
		Logger.DebugCh( "iap", "StartPurchaseTask about to show transition" );

		ShowTransition();																										//Show the loading spinner 

		// Only the Disconnected state waits for a connection. Any other non-connected state falls
		// through to the exit below.
		if (App.Instance.Network.State == NetworkManager.NetworkState.Disconnected)												//Try to connect to the network if we are's not connected
		{
			Logger.DebugCh( "iap", "StartPurchaseTask asking network to connect as it's disconnected" );
			yield return App.Instance.Network.TryConnectNow(3f);																//Will wait for up to 3 seconds for a connection
		}
		if (App.Instance.Network.State != NetworkManager.NetworkState.Connected)												//Exit if our network state isn't connected yet
		{
			Logger.DebugCh( "iap", "StartPurchaseTask network not connected, giving up" );
			HideTransition();
			BasicDialog.AppendSequence( Lang.Tran( "iap-not-connected", "Sorry, cannot connect to start in app purchase" ) );	//Show an error
			yield break;
		}

        purchaseInProgress = iapChest;
        // This stays Unknown if the response is null or never arrives, and the result check below
        // then exits.
        StartPurchaseResult startPurchaseResult = StartPurchaseResult.Unknown;

		StartPurchaseCommand cmd = new StartPurchaseCommand(															//Create a command to requests purchase from the server
			iapPlatform.GetStoreType(),
			iapChest.id,
			response =>
			{
				if( response != null )
				{
					startPurchaseResult = response.result;
				}
				else
				{
					Logger.ErrorCh( "iap", LOGCODE.IAP_STARTPURCHASE_NULLRESPONSE, "Start purchase had null response");
				}
			}
			);

		yield return App.Instance.StartCoroutine( RunCommand( 
				cmd,																											//Run the command we just set up (so network is connected and commands can run
				GameConfigHandler.Instance.Data.NetworkConfig.StartPurchaseTimeout ) );
		// CallStatus is null when RunCommand could not start the command.
		if(cmd.CallStatus == null || cmd.CallStatus.Status == NetworkCallStatus.Failed)											//Command fallover exit
		{
			Logger.DebugCh( "iap", "error with StartPurchaseCommand.", "cmd.CallStatus exists?", cmd.CallStatus != null );
			HideTransition();
            BasicDialog.AppendSequence(Lang.Tran ("iap-not-network-problem", "Sorry, could not connect to start in app purchase"));		//Show a dialog and abort IAP
			yield break;
		}

		if( startPurchaseResult != StartPurchaseResult.Ok )																		//Exit if purchase failed
		{
			Logger.ErrorCh( "iap", LOGCODE.IAP_STARTPURCHASE_RESULT_INCORRECT, "Error starting purchase", startPurchaseResult.ToString() );
			// A non-Ok server result hides the spinner and logs, with no dialog shown.
			HideTransition();
			yield break;
		}

		// Attempt analytics are sent only after the server has accepted the start.
		TrackStartPurchase( iapChest, trafficSource );																											//Track Analytics

        Logger.InfoCh("iap", "calling OpenIAB.purchaseProduct", "iapChest.sku_id", iapChest.sku_id, "devpayload", GetDeveloperPayload(iapChest));			//Fire the purchase event to the store
		if(iapChest.sku.isSubscription) 																														//Account for subscription or not
		{
			OpenIAB.purchaseSubscription (iapChest.sku_id, GetDeveloperPayload(iapChest));
		} 
		else 
		{
			OpenIAB.purchaseProduct (iapChest.sku_id, GetDeveloperPayload(iapChest));
		}
	}

	private static void TrackStartPurchase( InAppPurchaseChestTemplate iapChest, string trafficSource )													//Add to analytics when we start purchasing
	{
        var eventData = new Dictionary<string, object>
        {
            { "attributes:iap_crate_id", iapChest.id },
			{ "attributes:iap_sku", iapChest.sku_id }
		};
		if( !string.IsNullOrEmpty(trafficSource) )																										//We have a traffic source
		{
			eventData["attributes:iap_traffic_source"] = trafficSource;
		}

		var sku = iapChest.sku;
		if( sku!=null )																																	//We have price in USD
		{
			eventData["attributes:iap_usd_cents"] = sku.nominalUsdCentsValue.ToString();
		}

		SkuDetails skuDetails;
		if( Prices.TryGetValue( iapChest.sku_id, out skuDetails ) )																						//We have details on the price
		{
			eventData["attributes:iap_local_paid"] = skuDetails.PriceValue;
			eventData["attributes:iap_local_currency"] = skuDetails.CurrencyCode;
		}
		else																																			//We don't have details on the price
		{
			string debugMsg;
			try
			{
				debugMsg = JsonFx.Json.JsonWriter.Serialize( Prices );
			}
			catch( Exception ex )																														//They may have more properties than cannot be serialized into JSON
			{
				debugMsg = ex.Message;
			}
			Logger.ErrorCh( "iap", LOGCODE.IAP_STARTPURCHASE_SKUDETAILSNOTFOUND, "Non fatal error: Didn't get SKU details for ", iapChest.sku_id, " in ", debugMsg );
		}

		PangolinAnalytics.AddClientParameters( eventData );																								//Add some constant analytics params
		PangolinAnalytics.AddApplicationParameters( eventData );

		Analytics.TrackEvent( "iap.attempt", eventData );																								//Track the event we've started to purchase
	}

	[Conditional("NOT_FULL_RELEASE")]
	private static void FakeConsume(InAppPurchaseChestTemplate bundle)
	{
	}

	static void OnPurchaseSucceededEvent(Purchase purchase)																								//When OpenIAB reports purchase has been successful
	{
		Logger.LogCh( "iap", "purchase succeeded event " + JsonFx.Json.JsonWriter.Serialize( purchase ) );
		HideTransition();

		// purchaseInProgress is only read here, for this warning. A purchase with no chest in
		// progress is still consumed.
		if( purchaseInProgress == null )
		{
			Logger.WarnCh( "iap", LOGCODE.IAP_UNEXPECTED_PURCHASE_SUCCEEDED_EVENT, "Got OnPurchaseSucceededEvent without purchase in progress!");
		}

		// The throw comes before Consume, so the purchase stays unconsumed in the store and is
		// picked up by the next successful inventory query.
		if( DeviceSettings.IAP_ErrorBeforeServerConsumes )
		{
			throw new Exception( "IAP - feature flag requested to simulate an error after purchase" );
		}

		// retryPermitted and userInitiated are both true for purchases made in this session.
		Consume( purchase, true, true );																												//Go and consume any rewards on the server
	}

	static void OnPurchaseDeferredEvent(Purchase purchase)																								//When a purchase is deferred (eg waiting for approval)
	{
		Logger.LogCh( "iap", "OnPurchaseDeferredEvent " + JsonFx.Json.JsonWriter.Serialize( purchase ) );

		HideTransition();																															//Hide spinner
		BasicDialog.AppendSequence(Lang.Tran ("iap-deferred-body", "Waiting for approval for the transaction."));						//Show dialog warning

		Dictionary<string, object> eventData = new Dictionary<string, object>()
		{
			{ "attributes:iap_sku", purchase.Sku }
		};
		if( purchase != null && !string.IsNullOrEmpty( purchase.OrderId ) )
		{
			eventData[ "attributes:iap_order_id" ] = purchase.OrderId;
		}
		PangolinAnalytics.AddClientParameters( eventData );
		PangolinAnalytics.AddApplicationParameters( eventData );
		Analytics.TrackEvent( "iap.deferred", eventData );																							//Track in analytics
	}

	static void OnPurchaseFailedEvent(int errorCode, string errorMessage)																				//When a purchase fails or is cancelled
	{
		Logger.LogCh( "iap", "OnPurchaseFailedEvent " + errorCode + " " + errorMessage );
		HideTransition();
		// Cancels close the spinner without a dialog.
		if(!OpenIABEventManager.IsPurchaseErrorCodeCancel(errorCode))																					//See if purchase wasn't cancelled (is cancelled is a store check inside OpenIAB)
			{
			BasicDialog.AppendSequence(Lang.Tran ("iap-failed-body", "error", errorMessage, "Purchase failed. Don't worry, you have not been charged!"));	//Show an error
			Logger.WarnCh("iap","Got OnPurchaseFailedEvent errorCode=", errorCode, "errorMessage=", errorMessage);
		}
		else
		{
			Logger.InfoCh("iap","Got OnPurchaseFailedEven for a cancel");
		}
	}

	private static void Consume(Purchase purchase, bool retryPermitted, bool userInitiated)																//Starts the consumption sequence
	{
		// Unity does not run a coroutine started on an inactive behaviour, so the consume would
		// not happen in that case.
		if( !App.Instance.isActiveAndEnabled )		//Check app is active before trying to start a Coroutine
		{
			Logger.WarnCh( "iap", "Trying to start consume, but app not active and enabled so will probably just fail!" );
		}
		App.Instance.StartCoroutine( Consume_Sequence( purchase, retryPermitted, userInitiated ) );
	}

	/// <summary>
	/// Runs once per purchase attempt and may call itself once more when a retry is permitted.
	/// </summary>
	static IEnumerator Consume_Sequence(Purchase purchase, bool retryPermitted, bool userInitiated) 				//Sequence to take the purchase and run our rewards on the server
	{
		if(purchase == null)																						//Don't continue if the purchase failed
		{
			Logger.ErrorCh("iap", LOGCODE.IAP_PURCHASE_ISNULL, "Purchase is null for consume?!", purchase);
			HideTransition();
			yield break;			
		}

        // The SKU is looked up by internal id first, then by platform SKU. A null template is
        // allowed, and the purchase is then handled as a consumable.
        var skuTemplate = GameConfigHandler.Instance.Data.GetInAppPurchaseSkuDatabaseById( purchase.Sku );			//Try to get the SKU by id
	    if( skuTemplate == null )
	    {
		    skuTemplate = GetSkuTemplateByStoreSku( purchase.Sku );													//If there's no SKU by that id try to get it by the store id
		}

		if(skuTemplate != null && skuTemplate.isSubscription) 														//Custom check to make sure that the subscription purchase is valid.
		{
			var decodeJob = new ReceiptDecoderJob( purchase.Token );												//Gets details of our purchase from the receipt
			yield return decodeJob.RunDecode();
			// Without a receipt matching the order id, the subscription is treated as not
			// cancelled.
			var receipt = decodeJob.iapReceipts.Find( ir => ir.transactionId == purchase.OrderId );

			// A cancellation date still in the future does not count as cancelled.
			if( receipt!=null && receipt.cancellationDate.HasValue && receipt.cancellationDate.Value <= DateTime.UtcNow )	//Check if our purchase has been cancelled
			{
				Logger.WarnCh( "iap", "Subscription cancelled at ", receipt.cancellationDate.Value );
				// A cancelled subscription gets no server call and no store consume.
				App.Instance.Profile.Subscriptions.RemoveSubscriptions( sub => sub.orderId == purchase.OrderId );		//End our subscription bonus
				yield break;
			}

			var subscriptionAlreadyActive = App.Instance.Profile.Subscriptions.DoesSubscriptionExist( purchase.OrderId );
			if(App.Instance.Profile.ServerClide != purchase.DeveloperPayload)										//Check whether payload is valid
			{
				Logger.WarnCh("iap", "Subscription developer payload incorrect", App.Instance.Profile.ServerClide, "!=", purchase.DeveloperPayload);
			}

			// An already-active subscription gets no server call, so a repeated inventory query
			// does not grant it again.
			if(subscriptionAlreadyActive) 																			//Check we don't already have this subscription active
			{
				Logger.DebugCh("iap", "Not consuming subscription IAP ", purchase, " as it already exists");
				yield break;
			}
		}

		Logger.LogCh( "iap", "Starting consume sequence", purchase, "order id", purchase.OrderId, "sku", purchase.Sku, "network state", App.Instance.Network.State );

		yield return App.Instance.Network.TryConnectNow(3f);																				//Will wait for up to 3 seconds

		if( App.Instance.Network.State != NetworkManager.NetworkState.Connected )																//Warn if cannot operate on purchase because we don't have a network connection
		{
			Logger.WarnCh( "iap", "Network not connected, assuming we're doing prod->review redirect & retrying connection" );
			yield return App.Instance.Network.TryConnectNow( GameConfigHandler.Instance.Data.NetworkConfig.ConsumePurchaseTimeout / 1000f );
		}
		// Being connected is not enough: the consume command also needs an authenticated
		// connection.
		if( App.Instance.Network.State != NetworkManager.NetworkState.Connected || !App.Instance.Network.ConnectionProvider.IsAuthenticated )	//Bail if still not able to connect as authenticated user
		{
			Logger.WarnCh( "iap", "Could not connect to complete in app purchase, will try again when restarting the app online", purchase, "order id", purchase.OrderId, "sku", purchase.Sku );
			BasicDialog.AppendSequence(Lang.Tran ("iap-network-consumeproblem", "Sorry, could not connect to complete in app purchase, will try again when restarting the app online"));
			HideTransition();
			yield break;
		}

		var price = GetPrice( purchase );																										//See if there's a price (the bit we need in Analytics later on)
		// The purchase is not consumed at the store, so it also reappears in later inventory
		// queries.
		if( price == null )																														//If no price store for later retry once we've got pricing back
		{
			Logger.WarnCh( "iap", LOGCODE.CONSUMEPURCHASE_GETPRICE_RETURNEDNULL, "Failed to find price for purchase", purchase, purchase != null ? purchase.Sku : string.Empty, " storing to retry after prices become available." );

			// Entries are deduplicated by OrderId, so repeated attempts keep one entry per order.
			if( purchasesAwaitingPriceInfo.Find( p => p.OrderId == purchase.OrderId ) == null ) 												//Only store it if we didn't already store it awaiting price info.
			{
				purchasesAwaitingPriceInfo.Add( purchase );
			}

			HideTransition();
			yield break;
		}

		ConsumePurchaseResp consumePurchaseResp = null;
		// The local price, currency and store country are sent with the serialized store purchase
		// so the server can verify and reward it.
		ConsumePurchaseCommand cmd = new ConsumePurchaseCommand(														//Command to send details of our purchase to the server to grant rewards and consume
					iapPlatform.GetStoreType(),
					price.CurrencyCode, 
					price.PriceValue, 
					price.StoreCountry, 
					purchase.Serialize(),
					response =>
					{
						if( response != null )
						{
							Logger.InfoCh( "iap", "Got consume purchase response for", purchase, "order id", purchase.OrderId, "sku", purchase.Sku, "results", response.consumedPurchaseResults, "rewards", response.rewards );
							consumePurchaseResp = response;
						}
						else
						{
							Logger.ErrorCh( "iap", LOGCODE.IAP_STARTPURCHASE_NULLRESPONSE, "Start purchase had null response" );
						}
					}
				);
		
		yield return App.Instance.StartCoroutine(RunCommand(cmd, GameConfigHandler.Instance.Data.NetworkConfig.ConsumePurchaseTimeout));							//Run our command to the server to receive our rewards

		if(cmd.CallStatus == null || cmd.CallStatus.Status == NetworkCallStatus.Failed)																		//Bail if that fails
		{
			HideTransition(); 
			Logger.ErrorCh("iap", LOGCODE.IAP_CONSUME_COMMAND_FAILED, "Failed to complete consume purchase command", cmd.CallStatus != null ? cmd.CallStatus.Status.ToString() : "NULL");
            yield break;
		}
		
		Logger.LogCh("iap", "OnConsumeFinished ", consumePurchaseResp);

		// Rewards are applied whenever the server returns them, including on the retry path below.
		if( consumePurchaseResp!=null && consumePurchaseResp.rewards!=null && consumePurchaseResp.rewards.Length > 0 )										//Update our player profile with the reward we're granted
		{
			var rewardEvt = new PlayerProfileUtil.ServerRewardClaimStartEvent()
			{
				Rewards = consumePurchaseResp.rewards,
				UserInitiated = userInitiated
			};
			App.Instance.Profile.EventBus.Fire( rewardEvt );
		}

        HideTransition();
        // Only iOS offers the refresh prompt for empty results. Other platforms fall through to
        // the failure dialog.
        if((consumePurchaseResp == null || consumePurchaseResp.consumedPurchaseResults == null || consumePurchaseResp.consumedPurchaseResults.Length == 0) && Application.platform == RuntimePlatform.IPhonePlayer)			//If running on iOS and have no receipt to consume offer to refresh the receipt
        {
            BasicDialog.AppendSequence(Lang.Tran ("iap-emptyreceipt-body", "The receipt for your purchase does not appear to be current, should we refresh it or ignore it?"), false,
                new BasicDialog.Button{ Text = Lang.Tran("button-receipt-refresh", "Refresh"), Action=OpenIAB.RefreshReceipt, IsClose=true },
                new BasicDialog.Button{ Text = Lang.Tran("button-receipt-ignore", "Ignore"), IsClose=true }
            );
        }
        else if(consumePurchaseResp!=null && consumePurchaseResp.consumedPurchaseResults!=null && consumePurchaseResp.consumedPurchaseResults.Length > 0)	//If we have a valid receipt
        {
            bool anyRetry = false;
            foreach(var result in consumePurchaseResp.consumedPurchaseResults)
            {
                // A single result asking for a retry holds back the store consume for the whole
                // purchase.
                anyRetry |= result.retry;
            }

            // With retryPermitted true, a retry request starts one more consume that passes false,
            // so one Consume call reaches the server at most twice. With
            // IAP_ConsumePurchaseAlwaysRetry set, the first pass retries and the second shows the
            // failure dialog.
            if(anyRetry || DeviceSettings.IAP_ConsumePurchaseAlwaysRetry || DeviceSettings.IAP_ConsumePurchaseRetryOnce)								//Don't consume if we got a retry request
            {
                // The one-shot debug flag is cleared here even when the retry came from the
                // server.
                DeviceSettings.IAP_ConsumePurchaseRetryOnce.Value = false;
                Logger.WarnCh("iap", "Consume attempt asked for a retry. We are not telling OpenIAB to consume.", "retryPermitted:", retryPermitted);
		        if(retryPermitted)
		        {
			        // The store purchase is not consumed on this path, so it stays in the store
			        // inventory and is returned again by the next inventory query.
			        Consume(purchase, false, userInitiated);
		        }
		        else
		        {
					BasicDialog.AppendSequence(Lang.Tran ("iap-consume-failed", "Consume purchase failed"));
		        }
            }
            else																																						//Run our consumptions
            {
                foreach(var result in consumePurchaseResp.consumedPurchaseResults)
                {
                    if( skuTemplate !=null && result.skuId == skuTemplate.id && skuTemplate.isSubscription) 												//Subscription results are only logged
                    {
                        Logger.LogCh("iap", "Subscription consume purchase result " + JsonFx.Json.JsonWriter.Serialize( result ) + " skuTemplate=" + JsonFx.Json.JsonWriter.Serialize( skuTemplate ) );
                    }
                    else	//Consume the product!
                    {
                        consumePurchase(result, purchase);
                    }
                }
                //Tell open IAB I've consumed the product.
                if( skuTemplate==null || !skuTemplate.isSubscription )
                {
                    OpenIAB.consumeProduct (purchase);
                }
            }
        }
        else																																						//Warn if something has wrongly failed on the server
        {
			BasicDialog.AppendSequence(Lang.Tran ("iap-consume-failed", "Consume purchase failed"));
        }
	}

	/// <summary>
	/// timeoutMs is in milliseconds. The status is polled once per frame.
	/// </summary>
	static IEnumerator RunCommand<ReqType, RespType>(AbstractRpcCommand<ReqType, RespType> cmd, int timeoutMs) 														//Common method for running a command accross the network (paired with flush)
		where ReqType : ProtoItem, new()
        where RespType : ProtoItem, new() 
		{
		Logger.InfoCh( "iap", "RunCommand Starting", cmd );
		App.Instance.Network.ConnectionProvider.GameService.Execute( cmd );															//Send command and flush
		App.Instance.Network.ConnectionProvider.GameService.Flush();

		if( cmd.CallStatus == null )																								//Fail on invalid network call
		{
			Logger.ErrorCh( "iap", LOGCODE.IAP_RUNCOMMAND_CMDCALLSTATUS_NULL, "Failed to start command", cmd );
			yield break;
		}
		DateTime timeoutAt = DateTime.UtcNow.AddMilliseconds( (double)timeoutMs );													//Timeout in ms if no response
		while( cmd.CallStatus.Status == NetworkCallStatus.NotStarted || cmd.CallStatus.Status == NetworkCallStatus.InProgress )		//Wait for network call to finish
		{
			if(DateTime.UtcNow >= timeoutAt) 																						//Timed out
			{
				Logger.LogCh( "iap", "RunCommand Timed out", cmd );
				// Callers see the cancelled status through cmd.CallStatus.
				cmd.CallStatus.Cancel();
				yield break;
			}
			yield return null;
		}
		Logger.InfoCh( "iap", "RunCommand Finished", cmd );
	}

	/// <summary>
	/// Returns true only for a Rejected result that carries the retry flag.
	/// </summary>
	private static bool consumePurchase(ConsumePurchaseResult purchaseResult, Purchase purchase)									//Decides what to do to grant our users rewards after the server has handled the purchase
	{
		bool isRetryAllowed = false;

		Logger.DebugCh("iap", "consumePurchase", purchaseResult == null ? "null" : purchaseResult.result.ToString());
		if( purchaseResult != null )
		{
			switch( purchaseResult.result )
			{
				case PurchaseResult.Accepted:																						//Our purchase was accepted
					{
						PlayerProfile profile = App.Instance.Profile;
						// A chest is matched on both chest id and SKU id.
						var iapChestDefn = ArrayUtils.Find( 
							GameConfigHandler.Instance.Data.InAppPurchaseChestDatabase,
							(InAppPurchaseChestTemplate iapc) => { return ( iapc.chest_id == purchaseResult.inAppPurchaseChestId ) && ( iapc.sku_id == purchaseResult.skuId ); }  );

						if(iapChestDefn != null) 
						{
							if(iapChestDefn.increaseStatOnSuccess != StatType.None)															//Some chests increase a stat on success
							{
								profile.Stats.Add(iapChestDefn.increaseStatOnSuccess, 1);
							}
						}
						else 
						{
							Logger.WarnCh("iap", "Failed to find IAP Chest for " + purchaseResult.inAppPurchaseChestId + " sku " + purchaseResult.skuId);
						}

						var skuTemplate = GameConfigHandler.Instance.Data.GetInAppPurchaseSkuDatabaseById( purchaseResult.skuId );							//Adjust our stats for this user based on the cost of what this user bought
						if( skuTemplate!=null )
						{
							Logger.DebugCh( "iap", "SKU template ", skuTemplate.id );
							int currencyValue = skuTemplate.nominalUsdCentsValue;
							profile.Stats.Add( StatType.IAPSpend, currencyValue );
							profile.Stats.Add( StatType.IAPCount, 1 );
							// IAPCount is incremented first, so the divisor is at least 1.
							// Example: spends of 499 and 999 cents give IAPSpend 1498, IAPCount 2
							// and MeanIAPSpend 749.
							profile.Stats.Set( StatType.MeanIAPSpend, profile.Stats.Get( StatType.IAPSpend, StatScopeType.Global ) / profile.Stats.Get( StatType.IAPCount, StatScopeType.Global ) );

							// Best spend is tracked in nominal USD cents, not in the local price.
							if( currencyValue > profile.Stats.Get( StatType.IAPBestSpend, StatScopeType.Global ) )
							{
								profile.Stats.Set( StatType.IAPBestSpend, currencyValue );
							}
						}
						else
						{
							Logger.ErrorCh( "iap", LOGCODE.CONSUMEPURCHASE_USDRETURNEDNULL, "OnConsume sku not found", purchaseResult.skuId );
						}

						// Success analytics are sent only for accepted results.
						TrackConsumeEvent( purchaseResult, purchase );																										//Sent to Analytics
						break; 
                    }
				case PurchaseResult.Rejected:																														//Purchase was rejected
					{
						Logger.WarnCh("iap", "consumePurchase got Rejected result. retry flag:", purchaseResult.retry);
						if(purchaseResult.retry)
						{
							isRetryAllowed = true;																													//Retry if requested by the server
						}
						else
						{
							BasicDialog.AppendSequence(Lang.Tran ("iap-rejected-body", "Transaction rejected. If you think this is a problem please contact support."));
						}
						break;
					}
				case PurchaseResult.AlreadyConsumed:																												//Purchase has already been consumed
					{
						Logger.WarnCh("iap", "consumePurchase on " + (purchaseResult != null ? " purchase with result " + purchaseResult.result.ToString() : "null consume purchase"));
						break;
					}
				// Other result values are ignored without logging.
				default:
					{
						break;
					}
			}
		}
		else
		{
			Logger.WarnCh("iap", "consumePurchase on " + (purchaseResult != null ? " purchase with result " + purchaseResult.result.ToString() : "null consume purchase"));
		}
		return isRetryAllowed;
	}

	private static void TrackConsumeEvent(ConsumePurchaseResult purchaseResult, Purchase purchase)												//Track our purchase in analytics
	{
		var eventData = new Dictionary<string, object>
		{
			{ "attributes:iap_sku", purchaseResult.skuId }
		};
		var skuTemplate = GameConfigHandler.Instance.Data.GetInAppPurchaseSkuDatabaseById( purchaseResult.skuId );
		SkuDetails skuDetails = null;
		if( skuTemplate!=null )
		{
			Logger.DebugCh( "iap", "SKU template ", skuTemplate.id );
			eventData["attributes:iap_usd_cents"] = skuTemplate.nominalUsdCentsValue.ToString();

			int currencyValue = skuTemplate.nominalUsdCentsValue;

			if( Prices.TryGetValue( skuTemplate.id, out skuDetails ) )
			{
				Logger.DebugCh( "iap", "skuDetails", skuDetails );

				eventData["attributes:iap_local_paid"] = skuDetails.PriceValue;
				eventData["attributes:iap_local_currency"] = skuDetails.CurrencyCode;
			}
		}
		else
		{
			Logger.ErrorCh( "iap", LOGCODE.CONSUMEPURCHASE_USDRETURNEDNULL, "OnConsume sku not found", purchaseResult.skuId );
		}

		if(string.IsNullOrEmpty(purchaseResult.inAppPurchaseChestId) == false)
		{
			eventData["attributes:iap_crate_id"] = purchaseResult.inAppPurchaseChestId;
		}

		if(string.IsNullOrEmpty(purchaseResult.transactionId) == false)
		{
			eventData["attributes:iap_order_id"] = purchaseResult.transactionId;
		}

		PangolinAnalytics.AddClientParameters( eventData );
		PangolinAnalytics.AddApplicationParameters( eventData );
		// The token is added only on Android and after the shared parameters.
		if( Application.platform == RuntimePlatform.Android && purchase != null && !string.IsNullOrEmpty(purchase.Token) )				//Additional logging for end-to-end purchase tracing
		{
			eventData[ "attributes:iap_purchase_token" ] = purchase.Token;
		}
		Analytics.TrackEvent( "iap.success", eventData );
		// IAPCount was incremented in consumePurchase before this call, so a value of 1 marks the
		// player's first purchase. If the SKU template was missing, the count was not incremented
		// and this check does not fire for that purchase.
		if(App.Instance.Profile.Stats.Get( StatType.IAPCount, StatScopeType.Global ) == 1)
		{
			AppsFlyerUtils.TrackFirstPayment(purchase.Sku);
		}

		var afevent = new Dictionary<string, string>{
			{ "af_quantity", "1" }
		};
		// The store price is preferred. The fallback reports nominal USD. Example: 499 cents gives
		// "4.99", with a point whatever the device's culture. With neither price source,
		// only the quantity is sent.
		if(skuDetails != null) 
		{
			afevent.Add("af_currency", skuDetails.CurrencyCode);
			afevent.Add("af_revenue", skuDetails.PriceValue);
		} 
		else if(skuTemplate != null) 
		{
			afevent.Add("af_currency", "USD");
			afevent.Add("af_revenue", (skuTemplate.nominalUsdCentsValue / 100f ).ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
		}
		AppsFlyerUtils.TrackPayment(afevent);
	}

	static void OnConsumeSucceededEvent(Purchase purchase)																							//Does nothing but log in the end
	{
		Logger.LogCh("iap", "Got OnConsumeSucceededEvent ", JsonFx.Json.JsonWriter.Serialize( purchase ) );
	}

	static void OnConsumeFailedEvent(string errorMessage)																							//Does nothing but log in the end
	{
		Logger.WarnCh("iap", "Got OnConsumeFailedEvent ", errorMessage);
	}

	static void OnRestoreFailedEvent(string errorMessage)																							//Hides the spinner and logs
	{
		HideTransition();
		Logger.ErrorCh("iap", LOGCODE.IAP_RESTOREFAILED, "Got OnRestoreFailedEvent ", errorMessage);
	}

	/// <summary>
	/// Re-querying lets any restored, unconsumed purchases go through the consume path in
	/// OnQueryInventorySucceededEvent.
	/// </summary>
	static void OnRestoreSucceededEvent()																											//Queries the inventory again and hides the spinner
	{
        QueryInventory();
		HideTransition();
		Logger.LogCh("iap", "Got OnRestoreSucceededEvent");
	}

	static void OnTransactionRestoredEvent(string payload)																							//Does nothing but log in the end
	{
		Logger.LogCh("iap", "Got OnTransactionRestoredEvent ", payload);
	}

	private static void ShowTransition()
	{
		Logger.DebugCh("iap", "PangolinIAP called ShowTransition");
		// Any existing lock is released first, so at most one transition lock is held.
		HideTransition();
		transitionLock = App.Instance.RootUI.ShowRandomTransition();
	}

	private static void HideTransition()																											//Gets rid of any loading spinners
	{
		Logger.DebugCh("iap", "PangolinIAP called HideTransition", "transitionLock exists?", transitionLock != null);
		if(transitionLock != null)
		{
			// Clearing the field makes repeated calls harmless, since many exit paths call this.
			transitionLock.Release();
			transitionLock = null;
		}
	}
	
	//Member variables
	private static SAUITransitionLock transitionLock;
	/// <summary>
	/// Defaults to DateTime.MinValue until the first purchase attempt.
	/// </summary>
	private static DateTime lastStartPurchaseTime;
	
	private static bool alreadyInitialised = false;
	private static bool billingSupported = false;
	/// <summary>
	/// Filled by Consume_Sequence when no price is known, and drained on the next successful
	/// inventory query.
	/// </summary>
	private static List<Purchase> purchasesAwaitingPriceInfo = new List<Purchase>();
	/// <summary>
	/// Filled only by successful inventory queries. It falls back to nominal USD values while
	/// empty.
	/// </summary>
	private static Dictionary<string, SkuDetails> Prices = new Dictionary<string, SkuDetails>();
	private static IIapPlatform iapPlatform = new IapPlatform();
	private static InAppPurchaseChestTemplate purchaseInProgress = null;

	/// <summary>
	/// The spinner is hidden by the restore succeeded or failed handler.
	/// </summary>
	public static void RestorePurchases()
	{
		ShowTransition();
		OpenIAB.restoreTransactions();
	}

}
