using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.cms.logic;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

/// <summary>
/// Builds a race and drives it to its end. App creates it on a blank scene, waits for CreateGame
/// behind the transition, then starts RunGame without waiting for it.
/// The road has LaneCount lanes LaneWidth apart, centred on x = 0; the player keeps to its lane and
/// drives up the road (Distance). Traffic, obstacles and pickups appear SpawnAhead in front of it
/// in a random lane and leave the road DespawnBehind it. Two things touch when they are in the
/// same lane and less than HitLength apart along the road.
/// </summary>
public class GameRunner : MonoBehaviour
{
	public const int LaneCount = 4;
	public const float LaneWidth = 2f;
	public const int PlayerLane = 1;
	public const float SpawnAhead = 40f;
	public const float DespawnBehind = 10f;
	public const float HitLength = 1.5f;

	public const string DebugHUDPrefab = "UIPrefabs/HUD/DebugHUD";
	public const string ContinueHUDPrefab = "UIPrefabs/HUD/ContinueHUD";

	/// <summary>
	/// A weapon mounted on a vehicle, drone or obstacle, firing while its owner lives.
	/// </summary>
	private class Gun
	{
		public WeaponSystem Weapons;
		public WeaponTemplate Weapon;
		public Buffable Buffs;
		public Health Health;
		public float Cooldown;
	}

	private readonly List<Gun> guns = new List<Gun>();
	private readonly HashSet<object> dodged = new HashSet<object>();
	private readonly List<BaseHUD> huds = new List<BaseHUD>();

	private PlayerProfile profile;
	private GameSessionModel session;
	private VehicleModel player;
	/// <summary>
	/// The player's own vehicle and its guns, off the road while a transformation drives.
	/// </summary>
	private VehicleModel car;
	private List<Gun> carGuns;
	/// <summary>
	/// The metres already counted off DistanceToTransformation and DistanceToBoss.
	/// </summary>
	private long counted;
	private IInputController input;
	private float roadLength;
	private float nextVehicleSpawn;
	private float nextObstacleSpawn;
	private float nextPickupSpawn;

	/// <summary>
	/// The distance the player has driven.
	/// </summary>
	private long Score
	{
		get { return (long)player.Runner.Distance; }
	}

	public IEnumerator CreateGame(PlayerProfile profile, IPangolinCoroutineRunner coroutineRunner, App.RaceSettingOverrides raceSettingOverrides)
	{
		this.profile = profile;
		ZoneTemplate zone = raceSettingOverrides != null && raceSettingOverrides.ZoneTemplate != null
			? raceSettingOverrides.ZoneTemplate
			: GameConfigHandler.Instance.Data.ZoneDatabase[0];

		session = new GameSessionModel();
		session.Profile = profile;
		session.Zone = zone;
		session.ActiveZoneFauna = zone.fauna;
		session.RivalTracking = CreateRivalTracker();

		// The menu makes way for the race; GotoMenuTask opens a new one afterwards.
		RootUI root = App.Instance.RootUI;
		BaseDialog dialog = root.Dialogs.CurrentDialog;
		while (dialog != null)
		{
			dialog.Close();
			// A dialog that animates out stays on top until it has closed.
			while (root.Dialogs.CurrentDialog == dialog)
			{
				yield return null;
			}
			dialog = root.Dialogs.CurrentDialog;
		}

		player = AddPlayerVehicle(profile.Garage.Vehicles[0], false);
		input = new PlayerInputController(player.Runner);
		session.OnStateChanged.AddListener(ClearCrash);

		int slot = 0;
		foreach (DroneProfileTO droneProfile in profile.Garage.Drones)
		{
			if (slot >= player.Drones.Length)
			{
				break;
			}

			DroneModel drone = new DroneModel();
			drone.Definition = droneProfile;
			if (drone.Init(session, player, slot) < 0)
			{
				continue;
			}
			slot++;

			for (int j = 0; j < drone.Template.weaponHardpoints.Length; j++)
			{
				AddGun(drone.Weapons, drone.Weapons.GetWeapon(j, drone.GetUpgradeLevel(drone.Template.weaponHardpoints[j].upgradeRef)), player.Buffs, player.Health);
			}
		}

		foreach (RoadChunkTemplate chunkTemplate in zone.roadChunks)
		{
			RoadChunkModel chunk = new RoadChunkModel();
			chunk.Template = chunkTemplate;
			chunk.Zone = zone;
			chunk.Init(session);
			chunk.Runner.Distance = roadLength;
			roadLength += chunkTemplate.length;
			session.RoadChunks.Add(chunk);
		}

		huds.Add(AddHUD(DebugHUDPrefab));
		huds.Add(AddHUD(ContinueHUDPrefab));

		nextVehicleSpawn = Random.Range(zone.fauna.MinVehicleSpawnInterval, zone.fauna.MaxVehicleSpawnInterval);
		nextObstacleSpawn = zone.obstacleSpawnInterval;
		nextPickupSpawn = zone.pickupSpawnInterval;

		yield return null;
	}

