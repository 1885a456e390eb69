using System;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The main-menu video offer, the level-up and drone dialogs, and the offer rules they rest on.</summary>
public class AdsAndRewardsTests : TestData
{
	private readonly int port = FreePort();

	// The tests change the offers, their constants and the boss; the baked config object outlives a test.
	private readonly GameConfig baked = GameConfigHandler.Instance.BakedConfig;
	private readonly VideoEventTemplate[] bakedOffers;
	private readonly int bakedEventCooldown;
	private readonly MinMax bakedMainMenuCooldown;
	private readonly int bakedMaxPrompts;
	private readonly long bakedBossScore;

	public AdsAndRewardsTests()
	{
		bakedOffers = baked.VideoEventDatabase;
		bakedEventCooldown = baked.GetVideoEventDatabaseById("video_main_menu").EventCooldown;
		bakedMainMenuCooldown = baked.VideoAdConstants.OnMainMenuCooldown;
		bakedMaxPrompts = baked.VideoAdConstants.MaxPrompts;
		bakedBossScore = baked.LeagueRoomDatabase[0].BossScoreToBeat;
		// No race passes the tier's boss: its promotion would come among the dialogs these tests look at.
		baked.LeagueRoomDatabase[0].BossScoreToBeat = long.MaxValue;
	}

	public override void Dispose()
	{
		baked.VideoEventDatabase = bakedOffers;
		baked.GetVideoEventDatabaseById("video_main_menu").EventCooldown = bakedEventCooldown;
		baked.VideoAdConstants.OnMainMenuCooldown = bakedMainMenuCooldown;
		baked.VideoAdConstants.MaxPrompts = bakedMaxPrompts;
		baked.LeagueRoomDatabase[0].BossScoreToBeat = bakedBossScore;
		base.Dispose();
	}

	private void StartAtTheMainMenu()
	{
		StartAtTheMainMenu(port);
		Assert.True(RunUntil(() => App.Instance.Network.State == NetworkManager.NetworkState.Connected, 10));
	}

	private static VideoEventTemplate MainMenuOffer(string id, int weighting, StatCondition[] conditions = null)
	{
		return new VideoEventTemplate
		{
			id = id, Event = VideoEventType.OnMainMenu, EventDuration = 300, Weighting = weighting,
			Conditions = conditions ?? new StatCondition[0], Reward_id = "chest_video_reward"
		};
	}

