using com.torvinex.pangolin.config;
using UnityEngine;

/// <summary>
/// The race rules for a vehicle that runs into something or gets past it. A crash costs each side
/// the other's remaining health; the player's crashes and dodges are counted in its stats.
/// </summary>
public class VehicleController : IVehicleController, IController
{
	public readonly VehicleModel Model;
	private readonly PlayerProfile profile;

	public VehicleController(VehicleModel model, PlayerProfile profile)
	{
		Model = model;
		this.profile = profile;
	}

	public void HandleCollision(ICollidable other)
	{
		Health otherHealth = other is VehicleModel ? ((VehicleModel)other).Health : other is ObstacleModel ? ((ObstacleModel)other).Health : null;
		if (otherHealth == null || !otherHealth.IsAlive || !Model.Health.IsAlive)
		{
			return;
		}

		float impact = otherHealth.Current;
		otherHealth.Damage(Model.Health.Current);
		Model.Health.Damage(impact);

		if (Model.IsPlayer && other is VehicleModel)
		{
			profile.Stats.Add(StatType.VehiclesCollided, 1);
		}
	}

	public void HandleDodge(IDodgeable other, Vector3 position)
	{
		if (Model.IsPlayer)
		{
			profile.Stats.Add(other is ObstacleModel ? StatType.RoadBlocksDodged : StatType.VehiclesDodged, 1);
		}
	}

	public void CleanUp()
	{
	}
}
