using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

/// <summary>
/// Creates the saved form of a brand new player and deletes the local one.
/// </summary>
public static class NewPlayerUtil
{
    /// <summary>
    /// A fresh profile at the config's save version: a new local clide, level 1, league tier 1,
    /// the starting vehicle owned and available, and the key charge starting now. The rewards of
    /// the level 1 PlayerLevelTemplate are the starting resources (levelling up grants only the
    /// levels above), and its RefreshFuel fills the fuel up to the cap.
    /// </summary>
    public static UserProfileTO CreateFreshProfileTo(GameConfigHandler config)
    {
        GlobalConfig globalConfig = config.Data.GlobalConfig;
        DateTime now = ServerTime.Instance.GetCurrentTime();

        var resources = new Dictionary<ResourceType, int>();
        resources[ResourceType.Level] = 1;
        PlayerLevelTemplate firstLevel = config.GetPlayerLevel(1);
        if (firstLevel != null)
        {
            if (firstLevel.Rewards != null)
            {
                foreach (Resource resource in firstLevel.Rewards)
                {
                    if (resource != null && resource.type != ResourceType.Level)
                    {
                        int amount;
                        resources.TryGetValue(resource.type, out amount);
                        resources[resource.type] = amount + resource.amount;
                    }
                }
            }

            int fuelCap;
            if (firstLevel.RefreshFuel && resources.TryGetValue(ResourceType.MaxSoftCurrency2, out fuelCap))
            {
                int fuel;
                resources.TryGetValue(ResourceType.SoftCurrency2, out fuel);
                resources[ResourceType.SoftCurrency2] = Math.Max(fuel, fuelCap);
            }
        }

        var userProfile = new UserProfileTO
        {
            LocalClide = Guid.NewGuid().ToString(),
            Version = globalConfig.SaveVersion,
            RegistrationDateTs = DeviceSettings.RegistrationTimestamp,
            LastSaveSecs = DateUtils.DateTimeToUnixSecs(now),
            LeagueTier = 1,
            Resources = resources.Select(r => new Resource {type = r.Key, amount = r.Value}).ToArray(),
            KeyChargeTsMs = DateUtils.DateTimeToUnixMs(now),
            KeyChargeProgress = 0f,
            JobChargeTsMs = DateUtils.DateTimeToUnixMs(now),
        };

        VehicleTemplate startingVehicle = globalConfig.StartingVehicle;
        if (startingVehicle != null)
        {
            userProfile.Vehicles = new[] {new VehicleProfileTO {Template = startingVehicle.id}};
            userProfile.AvailableVehicles = new[] {startingVehicle.id};
            userProfile.Stats = new[] {new StatEntryTO {Stat = StatType.VehiclesUnlocked, Amount = 1}};
        }

        return userProfile;
    }

    /// <summary>
    /// Deletes the saved profile (main, backup and temp files), the caches kept beside it and the
    /// log of requests not yet sent for it, so the next start creates a new player. With restart
    /// the app restarts at once; otherwise the profile in memory stays until then.
    /// </summary>
    public static void DeleteProfile(bool restart)
    {
        Logger.InfoCh("save", "Deleting the local profile. restart:", restart);

        string dataPath = Application.persistentDataPath;
        DeleteFile(dataPath + PlayerProfileUtil.UserProfilePath);
        DeleteFile(dataPath + PlayerProfileUtil.UserProfileBackupPath);
        DeleteFile(dataPath + PlayerProfileUtil.UserProfilePath + ".temp");
        DeleteFile(dataPath + PlayerShop.PlayerShopCacheFilename);
        DeleteFile(dataPath + LeagueRoomModel.LeagueCacheFilename);
        if (Directory.Exists(Path.Combine(dataPath, "network-transactions")))
        {
            NetworkTransactionLog.WipeTransactionLog();
        }

        // Pending saves would write the old profile back.
        if (App.Instance != null && App.Instance.ProfileUtil != null)
        {
            App.Instance.ProfileUtil.NeedsSaving = false;
            App.Instance.ProfileUtil.NeedsSending = false;
        }

        if (restart && App.Instance != null)
        {
            App.Instance.Restart();
        }
    }

    private static void DeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (Exception e)
        {
            Logger.ErrorCh("save", "Could not delete", path, e.Message);
        }
    }
}
