/// <summary>
/// Pickup controller's collision handling, given the other ICollidable involved in the touch.
/// </summary>
public interface IPickupController
{
	void HandleCollision(ICollidable other);
}
