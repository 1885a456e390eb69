using com.torvinex.pangolin.config;
using UnityEngine;

public class ObstacleModel : BaseModel<ObstacleTemplate, IObstacleController>, ICollidable, IDodgeable, IRoadRunner,
	ITeamMember {
	public readonly Buffable Buffs = new Buffable();
	public readonly Health Health = new Health();
	public readonly WeaponSystem Weapons = new WeaponSystem();
	public readonly RoadRunner ForeshadowRunner = new RoadRunner();
	public float FollowSpeed;
	public bool Flipped;

	public GameSessionModel GameSession { get; private set; }
	public RoadRunner Runner { get; private set; }
	public Teams Team { get; set; }

	public ObstacleModel() {}

	public void Init(GameSessionModel gameSessionModel) {
		GameSession = gameSessionModel;
		Team = Teams.Enemy;

		// We want a runner off road to derive the acceleration directly off of the road runners
		Runner = new RoadRunner();
		// Runner is built here rather than as a field so each Init gets a fresh one. It must exist
		// before Weapons.Init, which is handed it.
		Weapons.Init(GameSession, this, Definition.weaponHardpoints, Runner);

		// it's important to initialize the Health class before we initialize our buffs. The Buffs rely on having a Health component to contribute to, but Health can't rely on Buffs because they'd become a cyclic dependency.
		Health.Init(Buffs);
		Buffs.Init(Health);

		// Components are added on every Init call.
		Components.Add(Runner);
		Components.Add(ForeshadowRunner);
		Components.Add(Health);
		Components.Add(Buffs);
		Components.Add(Weapons);
	}

	public override void CleanUp() {
		base.CleanUp();
	}

	public void OnCollision(ICollidable other) {
		Controller.HandleCollision(other);
	}

	public void OnDodge(IDodgeable other, Vector3 position) {
		other.OnDodge(this, position);
	}
}
