/// <summary>
/// The two sides; WeaponSystem reads its owner's side each time.
/// </summary>
public enum Teams
{
	Player = 0,
	Enemy = 1
}
