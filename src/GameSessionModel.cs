using System;
using System.Collections.Generic;
using com.torvinex.pangolin.cms.logic;
using com.torvinex.pangolin.config;
using UnityEngine;

/// <summary>
/// The state of one race: what is on the road, what the player has collected and where the race
/// stands. The HUDs follow State through OnStateChanged.
/// </summary>
public class GameSessionModel
{
	public enum GameState
	{
		/// <summary>
		/// The race is being built; nothing has been shown yet.
		/// </summary>
		Starting,
		Playing,
		/// <summary>
		/// The player's vehicle is down and the continue offer is showing.
		/// </summary>
		Continue,
		Finished
	}

	public enum ContinueRaceResult
	{
		Success,
		Error_NotInContinue,
		Error_CannotAfford
	}

	public readonly Command<GameState> OnStateChanged = new Command<GameState>();
	public readonly ResourcesCollection SessionResources = new ResourcesCollection();
	public readonly List<VehicleModel> Vehicles = new List<VehicleModel>();
	public readonly List<ProjectileModel> Projectiles = new List<ProjectileModel>();
	public readonly List<ObstacleModel> Obstacles = new List<ObstacleModel>();
	public readonly List<PickupModel> Pickups = new List<PickupModel>();
	public readonly List<RoadChunkModel> RoadChunks = new List<RoadChunkModel>();

	private GameState _state = GameState.Starting;

	/// <summary>
	/// OnStateChanged fires only on an actual change.
	/// </summary>
	public GameState State
	{
		get { return _state; }
		set
		{
			if (_state != value)
			{
				_state = value;
				OnStateChanged.Fire(value);
			}
		}
	}

	/// <summary>
	/// The player racing; continues are paid from its resources.
	/// </summary>
	public PlayerProfile Profile { get; set; }
	public ZoneTemplate Zone { get; set; }
	public RivalTracker RivalTracking { get; set; }
	public VehicleModel ActiveVehicle { get; set; }
	public ZoneFaunaTemplate ActiveZoneFauna { get; set; }
	public float EnemyPowerMultiplier { get; set; } = 1f;

	/// <summary>
	/// Time.time when the race started.
	/// </summary>
	public float StartTime { get; set; }

	/// <summary>
	/// Continues bought in this race.
	/// </summary>
	public int ContinuesUsed { get; private set; }

	/// <summary>
	/// BalanceConstants.ContinueCosts by the number of continues already bought; past the end,
	/// the last cost.
	/// </summary>
	public Resource GetCurrentContinueCost()
	{
		Resource[] costs = GameConfigHandler.Instance.BalanceConstants.ContinueCosts;
		return costs[Mathf.Min(ContinuesUsed, costs.Length - 1)];
	}

	/// <summary>
	/// Pays the continue cost, brings the player's vehicle back to full health, clears the enemy
	/// shots from the road and plays on (GameRunner then takes what the car crashed into off the
	/// road). A DryRun only checks.
	/// </summary>
	public ContinueRaceResult ContinueRace(OpTypes opType)
	{
		if (State != GameState.Continue)
		{
			return ContinueRaceResult.Error_NotInContinue;
		}

		Resource cost = GetCurrentContinueCost();
		if (!Profile.Resources.CanAfford(cost))
		{
			return ContinueRaceResult.Error_CannotAfford;
		}

		if (opType == OpTypes.Real)
		{
			Profile.Resources.Spend(cost);
			Profile.Stats.Add(StatType.Continues, 1);
			ContinuesUsed++;

			foreach (ProjectileModel projectile in Projectiles.FindAll(p => p.Team != ActiveVehicle.Team))
			{
				DestroyProjectileModel(projectile);
			}
			ActiveVehicle.Health.Init(ActiveVehicle.Buffs);
			State = GameState.Playing;
		}
		return ContinueRaceResult.Success;
	}

	/// <summary>
	/// Takes the projectile off the road. A projectile that is already gone is left alone, so a
	/// hit and a timeout in the same frame destroy it once.
	/// </summary>
	public void DestroyProjectileModel(ProjectileModel projectile)
	{
		if (!Projectiles.Remove(projectile))
		{
			return;
		}

		IController controller = projectile.Controller as IController;
		if (controller != null)
		{
			controller.CleanUp();
		}
		projectile.CleanUp();
	}

	/// <summary>
	/// The vehicle takes the weapon's base damage plus the projectile's, and the projectile is
	/// spent. A projectile that is already gone does no damage.
	/// </summary>
	public void CollisionBulletHitsVehicle(ProjectileModel projectile, VehicleModel vehicle, Vector3 point)
	{
		if (!Projectiles.Contains(projectile))
		{
			return;
		}

		float damage = projectile.Definition.damage;
		if (projectile.Weapon != null)
		{
			damage += projectile.Weapon.baseDamage;
		}
		vehicle.Health.Damage(damage);

		DestroyProjectileModel(projectile);
	}

	/// <summary>
	/// Picks one item at random, each with a chance proportional to its weight. Items weighing 0
	/// or less are never picked; returns default (null) when nothing has weight.
	/// </summary>
	public static T SelectWeighted<T>(IEnumerable<T> items, Func<T, float> weight)
	{
		List<T> list = new List<T>(items);
		return SelectWeighted(list.Count, i => weight(list[i]), i => list[i]);
	}

	/// <summary>
	/// Picks one of count indexes at random, each with a chance proportional to weight(index),
	/// and returns select(index). Returns default (null) when nothing has weight.
	/// </summary>
	public static T SelectWeighted<T>(int count, Func<int, float> weight, Func<int, T> select)
	{
		float[] weights = new float[count];
		float total = 0f;
		int last = -1;
		for (int i = 0; i < count; i++)
		{
			weights[i] = Mathf.Max(0f, weight(i));
			if (weights[i] > 0f)
			{
				total += weights[i];
				last = i;
			}
		}

		if (last < 0)
		{
			return default(T);
		}

		float roll = UnityEngine.Random.Range(0f, total);
		float reached = 0f;
		for (int i = 0; i < count; i++)
		{
			if (weights[i] <= 0f)
			{
				continue;
			}

			reached += weights[i];
			if (roll < reached)
			{
				return select(i);
			}
		}

		// Range includes its maximum, so a roll of exactly the total lands on the last one.
		return select(last);
	}
}
