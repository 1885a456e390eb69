/*
 * Tracks the skins a player has unlocked and the subset not yet seen, and derives unlocked livery
 * slots from the skins' bitmasks. Skin ids come from the stored profile, from configs flagged
 * autoUnlock, and from the default skins of owned vehicles. The last two sources are added back on
 * every load and stripped on save. Vehicle unlocks and config changes arrive through listeners
 * registered in the constructor and removed in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;


public class PlayerSkins : IDisposable, IProfileComponent
{
    public struct SkinUnlockedEvent { public SkinConfig skinConfig; }

    private PlayerProfile profile;
    private List<string> unlockedSkinIds = new List<string>();
    /// <summary>
    /// Cleared only by SetSeenSkins.
    /// </summary>
    private List<string> unlockedUnseenSkinIds = new List<string>();

    /// <summary>
    /// Ids with no config in the current game data are skipped rather than returned as null.
    /// </summary>
    public IEnumerable<SkinConfig> UnlockedSkins
    {
        get
        {
            return unlockedSkinIds.Select(id => GameConfigHandler.Instance.Data.GetSkinConfigById(id)).Where(s => s != null);
        }
    }
    
    public IEnumerable<SkinConfig> UnseenSkins
    {
        get
        {
            return unlockedUnseenSkinIds.Select(id => GameConfigHandler.Instance.Data.GetSkinConfigById(id)).Where(s => s != null);
        }
    }

    public PlayerSkins(PlayerProfile profile)
    {
        this.profile = profile;
        profile.Garage.OnVehicleUnlocked.AddListener(HandleVehicleUnlocked);
        GameConfigHandler.Instance.ConfigChanged += HandleGameConfigChanged;
    }

    public void Dispose()
    {
        profile.Garage.OnVehicleUnlocked.RemoveListener(HandleVehicleUnlocked);
        GameConfigHandler.Instance.ConfigChanged -= HandleGameConfigChanged;
    }

    private void HandleVehicleUnlocked( VehicleTemplate vehicleTemplate )
    {
        UnlockSkin(vehicleTemplate.defaultSkin, false);
        profile.MarkDirty();
    }

    private void HandleGameConfigChanged()
    {
        // Refresh profile cache with auto unlocked skins
        var userProfile = new UserProfileTO();
        // The owned vehicles go with it, so their default skins are derived again.
        userProfile.Vehicles = profile.AvailableVehicles.Select(id => new VehicleProfileTO { Template = id }).ToArray();
        // A round trip through a fresh transfer object drops ids with no config and re-derives
        // the auto-unlocked set from the new config.
        this.PopulateToTO(userProfile);
        this.PopulateFromTO(userProfile);
    }

    /// <summary>
    /// Each LiverySlot value is a bit position. Example: a mask of 5 (bits 0 and 2) gives the slots
    /// with values 0 and 2, in enum order.
    /// </summary>
    public List<LiverySlot> GetUnlockedLiveries()
    {
        var liveriesMask = GetUnlockedLiveriesMask();
        var liverySlots = (LiverySlot[])Enum.GetValues(typeof(LiverySlot));
        var unlockedLiveries = new List<LiverySlot>();
        for (int i = 0; i < liverySlots.Length; ++i) {
            var liverySlot = liverySlots[i];
            if ((liveriesMask & (1 << (int)liverySlot)) != 0) {
                unlockedLiveries.Add(liverySlot);
            }
        }
        return unlockedLiveries;
    }

    /// <summary>
    /// A slot counts as unlocked if any unlocked skin covers it; with no skins the mask is 0.
    /// </summary>
    public int GetUnlockedLiveriesMask()
    {
        var liveriesMask = 0;
        foreach (var skin in UnlockedSkins) {
            liveriesMask |= skin.liveries;
        }
        return liveriesMask;
    }

    /// <summary>
    /// Null skins and skins already unlocked are ignored, so the event fires once per skin. It does
    /// not mark the profile dirty; HandleVehicleUnlocked does that after calling it.
    /// </summary>
    public void UnlockSkin(SkinConfig skin, bool showAsNew)
    {
        if (skin != null && !unlockedSkinIds.Contains(skin.id)) {
            unlockedSkinIds.Add(skin.id);
            if (showAsNew) {
                unlockedUnseenSkinIds.Add(skin.id);
            }

            profile.EventBus.Fire(new SkinUnlockedEvent() { skinConfig = skin });
        }
    }

    /// <summary>
    /// Builds a distinct union of the stored ids, every autoUnlock id, and the default skins of the
    /// transfer object's vehicles; unseen ids are taken exactly as stored.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        // Bootstrap skins for each unlocked vehicle
        unlockedSkinIds = userProfile.UnlockedSkins
                                     .Concat(
                                         GameConfigHandler.Instance.Data.SkinConfigs
                                                          .Where(sc => sc.autoUnlock)
                                                          .Select(sc => sc.id)
                                     )
                                     .Concat(
                                         GetVehicleUnlockedSkins(
                                             userProfile.Vehicles
                                                        .Select(v => v.Template)
                                         )
                                     )
                                     .Distinct()
                                     .ToList();

        unlockedUnseenSkinIds = userProfile.UnseenSkins.ToList();
    }

    /// <summary>
    /// Keeps only ids with a config that are not autoUnlock and not the default skin of an
    /// available vehicle, since PopulateFromTO re-derives those.
    /// </summary>
    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.UnlockedSkins = unlockedSkinIds.Where(id => {
            // Filter out skins that cannot be unlocked by purchase
            var skin = GameConfigHandler.Instance.Data.GetSkinConfigById(id);
            return skin != null && !skin.autoUnlock;
        }).Except(GetVehicleUnlockedSkins(profile.AvailableVehicles)).ToArray();
        userProfile.UnseenSkins = unlockedUnseenSkinIds.ToArray();
    }

    private static IEnumerable<string> GetVehicleUnlockedSkins(IEnumerable<string> vehicleIds)
    {
        return vehicleIds
                .Select(v => GameConfigHandler.Instance.Data.GetPlayerVehicleDatabaseById(v))
                .Where(pv => pv != null)
                .Select(v => v.defaultSkin_id)
                .Where(s => !string.IsNullOrEmpty(s));
    }

    public bool IsLiveryUnlocked(LiverySlot livery)
    {
        return GetFirstSkinForSlot(livery) != null;
    }

    /// <summary>
    /// Searches in unlock order and returns null when no skin has the slot's bit.
    /// </summary>
    public SkinConfig GetFirstSkinForSlot(LiverySlot livery)
    {
        return UnlockedSkins.FirstOrDefault(s => (s.liveries & (1 << (int)livery)) != 0);
    }

    /// <summary>
    /// This checks the id list only, unlike UnlockedSkins, which skips ids with no config.
    /// </summary>
    public bool IsSkinUnlocked(SkinConfig skin)
    {
        return skin != null && unlockedSkinIds.Contains(skin.id);
    }

    public void SetSeenSkins()
    {
        unlockedUnseenSkinIds.Clear();
        profile.MarkDirty();
    }
}
