using System;
using System.Reflection;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using GameServer;
using OnePF;
using UnityEngine;
using Xunit;

/// <summary>The shop, in-app purchases and subscriptions, through the host as a player buys.</summary>
public class ShopTests : TestData
{
	private readonly int port = FreePort();

	/// <summary>
	/// Starts the game, names the player and waits for the main menu, signed in. The store's event
	/// manager outlives a scene as the game keeps it; a test's engine reset does not, so it is made
	/// again here for a billing set up by an earlier test of this process.
	/// </summary>
	private static void StartAtMainMenu(int serverPort)
	{
		var storeEvents = new GameObject("OpenIABEventManager");
		UnityEngine.Object.DontDestroyOnLoad(storeEvents);
		storeEvents.AddComponent<OpenIABEventManager>();
		StartAtTheMainMenu(serverPort, "Main Menu");
		Assert.True(RunUntil(() => !string.IsNullOrEmpty(Profile.ServerClide) &&
			App.Instance.Network.State == NetworkManager.NetworkState.Connected, 20));
		// Billing is set up once a process (PangolinIAP keeps it in statics, subscribed to the first
		// App's network), so the inventory query it makes on connecting is made here for this App.
		if (PriceLabel("sku_gems_small") == "$1.99")
		{
			typeof(PangolinIAP).GetMethod("QueryInventory", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
		}
		// The store's prices (from the inventory query once signed in) differ from the nominal ones.
		Assert.True(RunUntil(() => PriceLabel("sku_gems_small") != "$1.99", 5));
		// The resources bar wires its symbols to the shop when it starts, a frame after it shows.
		Assert.True(PlayerHost.WaitFor("ResourcesMenu(Clone)/Gems", 5));
		PlayerHost.RunFrames(1);
	}

	private static void OpenShopFromTheResourcesBar()
	{
		Assert.True(PlayerHost.Tap("ResourcesMenu(Clone)/Gems"));
		Assert.True(PlayerHost.WaitFor("ShopMenu(Clone)/Items", 5));
	}

	private static string PriceLabel(string skuId)
	{
		return GameConfigHandler.Instance.Data.GetInAppPurchaseSkuDatabaseById(skuId).GetPriceStr();
	}

	/// <summary>
	/// Taps the priced button of an in-app item, after the 2 s the game lets pass between two
	/// purchases (an earlier test of this process may just have bought).
	/// </summary>
	private static void BuyInApp(string skuId)
	{
		PlayerHost.RunFrames((int)(2 / EngineLoop.FrameSeconds) + 1);
		Assert.True(PlayerHost.Tap(PriceLabel(skuId)));
	}

	[Fact]
	public void CoinsBuyAShopChestFromTheResourcesBarAndAnItemNotAffordableIsRefused()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			OpenShopFromTheResourcesBar();
			Assert.Contains("Lucky Crate", PlayerHost.Screen());
			Assert.Equal(500, Get(ResourceType.SoftCurrency1));
			int awards = 0;
			Profile.EventBus.AddListener<PlayerProfile.ChestAwardingEvent>(e => awards++);

			// Gems are held to their balance too: with 5, the confirmed 20-gem bag is refused.
			Profile.Resources.Set(ResourceType.PremiumCurrency, 5);
			Assert.True(PlayerHost.Tap("Gems: 20"));
			Assert.True(PlayerHost.WaitFor("[20 Gems]", 5));
			Assert.True(PlayerHost.Tap("20 Gems"));
			PlayerHost.RunFrames(10);
			Assert.Equal(0, awards);
			Assert.Equal(5, Get(ResourceType.PremiumCurrency));

			Assert.True(PlayerHost.Tap("Coins: 500"));
			Assert.True(PlayerHost.WaitFor("GatchaRewardDialog(Clone)/", 5));
			Assert.Equal(1, awards);
			// The crate may hold coins (200), so the balance ends below the 500 it cost from.
			int coins = Get(ResourceType.SoftCurrency1);
			Assert.True(coins < 500);

			Assert.True(PlayerHost.Tap("Coins: 500"));
			PlayerHost.RunFrames(10);
			Assert.Equal(1, awards);
			Assert.Equal(coins, Get(ResourceType.SoftCurrency1));
		}
	}

	[Fact]
	public void AnUnpaidInAppPurchaseEndsInTheStoresFailureAndGrantsNothing()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			OpenShopFromTheResourcesBar();
			// The label is the store's price from start-up, not the nominal $1.99 of the config.
			Assert.Contains("[" + PriceLabel("sku_gems_small") + "]", PlayerHost.Screen());

			BuyInApp("sku_gems_small");
			Assert.True(PlayerHost.WaitFor("Purchase failed", 10));
			Account account = server.GetAccount(Profile.ServerClide);
			Assert.Equal("iap_gems_small", account.StartedPurchaseChestId);
			Assert.Empty(account.AcceptedOrders);
			Assert.Empty(account.ConsumedRewards);
			Assert.Equal(20, Get(ResourceType.PremiumCurrency));
			Assert.Equal(0, Profile.Stats.Get(StatType.IAPCount));
		}
	}

	[Fact]
	public void RestorePurchasesOnTheOptionsScreenShowsTheSpinnerUntilTheStoreHasAnswered()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			Func<bool> spinner = () => App.Instance.RootUI.TransitionLayer.Cast<Transform>().Any(t => t.gameObject.activeSelf);
			Assert.False(spinner());
			Assert.True(PlayerHost.Tap("Options"));
			Assert.True(PlayerHost.Tap("Restore purchases"));
			Assert.True(spinner());
			// Unpaid, the store has nothing to restore: its answer hides the spinner.
			Assert.True(RunUntil(() => !spinner(), 5));
		}
	}

	[Fact]
	public void APaidInAppPurchaseIsConsumedOnTheServerAndItsRewardsArrive()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			OpenIAB.TestSetPaid(true);
			try
			{
				StartAtMainMenu(port);
				OpenShopFromTheResourcesBar();
				BuyInApp("sku_gems_small");

				Assert.True(PlayerHost.WaitFor("Gems: 100", 10));
				Assert.True(RunUntil(() => Get(ResourceType.PremiumCurrency) == 120, 10));
				Account account = server.GetAccount(Profile.ServerClide);
				Assert.Single(account.AcceptedOrders);
				Assert.Equal(new[] { "iap_gems_100" }, account.ConsumedRewards);
				Assert.Equal(1, Profile.Stats.Get(StatType.IAPCount));
				Assert.Equal(199, Profile.Stats.Get(StatType.IAPSpend));
			}
			finally
			{
				OpenIAB.TestSetPaid(false);
			}
		}
	}

	[Fact]
	public void ABoughtSubscriptionIsAddedPaysItsDailyChestAndGoesWhenCancelled()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			OpenIAB.TestSetPaid(true);
			try
			{
				StartAtMainMenu(port);
				OpenShopFromTheResourcesBar();
				Assert.Contains("VIP Pass", PlayerHost.Screen());
				BuyInApp("sku_vip");

				Assert.True(RunUntil(() => Profile.Subscriptions.IsSubscriptionConfigActive("sub_vip"), 10));
				Account account = server.GetAccount(Profile.ServerClide);
				string orderId = account.AcceptedOrders.Single();
				Assert.True(Profile.Subscriptions.DoesSubscriptionExist(orderId));
				Tag vipTag = GameConfigHandler.Instance.Data.GetSubscriptionConfigById("sub_vip").playerBuff.Tag;
				Assert.Single(Profile.Buffs.FindByTag(vipTag));
				// Today's chest (250 coins) is claimed at once, and only once.
				Assert.Equal(750, Get(ResourceType.SoftCurrency1));
				Profile.Subscriptions.TryClaimAnyReward();
				Assert.Equal(750, Get(ResourceType.SoftCurrency1));
				// The shop no longer offers a subscription the player has.
				PlayerHost.RunFrames(2);
				Assert.DoesNotContain("VIP Pass", PlayerHost.Screen());

				// The store's receipt says cancelled: the subscription and its buff go.
				Profile.Subscriptions.RemoveSubscriptions(sub => sub.orderId == orderId);
				Assert.False(Profile.Subscriptions.IsSubscriptionConfigActive("sub_vip"));
				Assert.Empty(Profile.Buffs.FindByTag(vipTag));
				PlayerHost.RunFrames(2);
				Assert.Contains("VIP Pass", PlayerHost.Screen());
			}
			finally
			{
				OpenIAB.TestSetPaid(false);
			}
		}
	}

	[Fact]
	public void AConsumeTheServerAsksToRetryIsSentOnceMoreAndGrantsOnce()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			OpenIAB.TestSetPaid(true);
			try
			{
				StartAtMainMenu(port);
				DeviceSettings.IAP_ConsumePurchaseRetryOnce.Value = true;
				OpenShopFromTheResourcesBar();
				BuyInApp("sku_gems_small");

				Assert.True(RunUntil(() => !DeviceSettings.IAP_ConsumePurchaseRetryOnce.Value &&
					Get(ResourceType.PremiumCurrency) == 120, 10));
				PlayerHost.RunFrames(60);
				Assert.Equal(120, Get(ResourceType.PremiumCurrency));
				Account account = server.GetAccount(Profile.ServerClide);
				Assert.Single(account.AcceptedOrders);
				Assert.Equal(new[] { "iap_gems_100" }, account.ConsumedRewards);
				Assert.DoesNotContain("Consume purchase failed", PlayerHost.Screen());
			}
			finally
			{
				OpenIAB.TestSetPaid(false);
			}
		}
	}

	[Fact]
	public void ATimedBundleShowsForItsDurationThenWaitsOutTheCooldownBeforeTheNextPick()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			ShopItemTemplate bundle = GameConfigHandler.Instance.Data.ShopItems.Find(si => si.Id == "shop_starter_bundle");
			PlayerShop shop = Profile.Shop;
			shop.RefreshShop();
			Assert.Contains(bundle, shop.GetActiveShopItems());
			Assert.True(shop.NewOffersAvailable);
			DateTime expiry = shop.GetExpiryTime(bundle);
			Assert.InRange((expiry - DateTime.UtcNow).TotalSeconds, bundle.Duration - 60, bundle.Duration);

			// Shown a day and a minute ago: expired, and the cooldown keeps the slot empty.
			var to = Profile.PopulateToTO();
			to.ShopItemRecords[0].showDate = DateTime.UtcNow.AddSeconds(-bundle.Duration - 60).ToBinary();
			shop.PopulateFromTO(to);
			shop.RefreshShop();
			Assert.DoesNotContain(bundle, shop.GetActiveShopItems());
			shop.RefreshShop();
			Assert.DoesNotContain(bundle, shop.GetActiveShopItems());

			// Once the cooldown has passed the bundle is picked again.
			shop.SetCooldownOverride(0);
			shop.RefreshShop();
			Assert.Contains(bundle, shop.GetActiveShopItems());

			// A player who has bought it no longer sees it.
			Profile.Stats.Set(StatType.IapBundle1, 1);
			Assert.DoesNotContain(bundle, shop.GetActiveShopItems());
		}
	}

	[Fact]
	public void ATimedBundleOfAnActiveSubscriptionIsNotPicked()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			ShopItemTemplate bundle = GameConfigHandler.Instance.Data.ShopItems.Find(si => si.Id == "shop_starter_bundle");
			string[] chests = bundle.IapChest_id;
			// The bundle sells the VIP subscription, and names a chest the config no longer has.
			bundle.IapChest_id = new[] { "iap_gone", "iap_vip_sub" };
			try
			{
				long now = ServerTime.Instance.GetCurrentTimeLongMs();
				Profile.Subscriptions.AddSubscription(new SubscriptionReward
				{
					subscriptionConfig_id = "sub_vip", orderId = "order-a",
					subscriptionStartTimestamp = now, subscriptionExpiryTimestamp = now + 86400000L
				});
				Profile.Shop.RefreshShop();
				Assert.DoesNotContain(bundle, Profile.Shop.GetActiveShopItems());
				Assert.False(Profile.Shop.NewOffersAvailable);
				Assert.Equal(DateTime.MinValue, Profile.Shop.GetExpiryTime(bundle));
			}
			finally
			{
				bundle.IapChest_id = chests;
			}
		}
	}

	[Fact]
	public void ALockedItemShowsItsLockUntilItsRequirementHolds()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			OpenShopFromTheResourcesBar();
			Assert.Contains("Gem Crate", PlayerHost.Screen());
			Assert.Contains("/Locked/Label: Locked", PlayerHost.Screen());

			Profile.Stats.Set(StatType.Level, 5);
			PlayerHost.RunFrames(2);
			Assert.Contains("Gem Crate", PlayerHost.Screen());
			Assert.DoesNotContain("/Locked/Label: Locked", PlayerHost.Screen());
		}
	}

	[Fact]
	public void ASubscriptionPaysOneChestForEachPeriodUpToNowOrItsExpiry()
	{
		using (GameServerHost.Start(port))
		{
			StartAtMainMenu(port);
			const long day = 86400000L;
			long now = ServerTime.Instance.GetCurrentTimeLongMs();
			int coins = Get(ResourceType.SoftCurrency1);

			// Started two days ago: today's chest and the two missed ones.
			Profile.Subscriptions.AddSubscription(new SubscriptionReward
			{
				subscriptionConfig_id = "sub_vip", orderId = "order-a",
				subscriptionStartTimestamp = now - 2 * day, subscriptionExpiryTimestamp = now + 28 * day
			});
			Assert.Equal(coins + 3 * 250, Get(ResourceType.SoftCurrency1));
			Profile.Subscriptions.TryClaimAnyReward();
			Assert.Equal(coins + 3 * 250, Get(ResourceType.SoftCurrency1));

			// Ran from ten days ago to five days ago: only the days it ran are paid.
			Profile.Subscriptions.AddSubscription(new SubscriptionReward
			{
				subscriptionConfig_id = "sub_vip", orderId = "order-b",
				subscriptionStartTimestamp = now - 10 * day, subscriptionExpiryTimestamp = now - 5 * day
			});
			long periods = (now - 5 * day) / day - (now - 10 * day) / day + 1;
			Assert.Equal(coins + (3 + periods) * 250, Get(ResourceType.SoftCurrency1));

			// Without an order the reward is not a subscription.
			Profile.Subscriptions.AddSubscription(new SubscriptionReward
			{
				subscriptionConfig_id = "sub_vip", orderId = "",
				subscriptionStartTimestamp = now, subscriptionExpiryTimestamp = now + day
			});
			Assert.False(Profile.Subscriptions.DoesSubscriptionExist(""));
		}
	}
}