	public IEnumerator RunGame()
	{
		session.StartTime = Time.time;
		session.State = GameSessionModel.GameState.Playing;
		profile.EventBus.Fire(new App.GameStartedEvent { gameSessionModel = session });

		while (session.State != GameSessionModel.GameState.Finished)
		{
			if (session.State == GameSessionModel.GameState.Playing)
			{
				Tick(Time.deltaTime);
			}
			yield return null;
		}

		if (player.IsTransformation)
		{
			EndTransformation();
		}
		profile.Stats.Add(StatType.GamesPlayed, 1);
		profile.Stats.Add(StatType.DistanceTravelled, Score);
		profile.Stats.Add(StatType.TotalScore, Score);
		profile.UpdateScoreStats(Score);

		foreach (BaseHUD hud in huds)
		{
			if (hud != null)
			{
				hud.Close();
			}
		}

		profile.EventBus.Fire(new App.GameEndedEvent { gameSessionModel = session });
	}

	/// <summary>
	/// One frame of the race: spawning, movement, shooting, hits and dodges, then the dead and the
	/// passed leave the road. The player's death offers the continue.
	/// </summary>
	private void Tick(float deltaTime)
	{
		ZoneTemplate zone = session.Zone;
		session.EnemyPowerMultiplier = 1f + player.Runner.Distance * zone.enemyPowerPerDistance;

		Spawn(deltaTime);

		foreach (VehicleModel vehicle in session.Vehicles)
		{
			vehicle.Buffs.Tick(deltaTime);
			vehicle.Runner.Distance += vehicle.FinalMoveSpeed * deltaTime;
		}
		CountDown();

		foreach (RoadChunkModel chunk in session.RoadChunks)
		{
			if (chunk.Runner.Distance + chunk.Template.length < player.Runner.Distance - DespawnBehind)
			{
				chunk.Runner.Distance += roadLength;
			}
		}

		foreach (Gun gun in guns)
		{
			if (!gun.Health.IsAlive)
			{
				continue;
			}

			gun.Cooldown -= deltaTime;
			if (gun.Cooldown <= 0f)
			{
				gun.Cooldown += 1f / gun.Weapon.rateOfFire;
				Fire(gun);
			}
		}

		foreach (ProjectileModel projectile in session.Projectiles.ToArray())
		{
			((ITickable)projectile.Controller).Tick(deltaTime);
		}

		Collide();
		RemoveDeadAndPassed();

		session.RivalTracking.SetPlayerScore(Score);

		if (player.IsTransformation)
		{
			player.Duration -= deltaTime;
			if (player.Duration <= 0f)
			{
				EndTransformation();
			}
		}

		if (!player.Health.IsAlive)
		{
			profile.Stats.Add(StatType.TimesDied, 1);
			session.State = GameSessionModel.GameState.Continue;
		}
	}

	private static float LaneX(int lane)
	{
		return (lane - (LaneCount - 1) * 0.5f) * LaneWidth;
	}

