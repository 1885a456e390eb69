using UnityEngine;

/// <summary>
/// Applies the game rules when a vehicle hits something or dodges it.
/// </summary>
public interface IVehicleController
{
	void HandleCollision(ICollidable other);
	void HandleDodge(IDodgeable other, Vector3 position);
}
