/*
 * Holds one vehicle's game state: buffs, health, weapons, drone slots and a RoadRunner, with its
 * template looked up from the profile definition's id. Init must run first: it sizes the drone
 * array, links health and buffs to each other, registers the components and applies the starting
 * and level buffs. Power and DPS add up the weapons on unlocked hardpoints and the weapons on
 * occupied drone slots. IsActive changes are passed on to every drone through OnActiveChanged.
 */
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

public class VehicleModel : BaseModel<VehicleProfileTO, IVehicleController>, ICollidable, IDodgeable, IRoadRunner, ITeamMember
{
	public readonly Buffable Buffs = new Buffable();
	public readonly Health Health = new Health();
	public readonly WeaponSystem Weapons = new WeaponSystem();
	public readonly Command<bool> OnActiveChanged = new Command<bool>();
	public readonly Command<VehicleModel> OnDestroyed = new Command<VehicleModel>();

	public GameSessionModel GameSession { get; private set; }
	public RoadRunner Runner { get; private set; }

	private VehicleTemplate _vehicleTemplate;
	private bool _IsActive = true;

	/// <summary>
	/// Fires OnActiveChanged only when the value actually changes, so setting the same value does
	/// not notify listeners.
	/// </summary>
	public bool IsActive
	{
		get { return _IsActive; }
		set
		{
			if (_IsActive != value)
			{
				_IsActive = value;
				OnActiveChanged.Fire(value);
			}
		}
	}

	/// <summary>
	/// The speed bonus is added before the modifier multiplies: speed 10, bonus 2, modifier 1.5
	/// gives 18.
	/// </summary>
	public float FinalMoveSpeed { get { return (Template.speed + Buffs.SpeedBonus) * Buffs.SpeedModifier; } }

	public DroneModel[] Drones { get; private set; }

	public int SpawnedLane = -1;

	public bool IsPlayer { get; private set; }
	public bool IsTransformation { get; private set; }
	public Teams Team { get; set; }

	public ZoneTemplate HomeZoneTemplate { get; set; }
	public float Duration { get; set; }

	/// <summary>
	/// Looked up once from the definition's template id and cached for later reads.
	/// </summary>
	public VehicleTemplate Template
	{
		get
		{
			if (_vehicleTemplate == null)
			{
				_vehicleTemplate = GameConfigHandler.Instance.GetVehicleById(Definition.Template);
			}

			return _vehicleTemplate;
		}
	}

	/// <summary>
	/// Starts at 1 and adds each weapon's levelModifier; vehicle hardpoints count only when their
	/// upgrade is unlocked, while drone hardpoints are all counted at their current level.
	/// </summary>
	public float Power
	{
		get
		{
			float power = 1f;

			if (Template.weaponSystem != null)
			{
				for (int i = 0; i < Template.weaponSystem.weaponHardpoints.Length; i++)
				{
					if (!IsUpgradeUnlocked(Template.weaponSystem.weaponHardpoints[i].upgradeRef))
					{
						continue;
					}

					int level = GetUpgradeLevel(Template.weaponSystem.weaponHardpoints[i].upgradeRef);
					WeaponTemplate weapon = Weapons.GetWeapon(i, level);
					if (weapon != null)
					{
						power += weapon.levelModifier;
					}
				}
			}

			for (int i = 0; i < Drones.Length; i++)
			{
				DroneModel drone = Drones[i];
				if (drone == null)
				{
					continue;
				}

				for (int j = 0; j < drone.Template.weaponHardpoints.Length; j++)
				{
					int level = drone.GetUpgradeLevel(drone.Template.weaponHardpoints[j].upgradeRef);
					WeaponTemplate weapon = drone.Weapons.GetWeapon(j, level);
					if (weapon != null)
					{
						power += weapon.levelModifier;
					}
				}
			}

			return power;
		}
	}

	public int GetDroneCount()
	{
		int result = 0;
		for (int i = 0; i < Drones.Length; i++)
		{
			if (Drones[i] != null)
			{
				result++;
			}
		}
		return result;
	}