	private static bool Touches(RoadRunner a, RoadRunner b)
	{
		return System.Math.Abs(a.Position - b.Position) < LaneWidth * 0.5f && System.Math.Abs(a.Distance - b.Distance) < HitLength;
	}

	private static Vector3 Point(RoadRunner runner)
	{
		return new Vector3(runner.Position, runner.Distance, 0f);
	}

	private RivalTracker CreateRivalTracker()
	{
		// The room as the race starts: the cache or the bots when no Sync brought one, and the
		// player's row rebuilt from the live profile (its name too).
		App.Instance.Network.RefreshLeaderboardData();
		List<LeagueRoomEntryModel> entries = App.Instance.Network.LeagueRoom.Entries ?? new List<LeagueRoomEntryModel>();
		string clide = profile.GetServerOrLocalClide();
		LeagueRoomEntryModel playerEntry = entries.FirstOrDefault(e => e.Clide == clide) ?? new LeagueRoomEntryModel(new LeagueRoomEntryTO
		{
			Clide = clide,
			Score = profile.Stats.Get(StatType.HighScore, StatScopeType.Global),
			PlayerInfo = new LeagueRoomPlayerInfoTO { Name = profile.Name, ProfileImage = profile.ProfileImage, Level = profile.Resources.Level }
		});
		return new RivalTracker(entries, playerEntry);
	}

	/// <summary>
	/// The player's vehicle, or a transformation of it, in the player's lane with its guns.
	/// </summary>
	private VehicleModel AddPlayerVehicle(VehicleProfileTO definition, bool isTransformation)
	{
		VehicleModel vehicle = new VehicleModel();
		vehicle.Definition = definition;
		vehicle.Controller = new VehicleController(vehicle, profile);
		vehicle.Team = Teams.Player;
		vehicle.Health.MaxHealth = vehicle.Template.health;
		vehicle.Init(session, true, isTransformation);
		vehicle.Runner.Position = LaneX(PlayerLane);
		session.ActiveVehicle = vehicle;
		session.Vehicles.Add(vehicle);

		if (vehicle.Template.weaponSystem != null)
		{
			WeaponHardpointItem[] hardpoints = vehicle.Template.weaponSystem.weaponHardpoints;
			for (int i = 0; i < hardpoints.Length; i++)
			{
				AddGun(vehicle.Weapons, vehicle.Weapons.GetWeapon(i, vehicle.GetUpgradeLevel(hardpoints[i].upgradeRef)), vehicle.Buffs, vehicle.Health);
			}
		}
		return vehicle;
	}

	/// <summary>
	/// The metres driven count down the distances to the next transformation and the next boss
	/// (App.GameStarted sets a new one when the last is used up, so what is left carries over to
	/// the next race). Each happens as its distance reaches zero.
	/// </summary>
	private void CountDown()
	{
		long metres = Score - counted;
		if (metres <= 0)
		{
			return;
		}
		counted = Score;

		if (ReachesZero(StatType.DistanceToTransformation, metres))
		{
			StartTransformation();
		}
		if (ReachesZero(StatType.DistanceToBoss, metres))
		{
			Logger.InfoCh("race", "The boss", session.Zone.boss_id, "appears at", Score);
			SpawnVehicle(session.Zone.boss, player.Runner.Distance + SpawnAhead, PlayerLane);
		}
	}

	/// <summary>
	/// Counts the stat down by the metres; true when that takes it to zero.
	/// </summary>
	private bool ReachesZero(StatType stat, long metres)
	{
		long left = profile.Stats.Get(stat, StatScopeType.Global);
		profile.Stats.Add(stat, -metres);
		return left > 0 && left <= metres;
	}

