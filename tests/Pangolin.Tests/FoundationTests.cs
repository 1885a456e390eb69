/*
 * Checks core model and config pieces directly, with no server or game loop: serialized byte round
 * trips for a template and for a persisted request read back through its base type, the
 * client-version gate on configs, the cache file that takes over from the baked config, text
 * lookup with fallbacks and replacements, and charger progress arithmetic.
 */
using System;
using System.IO;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using raksha;
using Xunit;

public class FoundationTests : TestData
{
	[Fact]
	public void DroneTemplateRoundTripsThroughItsOwnKeys()
	{
		var drone = new DroneTemplate
		{
			id = "drone_1",
			unlock_cost = new Resource { type = ResourceType.PremiumCurrency, amount = 50 },
			weaponHardpoints = new[] { new WeaponHardpointItem { upgradeRef = UpgradeType.None, weapons_id = new[] { "gun_a", "gun_b" } } },
			upgradeOptions = new[] { new UpgradeItem { level = 2, levelCost = new[] { new Resource { type = ResourceType.SoftCurrency1, amount = 7 } } } },
			permanent = false,
			placementType = (DronePlacementType)1,
			colors = new[] { new ColorTemplate { r = 0.5f } },
			explosionPrefab = "Sprites/Explosions/DroneExplosion_01"
		};

		// The assertions below cover each kind of field set above: plain values, a nested
		// resource, an array inside an array element, an enum cast from a number, and a color.
		var copy = ProtoItem.FromBytes<DroneTemplate>(drone.ToBytes());

		Assert.Equal("drone_1", copy.id);
		Assert.Equal(50, copy.unlock_cost.amount);
		Assert.Equal(new[] { "gun_a", "gun_b" }, copy.weaponHardpoints[0].weapons_id);
		Assert.Equal(7, copy.upgradeOptions[0].levelCost[0].amount);
		Assert.False(copy.permanent);
		Assert.Equal((DronePlacementType)1, copy.placementType);
		Assert.Equal(0.5f, copy.colors[0].r);
		// Only r was set, yet alpha reads back as 1, so a color's default alpha survives the round
		// trip.
		Assert.Equal(1f, copy.colors[0].a);
		Assert.Equal("Sprites/Explosions/DroneExplosion_01", copy.explosionPrefab);
	}

	[Fact]
	public void PersistedRequestsAndRewardsReadBackAsTheirOwnTypes()
	{
		BaseCommsPersistence persisted = new PersistedConsumeRewards
		{
			id = 3,
			rewards = new Reward[] { new CurrencyReward { Id = "r1", Currency = new Resource { type = ResourceType.SoftCurrency1, amount = 25 } } },
			profile = new UserProfileTO { Name = "Ann" }
		};

		// Reading through the base type must still yield the concrete subtype, and the reward
		// array element must stay a CurrencyReward.
		var read = ProtoInput.FromBytes<BaseCommsPersistence>(ProtoOutput.ToBytes(persisted, 16));

		var consume = Assert.IsType<PersistedConsumeRewards>(read);
		Assert.Equal(3, consume.id);
		Assert.Equal(25, Assert.IsType<CurrencyReward>(consume.rewards[0]).Currency.amount);
		Assert.Equal("Ann", consume.profile.Name);
	}

	[Fact]
	public void ConfigIsCompatibleOnlyWithinItsClientVersionRange()
	{
		// The app is version 1.14.0.3540.
		Assert.True(AppConfig.IsConfigCompatibleWithApp(new GameConfig()));
		// A config with no bounds passes, and both ends of the range are inclusive: 1.14 sits at
		// or below the app's version, and the maximum equals it exactly.
		Assert.True(AppConfig.IsConfigCompatibleWithApp(new GameConfig { minimumClientVersion = "1.14", maximumClientVersion = "1.14.0.3540" }));
		Assert.False(AppConfig.IsConfigCompatibleWithApp(new GameConfig { minimumClientVersion = "1.15.0" }));
		Assert.False(AppConfig.IsConfigCompatibleWithApp(new GameConfig { maximumClientVersion = "1.13.9" }));
	}

	[Fact]
	public void CachedCmsBytesReplaceTheBakedConfigUntilDeleted()
	{
		var handler = GameConfigHandler.Instance;
		string baked = handler.BakedConfig.version;
		// Round-tripping copies the baked config, so changing its version leaves the baked one
		// untouched.
		var served = ProtoItem.FromBytes<GameConfig>(handler.BakedConfig.ToBytes());
		served.version = "cms-7";
		File.WriteAllBytes(handler.GetCachePath(), served.ToBytes());

		handler.Reload();
		Assert.Equal("cms-7", handler.Data.version);
		// Reload points each template back at the config it now loads, not at the baked one.
		Assert.Same(handler.Data, handler.Data.PlayerVehicleDatabase[0].GetDb<GameConfig>());

		handler.DeleteCached();
		handler.Reload();
		// With the cache file deleted, Reload falls back to the baked config.
		Assert.Equal(baked, handler.Data.version);
	}

	[Fact]
	public void LangFallsBackAndFillsReplacements()
	{
		DeviceSettings.Language = "fr";
		Assert.Equal("Acheter", Lang.Tran("button-buy"));
		// Extra arguments come as key and value pairs that fill "[key]"; an odd last argument is
		// the fallback text, and with none the key itself comes back.
		Assert.Equal("Rival 7", Lang.Tran("bot-name-template", "number", "7"));
		Assert.Equal("Fallback [x]", Lang.Tran("no-such-text", "Fallback [x]"));
		Assert.Equal("Got 3", Lang.Tran("no-such-text", "x", "3", "Got [x]"));
		Assert.Equal("no-such-text", Lang.Tran("no-such-text"));
		DeviceSettings.Language = "en";
		Assert.Equal("Buy", Lang.Tran("button-buy"));
	}

	[Fact]
	public void ChargersBankElapsedTimeAtTheRateMultiplier()
	{
		var global = GameConfigHandler.Instance.GlobalConfig;
		var start = new DateTime(2026, 1, 1, 0, 0, 0, DateTimeKind.Utc);
		long startMs = DateUtils.DateTimeToUnixMs(start);

		var keys = new KeyCharger();
		// Starting at 0.5, half the recharge time at rate 2 adds 0.5 × 2, giving 1.5; banking that
		// and spending one charge leaves 0.5, and since no time has passed since banking, a rate
		// of 5 adds nothing.
		keys.Set(startMs, 0.5f);
		DateTime half = start.AddSeconds(global.KeyRechargeSeconds / 2.0);
		Assert.Equal(1.5f, keys.GetKeyChargeProgress(half, 2f), 3);
		keys.AdvanceKeyChargeTime(half, 2f);
		keys.ConsumeOneCharge();
		Assert.Equal(0.5f, keys.KeyChargeProgress, 3);
		Assert.Equal(0.5f, keys.GetKeyChargeProgress(half, 5f), 3);

		var jobs = new JobCharger();
		jobs.Set(startMs, 0f);
		// From 0, a quarter of the recharge time at rate 1 gives 0.25.
		Assert.Equal(0.25f, jobs.GetJobChargeProgress(start.AddSeconds(global.JobRechargeSeconds / 4.0), 1f), 3);
	}
}
