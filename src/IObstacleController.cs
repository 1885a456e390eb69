/// <summary>
/// Obstacle controller's collision handling, given the other ICollidable involved in the touch.
/// </summary>
public interface IObstacleController
{
	void HandleCollision(ICollidable other);
}
