/// <summary>
/// Exposes the RoadRunner instance that an implementing object carries.
/// </summary>
public interface IRoadRunner
{
	RoadRunner Runner { get; }
}
