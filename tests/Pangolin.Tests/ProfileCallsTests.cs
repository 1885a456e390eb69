using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// The profile's calls that no screen starts (upgrades, skins, stats, buffs), made by a caller on
/// the profile of a started game, and the screen components on the main menu.
/// </summary>
public class ProfileCallsTests : TestData
{
	private readonly int port = FreePort();

	/// <summary>A clock the test moves by hand.</summary>
	private class TestClock : ServerTime
	{
		public DateTime Now = DateTime.UtcNow;

		public override DateTime GetCurrentTime()
		{
			return Now;
		}
	}

	/// <summary>Starts the game, names the player and waits for the main menu.</summary>
	private PlayerProfile StartToMainMenu()
	{
		StartAtTheMainMenu(port, "Main Menu");
		return App.Instance.Profile;
	}

	private static Resource Coins(int amount)
	{
		return new Resource { type = ResourceType.SoftCurrency1, amount = amount };
	}

	[Fact]
	public void ThePlayLabelFollowsALanguageChange()
	{
		using (GameServerHost.Start(port))
		{
			StartToMainMenu();
			Assert.Contains("[Play] RootUI(Clone)/Dialogs/MainMenu(Clone)/Play", PlayerHost.Screen());

			DeviceSettings.Language = "fr";
			PlayerHost.RunFrames(1);
			Assert.Contains("[Jouer] RootUI(Clone)/Dialogs/MainMenu(Clone)/Play", PlayerHost.Screen());

			DeviceSettings.Language = "en";
			PlayerHost.RunFrames(1);
			Assert.Contains("[Play] RootUI(Clone)/Dialogs/MainMenu(Clone)/Play", PlayerHost.Screen());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheNetworkButtonTogglesTheDiagnosticsOverlay()
	{
		using (GameServerHost.Start(port))
		{
			StartToMainMenu();
			Assert.True(PlayerHost.Tap("Network"));
			Assert.True(PlayerHost.WaitFor("(gui) State=Connected", 10));
			Assert.Contains("(gui) HaveDoneInitialSync=True", PlayerHost.Screen());

			Assert.True(PlayerHost.Tap("Network"));
			PlayerHost.RunFrames(2);
			Assert.DoesNotContain("(gui) State=", PlayerHost.Screen());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void UpgradesCostTheirLevelAndStopAtTheLevelOrStarCap()
	{
		using (GameServerHost.Start(port))
		{
			PlayerProfile profile = StartToMainMenu();
			PlayerUpgrades playerUpgrades = GameConfigHandler.Instance.Data.GlobalConfig.PlayerUpgradeSet;

			// Pickup1 is free to unlock, so the start-up checks unlocked it; 4 levels (0..3).
			Assert.True(profile.IsUpgradeUnlocked(UpgradeType.Pickup1));
			Assert.Equal(500, profile.Resources.Get(ResourceType.SoftCurrency1));
			Assert.Equal(100, profile.GetUpgradeCost(playerUpgrades, UpgradeType.Pickup1).amount);
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1, OpTypes.DryRun));
			Assert.Equal(0, profile.GetUpgradeLevel(UpgradeType.Pickup1));
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1));
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1));
			Assert.Equal(2, profile.GetUpgradeLevel(UpgradeType.Pickup1));
			Assert.Equal(150, profile.Resources.Get(ResourceType.SoftCurrency1));
			Assert.Equal(500, profile.GetUpgradeCost(playerUpgrades, UpgradeType.Pickup1).amount);
			Assert.Equal(PlayerProfile.UpgradeResult.Error_CantAffordUpgrade, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1));

			profile.Resources.Add(ResourceType.SoftCurrency1, 1000);
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1));
			Assert.Null(profile.GetUpgradeCost(playerUpgrades, UpgradeType.Pickup1));
			Assert.Equal(PlayerProfile.UpgradeResult.Error_MaxLevelReached, profile.Upgrade(playerUpgrades, UpgradeType.Pickup1));
			Assert.Equal(650, profile.Resources.Get(ResourceType.SoftCurrency1));

			// Pickup2 needs player level 2 before its unlock cost is asked.
			Assert.Equal(PlayerProfile.UpgradeResult.Error_UpgradeFeatureNotUnlocked, profile.Upgrade(playerUpgrades, UpgradeType.Pickup2));
			Assert.Equal(PlayerProfile.UnlockUpgradeResult.Error_RequirementNotMet, profile.UnlockUpgrade(playerUpgrades, UpgradeType.Pickup2));

			// Each star opens levelsPerStar levels: 1 star = levels 0..1, 2 stars = levels 0..3.
			var starred = new PlayerUpgrades
			{
				id = "starred",
				upgradeOptions = new[]
				{
					new UpgradeItem
					{
						upgradeType = UpgradeType.Pickup3, stars = 2, levelsPerStar = 2, maxLevel = 4,
						unlockCost = Coins(50), levelCost = new[] { Coins(10), Coins(20), Coins(30), Coins(40) }
					}
				}
			};
			Assert.Equal(PlayerProfile.UpgradeStarsResult.Error_UpgradeNotUnlocked, profile.UpgradeStars(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UnlockUpgradeResult.Success, profile.UnlockUpgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UnlockUpgradeResult.Error_UpgradeFeatureAlreadyUnlocked, profile.UnlockUpgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeResult.Error_MaxLevelReached, profile.Upgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeStarsResult.Success, profile.UpgradeStars(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeResult.Success, profile.Upgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(3, profile.GetUpgradeLevel(UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeResult.Error_MaxLevelReached, profile.Upgrade(starred, UpgradeType.Pickup3));
			Assert.Equal(PlayerProfile.UpgradeStarsResult.Error_AlreadyAtMaximumStars, profile.UpgradeStars(starred, UpgradeType.Pickup3));
			Assert.Equal(650 - 50 - 10 - 20 - 30, profile.Resources.Get(ResourceType.SoftCurrency1));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void UnlockedSkinsMakeTheLiveryMaskAndOnlyEarnedOnesAreStored()
	{
		using (GameServerHost.Start(port))
		{
			PlayerSkins skins = StartToMainMenu().Skins;
			SkinConfig gold = GameConfigHandler.Instance.Data.GetSkinConfigById("skin_gold");

			// The auto-unlocked skins fit the Plain livery only (mask 2 = 1 << Plain).
			Assert.Equal(new[] { "skin_muscle_blue", "skin_starter_red", "skin_tank_green" }, skins.UnlockedSkins.Select(s => s.id).OrderBy(id => id));
			Assert.Equal(2, skins.GetUnlockedLiveriesMask());
			Assert.Equal(new[] { LiverySlot.Plain }, skins.GetUnlockedLiveries());
			Assert.False(skins.IsLiveryUnlocked(LiverySlot.TwoTone1));
			Assert.False(skins.IsSkinUnlocked(gold));

			skins.UnlockSkin(gold, true);
			skins.UnlockSkin(gold, true);
			Assert.Equal(6, skins.GetUnlockedLiveriesMask());
			Assert.Equal(new[] { LiverySlot.Plain, LiverySlot.TwoTone1 }, skins.GetUnlockedLiveries());
			Assert.Same(gold, skins.GetFirstSkinForSlot(LiverySlot.TwoTone1));
			Assert.Equal(new[] { "skin_gold" }, skins.UnseenSkins.Select(s => s.id));

			skins.SetSeenSkins();
			Assert.Empty(skins.UnseenSkins);

			// Saved: only the earned skin; loaded back: the earned one plus the automatic ones.
			UserProfileTO saved = App.Instance.Profile.PopulateToTO();
			Assert.Equal(new[] { "skin_gold" }, saved.UnlockedSkins);
			skins.PopulateFromTO(saved);
			Assert.True(skins.IsSkinUnlocked(gold));
			Assert.Equal(4, skins.UnlockedSkins.Count());

			// A new config keeps the owned car's default skin, also one no longer unlocked for everyone.
			SkinConfig red = GameConfigHandler.Instance.Data.GetSkinConfigById("skin_starter_red");
			red.autoUnlock = false;
			try
			{
				GameConfigHandler.Instance.Reload();
				Assert.True(skins.IsSkinUnlocked(red));
			}
			finally
			{
				red.autoUnlock = true;
			}
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void StatsCountPerActiveScopeAndTheDayScopeIsDroppedOnANewDay()
	{
		using (GameServerHost.Start(port))
		{
			PlayerProfile profile = StartToMainMenu();
			PlayerStats stats = profile.Stats;
			StatType stat = StatType.GamesPlayed;
			// The running event's scope, added once the game is online, is dropped: the Event scope starts unused.
			stats.RemoveScope(StatScopeType.Event);

			stats.Add(stat, 3);
			Assert.Equal(3, stats.Get(stat, StatScopeType.Global));
			Assert.Equal(3, stats.Get(stat, StatScopeType.Day));
			Assert.Equal(3, stats.Get(stat, StatScopeType.Session));
			Assert.Equal(0, stats.Get(stat, StatScopeType.Event));

			// A scope counts from when it is added, and starts over when it is added again.
			stats.AddScope(StatScopeType.Event);
			stats.Add(stat, 2);
			Assert.Equal(5, stats.Get(stat));
			Assert.Equal(2, stats.Get(stat, StatScopeType.Event));
			stats.RemoveScope(StatScopeType.Event);
			stats.AddScope(StatScopeType.Event);
			Assert.Equal(0, stats.Get(stat, StatScopeType.Event));

			// A predicate picks the scopes written: only those below 4 are raised to 4.
			stats.Set(stat, 4, value => value < 4);
			Assert.Equal(5, stats.Get(stat));
			Assert.Equal(4, stats.Get(stat, StatScopeType.Event));

			var atLeastFive = new StatCondition { Stat = stat, Scope = StatScopeType.Global, Test = EqualityType.GreaterThanOrEqual, Amount = 5 };
			var eventAboveFour = new StatCondition { Stat = stat, Scope = StatScopeType.Event, Test = EqualityType.GreaterThan, Amount = 4 };
			Assert.True(stats.CheckCondition(atLeastFive));
			Assert.False(stats.CheckCondition(eventAboveFour));
			Assert.False(stats.CheckConditions(new[] { atLeastFive, eventAboveFour }));
			Assert.True(stats.CheckConditions(new[] { atLeastFive, eventAboveFour }, PlayerStats.TestTypes.Or));
			Assert.True(stats.CheckConditions(new StatCondition[0]));
			Assert.False(stats.CheckConditions(new StatCondition[0], PlayerStats.TestTypes.Or));

			// Today's day values survive a daily check and a reload; the session's do not reload.
			stats.CheckDailyStatsReset();
			Assert.Equal(5, stats.Get(stat, StatScopeType.Day));
			UserProfileTO saved = profile.PopulateToTO();
			stats.PopulateFromTO(saved);
			Assert.Equal(5, stats.Get(stat));
			Assert.Equal(5, stats.Get(stat, StatScopeType.Day));
			Assert.Equal(0, stats.Get(stat, StatScopeType.Session));

			// Saved yesterday: the day values are dropped, the global ones kept.
			saved.LastSaveSecs = DateUtils.DateTimeToUnixSecs(DateTime.UtcNow.AddDays(-1));
			stats.PopulateFromTO(saved);
			Assert.Equal(5, stats.Get(stat));
			Assert.Equal(0, stats.Get(stat, StatScopeType.Day));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TimedBuffsStackByTagAndArePrunedAfterTheirEnd()
	{
		using (GameServerHost.Start(port))
		{
			PlayerBuffs buffs = StartToMainMenu().Buffs;
			GameConfigHandler config = GameConfigHandler.Instance;
			var clock = new TestClock();
			ServerTime.Instance = clock;
			try
			{
				PlayerBuffTemplate fastFuel = config.Data.GetPlayerBuffTemplateById("buff_fast_fuel");
				PlayerBuffTemplate doubleXp = config.Data.GetPlayerBuffTemplateById("buff_double_xp");

				// Stacking: the second one extends the first (1800 s each), and the extension is to be saved.
				buffs.AddBuff(fastFuel);
				App.Instance.ProfileUtil.Save();
				buffs.AddBuff(fastFuel);
				Assert.True(App.Instance.ProfileUtil.NeedsSaving);
				PlayerBuff buff = Assert.Single(buffs.FindByTag(fastFuel.Tag));
				Assert.Equal(clock.Now.AddSeconds(3600), buff.EndTime);
				buffs.AddBuff(doubleXp);

				// After a config from the CMS is loaded, its new Tag instances still find the buffs.
				File.WriteAllBytes(config.GetCachePath(), config.Data.ToBytes());
				config.Reload();
				Tag reloadedTag = config.Data.GetPlayerBuffTemplateById("buff_fast_fuel").Tag;
				Assert.NotSame(fastFuel.Tag, reloadedTag);
				Assert.Same(buff, Assert.Single(buffs.FindByTag(reloadedTag)));

				// Kept until 20 s past its end, as is the double XP (timed too, end-of-race bonus or not).
				clock.Now = buff.EndTime.AddSeconds(19);
				buffs.PruneBuffsByTime();
				Assert.Single(buffs.FindByTag(reloadedTag));
				clock.Now = buff.EndTime.AddSeconds(21);
				buffs.PruneBuffsByTime();
				Assert.Empty(buffs.FindAll(b => true));
			}
			finally
			{
				ServerTime.Instance = null;
				config.DeleteCached();
				config.Reload();
			}
			EngineLoop.Quit();
		}
	}
}
