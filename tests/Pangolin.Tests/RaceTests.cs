/*
 * Drives the game through taps and screen text against a game server started for each test on its
 * own port, checking races from the main menu's Play: key spending, the continue offer and its
 * cost, fuel recharge under a shifted server clock and buffs, transformations and bosses, and XP
 * levels. Several tests also build vehicles, obstacles and projectiles by hand on a
 * GameSessionModel and step them frame by frame, so single rules (steering, damage, crashes,
 * dodges) can be checked without a full race. The hosted tests call EngineLoop.Quit inside the
 * using block, before the host is disposed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using com.torvinex.pangolin.config;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>A race from the main menu's Play, fuel and buffs over time, and the rules they rest on.</summary>
public class RaceTests : TestData
{
	/// <summary>
	/// xUnit makes a new class instance for each test, so each test asks FreePort for its own port.
	/// </summary>
	private readonly int port = FreePort();

	/// <summary>
	/// The condition never holds, so RunGameUntil only stops when the game time runs out; its
	/// result is ignored.
	/// </summary>
	private static void RunGameSeconds(float gameSeconds)
	{
		RunGameUntil(() => false, gameSeconds);
	}

	/// <summary>
	/// Reads Data on each access, so after a config reload it gives the current config and not one
	/// captured earlier.
	/// </summary>
	private static GameConfig Config
	{
		get { return GameConfigHandler.Instance.Data; }
	}

	/// <summary>Taps Play and hands back the race once it has started; its spawns are the same each run.</summary>
	private static GameSessionModel TapPlay()
	{
		// Seeds Unity's random numbers before the tap, so spawns drawn from UnityEngine.Random
		// come out in the same order on every run.
		UnityEngine.Random.InitState(1);
		GameSessionModel session = null;
		// The listener is added before the tap so the GameStartedEvent cannot be raised before
		// anything is listening for it.
		App.Instance.ProfileUtil.CurrentProfileBus.AddListener<App.GameStartedEvent>(e => session = e.gameSessionModel, null);
		Assert.True(PlayerHost.Tap("Play"));
		Assert.True(RunGameUntil(() => session != null, 10));
		return session;
	}

	[Fact]
	public void PlaySpendsAKeyAndTheRaceEndsThroughTheContinueOfferWithItsResourcesAndBuffBonusApplied()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// The buff is added before Play so that it is active when the race's rewards are paid
			// at the end.
			Profile.Buffs.AddBuff(Config.GetPlayerBuffTemplateById("buff_double_xp"));
			int keys = Get(ResourceType.SoftCurrency2);
			int coins = Get(ResourceType.SoftCurrency1);
			int xp = Get(ResourceType.Xp);

			// A quick double tap: the second tap, in the same frame, spends no second key.
			Assert.True(PlayerHost.Tap("Play"));
			// TapPlay taps Play a second time; the key count checked just below shows the two taps
			// spent one key between them.
			GameSessionModel session = TapPlay();
			Assert.Equal(keys - 1, Get(ResourceType.SoftCurrency2));
			// The race's timer text ("secs") shows the race screen has replaced the main menu.
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("secs"), 5));
			Assert.DoesNotContain("Main Menu", PlayerHost.Screen());

			// No steering is given, so the race runs until the car's health is gone and the
			// continue offer comes up, within 60 game seconds.
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Continue?"), 60));
			Assert.Equal(GameSessionModel.GameState.Continue, session.State);
			Assert.False(session.ActiveVehicle.Health.IsAlive);
			RunGameSeconds(1);
			Assert.True(PlayerHost.Tap("No thanks"));

			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Main Menu"), 10));
			Assert.Equal(GameSessionModel.GameState.Finished, session.State);
			int sessionCoins = session.SessionResources.Get(ResourceType.SoftCurrency1);
			int sessionXp = session.SessionResources.Get(ResourceType.Xp);
			Assert.True(sessionCoins + sessionXp > 0);
			// The double-XP buff pays the race's XP once more, and stays for the rest of its hour.
			Assert.Equal(xp + 2 * sessionXp, Get(ResourceType.Xp));
			// At least rather than equal, leaving room for coins gained besides the race's own.
			Assert.True(Get(ResourceType.SoftCurrency1) >= coins + sessionCoins);
			Assert.Single(Profile.Buffs.FindAll(b => b.BuffTemplate.Id == "buff_double_xp"));
			Assert.Equal(1, Profile.Stats.Get(StatType.GamesPlayed, StatScopeType.Global));
			// After the race the count is still one key down: the race itself neither spends nor
			// gives back a key.
			Assert.Equal(keys - 1, Get(ResourceType.SoftCurrency2));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void AfterARaceTheFuelFullNotificationIsScheduledForWhenTheSpentKeyIsBack()
	{
		// The engine log is swapped for a StringWriter so the scheduled notification line can be
		// read back; the finally block puts the console writer back for the tests that follow.
		var log = new StringWriter();
		TextWriter console = EngineLoop.Log;
		EngineLoop.Log = log;
		try
		{
			using (GameServerHost.Start(port))
			{
				StartAtTheMainMenu(port);
				// Spent from a full tank, the key is back KeyRechargeSeconds after Play.
				DateTime played = DateTime.Now.AddSeconds(-1);
				RaceAndComeBack();
				Match scheduled = null;
				// The match is assigned inside the condition so the successful one is kept; group
				// 1 is the time the notification is scheduled for.
				Assert.True(RunGameUntil(() => (scheduled = Regex.Match(log.ToString(), "Notifications: scheduled for (.+): Your fuel is full again!")).Success, 2));
				DateTime fires = DateTime.Parse(scheduled.Groups[1].Value);
				// The key was spent between "played" (one second before the race) and now, so the
				// firing time must lie between those two moments plus KeyRechargeSeconds.
				Assert.InRange(fires, played.AddSeconds(Config.GlobalConfig.KeyRechargeSeconds), DateTime.Now.AddSeconds(Config.GlobalConfig.KeyRechargeSeconds));
				EngineLoop.Quit();
			}
		}
		finally
		{
			EngineLoop.Log = console;
		}
	}

	[Fact]
	public void WithoutFuelTheRefuelDialogOpensTheShopAndABuffedKeyComesBackInHalfTheTimeUntilTheBuffEnds()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// The test moves the server clock forward by setting the clock's Offset.
			var clock = new LaterServerTime();
			ServerTime.Instance = clock;
			// SpendKey is called until it refuses, emptying the tank.
			while (Profile.Resources.SpendKey())
			{
			}
			RunGameSeconds(0.1f);
			Assert.Contains("FuelRecharge/Time: 9m", PlayerHost.Screen());

			// With no key, Play shows the out-of-fuel prompt instead of a race; its REFUEL button
			// opens the shop and spends nothing.
			Assert.True(PlayerHost.Tap("Play"));
			Assert.True(PlayerHost.WaitFor("run out of fuel", 5));
			Assert.True(PlayerHost.Tap("REFUEL"));
			Assert.True(RunGameUntil(() => App.Instance.RootUI.Dialogs.CurrentDialog is ShopMenu, 5));
			Assert.Equal(0, Get(ResourceType.SoftCurrency2));

			// The fast-fuel buff doubles the charge rate: the countdown drops from 9 to 4 minutes
			// and the bar shows +100%.
			Profile.Buffs.AddBuff(Config.GetPlayerBuffTemplateById("buff_fast_fuel"));
			RunGameSeconds(0.1f);
			string screen = PlayerHost.Screen();
			Assert.Contains("FuelRecharge/Time: 4m", screen);
			Assert.Contains("FuelRecharge/Multiplier: +100%", screen);

			// At 290 seconds the key is not back yet; by 301 it is, so the buffed key comes back
			// at about 300 seconds.
			clock.Offset = TimeSpan.FromSeconds(290);
			RunGameSeconds(0.1f);
			Assert.Equal(0, Get(ResourceType.SoftCurrency2));
			clock.Offset = TimeSpan.FromSeconds(301);
			Assert.True(RunGameUntil(() => Get(ResourceType.SoftCurrency2) == 1, 1));

			// Past its 30 minutes the buff no longer speeds the charge, and the bar says so.
			clock.Offset = TimeSpan.FromSeconds(1801);
			RunGameSeconds(0.1f);
			Assert.DoesNotContain("FuelRecharge/Multiplier", PlayerHost.Screen());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheFuelCountdownIsTheRealWaitAcrossTheEndOfABuff()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// The clock starts 1620 seconds early, so the 1800-second buff added now has 180
			// seconds left once the Offset is back at zero.
			var clock = new LaterServerTime { Offset = TimeSpan.FromSeconds(-1620) };
			ServerTime.Instance = clock;
			// A 30-minute double-rate buff with 3 minutes left: 0.6 of a key at 2x, then 0.4 at 1x.
			Profile.Buffs.AddBuff(Config.GetPlayerBuffTemplateById("buff_fast_fuel"));
			clock.Offset = TimeSpan.Zero;
			Assert.True(Profile.Resources.SpendKey());
			int keys = Get(ResourceType.SoftCurrency2);
			RunGameSeconds(0.1f);
			// Traced: 180 s at 2x charges 0.6 of a key, the remaining 0.4 takes 240 s at 1x, so
			// the wait is 180 + 240 = 420 s, shown as 7m 0s, or 6m 5x s once a little time has
			// passed.
			Assert.Matches("FuelRecharge/Time: (6m 5.s|7m 0s)", PlayerHost.Screen());

			// 418 and 421 seconds fall either side of the 420-second wait worked out above.
			clock.Offset = TimeSpan.FromSeconds(418);
			RunGameSeconds(0.1f);
			Assert.Equal(keys, Get(ResourceType.SoftCurrency2));
			clock.Offset = TimeSpan.FromSeconds(421);
			Assert.True(RunGameUntil(() => Get(ResourceType.SoftCurrency2) == keys + 1, 1));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void ContinuePaysTheRisingCostAndRevivesThePlayerAndTheCountdownFinishesTheRace()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			int gems = Get(ResourceType.PremiumCurrency);
			GameSessionModel session = TapPlay();
			// Before the car crashes there is no offer, so ContinueRace refuses without spending
			// anything.
			Assert.Equal(GameSessionModel.ContinueRaceResult.Error_NotInContinue, session.ContinueRace(OpTypes.Real));

			Assert.True(RunGameUntil(() => session.State == GameSessionModel.GameState.Continue, 60));
			// The first continue costs 5 premium currency; the second offer below costs 10, and
			// the check on the balance shows only the first was paid.
			Assert.Equal(5, session.GetCurrentContinueCost().amount);
			Assert.Contains("ContinueCost/Amount: 5", PlayerHost.Screen());
			Assert.True(PlayerHost.Tap("Continue"));
			Assert.Equal(GameSessionModel.GameState.Playing, session.State);
			Assert.True(session.ActiveVehicle.Health.IsAlive);
			Assert.Equal(session.ActiveVehicle.Health.MaxHealth, session.ActiveVehicle.Health.Current);
			Assert.Equal(gems - 5, Get(ResourceType.PremiumCurrency));
			Assert.DoesNotContain("Continue?", PlayerHost.Screen());

			Assert.True(RunGameUntil(() => session.State == GameSessionModel.GameState.Continue, 60));
			Assert.Equal(10, session.GetCurrentContinueCost().amount);
			// Nobody taps: the offer runs out after its countdown and the race is over.
			Assert.True(RunGameUntil(() => session.State == GameSessionModel.GameState.Finished, ContinueHUD.kContinueCountdown + 1));
			Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Main Menu"), 10));
			Assert.Equal(gems - 5, Get(ResourceType.PremiumCurrency));
			// Only the bought continue counts; the offer that ran out adds nothing.
			Assert.Equal(1, Profile.Stats.Get(StatType.Continues, StatScopeType.Global));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void PlayTappedAsTheMenuComesBackGivesARaceWithNoMenuPromptOverItsContinue()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// Play is tapped as soon as the first race has come back to the menu; tapping Continue
			// must reach the race's continue offer and put it back to Playing.
			RaceAndComeBack();
			GameSessionModel session = TapPlay();
			Assert.True(RunGameUntil(() => session.State == GameSessionModel.GameState.Continue, 60));
			Assert.True(PlayerHost.Tap("Continue"));
			Assert.Equal(GameSessionModel.GameState.Playing, session.State);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void AContinueBoughtAtTheCrashDrivesOnPastWhatTheCarCrashedInto()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			GameSessionModel session = TapPlay();
			VehicleModel car = session.ActiveVehicle;
			// A road block too strong for the car stands in its lane just ahead.
			var block = new ObstacleModel { Definition = new ObstacleTemplate { health = 1000 } };
			// The model's health is set apart from the template's, so both are given 1000.
			block.Health.MaxHealth = 1000;
			block.Controller = new ObstacleController(block);
			block.Init(session);
			// Same lane position as the car, 10 ahead on the road, so the car drives straight into
			// it.
			block.Runner.Position = car.Runner.Position;
			block.Runner.Distance = car.Runner.Distance + 10;
			session.Obstacles.Add(block);

			Assert.True(RunGameUntil(() => session.State == GameSessionModel.GameState.Continue, 5));
			// The block outlives the crash, so the continue has to clear it.
			Assert.True(block.Health.IsAlive);
			float crashedAt = car.Runner.Distance;
			// The cost is added first so the continue can be bought whatever the balance.
			Profile.Resources.Add(session.GetCurrentContinueCost());
			Assert.True(PlayerHost.Tap("Continue"));

			RunGameSeconds(1);
			Assert.Equal(GameSessionModel.GameState.Playing, session.State);
			// After the continue the block is gone from the race and the car has moved more than 5
			// past where it crashed.
			Assert.DoesNotContain(block, session.Obstacles);
			Assert.True(car.Runner.Distance > crashedAt + 5);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheDistanceDrivenCountsDownToATransformationAndTheBossCarriedOverBetweenRaces()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);

			// What is left before a race is not rolled again; the race counts it down.
			Profile.Stats.Set(StatType.DistanceToTransformation, 1000);
			Profile.Stats.Set(StatType.DistanceToBoss, 2000);
			RaceAndComeBack();
			// Both counters must have fallen by exactly the distance driven, with no new roll in
			// between.
			long driven = Profile.Stats.Get(StatType.DistanceTravelled);
			Assert.True(driven > 0);
			Assert.Equal(1000 - driven, Profile.Stats.Get(StatType.DistanceToTransformation));
			Assert.Equal(2000 - driven, Profile.Stats.Get(StatType.DistanceToBoss));

			// On a quiet road (no traffic, road blocks or pickups) only the boss comes. The zone may be
			// the baked config's, which outlives the test, so it is put back as it was.
			ZoneTemplate zone = Config.ZoneDatabase[0];
			string[] traffic = zone.npcVehicles_id;
			float obstacleSpawnInterval = zone.obstacleSpawnInterval, pickupSpawnInterval = zone.pickupSpawnInterval;
			// No traffic ids and zero spawn intervals leave the boss as the only spawn.
			zone.npcVehicles_id = new string[0];
			zone.obstacleSpawnInterval = 0f;
			zone.pickupSpawnInterval = 0f;
			try
			{
				// Transformation due at 20 m and the boss at 60 m, both reached within a few
				// seconds of driving.
				Profile.Stats.Set(StatType.DistanceToTransformation, 20);
				Profile.Stats.Set(StatType.DistanceToBoss, 60);
				GameSessionModel session = TapPlay();
				VehicleModel car = session.ActiveVehicle;
				Assert.True(RunGameUntil(() => session.ActiveVehicle.IsTransformation, 5));
				VehicleModel transformation = session.ActiveVehicle;
				Assert.Equal("transform_monster", transformation.Definition.Template);
				Assert.InRange(transformation.Runner.Distance, 20f, 21f);
				// While transformed, the car is taken out of the race's vehicles and the
				// transformation drives.
				Assert.DoesNotContain(car, session.Vehicles);
				// The Transformation scope counts 1 while it runs and is back at 0 once the car
				// takes over.
				Assert.Equal(1, Profile.Stats.Get(StatType.Transformations, StatScopeType.Transformation));

				Assert.True(RunGameUntil(() => session.Vehicles.Exists(v => v.Definition.Template == "npc_boss"), 5));
				Assert.True(RunGameUntil(() => Profile.Stats.Get(StatType.BossesKilled) == 1, 12));

				// The car takes over again after the transformation's 15 seconds, where it got to.
				Assert.True(RunGameUntil(() => session.ActiveVehicle == car, 15));
				Assert.True(transformation.Duration <= 0f);
				// The car comes back at the distance the transformation reached.
				Assert.Equal(transformation.Runner.Distance, car.Runner.Distance);
				Assert.Equal(0, Profile.Stats.Get(StatType.Transformations, StatScopeType.Transformation));
			}
			finally
			{
				zone.npcVehicles_id = traffic;
				zone.obstacleSpawnInterval = obstacleSpawnInterval;
				zone.pickupSpawnInterval = pickupSpawnInterval;
			}
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheCarCatchesUpWithTheBossInTheTrafficAndItsKillCountsInBossesKilled()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// The boss comes 45 m in, ahead among the zone's traffic, and the starter car catches up
			// with it. Once the start's calls are answered the race's spawns are the same each run.
			Profile.Stats.Set(StatType.DistanceToBoss, 45);
			// Waits on the start's config loaders before the seeded tap, so their replies arriving
			// mid-race do not shift the spawns.
			Assert.True(RunUntil(() => App.Instance.PendingConfigLoaders.Count == 2, 10));
			GameSessionModel session = TapPlay();
			Assert.True(RunGameUntil(() => session.Vehicles.Exists(v => v.Definition.Template == "npc_boss"), 10));
			Assert.True(RunGameUntil(() => Profile.Stats.Get(StatType.BossesKilled) == 1, 20));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void ExperienceLevelsThePlayerUpWithTheLevelsRewardsAndIsNotScaledByLevelWhenAddedForTheUI()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			Assert.Equal(1, Profile.Resources.Level);
			int coins = Get(ResourceType.SoftCurrency1);
			// One key is spent so that the refill to the cap on levelling up can be seen.
			Profile.Resources.SpendKey();

			Profile.Resources.Add(new[] { new Resource { type = ResourceType.Xp, amount = 100 } }, true);
			Assert.Equal(2, Profile.Resources.Level);
			Assert.Equal(100, Get(ResourceType.Xp));
			// Reaching level 2 pays the level's 200 coins and refills the keys to their cap.
			Assert.Equal(coins + 200, Get(ResourceType.SoftCurrency1));
			Assert.Equal(Profile.Resources.GetCap(ResourceType.SoftCurrency2), Get(ResourceType.SoftCurrency2));

			// At level 2 the level's XP scale (1.1) is for rewards, not for an amount given as is.
			Profile.Resources.Add(new[] { new Resource { type = ResourceType.Xp, amount = 100 } }, true);
			// 100 + 100 = 200; with the 1.1 scale it would be 210.
			Assert.Equal(200, Get(ResourceType.Xp));
			Assert.Equal(2, Profile.Resources.Level);
			EngineLoop.Quit();
		}
	}

	/// <summary>A vehicle on the road at (x, distance), built as the race builds them.</summary>
	private static VehicleModel Vehicle(GameSessionModel session, string template, Teams team, float x, float distance)
	{
		// Builds the vehicle the way the race does; its runner coordinates are set after Init.
		var vehicle = new VehicleModel();
		vehicle.Definition = new com.torvinex.pangolin.model.VehicleProfileTO { Template = template };
		vehicle.Team = team;
		vehicle.Health.MaxHealth = 10;
		vehicle.Init(session, team == Teams.Player, false);
		vehicle.Runner.Position = x;
		vehicle.Runner.Distance = distance;
		session.Vehicles.Add(vehicle);
		return vehicle;
	}

	private static ProjectileModel Shot(GameSessionModel session, VehicleModel from, TargetType targetType, IInputController input)
	{
		WeaponTemplate weapon = Config.GetWeaponDatabaseById("gun_mg_1");
		var projectile = new ProjectileModel { Definition = weapon.projectile };
		projectile.Init(from.Weapons, weapon, from.Buffs, 0.5f, targetType);
		projectile.Runner.Position = from.Runner.Position;
		projectile.Runner.Distance = from.Runner.Distance;
		// Player shots fly up the road and other teams' shots fly down it.
		projectile.Direction = new Vector2(0f, from.Team == Teams.Player ? 1f : -1f);
		var controller = new ProjectileController(input);
		projectile.Controller = controller;
		controller.Init(session, projectile);
		session.Projectiles.Add(projectile);
		return projectile;
	}

	private static void Fly(GameSessionModel session, float seconds)
	{
		// Steps the engine one frame at a time and ticks each projectile's controller by hand;
		// ToArray copies the list first because a tick can remove a projectile, which would break
		// a foreach over the live list.
		for (float t = 0; t < seconds; t += EngineLoop.FrameSeconds)
		{
			EngineLoop.Step();
			foreach (ProjectileModel projectile in session.Projectiles.ToArray())
			{
				((ITickable)projectile.Controller).Tick(Time.deltaTime);
			}
		}
	}

	[Fact]
	public void ProjectilesSteerByTheirTargetTypeAtVehiclesOfTheOtherTeamAndExpire()
	{
		// A bare session with no server: only the models and controllers are under test.
		var session = new GameSessionModel();
		VehicleModel player = Vehicle(session, "car_starter", Teams.Player, 0f, 0f);
		VehicleModel near = Vehicle(session, "npc_sedan", Teams.Enemy, 3f, 10f);
		VehicleModel far = Vehicle(session, "npc_sedan", Teams.Enemy, -3f, 30f);
		// The input's runner sits at x = 5, so the Input shot steers right, to positive x.
		var input = new PlayerInputController(new RoadRunner { Position = 5f });

		ProjectileModel fixedShot = Shot(session, player, TargetType.Fixed, input);
		ProjectileModel inputShot = Shot(session, player, TargetType.Input, input);
		ProjectileModel nearestShot = Shot(session, player, TargetType.HomingNearest, input);
		ProjectileModel furthestShot = Shot(session, player, TargetType.HomingFurthest, input);
		ProjectileModel enemyShot = Shot(session, near, TargetType.HomingNearest, input);
		Fly(session, 0.2f);

		// The Fixed shot keeps x = 0 and only moves on; the nearest enemy (x 3, 10 ahead) pulls
		// its homing shot right and the furthest (x -3, 30 ahead) pulls its shot left.
		Assert.Equal(0f, fixedShot.Runner.Position);
		Assert.True(fixedShot.Runner.Distance > 0f);
		Assert.True(inputShot.Runner.Position > 0f);
		Assert.Same(near, ((ProjectileController)nearestShot.Controller).TargetModel);
		Assert.True(nearestShot.Runner.Position > 0f);
		Assert.Same(far, ((ProjectileController)furthestShot.Controller).TargetModel);
		Assert.True(furthestShot.Runner.Position < 0f);
		// The enemy's homing shot picks the player, the only vehicle on the other team.
		Assert.Same(player, ((ProjectileController)enemyShot.Controller).TargetModel);

		// A hit on its own team does nothing; on the other team it deals the weapon's and the
		// projectile's damage (5 + 1) and spends the shot.
		((ProjectileController)fixedShot.Controller).CollisionEventFromView(player, Vector3.zero);
		Assert.Equal(10f, player.Health.Current);
		((ProjectileController)fixedShot.Controller).CollisionEventFromView(near, Vector3.zero);
		// 10 - (5 + 1) = 4, and the shot is spent.
		Assert.Equal(4f, near.Health.Current);
		Assert.DoesNotContain(fixedShot, session.Projectiles);

		Fly(session, 2.5f);
		// After 2.5 more seconds every remaining shot has expired or been spent.
		Assert.Empty(session.Projectiles);
	}

	[Fact]
	public void ACrashCostsEachSideTheOthersHealthAndPassingCountsADodge()
	{
		using (GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			// The session carries the profile so collisions and dodges are counted in its stats.
			var session = new GameSessionModel { Profile = Profile };
			VehicleModel player = Vehicle(session, "car_starter", Teams.Player, 0f, 0f);
			player.Controller = new VehicleController(player, Profile);
			VehicleModel npc = Vehicle(session, "npc_sedan", Teams.Enemy, 0f, 1f);
			var obstacle = new ObstacleModel { Definition = new ObstacleTemplate { health = 3 } };
			obstacle.Health.MaxHealth = 3;
			obstacle.Controller = new ObstacleController(obstacle);
			obstacle.Init(session);

			// The NPC is left with 6 health; the crash takes 6 from the player (10 - 6 = 4) and
			// the player's 10 from the NPC, which dies.
			npc.Health.Damage(4f);
			player.OnCollision(npc);
			Assert.False(npc.Health.IsAlive);
			Assert.Equal(4f, player.Health.Current);
			Assert.Equal(1, Profile.Stats.Get(StatType.VehiclesCollided, StatScopeType.Global));

			// Dodging the road block counts RoadBlocksDodged and passing the NPC counts
			// VehiclesDodged, one each.
			obstacle.OnDodge(player, Vector3.zero);
			player.OnDodge(npc, Vector3.zero);
			Assert.Equal(1, Profile.Stats.Get(StatType.RoadBlocksDodged, StatScopeType.Global));
			Assert.Equal(1, Profile.Stats.Get(StatType.VehiclesDodged, StatScopeType.Global));

			// The obstacle's 3 health leaves the player at 4 - 3 = 1, and the player's 4 destroys
			// the obstacle.
			player.OnCollision(obstacle);
			Assert.False(obstacle.Health.IsAlive);
			Assert.Equal(1f, player.Health.Current);
			EngineLoop.Quit();
		}
	}
}
