/// <summary>
/// The player's steering: Runner.Position is the horizontal position the input points at.
/// </summary>
public interface IInputController
{
	RoadRunner Runner { get; }
}
