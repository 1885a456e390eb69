/// <summary>
/// A projectile's reaction, via OnCollision, to touching another collidable.
/// </summary>
public interface IProjectileController
{
	void OnCollision(ICollidable other);
}
