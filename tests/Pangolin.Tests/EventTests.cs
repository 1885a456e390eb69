using System;
using System.IO;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The live event on the main menu with its missions, and the rules they rest on.</summary>
public class EventTests : TestData
{
	private readonly int port = FreePort();
	private readonly StringWriter log = new StringWriter();
	private readonly TextWriter consoleLog = EngineLoop.Log;
	private Action restoreConfig = () => { };
	private readonly LeagueRoomTemplate tier1 = GameConfigHandler.Instance.BakedConfig.LeagueRoomDatabase[0];
	private readonly long bossScore;

	public EventTests()
	{
		EngineLoop.Log = log;
		// No race passes the tier's boss: its promotion would come among the dialogs these tests look at.
		bossScore = tier1.BossScoreToBeat;
		tier1.BossScoreToBeat = long.MaxValue;
	}

	public override void Dispose()
	{
		EngineLoop.Log = consoleLog;
		ServerTime.Instance = null;
		// The baked config is shared by the tests of this run.
		restoreConfig();
		tier1.BossScoreToBeat = bossScore;
		base.Dispose();
	}

	private static EventTemplate Spring
	{
		get { return GameConfigHandler.Instance.Data.GetEventDatabaseById("event_spring"); }
	}

	private static long Progress()
	{
		MissionEntryTO mission = Profile.Events.ShowingEvent.ActiveMission;
		return mission.Current - mission.Start;
	}

	[Fact]
	public void TheRunningEventShowsItsMissionWhichRacesMoveAndWhoseClaimPaysOnceAndTellsTheServer()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			Assert.True(PlayerHost.WaitFor("Ends in", 10));
			string screen = PlayerHost.Screen();
			Assert.Contains("Events/Active/Title: Spring Rally", screen);
			Assert.Contains("Events/Active/Mission/Progress", screen);
			Assert.Equal(EventStateType.Active, Profile.Events.ShowingEvent.EventState);
			Assert.Equal(1, Profile.Stats.Get(StatType.EventsActive));
			Account account = server.GetAccount(Profile.ServerClide);
			Assert.Contains("event_spring", account.StartedEvents);
			Assert.True(RunUntil(() => account.StartedMissions.Contains("event_spring/mission_spring_distance"), 5));

			long distance = Profile.Stats.Get(StatType.DistanceTravelled);
			RaceAndComeBack();
			Assert.True(Profile.Stats.Get(StatType.DistanceTravelled) > distance);
			Assert.Equal(Profile.Stats.Get(StatType.DistanceTravelled) - distance, Progress());
			Assert.Contains(Progress().ToString("N0", System.Globalization.CultureInfo.InvariantCulture) + "/</color>5,000", PlayerHost.Screen());

