/*
 * Holds the state of one fired projectile: its weapon, buffs, source weapon system, target type
 * and a RoadRunner that is registered as a model component. Init must be called before Team is
 * read, since Team comes from the source's team. Collisions are forwarded to the controller.
 */
using com.torvinex.pangolin.config;
using UnityEngine;

public class ProjectileModel : BaseModel<ProjectileTemplate, IProjectileController>, ICollidable, IRoadRunner, ITeamMember
{
	public RoadRunner Runner { get; private set; }
	public WeaponTemplate Weapon { get; private set; }
	public Buffable Buffs { get; private set; }
	public WeaponSystem Source { get; private set; }

	public Vector2 Direction;
	public float Angle;
	public float Radius;
	public float RandomNumber;
	public TargetType TargetType;
	public Teams Team { get { return Source.Team; } }
	public float Duration;

	/// <summary>
	/// Each call makes a new RoadRunner and adds it to Components.
	/// </summary>
	public void Init(WeaponSystem source, WeaponTemplate weapon, Buffable buffs, float randomNumber, TargetType targetType)
	{
		Runner = new RoadRunner();

		Source = source;
		Weapon = weapon;
		Buffs = buffs;
		RandomNumber = randomNumber;
		TargetType = targetType;

		Components.Add(Runner);
	}

	public override void CleanUp()
	{
		base.CleanUp();
	}

	public void OnCollision(ICollidable other)
	{
		Controller.OnCollision(other);
	}

}
