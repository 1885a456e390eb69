/// <summary>
/// Advances an object by one step, given the elapsed deltaTime.
/// </summary>
public interface ITickable
{
	void Tick(float deltaTime);
}