			Assert.DoesNotContain("[Claim]", PlayerHost.Screen());
			Profile.Stats.Add(StatType.DistanceTravelled, 5000);
			// Play lies under the main menu's video offer, if one came back with the race.
			DeclineTheVideoOffer();
			RaceAndComeBack();
			Assert.Contains("[Claim]", PlayerHost.Screen());
			int tokens = Profile.Resources.Get(ResourceType.EventCurrency1);
			Assert.True(PlayerHost.Tap("Claim"));
			// The claim is queued behind the main menu's video offer, if one is open.
			DeclineTheVideoOffer();
			Assert.True(RunUntil(() => Profile.Events.ShowingEvent.ActiveMission.Mission == "mission_spring_destroy", 5));
			Assert.Equal(tokens + 50, Profile.Resources.Get(ResourceType.EventCurrency1));
			Assert.True(RunUntil(() => PlayerHost.Screen().Contains("EventCurrency/Amount: " + (tokens + 50)), 2), PlayerHost.Screen());
			Assert.True(RunUntil(() => account.CompletedMissions.Contains("event_spring/mission_spring_distance")
				&& account.StartedMissions.Contains("event_spring/mission_spring_destroy"), 5));
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("[Claim]"), 2));
			Assert.True(PlayerHost.Tap("Claim") == false);
			Assert.Equal(tokens + 50, Profile.Resources.Get(ResourceType.EventCurrency1));

			// The next mission's link, once the prompt that two races bring is closed.
			CloseTheTutorialPrompt(UpgradesTutorial);
			Assert.True(PlayerHost.Tap("Event link"));
			Assert.Contains("OpenURL: https://www.torvinex.example/events/spring", log.ToString());

			// With every mission claimed, the link opens the last mission's page.
			Profile.Stats.Add(StatType.VehiclesDestroyed, 10);
			RaceAndComeBack();
			Assert.True(PlayerHost.Tap("Claim"));
			DeclineTheVideoOffer();
			Assert.True(RunUntil(() => Profile.Events.ShowingEvent.ActiveMission == null, 5));
			// Three races bring the rating question over the menu; declined, the link can be reached.
			Assert.True(PlayerHost.WaitFor("are you enjoying the game?", 10));
			Assert.True(PlayerHost.Tap("No"));
			Assert.True(PlayerHost.Tap("No thanks"));
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("Sad to hear") && !PlayerHost.Screen().Contains("enjoying"), 5));
			log.GetStringBuilder().Clear();
			Assert.True(PlayerHost.Tap("Event link"));
			Assert.Contains("OpenURL: https://www.torvinex.example/events/spring", log.ToString());
			EngineLoop.Quit();
		}
	}

	/// <summary>The daily missions in progress (a completed one keeps its place until its job charges).</summary>
	private static string[] DailyMissions()
	{
		return Profile.PopulateToTO().Missions.Where(m => !m.Complete).Select(m => m.Mission).ToArray();
	}

	[Fact]
	public void TheDailyMissionsComeWithTheMainMenuAndOnePaysAsItCompletesThenItsJobRechargesANewOne()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			var clock = new LaterServerTime();
			ServerTime.Instance = clock;
			Assert.Equal(new[] { "mission_daily_distance", "mission_daily_destroy" }, DailyMissions());

			int coins = Profile.Resources.Get(ResourceType.SoftCurrency1);
			Profile.Stats.Add(StatType.VehiclesDestroyed, 4);
			Assert.Equal(2, DailyMissions().Length);
			Profile.Stats.Add(StatType.VehiclesDestroyed, 1);
			Assert.Equal(new[] { "mission_daily_distance" }, DailyMissions());
			Assert.Equal(coins + 150, Profile.Resources.Get(ResourceType.SoftCurrency1));
			// Back at the main menu (as after a race) the completed one is not handed out again.
			App.Instance.GotoMainMenu();
			RunGameUntil(() => false, 3);
			Profile.Stats.Add(StatType.VehiclesDestroyed, 5);
			Assert.Equal(new[] { "mission_daily_distance" }, DailyMissions());
			Assert.Equal(coins + 150, Profile.Resources.Get(ResourceType.SoftCurrency1));

			// The completed one's job takes JobRechargeSeconds (an hour) to hand out a new mission.
			clock.Offset = TimeSpan.FromMinutes(59);
			RunGameUntil(() => false, 0.1f);
			Assert.Single(DailyMissions());
			clock.Offset = TimeSpan.FromMinutes(61);
			Assert.True(RunGameUntil(() => DailyMissions().Length == 2, 1));
			MissionEntryTO again = Profile.PopulateToTO().Missions[1];
			Assert.Equal(Profile.Stats.Get(StatType.VehiclesDestroyed), again.Start);

			// A job-recharge buff doubles the rate while it lasts: its 30 minutes charge a job, where
			// the rate after it would take the hour.
			PlayerBuffTemplate fastFuel = GameConfigHandler.Instance.Data.GetPlayerBuffTemplateById("buff_fast_fuel");
			restoreConfig = () => fastFuel.JobRechargeRateBonusPercent = 0;
			fastFuel.JobRechargeRateBonusPercent = 100;
			Profile.Stats.Add(StatType.VehiclesDestroyed, 5);
			Assert.Single(DailyMissions());
			RunGameUntil(() => false, 0.1f);
			Profile.Buffs.AddBuff(fastFuel);
			clock.Offset = TimeSpan.FromMinutes(61 + 29);
			RunGameUntil(() => false, 0.1f);
			Assert.Single(DailyMissions());
			// (Frames first: reading the save prunes the ended buff, as the game's own save does.)
			clock.Offset = TimeSpan.FromMinutes(61 + 31);
			RunGameUntil(() => false, 0.1f);
			Assert.Equal(2, DailyMissions().Length);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheEventIsStartingBeforeItsStartActiveOnceTheServerStartsItFinishedAfterItsEndAndHiddenAfterItsHideDate()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			var clock = new LaterServerTime();
			long now = clock.GetCurrentTimeLongMs();
			long[] baked = { Spring.ShowDate, Spring.StartDate, Spring.EndDate, Spring.HideDate };
			restoreConfig = () =>
			{
				Spring.ShowDate = baked[0];
				Spring.StartDate = baked[1];
				Spring.EndDate = baked[2];
				Spring.HideDate = baked[3];
			};
			Spring.ShowDate = now - 3600000;
			Spring.StartDate = now + 3600000;
			Spring.EndDate = now + 7200000;
			Spring.HideDate = now + 10800000;

			StartAtTheMainMenu(port);
			ServerTime.Instance = clock;
			Assert.True(PlayerHost.WaitFor("Starts in 59m", 5));
			Assert.Equal(EventStateType.Starting, Profile.Events.ShowingEvent.EventState);
			Assert.Equal(1, Profile.Stats.Get(StatType.EventsStarting));
			Assert.Null(Profile.Missions.GetActiveEventMission());

			clock.Offset = TimeSpan.FromMinutes(61);
			Assert.True(PlayerHost.WaitFor("Events/Active/Time: Ends in 5", 5));
			Assert.Contains("event_spring", server.GetAccount(Profile.ServerClide).StartedEvents);
			Assert.Equal("mission_spring_distance", Profile.Missions.GetActiveEventMission().Template.id);

			clock.Offset = TimeSpan.FromMinutes(121);
			Assert.True(PlayerHost.WaitFor("Events/Finished/Title: Spring Rally", 5));
			Assert.Equal(EventStateType.Finished, Profile.Events.ShowingEvent.EventState);
			Assert.Equal(1, Profile.Stats.Get(StatType.EventsEnding));
			Assert.Null(Profile.Missions.GetActiveEventMission());

			clock.Offset = TimeSpan.FromMinutes(181);
			Assert.True(RunUntil(() => Profile.Events.ShowingEvent == null, 2));
			Assert.DoesNotContain("Spring Rally", PlayerHost.Screen());
			Assert.Equal(0, Profile.Stats.Get(StatType.EventsEnding));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void AMissionCountsItsStatFromItsStartAndIsClaimedOnlyWhenCompleteAndOnlyOnce()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			Assert.True(RunUntil(() => Profile.Missions.GetActiveEventMission() != null, 5));
			PlayerMissions.MissionEntry mission = Profile.Missions.GetActiveEventMission();
			Assert.Equal(0, Progress());

			Profile.Stats.Add(StatType.DistanceTravelled, 4999);
			Assert.Equal(4999, Progress());
			Assert.Equal(PlayerMissions.ResolveMissionResult.ERROR_NOT_COMPLETE, Profile.Missions.ResolveMission(mission));

			Profile.Stats.Add(StatType.DistanceTravelled, 700);
			Profile.Stats.Add(StatType.VehiclesDestroyed, 3);
			Assert.True(mission.Entry.Complete);
			int gems = Profile.Resources.Get(ResourceType.PremiumCurrency);
			Assert.Equal(PlayerMissions.ResolveMissionResult.SUCCESS, Profile.Missions.ResolveMission(mission));
			Assert.Equal(PlayerMissions.ResolveMissionResult.ERROR_INVALID_MISSION, Profile.Missions.ResolveMission(mission));
			Assert.Equal(gems + mission.Template.Rewards[1].GetModifiedCurrencyAmount(Profile.Resources.Level),
				Profile.Resources.Get(ResourceType.PremiumCurrency));

			// The next mission counts its own stat from the moment it started, not from zero.
			Assert.Equal(0, Progress());
			Profile.Stats.Add(StatType.VehiclesDestroyed, 10);
			PlayerMissions.MissionEntry last = Profile.Missions.GetActiveEventMission();
			Assert.True(last.Entry.Complete);
			int coins = Profile.Resources.Get(ResourceType.SoftCurrency1);
			Assert.Equal(PlayerMissions.ResolveMissionResult.SUCCESS, Profile.Missions.ResolveMission(last));
			Assert.Equal(coins + 300, Profile.Resources.Get(ResourceType.SoftCurrency1));
			Assert.Null(Profile.Missions.GetActiveEventMission());
			EngineLoop.Quit();
		}
	}
}
