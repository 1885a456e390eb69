/// <summary>
/// An obstacle takes the damage of the enemy shots that hit it: the weapon's base damage plus the
/// projectile's.
/// </summary>
public class ObstacleController : IObstacleController, IController
{
	public readonly ObstacleModel Model;

	public ObstacleController(ObstacleModel model)
	{
		Model = model;
	}

	public void HandleCollision(ICollidable other)
	{
		ProjectileModel projectile = other as ProjectileModel;
		if (projectile == null || projectile.Team == Model.Team)
		{
			return;
		}

		Model.Health.Damage(projectile.Definition.damage + (projectile.Weapon != null ? projectile.Weapon.baseDamage : 0f));
	}

	public void CleanUp()
	{
	}
}
