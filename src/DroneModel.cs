using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// A drone flying with a vehicle. The creator sets Definition, then Init puts it in a slot of its
/// owner.
/// </summary>
public class DroneModel : ITeamMember
{
	public readonly WeaponSystem Weapons = new WeaponSystem();

	private DroneTemplate _droneTemplate;

	public DroneProfileTO Definition { get; set; }
	public VehicleModel Owner { get; private set; }
	public bool IsActive { get; set; } = true;

	public Teams Team { get { return Owner.Team; } }

	public DroneTemplate Template
	{
		get
		{
			if (_droneTemplate == null)
			{
				_droneTemplate = GameConfigHandler.Instance.GetDroneById(Definition.Template);
			}

			return _droneTemplate;
		}
	}

	/// <summary>
	/// -1 when the upgrade is locked or there is no Definition.
	/// </summary>
	public int GetUpgradeLevel(UpgradeType type)
	{
		if (Definition == null)
		{
			return -1;
		}

		for (int i = 0; i < Definition.Upgrades.Length; i++)
		{
			if (Definition.Upgrades[i].upgradeType == type)
			{
				return Definition.Upgrades[i].level;
			}
		}
		return -1;
	}

	/// <summary>
	/// Returns the slot taken on the owner, or -1 when that slot is already taken.
	/// </summary>
	public int Init(GameSessionModel gameSession, VehicleModel owner, int slot)
	{
		if (owner.AddDrone(this, slot) < 0)
		{
			return -1;
		}

		Owner = owner;
		IsActive = owner.IsActive;
		Weapons.Init(gameSession, this, Template.weaponHardpoints, owner.Runner);
		return slot;
	}
}