	[Fact]
	public void BackOnTheMainMenuAWatchedVideoOfferGivesItsChestWithTheMusicPausedUntilTheDailyCapStopsOffers()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu();
			for (int offer = 1; offer <= 2; offer++)
			{
				// The first offer may already come with the first main menu, when the game is online by then.
				if (offer > 1 || !RunGameUntil(() => PlayerHost.Screen().Contains("[Watch]"), 1))
				{
					// The offer's own cooldown (2 s) has passed by the end of the next race.
					RunUntil(() => DateTime.UtcNow > Profile.Videos.GlobalCooldown, 3);
					RaceAndComeBack();
				}
				Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("[Watch]"), 10));
				int coins = Get(ResourceType.SoftCurrency1);
				int gems = Get(ResourceType.PremiumCurrency);
				long buffEnds = Profile.Buffs.FindAll(b => true).Sum(b => b.EndTime.Ticks);
				Assert.Equal(Sound.MusicStates.Play, App.Instance.Sound.MusicState);

				Assert.True(PlayerHost.Tap("Watch"));
				Assert.True(App.Instance.Ads.IsPlayingAd(AdsType.RewardedVideo));
				Assert.Equal(Sound.MusicStates.Pause, App.Instance.Sound.MusicState);
				Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("CurrencyRewardDialog"), 5));
				Assert.Equal(Sound.MusicStates.Play, App.Instance.Sound.MusicState);
				Assert.Equal(offer, Profile.Stats.Get(StatType.VideoAdsWatched, StatScopeType.Global));
				// The chest gives one of its three rewards; its buff is new, or extends the first offer's.
				Assert.True(Get(ResourceType.SoftCurrency1) > coins || Get(ResourceType.PremiumCurrency) == gems + 5
					|| Profile.Buffs.FindAll(b => true).Sum(b => b.EndTime.Ticks) > buffEnds);
				Assert.True(RunGameUntil(() => !PlayerHost.Screen().Contains("CurrencyRewardDialog"), 10));
			}

			// The baked offer allows two a day. Two races brought the upgrades tutorial's prompt.
			CloseTheTutorialPrompt(UpgradesTutorial);
			RunUntil(() => DateTime.UtcNow > Profile.Videos.GlobalCooldown, 3);
			RaceAndComeBack();
			RunGameUntil(() => false, 2);
			Assert.DoesNotContain("[Watch]", PlayerHost.Screen());
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_NoAvailableEvents, Profile.Videos.TriggerVideoEvent(VideoEventType.OnMainMenu));

			// A video watched with no offer active (one that ran out while its prompt was up) still counts.
			Assert.True(Profile.Videos.WatchVideo());
			Assert.True(RunGameUntil(() => !App.Instance.Ads.IsPlayingAd(AdsType.RewardedVideo), 5));
			Assert.Equal(3, Profile.Stats.Get(StatType.VideoAdsWatched, StatScopeType.Global));
		}
	}

	[Fact]
	public void ALevelUpFromARacesXpShowsTheLevelUpDialogWithTheLevelsRewardsInTheBalances()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu();
			PlayerLevelTemplate level2 = GameConfigHandler.Instance.GetPlayerLevel(2);
			Profile.Resources.Add(ResourceType.Xp, level2.XpRequired - 1 - Get(ResourceType.Xp));
			int coins = Get(ResourceType.SoftCurrency1);
			Assert.Equal(1, Profile.Resources.Level);
			// A video offer that comes with the first main menu is declined, and stays the day's only one for now.
			if (RunGameUntil(() => PlayerHost.Screen().Contains("[Not now]"), 1))
			{
				Assert.True(PlayerHost.Tap("Not now"));
			}

			GameSessionModel session = null;
			App.Instance.ProfileUtil.CurrentProfileBus.AddListener<App.GameStartedEvent>(e => session = e.gameSessionModel, null);
			RaceAndComeBack(() => session.SessionResources.Add(session.Zone.killReward));
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Level up!"), 10));
			EngineLoop.Step();
			string screen = PlayerHost.Screen();
			Assert.Contains("LevelUpAlert(Clone)/Level: 2", screen);
			Assert.Contains("Coins: 200", screen);
			Assert.Equal(2, Profile.Resources.Level);
			// The race's coins come on top of the level's 200, and the level refills the fuel.
			Assert.True(Get(ResourceType.SoftCurrency1) >= coins + 200);
			Assert.Equal(Profile.Resources.GetCap(ResourceType.SoftCurrency2), Get(ResourceType.SoftCurrency2));

			Assert.True(PlayerHost.Tap("Collect"));
			Assert.True(RunGameUntil(() => !PlayerHost.Screen().Contains("Level up!"), 5));
		}
	}

	[Fact]
	public void ASecondCopyOfADroneRanksItUpWithTheRankUpDialog()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu();
			ChestTemplate pack = GameConfigHandler.Instance.Data.GetChestDatabaseById("chest_starter_pack");
			DroneTemplate scout = GameConfigHandler.Instance.GetDroneById("drone_scout");
			// The first copy unlocks it at rank 0 (shown as level 1), the second ranks it up.
			Profile.AwardChest(pack, false, true);
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Drone unlocked!"), 60));
			Assert.Equal(0, Profile.Garage.GetStarLevel(scout));
			Assert.True(PlayerHost.Tap("OK"));
			Profile.AwardChest(pack, false, true);
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Drone ranked up!"), 60));
			Assert.Equal(1, Profile.Garage.GetStarLevel(scout));
		}
	}

	[Fact]
	public void OffersKeepToTheirCooldownsTheDailyCapAndTheDailyPromptLimit()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu();
			App.Instance.RewardHandler.SuppressNotifications = true;
			PlayerAds videos = Profile.Videos;
			GameConfig config = GameConfigHandler.Instance.Data;
			VideoEventTemplate offer = MainMenuOffer("offer", 1);
			offer.DailyCount = 2;
			offer.EventCooldown = 1;
			config.VideoEventDatabase = new[] { offer };
			GameConfigHandler.Instance.VideoAdConstants.OnMainMenuCooldown = new MinMax { Min = 2, Max = 2 };

			Assert.Equal(PlayerAds.TriggerVideoEventResult.Success, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_EventAlreadyActive, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			videos.ResetActiveEvent();
			// The type's cooldown counts refused attempts: two of them.
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_EventOnCooldown, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_EventOnCooldown, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			// Then the offer's own cooldown runs out in time.
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_OnGlobalCooldown, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			RunUntil(() => DateTime.UtcNow > videos.GlobalCooldown, 2);
			Assert.Equal(PlayerAds.TriggerVideoEventResult.Success, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));

			// Two offers a day, then none until the next day.
			GameConfigHandler.Instance.VideoAdConstants.OnMainMenuCooldown = new MinMax { Min = 0, Max = 0 };
			offer.EventCooldown = 0;
			videos.ResetActiveEvent();
			videos.VideoEventEntries[VideoEventType.OnMainMenu].Cooldown = 0;
			RunUntil(() => DateTime.UtcNow > videos.GlobalCooldown, 2);
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_NoAvailableEvents, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			videos.VideoEventEntries[VideoEventType.OnMainMenu].UnixDayCount--;
			Assert.Equal(PlayerAds.TriggerVideoEventResult.Success, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));

			// No more prompts a day than MaxPrompts, whatever the offers allow.
			offer.DailyCount = 0;
			GameConfigHandler.Instance.VideoAdConstants.MaxPrompts = (int)Profile.Stats.Get(StatType.VideoPromptsSeen, StatScopeType.Day) + 1;
			videos.ResetActiveEvent();
			Assert.Equal(PlayerAds.TriggerVideoEventResult.Success, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
			videos.ResetActiveEvent();
			Assert.Equal(PlayerAds.TriggerVideoEventResult.ERROR_MaxVideosWatched, videos.TriggerVideoEvent(VideoEventType.OnMainMenu));
		}
	}

	[Fact]
	public void TheOfferIsPickedByWeightAmongTheOffersOfItsTypeWhoseConditionsHold()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu();
			App.Instance.RewardHandler.SuppressNotifications = true;
			PlayerAds videos = Profile.Videos;
			GameConfig config = GameConfigHandler.Instance.Data;
			StatCondition[] threeRaces = config.GetVideoEventDatabaseById("video_interstitial").Conditions;
			VideoEventTemplate otherType = MainMenuOffer("other_type", 5);
			otherType.Event = VideoEventType.OnRaceResults;
			config.VideoEventDatabase = new[]
			{
				MainMenuOffer("heavy", 3), MainMenuOffer("light", 1), MainMenuOffer("weightless", 0),
				MainMenuOffer("after_three_races", 5, threeRaces), otherType
			};
			GameConfigHandler.Instance.VideoAdConstants.MaxPrompts = int.MaxValue;

			var picks = Enumerable.Range(0, 400).Select(i =>
			{
				PlayerAds.TriggerVideoEventResult result = videos.TriggerVideoEvent(VideoEventType.OnMainMenu);
				Assert.True(result == PlayerAds.TriggerVideoEventResult.Success, i + " " + result);
				string id = videos.ActiveVideoEntry.ActiveEvent;
				videos.ResetActiveEvent();
				return id;
			}).ToList();

			Assert.Equal(new[] { "heavy", "light" }, picks.Distinct().OrderBy(id => id).ToArray());
			Assert.InRange(picks.Count(id => id == "heavy"), 260, 340);
		}
	}
}