	/// <summary>
	/// The player's vehicle turns into one of the transformations the player has unlocked, where
	/// the car is, until the transformation's Duration runs out or the race ends; the
	/// Transformation stat scope is active while it lasts. With none unlocked nothing happens.
	/// </summary>
	private void StartTransformation()
	{
		List<VehicleProfileTO> unlocked = profile.Garage.Vehicles.FindAll(v => ArrayUtils.Contains(GameConfigHandler.Instance.Data.TransformationVehicleDatabase, GameConfigHandler.Instance.GetVehicleById(v.Template)));
		if (unlocked.Count == 0)
		{
			return;
		}

		car = player;
		carGuns = guns.FindAll(g => g.Health == car.Health);
		guns.RemoveAll(g => g.Health == car.Health);
		session.Vehicles.Remove(car);
		player = AddPlayerVehicle(unlocked[Random.Range(0, unlocked.Count)], true);
		player.Runner.Distance = car.Runner.Distance;
		profile.Stats.AddScope(StatScopeType.Transformation);
		profile.Stats.Add(StatType.Transformations, 1);
		Logger.InfoCh("race", "Transformed into", player.Definition.Template, "at", Score, "for", player.Duration, "s");
	}

	/// <summary>
	/// The car takes over again where the transformation is.
	/// </summary>
	private void EndTransformation()
	{
		Logger.InfoCh("race", "The transformation ends at", Score);
		profile.Stats.RemoveScope(StatScopeType.Transformation);
		guns.RemoveAll(g => g.Health == player.Health);
		guns.AddRange(carGuns);
		session.Vehicles.Remove(player);
		player.CleanUp();
		car.Runner.Distance = player.Runner.Distance;
		session.Vehicles.Add(car);
		session.ActiveVehicle = car;
		player = car;
	}

	/// <summary>
	/// A continue puts the car back into the race: what it crashed into leaves the road.
	/// </summary>
	private void ClearCrash(GameSessionModel.GameState state)
	{
		if (state != GameSessionModel.GameState.Playing)
		{
			return;
		}

		foreach (VehicleModel vehicle in session.Vehicles.FindAll(v => v != player && Touches(player.Runner, v.Runner)))
		{
			RemoveVehicle(vehicle);
		}
		foreach (ObstacleModel obstacle in session.Obstacles.FindAll(o => Touches(player.Runner, o.Runner)))
		{
			RemoveObstacle(obstacle);
		}
	}

	private BaseHUD AddHUD(string prefab)
	{
		RootUI root = App.Instance.RootUI;
		BaseHUD hud = root.AddPrefabToLayer(Resources.Load<BaseHUD>(prefab), root.DialogLayer);
		hud.Init(session);
		return hud;
	}

	private void AddGun(WeaponSystem weapons, WeaponTemplate weapon, Buffable buffs, Health health)
	{
		if (weapon != null && weapon.projectile != null && weapon.rateOfFire > 0f)
		{
			guns.Add(new Gun { Weapons = weapons, Weapon = weapon, Buffs = buffs, Health = health, Cooldown = 1f / weapon.rateOfFire });
		}
	}

	private void Fire(Gun gun)
	{
		for (int shot = 0; shot < gun.Weapon.numShots; shot++)
		{
			ProjectileModel projectile = new ProjectileModel();
			projectile.Definition = gun.Weapon.projectile;
			projectile.Init(gun.Weapons, gun.Weapon, gun.Buffs, Random.Range(-1f, 1f), gun.Weapon.targetType);
			projectile.Runner.Position = gun.Weapons.Runner.Position;
			projectile.Runner.Distance = gun.Weapons.Runner.Distance;
			projectile.Direction = new Vector2(0f, projectile.Team == Teams.Player ? 1f : -1f);

			ProjectileController controller = new ProjectileController(input);
			projectile.Controller = controller;
			controller.Init(session, projectile);
			session.Projectiles.Add(projectile);

			if (projectile.Team == Teams.Player)
			{
				profile.Stats.Add(StatType.ShotsFired, 1);
			}
		}
	}

