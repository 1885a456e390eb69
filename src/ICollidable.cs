/// <summary>
/// Race models that GameRunner tells when they touch something, passing what they touched.
/// </summary>
public interface ICollidable
{
	void OnCollision(ICollidable other);
}
