/// <summary>
/// DestroyProjectileModel calls CleanUp on a projectile's controller before the projectile's own.
/// </summary>
public interface IController
{
	void CleanUp();
}
