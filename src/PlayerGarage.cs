using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// The vehicles and drones the player owns, each with the upgrades unlocked on it. Drones also
/// carry a star rank: 0 when first unlocked (shown as level 1, RewardProxy shows rank + 1), one
/// more for every duplicate.
/// </summary>
public class PlayerGarage : IDisposable, IProfileComponent
{
    public enum UnlockVehicleResult
    {
        Success,
        Error_InvalidTemplate,
        Error_AlreadyUnlocked,
        Error_CantAffordUnlock,
    }

    public enum UnlockDroneResult
    {
        Success,
        Error_InvalidTemplate,
        Error_AlreadyUnlocked,
    }

    public enum UpgradeDroneStarsResult
    {
        Success,
        Error_InvalidTemplate,
        Error_NotOwned,
        Error_AlreadyAtMaximumStars,
    }

    private readonly PlayerProfile profile;
    private List<DroneProfileTO> drones = new List<DroneProfileTO>();

    /// <summary>
    /// Fired after a vehicle is added to the garage.
    /// </summary>
    public readonly Command<VehicleTemplate> OnVehicleUnlocked = new Command<VehicleTemplate>();

    public List<VehicleProfileTO> Vehicles { get; private set; }

    public IEnumerable<DroneProfileTO> Drones
    {
        get { return drones; }
    }

    public PlayerGarage(PlayerProfile profile)
    {
        this.profile = profile;
        Vehicles = new List<VehicleProfileTO>();
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Entries are deep-copied both ways, so the garage and a TO never share an entry.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        Vehicles = userProfile.Vehicles.Select(v => (VehicleProfileTO) v.DeepCopy()).ToList();
        drones = userProfile.Drones.Select(d => (DroneProfileTO) d.DeepCopy()).ToList();
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.Vehicles = Vehicles.Select(v => (VehicleProfileTO) v.DeepCopy()).ToArray();
        userProfile.Drones = drones.Select(d => (DroneProfileTO) d.DeepCopy()).ToArray();
    }

    /// <summary>
    /// Returns null for a null template, and otherwise each unmet requirement (empty when all are
    /// met). Requirements decide availability only; UnlockVehicle does not check them.
    /// </summary>
    public List<object> CheckVehicleUnlockValidation(VehicleTemplate template)
    {
        if (template == null)
        {
            return null;
        }

        return CheckRequirements(template.requireOtherVehicle, template.requirePlayerLevel, template.requireStat);
    }

    /// <summary>
    /// Spends the unlock cost, if any, and adds the vehicle with its free upgrades. A non-Real op
    /// only checks.
    /// </summary>
    public UnlockVehicleResult UnlockVehicle(VehicleTemplate template, OpTypes op)
    {
        if (template == null)
        {
            return UnlockVehicleResult.Error_InvalidTemplate;
        }

        if (FindVehicle(template.id) != null)
        {
            return UnlockVehicleResult.Error_AlreadyUnlocked;
        }

        Resource cost = template.unlockCost;
        if (cost != null && !profile.Resources.CanAfford(cost))
        {
            return UnlockVehicleResult.Error_CantAffordUnlock;
        }

        if (op == OpTypes.Real)
        {
            if (cost != null)
            {
                profile.Resources.Spend(cost);
            }

            Vehicles.Add(new VehicleProfileTO {Template = template.id});
            foreach (UpgradeItem upgradeItem in template.upgradeOptions)
            {
                if (upgradeItem.unlockCost == null)
                {
                    UnlockVehicleUpgrade(template, upgradeItem.upgradeType, OpTypes.Real);
                }
            }

            bool isTransformation = ArrayUtils.Find(GameConfigHandler.Instance.Data.TransformationVehicleDatabase,
                                        v => v.id == template.id) != null;
            profile.Stats.Add(isTransformation ? StatType.TransformationsUnlocked : StatType.VehiclesUnlocked, 1);

            OnVehicleUnlocked.Fire(template);
            profile.MarkDirty();
        }

        return UnlockVehicleResult.Success;
    }

    public PlayerProfile.UnlockUpgradeResult UnlockVehicleUpgrade(VehicleTemplate template, UpgradeType type,
        OpTypes op)
    {
        if (template == null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_InvalidTemplate;
        }

        VehicleProfileTO vehicle = FindVehicle(template.id);
        if (vehicle == null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_NotOwned;
        }

        UpgradeItem[] upgrades = vehicle.Upgrades;
        var result = UnlockUpgrade(template.upgradeOptions, ref upgrades, type, 1, op);
        vehicle.Upgrades = upgrades;
        return result;
    }

    public PlayerProfile.UnlockUpgradeResult UnlockDroneUpgrade(DroneTemplate template, UpgradeType type, OpTypes op)
    {
        if (template == null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_InvalidTemplate;
        }

        DroneProfileTO drone = FindDrone(template.id);
        if (drone == null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_NotOwned;
        }

        UpgradeItem[] upgrades = drone.Upgrades;
        var result = UnlockUpgrade(template.upgradeOptions, ref upgrades, type, drone.Stars, op);
        drone.Upgrades = upgrades;
        return result;
    }

