/*
 * Holds the state of a pickup: spin, velocity, acceleration, lifetime and direction, plus a road
 * runner component; collisions are passed on to its controller.
 */
using com.torvinex.pangolin.config;
using UnityEngine;

public class PickupModel : BaseModel<PickupTemplate, IPickupController>, ICollidable, IRoadRunner {
	public float Rotation;
	public float RotationSpeed;
	public Vector2 Velocity;
	public Vector2 Acceleration;
	public float Duration;
	public HandlingDirection Direction;

	public RoadRunner Runner { get; private set; }

	public PickupModel() {}

	/// <summary>
	/// Reads duration from Definition, so the template must be set before Init is called.
	/// </summary>
	public void Init() {
		Duration = Definition.duration;
		Runner = new RoadRunner();
		Components.Add(Runner);
	}

	public override void CleanUp() {
		base.CleanUp();
	}

	public void OnCollision(ICollidable other) {
		Controller.HandleCollision(other);
	}
}