	private void Spawn(float deltaTime)
	{
		ZoneTemplate zone = session.Zone;
		float ahead = player.Runner.Distance + SpawnAhead;

		nextVehicleSpawn -= deltaTime;
		if (nextVehicleSpawn <= 0f && zone.npcVehicles_id.Length > 0)
		{
			nextVehicleSpawn += Random.Range(zone.fauna.MinVehicleSpawnInterval, zone.fauna.MaxVehicleSpawnInterval);
			SpawnVehicle(zone.npcVehicles[Random.Range(0, zone.npcVehicles_id.Length)], ahead, Random.Range(0, LaneCount));
		}

		nextObstacleSpawn -= deltaTime;
		if (zone.obstacleSpawnInterval > 0f && nextObstacleSpawn <= 0f && zone.obstacles.Length > 0)
		{
			nextObstacleSpawn += zone.obstacleSpawnInterval;
			SpawnObstacle(zone.obstacles[Random.Range(0, zone.obstacles.Length)], ahead);
		}

		nextPickupSpawn -= deltaTime;
		if (zone.pickupSpawnInterval > 0f && nextPickupSpawn <= 0f && zone.pickups.Length > 0)
		{
			nextPickupSpawn += zone.pickupSpawnInterval;
			PickupModel pickup = new PickupModel();
			pickup.Definition = zone.pickups[Random.Range(0, zone.pickups.Length)];
			pickup.Controller = new PickupController(pickup, session);
			pickup.Init();
			pickup.Runner.Position = LaneX(Random.Range(0, LaneCount));
			pickup.Runner.Distance = ahead;
			session.Pickups.Add(pickup);
		}
	}

	/// <summary>
	/// NPCs have every weapon of their template at its first level, and health scaled like the
	/// enemies DebugHUD weighs: by the player's power and the enemy power multiplier.
	/// </summary>
	private void SpawnVehicle(VehicleTemplate template, float distance, int lane)
	{
		WeaponHardpointItem[] hardpoints = template.weaponSystem != null ? template.weaponSystem.weaponHardpoints : new WeaponHardpointItem[0];

		VehicleModel vehicle = new VehicleModel();
		vehicle.Definition = new VehicleProfileTO
		{
			Template = template.id,
			Upgrades = hardpoints.Select(h => new UpgradeItem { upgradeType = h.upgradeRef, level = 0 }).ToArray()
		};
		vehicle.Controller = new VehicleController(vehicle, profile);
		vehicle.Team = Teams.Enemy;
		vehicle.HomeZoneTemplate = session.Zone;
		vehicle.Health.MaxHealth = template.health * player.Power * session.EnemyPowerMultiplier;
		vehicle.Init(session, false, false);
		vehicle.SpawnedLane = lane;
		vehicle.Runner.Position = LaneX(vehicle.SpawnedLane);
		vehicle.Runner.Distance = distance;
		session.Vehicles.Add(vehicle);

		for (int i = 0; i < hardpoints.Length; i++)
		{
			AddGun(vehicle.Weapons, vehicle.Weapons.GetWeapon(i, 0), vehicle.Buffs, vehicle.Health);
		}
	}

	private void SpawnObstacle(ObstacleTemplate template, float distance)
	{
		ObstacleModel obstacle = new ObstacleModel();
		obstacle.Definition = template;
		obstacle.Controller = new ObstacleController(obstacle);
		obstacle.Health.MaxHealth = template.health * player.Power * session.EnemyPowerMultiplier;
		obstacle.Init(session);
		obstacle.Runner.Position = LaneX(Random.Range(0, LaneCount));
		obstacle.Runner.Distance = distance;
		session.Obstacles.Add(obstacle);

		for (int i = 0; i < template.weaponHardpoints.Length; i++)
		{
			AddGun(obstacle.Weapons, obstacle.Weapons.GetWeapon(i, 0), obstacle.Buffs, obstacle.Health);
		}
	}