    /// <summary>
    /// Adds the drone at star rank 0 with its free upgrades, at no cost: drones come from rewards.
    /// Fires DroneUnlockedEvent on the profile's bus.
    /// </summary>
    public UnlockDroneResult UnlockDrone(DroneTemplate template, OpTypes op)
    {
        if (template == null)
        {
            return UnlockDroneResult.Error_InvalidTemplate;
        }

        if (FindDrone(template.id) != null)
        {
            return UnlockDroneResult.Error_AlreadyUnlocked;
        }

        if (op == OpTypes.Real)
        {
            drones.Add(new DroneProfileTO {Template = template.id, Stars = 0});
            foreach (UpgradeItem upgradeItem in template.upgradeOptions)
            {
                if (upgradeItem.unlockCost == null)
                {
                    UnlockDroneUpgrade(template, upgradeItem.upgradeType, OpTypes.Real);
                }
            }

            profile.Stats.Add(StatType.DronesUnlocked, 1);
            profile.Stats.Add(StatType.DronesStars, 1);
            profile.MarkDirty();
            profile.EventBus.Fire(new PlayerProfileUtil.DroneUnlockedEvent {DroneTemplate = template});
        }

        return UnlockDroneResult.Success;
    }

    /// <summary>
    /// Raises the drone's rank by one. The highest star count among the drone's star-limited
    /// upgrades is the maximum rank (no limit when it has none), and each unlocked star-limited
    /// upgrade follows the rank up to its own star count. Fires DroneRankedUpEvent.
    /// </summary>
    public UpgradeDroneStarsResult UpgradeDroneStars(DroneTemplate template, OpTypes op)
    {
        if (template == null)
        {
            return UpgradeDroneStarsResult.Error_InvalidTemplate;
        }

        DroneProfileTO drone = FindDrone(template.id);
        if (drone == null)
        {
            return UpgradeDroneStarsResult.Error_NotOwned;
        }

        int maxStars = template.upgradeOptions.Length > 0 ? template.upgradeOptions.Max(u => u.stars) : 0;
        if (maxStars > 0 && drone.Stars >= maxStars)
        {
            return UpgradeDroneStarsResult.Error_AlreadyAtMaximumStars;
        }

        if (op == OpTypes.Real)
        {
            drone.Stars++;
            foreach (UpgradeItem profileItem in drone.Upgrades)
            {
                UpgradeItem templateItem =
                    ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == profileItem.upgradeType);
                if (templateItem != null && templateItem.stars > 0)
                {
                    profileItem.stars = Math.Min(drone.Stars, templateItem.stars);
                }
            }

            profile.Stats.Add(StatType.DronesStars, 1);
            profile.MarkDirty();
            profile.EventBus.Fire(new PlayerProfileUtil.DroneRankedUpEvent {DroneTemplate = template});
        }

        return UpgradeDroneStarsResult.Success;
    }

    /// <summary>
    /// The drone's star rank, or 0 when it isn't owned.
    /// </summary>
    public int GetStarLevel(DroneTemplate template)
    {
        DroneProfileTO drone = template != null ? FindDrone(template.id) : null;
        return drone != null ? drone.Stars : 0;
    }

    private VehicleProfileTO FindVehicle(string id)
    {
        return Vehicles.Find(v => v.Template == id);
    }

    private DroneProfileTO FindDrone(string id)
    {
        return drones.Find(d => d.Template == id);
    }

    /// <summary>
    /// Same rules as PlayerProfile.UnlockUpgrade, on an owned vehicle's or drone's upgrade list:
    /// requirements, then the unlock cost. A new entry starts at level 0 with the owner's stars
    /// (1 for a vehicle, the rank for a drone), capped by the upgrade's own star count.
    /// </summary>
    private PlayerProfile.UnlockUpgradeResult UnlockUpgrade(UpgradeItem[] options, ref UpgradeItem[] upgrades,
        UpgradeType type, int stars, OpTypes op)
    {
        UpgradeItem templateItem = ArrayUtils.Find(options, s => s.upgradeType == type);
        if (templateItem == null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_InvalidUpgradeType;
        }

        List<object> missingRequirements = CheckRequirements(templateItem.requireOtherVehicle,
            templateItem.requirePlayerLevel, templateItem.requireStat);
        if (missingRequirements.Count > 0)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_RequirementNotMet;
        }

        if (ArrayUtils.Find(upgrades, s => s.upgradeType == type) != null)
        {
            return PlayerProfile.UnlockUpgradeResult.Error_UpgradeFeatureAlreadyUnlocked;
        }

        Resource cost = templateItem.unlockCost;
        if (cost != null && !profile.Resources.CanAfford(cost))
        {
            return PlayerProfile.UnlockUpgradeResult.Error_CantAffordUnlock;
        }

        if (op == OpTypes.Real)
        {
            if (cost != null)
            {
                profile.Resources.Spend(cost);
            }

            var profileItem = new UpgradeItem
            {
                level = 0,
                upgradeType = type,
                stars = templateItem.stars > 0 ? Math.Min(stars, templateItem.stars) : stars,
            };
            upgrades = upgrades.Concat(new[] {profileItem}).ToArray();
            profile.MarkDirty();
        }

        return PlayerProfile.UnlockUpgradeResult.Success;
    }

    private List<object> CheckRequirements(VehicleUnlockRequirementOtherVehicle requireVehicle,
        VehicleUnlockRequirementPlayerLevel requirePlayerLevel, VehicleUnlockRequirementStat requireStat)
    {
        var missingRequirements = new List<object>();
        if (requireVehicle != null && FindVehicle(requireVehicle.vehicle_id) == null)
        {
            missingRequirements.Add(requireVehicle);
        }

        if (requirePlayerLevel != null && profile.Resources.Level < requirePlayerLevel.level)
        {
            missingRequirements.Add(requirePlayerLevel);
        }

        if (requireStat != null && profile.Stats.Get(requireStat.stat, StatScopeType.Global) < requireStat.value)
        {
            missingRequirements.Add(requireStat);
        }

        return missingRequirements;
    }
}
