/*
 * Steers and moves one projectile on each Tick. The model's TargetType chooses what it does: hold
 * its direction, steer toward the input runner's horizontal position, steer toward a stored random
 * position, or home on an enemy vehicle that is picked once and replaced only when it dies.
 * Changes of direction are smoothed by SmoothDamp, whose rate is kept between ticks, and then the
 * runner's Position and Distance advance along that direction. Init must supply the session and
 * model before the first Tick. Enemy hits reported by a view go to the session, and any collision,
 * or an age above 2.5 seconds, asks the session to destroy the model.
 */
using System.Linq;
using com.torvinex.pangolin.config;
using UnityEngine;

public class ProjectileController : ICollidable, IController, IProjectileController, ITickable
{
	public GameSessionModel GameSession;
	public ProjectileModel  Model;

	public IInputController PlayerInput { get; private set; }

	public VehicleModel TargetModel { get; private set; }

	/// <summary>
	/// SmoothDamp's running rate of change for Direction. It must persist between ticks for the
	/// smoothing to carry over, and every steering branch shares it.
	/// </summary>
	private Vector3 directionVelocity;

	public ProjectileController(IInputController playerInput)
	{
		PlayerInput = playerInput;
	}

	public void Init(GameSessionModel gameSession, ProjectileModel bullet)
	{
		GameSession = gameSession;
		Model       = bullet;
	}

	public virtual void CleanUp() {}

	public void Tick(float deltaTime)
	{
		//if target was killed, drop it
		if(TargetModel != null && TargetModel.Health.IsAlive == false)
		{
			TargetModel = null;
		}

		// Only the homing cases set TargetModel, so the homing block after this switch never acts
		// for Fixed, Input or Random projectiles.
		switch(Model.TargetType)
		{
			case TargetType.Fixed: //don't change direction at all.
			{
				break;
			}
			case TargetType.Input: //nudge in the direction provided by input, but remain pointing up unless that direction is changed by input
			{
				// The forward part is half the speed, pointing up for the player team and down
				// otherwise, and x is the raw horizontal gap to the input runner. With speed 10, y
				// is 5, so a gap of 5 normalizes to about (0.71, 0.71).
				var velocity = Model.Definition.speed * 0.5f * ( (Model.Team == Teams.Player) ? Vector3.up : - Vector3.up);
				velocity.x = PlayerInput.Runner.Position - Model.Runner.Position;

				Model.Direction = Vector3.SmoothDamp(Model.Direction, velocity.normalized, ref directionVelocity, 0.15f);
				// The angle is measured from straight up, with positive values to the left: (0,1)
				// gives 0 degrees and (1,0) gives -90.
				Model.Angle     = Mathf.Atan2(-Model.Direction.x, Model.Direction.y) * Mathf.Rad2Deg;
				break;
			}
			case TargetType.HomingNearest: //target nearest enemy vehicle... at the time it is fired
			{
				// A target is searched for whenever none is held, including just after the
				// previous one died, so a homing projectile retargets on that same tick.
				if(TargetModel == null)
				{
					TargetModel = FindNearestTarget();
				}
				break;
			}
			case TargetType.HomingFurthest: //target furthest enemy vehicle... at the time it is fired
			{
				if(TargetModel == null)
				{
					TargetModel = FindFurthestTarget();
				}
				break;
			}
			case TargetType.HomingRandom: //target random enemy vehicle... at the time it is fired
			{
				if(TargetModel == null)
				{
					TargetModel = FindRandomTarget();
				}
				break;
			}
			case TargetType.Random: //steer towards a random horizontal position
			{
				var velocity = Model.Definition.speed * 0.5f * ( (Model.Team == Teams.Player) ? Vector3.up : - Vector3.up);

				// Example: a RandomNumber of 0.4 gives a target of 187.
				var target = Model.RandomNumber * 935f * 0.5f;
				velocity.x = target - Model.Runner.Position;

				Model.Direction = Vector3.SmoothDamp(Model.Direction, velocity.normalized, ref directionVelocity, 0.15f);
				Model.Angle     = Mathf.Atan2(-Model.Direction.x, Model.Direction.y) * Mathf.Rad2Deg;
				break;
			}
		}

		if(TargetModel != null && TargetModel.Health.IsAlive)
		{
			var point = Vector3.zero;
			// Position is the horizontal axis and Distance the forward axis, matching the axes
			// that the movement step below advances.
			point.x = TargetModel.Runner.Position - Model.Runner.Position;
			point.y = TargetModel.Runner.Distance - Model.Runner.Distance;

			Model.Direction = Vector3.SmoothDamp(Model.Direction, point.normalized, ref directionVelocity, 0.15f);
			Model.Angle     = Mathf.Atan2(-Model.Direction.x, Model.Direction.y) * Mathf.Rad2Deg;
		}

		//move forward
		Model.Runner.Position += (Model.Direction.x * Model.Definition.speed * deltaTime);
		Model.Runner.Distance += (Model.Direction.y * Model.Definition.speed * deltaTime);

		//increment duration, and delete when after limit for missiles that never "collide"
		Model.Duration += deltaTime;
		if(Model.Duration > 2.5f)
		{
			GameSession.DestroyProjectileModel(Model);
		}
	}

	private VehicleModel FindNearestTarget()
	{
		// Vehicles are filtered by team only, so a dead vehicle can be returned; the alive check
		// keeps it from being steered toward, and it is replaced on the next Tick. Squared
		// distances rank the same as real distances. On a tie the earlier vehicle stays, and with
		// no enemies the result is null.
		var targets = GameSession.Vehicles.FindAll(s => s.Team != Model.Team);
		VehicleModel target = null;
		float distance = float.MaxValue;

		foreach(var potential in targets)
		{
			var toTarget = (potential.Runner.Location - Model.Runner.Location).sqrMagnitude;

			if(toTarget < distance )
			{
				distance    = toTarget;
				target      = potential;
			}
		}

		return target;
	}

	private VehicleModel FindFurthestTarget()
	{
		var targets = GameSession.Vehicles.FindAll(s => s.Team != Model.Team);
		VehicleModel target = null;
		// Starting at MinValue means the first enemy is always accepted, so null comes back only
		// when there are no enemies.
		float distance = float.MinValue;

		foreach(var potential in targets)
		{
			var toTarget = (potential.Runner.Location - Model.Runner.Location).sqrMagnitude;

			if(toTarget > distance )
			{
				distance = toTarget;
				target   = potential;
			}
		}

		return target;
	}

	private VehicleModel FindRandomTarget()
	{
		var targets = GameSession.Vehicles.FindAll(s => s.Team != Model.Team);
		if(targets.Count == 0) return null;
		// The integer overload of Range excludes its upper bound, so the index stays within
		// 0..Count-1.
		return targets[UnityEngine.Random.Range(0, targets.Count)];
	}

	public virtual void CollisionEventFromView(VehicleModel vehicle, Vector3 point)
	{
		//just bullets do this right now
		if(vehicle.Team == Model.Team) return;

		GameSession.CollisionBulletHitsVehicle(Model, vehicle, point);
	}

	public void OnCollision(ICollidable other)
	{
		// Any collision destroys this projectile, whatever the other object is.
		GameSession.DestroyProjectileModel(Model);
	}
}