	private void Collide()
	{
		foreach (ProjectileModel projectile in session.Projectiles.ToArray())
		{
			if (!session.Projectiles.Contains(projectile))
			{
				continue;
			}

			VehicleModel vehicle = session.Vehicles.Find(v => v.Team != projectile.Team && v.Health.IsAlive && Touches(projectile.Runner, v.Runner));
			if (vehicle != null)
			{
				CountHit(projectile);
				((ProjectileController)projectile.Controller).CollisionEventFromView(vehicle, Point(projectile.Runner));
				continue;
			}

			ObstacleModel obstacle = session.Obstacles.Find(o => o.Team != projectile.Team && o.Health.IsAlive && Touches(projectile.Runner, o.Runner));
			if (obstacle != null)
			{
				CountHit(projectile);
				obstacle.OnCollision(projectile);
				projectile.OnCollision(obstacle);
			}
		}

		foreach (VehicleModel vehicle in session.Vehicles.ToArray())
		{
			if (vehicle == player || !vehicle.Health.IsAlive)
			{
				continue;
			}

			if (Touches(player.Runner, vehicle.Runner))
			{
				player.OnCollision(vehicle);
			}
			else if (vehicle.Runner.Distance < player.Runner.Distance - HitLength && dodged.Add(vehicle))
			{
				player.OnDodge(vehicle, Point(vehicle.Runner));
			}
		}

		foreach (ObstacleModel obstacle in session.Obstacles.ToArray())
		{
			if (!obstacle.Health.IsAlive)
			{
				continue;
			}

			if (Touches(player.Runner, obstacle.Runner))
			{
				player.OnCollision(obstacle);
			}
			else if (obstacle.Runner.Distance < player.Runner.Distance - HitLength && dodged.Add(obstacle))
			{
				obstacle.OnDodge(player, Point(obstacle.Runner));
			}
		}

		foreach (PickupModel pickup in session.Pickups.ToArray())
		{
			if (Touches(player.Runner, pickup.Runner))
			{
				pickup.OnCollision(player);
			}
		}
	}

	private void CountHit(ProjectileModel projectile)
	{
		if (projectile.Team == Teams.Player)
		{
			profile.Stats.Add(StatType.ShotsHit, 1);
		}
	}

	/// <summary>
	/// A destroyed enemy vehicle earns the zone's kill reward.
	/// </summary>
	private void RemoveDeadAndPassed()
	{
		float behind = player.Runner.Distance - DespawnBehind;

		foreach (VehicleModel vehicle in session.Vehicles.ToArray())
		{
			if (vehicle == player || (vehicle.Health.IsAlive && vehicle.Runner.Distance >= behind))
			{
				continue;
			}

			if (!vehicle.Health.IsAlive)
			{
				profile.Stats.Add(StatType.VehiclesDestroyed, 1);
				session.SessionResources.Add(session.Zone.killReward);
				vehicle.OnDestroyed.Fire(vehicle);
				if (vehicle.Definition.Template == session.Zone.boss_id)
				{
					profile.Stats.Add(StatType.BossesKilled, 1);
					Logger.InfoCh("race", "The boss is killed at", Score);
				}
			}
			RemoveVehicle(vehicle);
		}

		foreach (ObstacleModel obstacle in session.Obstacles.ToArray())
		{
			if (obstacle.Health.IsAlive && obstacle.Runner.Distance >= behind)
			{
				continue;
			}

			if (!obstacle.Health.IsAlive)
			{
				profile.Stats.Add(StatType.ObstaclesDestroyed, 1);
			}
			RemoveObstacle(obstacle);
		}

		foreach (PickupModel pickup in session.Pickups.FindAll(p => p.Runner.Distance < behind))
		{
			pickup.CleanUp();
			session.Pickups.Remove(pickup);
		}
	}

	private void RemoveVehicle(VehicleModel vehicle)
	{
		guns.RemoveAll(g => g.Weapons == vehicle.Weapons);
		dodged.Remove(vehicle);
		vehicle.CleanUp();
		session.Vehicles.Remove(vehicle);
	}

	private void RemoveObstacle(ObstacleModel obstacle)
	{
		guns.RemoveAll(g => g.Weapons == obstacle.Weapons);
		dodged.Remove(obstacle);
		obstacle.CleanUp();
		session.Obstacles.Remove(obstacle);
	}
}
