using UnityEngine;

/// <summary>
/// A place on the road: Position is horizontal (x), Distance is along the road (y).
/// </summary>
public class RoadRunner
{
	public float Position { get; set; }
	public float Distance { get; set; }

	public Vector2 Location
	{
		get { return new Vector2(Position, Distance); }
	}
}
