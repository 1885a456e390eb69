using com.torvinex.pangolin.config;

/// <summary>
/// The weapon mounts of a vehicle, obstacle or drone. Team is read from the owner each time,
/// since the owner's team may be set after Init.
/// </summary>
public class WeaponSystem
{
	private WeaponHardpointItem[] _hardpoints;

	public GameSessionModel GameSession { get; private set; }
	public ITeamMember Owner { get; private set; }
	public RoadRunner Runner { get; private set; }

	public Teams Team { get { return Owner.Team; } }

	/// <summary>
	/// hardpoints may be null for an owner without weapons.
	/// </summary>
	public void Init(GameSessionModel gameSession, ITeamMember owner, WeaponHardpointItem[] hardpoints, RoadRunner runner)
	{
		GameSession = gameSession;
		Owner = owner;
		_hardpoints = hardpoints;
		Runner = runner;
	}

	/// <summary>
	/// The weapon fitted on a hardpoint at an upgrade level; null for a locked level (-1), an
	/// unknown hardpoint or a level past the last weapon.
	/// </summary>
	public WeaponTemplate GetWeapon(int hardpointIndex, int level)
	{
		if (_hardpoints == null || hardpointIndex < 0 || hardpointIndex >= _hardpoints.Length || _hardpoints[hardpointIndex] == null)
		{
			return null;
		}

		WeaponTemplate[] weapons = _hardpoints[hardpointIndex].weapons;
		if (weapons == null || level < 0 || level >= weapons.Length)
		{
			return null;
		}

		return weapons[level];
	}
}
