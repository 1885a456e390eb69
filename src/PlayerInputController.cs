/// <summary>
/// The player's steering in a race without touch input: it points at the player's own vehicle, so
/// Input-steered shots fly straight ahead of it.
/// </summary>
public class PlayerInputController : IInputController
{
	public RoadRunner Runner { get; private set; }

	public PlayerInputController(RoadRunner runner)
	{
		Runner = runner;
	}
}