	public bool CanAddDrone()
	{
		for (int i = 0; i < Drones.Length; i++)
		{
			// There's an open slot, we can spawn.
			if (Drones[i] == null)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Clears every slot that holds this exact instance.
	/// </summary>
	internal void RemoveDrone(DroneModel droneModel)
	{
		for (int i = 0; i < Drones.Length; i++)
		{
			if (ReferenceEquals(Drones[i], droneModel))
			{
				Drones[i] = null;
			}
		}
	}

	/// <summary>
	/// Returns the slot on success or -1 if it is taken; the slot must lie inside the array.
	/// </summary>
	internal int AddDrone(DroneModel droneModel, int slot)
	{
		if (Drones[slot] == null)
		{
			Drones[slot] = droneModel;
			return slot;
		}
		return -1;
	}

	public float DPS
	{
		get
		{
			float dps = 0f;

			if (Template.weaponSystem != null)
			{
				for (int i = 0; i < Template.weaponSystem.weaponHardpoints.Length; i++)
				{
					if (!IsUpgradeUnlocked(Template.weaponSystem.weaponHardpoints[i].upgradeRef))
						continue;

					int level = GetUpgradeLevel(Template.weaponSystem.weaponHardpoints[i].upgradeRef);
					WeaponTemplate weapon = Weapons.GetWeapon(i, level);
					if ((weapon != null) && weapon.projectile != null)
					{
						// Per weapon: (base damage + projectile damage) × shots × rate; base 2,
						// projectile 3, 2 shots, rate 1.5 gives 15. Vehicle weapons with no
						// projectile are not counted.
						dps += ((weapon.baseDamage + ((weapon.projectile != null ? weapon.projectile.damage : 0))) * weapon.numShots) * weapon.rateOfFire;
					}
				}
			}

			for (int i = 0; i < Drones.Length; i++)
			{
				DroneModel drone = Drones[i];
				if (drone == null)
				{
					continue;
				}

				for (int j = 0; j < drone.Template.weaponHardpoints.Length; j++)
				{
					int level = drone.GetUpgradeLevel(drone.Template.weaponHardpoints[j].upgradeRef);
					WeaponTemplate weapon = drone.Weapons.GetWeapon(j, level);
					if (weapon != null)
					{
						dps += ((weapon.baseDamage + ((weapon.projectile != null ? weapon.projectile.damage : 0))) * weapon.numShots) * weapon.rateOfFire;
					}
				}
			}

			return dps;
		}
	}

	public bool IsUpgradeUnlocked(UpgradeType type)
	{
		return GetUpgradeLevel(type) >= 0;
	}

	/// <summary>
	/// -1 means locked, either because there is no definition or because the definition has no
	/// entry for that upgrade type.
	/// </summary>
	public int GetUpgradeLevel(UpgradeType type)
	{
		if (Definition == null)
		{
			return -1;
		}

		// Is the upgrade locked?
		for (int i = 0; i < Definition.Upgrades.Length; i++)
		{
			if (Definition.Upgrades[i].upgradeType == type)
			{
				return Definition.Upgrades[i].level;
			}
		}
		return -1;
	}

	public int GetUpgradeMaxLevel(UpgradeType type)
	{
		int maxLevel = 0;
		if (Template == null)
		{
			return maxLevel;
		}
		UpgradeItem upgradeItem = ArrayUtils.Find(Template.upgradeOptions, s => s.upgradeType == type);
		if (upgradeItem == null)
		{
			return maxLevel;
		}
		UpgradeItem chosenUpgrade = ArrayUtils.Find(Template.upgradeOptions, (UpgradeItem s) => s.upgradeType == type);
		if (chosenUpgrade == null)
		{
			return maxLevel;
		}

		maxLevel = upgradeItem.maxLevel;
		return maxLevel;
	}

	public void OnCollision(ICollidable other)
	{
		Controller.HandleCollision(other);
	}

	public void OnDodge(IDodgeable other, Vector3 position)
	{
		Controller.HandleDodge(other, position);
	}

	public void Init(GameSessionModel gameSession, bool isPlayer, bool isTransformation)
	{
		GameSession = gameSession;
		IsPlayer = isPlayer;
		IsTransformation = isTransformation;

		Duration = Template.duration;

		Runner = new RoadRunner();

		// Health and buffs hold references to each other, so both Init calls are made before the
		// components are used.
		Weapons.Init(GameSession, this, Template.weaponSystem != null ? Template.weaponSystem.weaponHardpoints : null, Runner);
		Health.Init(Buffs);
		Buffs.Init(Health);

		Components.Add(Runner);
		Components.Add(Health);
		Components.Add(Buffs);
		Components.Add(Weapons);

		// Slot count comes from the template; the drone methods index this array, so they need
		// Init first.
		Drones = new DroneModel[Template.droneCount];

		// Register event listeners
		OnActiveChanged.AddListener(ActiveChanged);

		if (Template.activeBuff != null)
		{
			// Add the beginning buffs in the order in which they are defined.
			Buffs.AddBuff(Template.activeBuff);
		}

		if (Template.levelSystem != null && Template.levelSystem.buffLevels != null && Template.levelSystem.buffLevels.Length > 0)
		{
			// The level is capped at the last buff: with level 5 and three buff levels, index 2 is
			// used.
			int buffLevel = Mathf.Min(GetUpgradeLevel(Template.levelSystem.buffUpgrade), Template.levelSystem.buffLevels.Length - 1);
			// A locked buff upgrade (level -1) gives no level buff, as a locked hardpoint gives no weapon.
			if (buffLevel >= 0)
			{
				Buffs.AddBuff(Template.levelSystem.buffLevels[buffLevel]);
			}
		}
	}

	public override void CleanUp()
	{
		base.CleanUp();

		// Unregister event listeners
		OnActiveChanged.RemoveListener(ActiveChanged);
	}

	/// <summary>
	/// Copies the vehicle's active state to every occupied drone slot.
	/// </summary>
	private void ActiveChanged(bool active)
	{
		for (int i = 0; i < Drones.Length; i++)
		{
			if (Drones[i] == null)
			{
				continue;
			}
			Drones[i].IsActive = active;
		}
	}
}
