/*
 * Holds one player's saved state and the rules that change it: currencies, garage, stats, missions
 * and other components, league progress, upgrades, chests and deep-link rewards. The constructor
 * builds the components in a fixed order and wires resource and stat change listeners.
 * PopulateFromTO loads a transfer object into the profile and each component,
 * PostLoadProfileChecks then grants free unlocks and repairs state, and PopulateToTO writes
 * everything back. Mutating methods call MarkDirty so the shared ProfileUtil knows to save or
 * send. A set of running counters is updated on each tracked resource, high-score and tier change,
 * and CheckCounters compares it with a fresh recomputation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using com.torvinex.eventbus;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using com.torvinex.pangolin.server;
using Fabric.Answers;
using Pangolin.Utility;
using RakshaTO;
using RenviDex;
using UnityEngine;
using UnityEngine.Networking;
using Object = System.Object;

/// <summary>
/// Dispose detaches the static Apple Music subscription made in the constructor; until then the
/// static event holds a reference to this profile and keeps calling into it.
/// </summary>
public class PlayerProfile : IDisposable
{
    // character identifier of the current user
    public string LocalClide;
    /// <summary>
    /// Preferred over LocalClide by GetServerOrLocalClide whenever it is non-empty.
    /// </summary>
    public string ServerClide;
    public string Name;
    public string ProfileImage;

    /// <summary>
    /// Unlocked player upgrades, at most one entry per UpgradeType: UnlockUpgrade adds an entry at
    /// level 0 with one star and refuses a type already present, and presence here is what
    /// IsUpgradeUnlocked tests.
    /// </summary>
    public List<UpgradeItem> ItemUpgrades = new List<UpgradeItem>();
    /// <summary>
    /// Outer key is a chest id, inner key a reward id, value how many times that reward has been
    /// drawn from a Gacha_Box chest; AwardChest uses these counts to shrink each prize's remaining
    /// weight.
    /// </summary>
    public Dictionary<string, Dictionary<string, int>> BoxedGachaRecords = new Dictionary<string, Dictionary<string, int>>();

    /// <summary>
    /// Changed only in PopulateFromTO, PostLoadProfileChecks and LeaguePromotion; apart from the
    /// raw copy during loading, each change is paired with AddTierDelta so the counters that
    /// include the tier stay in step.
    /// </summary>
    public int LeagueTier { get; private set; }

    public int LeaguePosition;

    /// <summary>
    /// Set by UpdateScoreStats once a score beats the current tier's boss and cleared by
    /// LeaguePromotion; while it is set, further scores do not request another promotion.
    /// </summary>
    public bool LeagueBossKilled;

    /// <summary>
    /// Save format version; IsDataValidToLoad rejects a transfer object whose Version is below the
    /// config's MinimumSaveVersion.
    /// </summary>
    public int Version;

    public DateTime RegistrationTime;

    public readonly PlayerResources Resources;
    public readonly PlayerGarage Garage;
    public readonly PlayerStats Stats;
    public readonly PlayerMissions Missions;
    public readonly PlayerEvents Events;
    public readonly PlayerSkins Skins;
    public readonly PlayerAds Videos;
    public readonly PlayerBuffs Buffs;
    public readonly PlayerShop Shop;
    public readonly PlayerSubscriptions Subscriptions;

    /// <summary>
    /// Ids of deep-link entries already paid out; AwardDeepLinkReward refuses any id listed here.
    /// </summary>
    public List<string> RedeemedDeepLinkRewards = new List<string>();
    public List<string> CompletedTutorials = new List<string>();
    /// <summary>
    /// Ids of vehicles whose unlock requirements are met; PostLoadProfileChecks fills it and fires
    /// OnVehicleAvailable once per newly added id.
    /// </summary>
    public List<string> AvailableVehicles = new List<string>();
    public List<string> CompletedOnboardingFlows = new List<string>();

    public string DeeplinkRef;

    /// <summary>
    /// Changed through StartMaintenanceMode and StopMaintenanceMode, which notify App only on an
    /// actual flip, or copied in by PopulateFromTO.
    /// </summary>
    public bool IsInMaintenanceMode;

    public bool RequireNewName;

    /// <summary>
    /// Profile-local bus: CounterStatChange listens here for stat updates, and tutorial, chest,
    /// league and player-detail events are fired on it.
    /// </summary>
    public readonly EventBus EventBus = new EventBus();

    /// <summary>
    /// Sub-profiles in construction order; PopulateFromTO and PopulateToTO visit them in this order
    /// after the profile's own fields, and Dispose disposes each one.
    /// </summary>
    private List<IProfileComponent> Components = new List<IProfileComponent>();

    /// <summary>
    /// Running accumulators kept in step incrementally by the handlers in the Counters region;
    /// CheckCounters compares them with values recomputed from scratch. They are saved and loaded
    /// as deep copies.
    /// </summary>
    private UserCounters counters = new UserCounters();

    /// <summary>
    /// Fired by Upgrade after the cost is spent and the level raised.
    /// </summary>
    public readonly Command<PlayerUpgrades, UpgradeType> OnPlayerUpgraded = new Command<PlayerUpgrades, UpgradeType>();

    /// <summary>
    /// Fired by UnlockUpgrade after the new entry is added to ItemUpgrades.
    /// </summary>
    public readonly Command<PlayerUpgrades, UpgradeType> OnPlayerUpgradeUnlocked =
        new Command<PlayerUpgrades, UpgradeType>();

    public PlayerProfile()
    {
        // Resources is created first and its Changed listener registered before any other
        // component exists, so resource changes made by later components reach
        // CounterResourceChange.
        Components.Add(Resources = new PlayerResources(this));
        Resources.Changed.Add(CounterResourceChange);
        Resources.AddInternalChangedListener();
        Components.Add(Garage = new PlayerGarage(this));
        Components.Add(Stats = new PlayerStats(this));
        // ElementAtOrDefault yields 0 for any part the parsed sequence lacks, so a version with
        // three parts records the build stat as 0.
        var parsedVersion = VersionCompare.ParseVersion(BuildConfig.Version);
        Stats.Add(StatType.ClientVersionMajor, parsedVersion.ElementAtOrDefault(0), null);
        Stats.Add(StatType.ClientVersionMinor, parsedVersion.ElementAtOrDefault(1), null);
        Stats.Add(StatType.ClientVersionBugfix, parsedVersion.ElementAtOrDefault(2), null);
        Stats.Add(StatType.ClientVersionBuild, parsedVersion.ElementAtOrDefault(3), null);
        Components.Add(Missions = new PlayerMissions(this));
        Components.Add(Events = new PlayerEvents(this));
        Components.Add(Videos = new PlayerAds(this));
        Components.Add(Buffs = new PlayerBuffs(this));
        Components.Add(Skins = new PlayerSkins(this));
        Components.Add(Shop = new PlayerShop(this));
        Components.Add(Subscriptions = new PlayerSubscriptions(this));

        // CounterStatChange receives the StatUpdate messages published on this profile's EventBus
        // and keeps the high-score terms of the counters in step.
        EventBus.AddListener<PlayerStats.StatUpdate>(CounterStatChange);
        Stats.InitListeners();

        // This static subscription is the one Dispose removes.
        SAAppleMusic.OnAppleMusicStateChanged += HandleAppleMusicStateChanged;
    }

    public void Dispose()
    {
        SAAppleMusic.OnAppleMusicStateChanged -= HandleAppleMusicStateChanged;

        // Each component is disposed in construction order.
        foreach (var component in Components)
        {
            component.Dispose();
        }
    }

    /// <summary>
    /// Called at the end of PopulateFromTO: records the platform and Apple Music subscription flags
    /// as stats, then tries the one-time music gift.
    /// </summary>
    private void InitMusicStats()
    {
        Stats.Set(StatType.IsIosPlatform, Application.platform == RuntimePlatform.IPhonePlayer ? 1 : 0);
        Stats.Set(StatType.AppleMusicSub, IsMusicSetup() ? 1 : 0);
        CheckMusicGift();
    }

    /// <summary>
    /// True only for the two statuses that allow catalog playback or adding to the cloud library;
    /// any other status counts as not set up.
    /// </summary>
    private bool IsMusicSetup()
    {
        return SAAppleMusic.AppleMusicStatus == eAppleMusicStatus.APPLE_MUSIC_CAN_PLAY_FROM_CATALOG ||
               SAAppleMusic.AppleMusicStatus == eAppleMusicStatus.APPLE_MUSIC_CAN_ADD_TO_CLOUD_MUSIC_LIBRARY;
    }

    private void CheckMusicGift()
    {
        Logger.LogCh("music status", "checking music gift status. claimed stat: ",
            Stats.Get(StatType.AppleMusicGiftClaimed, StatScopeType.Global),
            SAAppleMusic.AppleMusicStatus.ToString("g"));
        // All conditions are needed: gift never claimed, music set up, and a configured reward.
        // The claimed stat is set only after AwardChest reports Success, so a failed award is
        // tried again on the next load or status change.
        if (Stats.Get(StatType.AppleMusicGiftClaimed, StatScopeType.Global) == 0 &&
            IsMusicSetup() &&
            GameConfigHandler.Instance.Data.MusicConfig != null &&
            GameConfigHandler.Instance.Data.MusicConfig.AppleMusicSyncReward != null)
        {
            // Passing true for addToPurchaseStats counts currency from this reward in the Bought
            // stats.
            var result = AwardChest(GameConfigHandler.Instance.Data.MusicConfig.AppleMusicSyncReward, true, false);

            if (result == AwardChestResult.Success)
            {
                PangolinAnalytics.TrackAppleMusicSync();
                Stats.Set(StatType.AppleMusicGiftClaimed, 1);
            }
        }
    }

    /// <summary>
    /// The event's arguments are ignored; the current status is read back from SAAppleMusic
    /// instead.
    /// </summary>
    private void HandleAppleMusicStateChanged(eIOSMusicLibraryStatus iosMusicStatus,
        eAppleMusicStatus appleMusicStatus, eStoreCountryCodeState storeCountryCodeState, string musicStoreCountry)
    {
        Stats.Set(StatType.AppleMusicSub, IsMusicSetup() ? 1 : 0);
        CheckMusicGift();
    }

    /// <summary>
    /// Falls back to LocalClide when ServerClide is null or empty.
    /// </summary>
    public string GetServerOrLocalClide()
    {
        string clide = ServerClide;
        if (string.IsNullOrEmpty(clide))
        {
            clide = LocalClide;
        }

        return clide;
    }

    /// <summary>
    /// A flow already recorded is ignored and does not mark the profile dirty.
    /// </summary>
    public void CompleteOnboardingFlow(OnboardingFlowTemplate onboardingFlow)
    {
        if (CompletedOnboardingFlows.Contains(onboardingFlow.id))
        {
            return;
        }

        CompletedOnboardingFlows.Add(onboardingFlow.id);
        MarkDirty();
    }

    /// <summary>
    /// Returns false and changes nothing when IsDataValidToLoad fails; otherwise copies the profile
    /// fields, lets each component read its own part, then restores or rebuilds the counters and
    /// refreshes the music stats.
    /// </summary>
    public bool PopulateFromTO(UserProfileTO userProfile)
    {
        if (!IsDataValidToLoad(userProfile))
        {
            Logger.ErrorCh("save", "ProfileTO invalid.");
            return false;
        }

        LocalClide = userProfile.LocalClide;
        ServerClide = userProfile.ServerClide;
        Version = userProfile.Version;
        Name = userProfile.Name;
        RequireNewName = userProfile.RequireNewName;
        IsInMaintenanceMode = userProfile.IsInMaintenanceMode;
        // Each list is a fresh copy, so later edits to the profile do not write into the transfer
        // object's arrays.
        ItemUpgrades = new List<UpgradeItem>(userProfile.ItemUpgrades);
        CompletedTutorials = new List<string>(userProfile.CompletedTutorials);
        AvailableVehicles = new List<string>(userProfile.AvailableVehicles);
        CompletedOnboardingFlows = new List<string>(userProfile.CompletedOnboardingFlows);
        RedeemedDeepLinkRewards = new List<string>(userProfile.RedeemedDeepLinkRewards);
        DeeplinkRef = userProfile.DeeplinkRef;
        ProfileImage = userProfile.ProfileImage;
        LeagueTier = userProfile.LeagueTier;
        // A stored tier of 0 is treated as tier 1. AddTierDelta(1) here updates the counters
        // currently in memory, before they are replaced or rebuilt below.
        if (LeagueTier == 0)
        {
            LeagueTier = 1;
            AddTierDelta(1);
        }

        LeaguePosition = userProfile.LeaguePosition;
        LeagueBossKilled = userProfile.LeagueBossKilled;
        // Flattens the record arrays into nested dictionaries; ToDictionary throws
        // ArgumentException if a chest id, or a box key within one chest, appears twice.
        BoxedGachaRecords = userProfile.BoxedGachaRecords.ToDictionary(r => r.chestId, r =>
            r.openedBoxKeys.ToDictionary(obk => obk.boxKey, obk => obk.count));
        foreach (var component in Components)
        {
            component.PopulateFromTO(userProfile);
        }

        // A saved counter set is deep-copied so the transfer object and the profile do not share
        // it; without one, the counters are computed from the values just loaded.
        if (userProfile.Counters != null)
        {
            counters = (UserCounters) userProfile.Counters.DeepCopy();
        }
        else
        {
            SetupCounters();
        }

        // accum8 is recomputed on every load, whichever branch ran, because it depends on the
        // local id and, on Android, on packaged files, and is rebuilt from those rather than taken
        // from the save.
        InitAccum8(counters);
        InitMusicStats();
        return true;
    }

    /// <summary>
    /// Builds a new transfer object from the current state: profile fields first, then counters,
    /// then each component adds its own part.
    /// </summary>
    public UserProfileTO PopulateToTO()
    {
        UserProfileTO userProfile = new UserProfileTO();
        userProfile.ServerClide = ServerClide;
        userProfile.LocalClide = LocalClide;
        userProfile.Version = Version;
        userProfile.Name = Name;
        userProfile.ProfileImage = ProfileImage;
        // The registration time comes from DeviceSettings, not from the RegistrationTime field.
        userProfile.RegistrationDateTs = DeviceSettings.RegistrationTimestamp;
        userProfile.ItemUpgrades = ItemUpgrades.ToArray();
        userProfile.CompletedTutorials = CompletedTutorials.ToArray();
        userProfile.AvailableVehicles = AvailableVehicles.ToArray();
        userProfile.CompletedOnboardingFlows = CompletedOnboardingFlows.ToArray();
        userProfile.RedeemedDeepLinkRewards = RedeemedDeepLinkRewards.ToArray();
        userProfile.DeeplinkRef = DeeplinkRef;
        userProfile.LeagueTier = LeagueTier;
        userProfile.LeaguePosition = LeaguePosition;
        userProfile.LeagueBossKilled = LeagueBossKilled;
        // Stamped with the current UTC time in Unix seconds on each export.
        userProfile.LastSaveSecs = DateUtils.DateTimeToUnixSecs(DateTime.UtcNow);
        userProfile.RequireNewName = RequireNewName;
        userProfile.IsInMaintenanceMode = IsInMaintenanceMode;
        userProfile.BoxedGachaRecords = BoxedGachaRecords.Select(r => new BoxedGachaRecordTO
        {
            chestId = r.Key,
            openedBoxKeys = r.Value.Select(s => new BoxedGachaRecordKeyCountTO {boxKey = s.Key, count = s.Value})
                .ToArray()
        }).ToArray();

        // Deep copy, so later counter updates do not change the exported object.
        userProfile.Counters = (UserCounters) counters.DeepCopy();

        foreach (var component in Components)
        {
            component.PopulateToTO(userProfile);
        }

        return userProfile;
    }

    /// <summary>
    /// Always flags the profile for saving. needsSendingSoon can only raise NeedsSending, never
    /// clear it, and forceSave additionally calls Save right away.
    /// </summary>
    public void MarkDirty(bool forceSave = false, bool needsSendingSoon = false)
    {
        App.Instance.ProfileUtil.NeedsSaving = true;
        if (!App.Instance.ProfileUtil.NeedsSending && needsSendingSoon)
        {
            App.Instance.ProfileUtil.NeedsSending = needsSendingSoon;
        }

        if (forceSave)
        {
            App.Instance.ProfileUtil.Save();
        }
    }

    /// <summary>
    /// HighScoresBeaten counts strict improvements: newScore is compared with the stored global
    /// high score before HighScore is updated, so a tie does not count.
    /// </summary>
    public void UpdateScoreStats(long newScore)
    {
        if (newScore > Stats.Get(StatType.HighScore, StatScopeType.Global))
        {
            Stats.Add(StatType.HighScoresBeaten, 1);
        }

        // The third argument is a condition on the current value that only a strictly higher score
        // passes.
        Stats.Set(StatType.HighScore, newScore, current => newScore > current);

        // A score past the tier's boss kills it; the flag stays until the promotion arrives, and
        // login asks for the promotion again while it is set.
        LeagueRoomTemplate league = GameConfigHandler.Instance.GetLeagueRoom(LeagueTier);
        // Example: with BossScoreToBeat 5000, a score of 5000 does not count and 5001 does. The
        // request asks for the next tier up; LeagueTier itself changes only when LeaguePromotion
        // runs.
        if (!LeagueBossKilled && league != null && newScore > league.BossScoreToBeat)
        {
            LeagueBossKilled = true;
            Stats.Add(StatType.LeagueBossesKilled, 1);
            MarkDirty();
            App.Instance.Network.RequestLeaguePromotion(LeagueTier + 1);
        }
    }

    /// <summary>
    /// A name change is counted only when the name actually differs, but the image is always
    /// replaced, analytics tracked, the profile marked dirty and PlayerDetailsChangedEvent fired.
    /// </summary>
    public void SetNameAndProfileImage(string name, string profileImage)
    {
        if (Name != name)
        {
            Name = name;
            Stats.Add(StatType.NameChanges, 1);
        }

        ProfileImage = profileImage;

        PangolinAnalytics.TrackUserProperties();
        MarkDirty();

        EventBus.Fire(new PlayerProfileUtil.PlayerDetailsChangedEvent() {PlayerProfile = this});
    }

    /// <summary>
    /// Both maintenance methods notify App only when the flag actually flips, so repeated calls
    /// have no effect.
    /// </summary>
    public void StopMaintenanceMode()
    {
        if (!IsInMaintenanceMode)
        {
            return;
        }

        IsInMaintenanceMode = false;
        App.Instance.UpdateMaintenanceMode();
    }

    public void StartMaintenanceMode()
    {
        if (IsInMaintenanceMode)
        {
            return;
        }

        IsInMaintenanceMode = true;
        App.Instance.UpdateMaintenanceMode();
    }

    /// <summary>
    /// Checks each tutorial not yet completed: the global value of its stat is compared with Amount
    /// using the template's Test. A match fires TutorialStartedEvent; a OnceOnly tutorial is then
    /// recorded as completed and never fires again, while others fire on every call whose condition
    /// holds.
    /// </summary>
    public void CheckTutorials()
    {
        foreach (var tutorialTemplate in GameConfigHandler.Instance.Data.TutorialDatabase)
        {
            if (CompletedTutorials.Contains(tutorialTemplate.id))
            {
                continue;
            }

            var amount = Stats.Get(tutorialTemplate.Stat, StatScopeType.Global);
            var shouldFire = false;
            // An EqualityType without a case leaves shouldFire false. Example: Test LessThan with
            // Amount 3 fires for a stat of 2 but not for 3.
            switch (tutorialTemplate.Test)
            {
                case EqualityType.EqualTo:
                    shouldFire = amount == tutorialTemplate.Amount;
                    break;
                case EqualityType.LessThan:
                    shouldFire = amount < tutorialTemplate.Amount;
                    break;
                case EqualityType.GreaterThan:
                    shouldFire = amount > tutorialTemplate.Amount;
                    break;
                case EqualityType.LessThanOrEqual:
                    shouldFire = amount <= tutorialTemplate.Amount;
                    break;
                case EqualityType.GreaterThanOrEqual:
                    shouldFire = amount >= tutorialTemplate.Amount;
                    break;
                case EqualityType.NotEqual:
                    shouldFire = amount != tutorialTemplate.Amount;
                    break;
            }

            if (shouldFire)
            {
                EventBus.Fire(new PlayerProfileUtil.TutorialStartedEvent() {TutorialTemplate = tutorialTemplate});
                if (tutorialTemplate.OnceOnly)
                {
                    CompletedTutorials.Add(tutorialTemplate.id);
                    MarkDirty();
                }
            }
        }
    }

    /// <summary>
    /// Run after loading. Grants the starting vehicle and each free item, records newly available
    /// vehicles, repairs a zero tier and mirrors currency amounts into stats, finishing with a
    /// counter check.
    /// </summary>
    public void PostLoadProfileChecks()
    {
        // The starting vehicle is added to AvailableVehicles without the requirement check and
        // without firing OnVehicleAvailable.
        Garage.UnlockVehicle(GameConfigHandler.Instance.Data.GlobalConfig.StartingVehicle, OpTypes.Real);
        if (!AvailableVehicles.Contains(GameConfigHandler.Instance.Data.GlobalConfig.StartingVehicle.id))
        {
            AvailableVehicles.Add(GameConfigHandler.Instance.Data.GlobalConfig.StartingVehicle.id);
        }

        foreach (VehicleTemplate vehicleTemplate in GameConfigHandler.Instance.Data.PlayerVehicleDatabase)
        {
            var missingRequirements = Garage.CheckVehicleUnlockValidation(vehicleTemplate);

            // A null or empty list of missing requirements means the vehicle is available;
            // OnVehicleAvailable fires only the first time its id is added, so reloads do not
            // repeat it.
            if (missingRequirements == null || missingRequirements.Count == 0)
            {
                if (!AvailableVehicles.Contains(vehicleTemplate.id))
                {
                    AvailableVehicles.Add(vehicleTemplate.id);
                    App.Instance.ProfileUtil.OnVehicleAvailable.Fire(vehicleTemplate);
                }
            }

            // A vehicle with no unlock cost is unlocked for free whatever the availability result
            // above.
            if (vehicleTemplate.unlockCost == null)
            {
                Garage.UnlockVehicle(vehicleTemplate, OpTypes.Real);
            }
        }

        // Transformation vehicles go through the same availability and free-unlock steps as player
        // vehicles.
        foreach (VehicleTemplate vehicleTemplate in GameConfigHandler.Instance.Data.TransformationVehicleDatabase)
        {
            var missingRequirements = Garage.CheckVehicleUnlockValidation(vehicleTemplate);

            if (missingRequirements == null || missingRequirements.Count == 0)
            {
                if (!AvailableVehicles.Contains(vehicleTemplate.id))
                {
                    AvailableVehicles.Add(vehicleTemplate.id);
                    App.Instance.ProfileUtil.OnVehicleAvailable.Fire(vehicleTemplate);
                }
            }

            if (vehicleTemplate.unlockCost == null)
            {
                Garage.UnlockVehicle(vehicleTemplate, OpTypes.Real);
            }
        }

        // For each owned vehicle and drone, upgrades whose unlockCost is null are unlocked. The
        // templates are read directly; vehicle templates were already checked to exist by
        // IsDataValidToLoad during loading.
        foreach (VehicleProfileTO vehicle in Garage.Vehicles)
        {
            VehicleTemplate template = GameConfigHandler.Instance.GetVehicleById(vehicle.Template);
            foreach (UpgradeItem upgradeItem in template.upgradeOptions)
            {
                if (upgradeItem.unlockCost == null)
                {
                    Garage.UnlockVehicleUpgrade(template, upgradeItem.upgradeType, OpTypes.Real);
                }
            }
        }

        foreach (DroneProfileTO drone in Garage.Drones)
        {
            DroneTemplate template = GameConfigHandler.Instance.GetDroneById(drone.Template);
            foreach (UpgradeItem upgradeItem in template.upgradeOptions)
            {
                if (upgradeItem.unlockCost == null)
                {
                    Garage.UnlockDroneUpgrade(template, upgradeItem.upgradeType, OpTypes.Real);
                }
            }
        }

        // Free player-wide upgrades go through UnlockUpgrade, which returns an error without
        // changes for types already in ItemUpgrades.
        foreach (UpgradeItem upgradeItem in GameConfigHandler.Instance.Data.GlobalConfig.PlayerUpgradeSet.upgradeOptions)
        {
            if (upgradeItem.unlockCost == null)
            {
                UnlockUpgrade(GameConfigHandler.Instance.Data.GlobalConfig.PlayerUpgradeSet, upgradeItem.upgradeType,
                    OpTypes.Real);
            }
        }

        // Same zero-tier repair as in PopulateFromTO, with the matching counter update.
        if (LeagueTier == 0)
        {
            LeagueTier = 1;
            AddTierDelta(1);
        }

        // migrate to stats
        Stats.Set(StatType.SoftCurrency1Amount, Resources.Get(ResourceType.SoftCurrency1));
        Stats.Set(StatType.SoftCurrency2Amount, Resources.Get(ResourceType.SoftCurrency2));
        Stats.Set(StatType.PremiumCurrencyAmount, Resources.Get(ResourceType.PremiumCurrency));
        Stats.Set(StatType.SoftCurrency2MaxAmount, Resources.Get(ResourceType.MaxSoftCurrency2));
        Stats.Set(StatType.EventCurrency1Amount, Resources.Get(ResourceType.EventCurrency1));
        Stats.Set(StatType.PickupCurrency1Amount, Resources.Get(ResourceType.PickupCurrency1));

        // Runs last so it sees the state after all free unlocks and the tier repair.
        CheckCounters("PostLoadProfileChecks");
    }

    /// <summary>
    /// Rejects null, a save older than MinimumSaveVersion, and any save owning a vehicle whose
    /// template is missing from config, logging a warning for each. Example: MinimumSaveVersion 4
    /// rejects Version 3 and accepts 4.
    /// </summary>
    private bool IsDataValidToLoad(UserProfileTO userProfile)
    {
        if (userProfile == null)
        {
            Logger.WarnCh("save", "Failed to load save. UserProfileTO was null.");
            return false;
        }

        int minimumSaveVersion = GameConfigHandler.Instance.Data.GlobalConfig.MinimumSaveVersion;
        if (userProfile.Version < minimumSaveVersion)
        {
            Logger.WarnCh("save", "Failed to load save. Version was " + userProfile.Version +
                                  " but config minimum is " + minimumSaveVersion);
            return false;
        }

        foreach (VehicleProfileTO vehicle in userProfile.Vehicles)
        {
            if (GameConfigHandler.Instance.GetVehicleById(vehicle.Template) == null)
            {
                Logger.WarnCh("save",
                    "Trying to load an invalid save: you have a vehicle that doesn't exist: " + vehicle.Template);
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Checks run in order: empty ref, unknown ref, entry without reward, already redeemed. When op
    /// is not Real nothing changes and Success only means the reward could be claimed. With Real,
    /// the id is recorded only if AwardChest succeeds, but the profile is marked dirty and Success
    /// returned either way.
    /// </summary>
    public AwardDeepLinkRewardResult AwardDeepLinkReward(string refID, OpTypes op = OpTypes.Real)
    {
        if (string.IsNullOrEmpty(refID))
        {
            return AwardDeepLinkRewardResult.Failed_InvalidRefID;
        }

        // Entries are matched by schemeRef, while redemption is recorded by the entry's id.
        var deepLink =
            ArrayUtils.Find(GameConfigHandler.Instance.Data.DeeplinkRewards, s => s.schemeRef == refID);

        if (deepLink == null)
        {
            return AwardDeepLinkRewardResult.Failed_InvalidDeepLink;
        }

        if (deepLink.reward == null)
        {
            return AwardDeepLinkRewardResult.Failed_InvalidDeepLinkReward;
        }

        if (RedeemedDeepLinkRewards.Contains(deepLink.id))
        {
            return AwardDeepLinkRewardResult.Failed_DeepLinkAlreadyAwarded;
        }

        if (op == OpTypes.Real)
        {
            AwardChestResult chestResult = AwardChest(deepLink.reward, true, false);
            if (chestResult == AwardChestResult.Success)
            {
                RedeemedDeepLinkRewards.Add(deepLink.id);
            }

            MarkDirty();
        }

        return AwardDeepLinkRewardResult.Success;
    }

    /// <summary>
    /// Keeps the first ref: later calls are ignored once DeeplinkRef is non-empty.
    /// </summary>
    public void SetDeeplinkRef(string refId)
    {
        if (string.IsNullOrEmpty(DeeplinkRef))
        {
            DeeplinkRef = refId;
        }
    }

    /// <summary>
    /// Returns null when the template has no option for the type; otherwise a list of the unmet
    /// requirement objects (other vehicle not owned, player level too low, global stat too low),
    /// empty when all are met.
    /// </summary>
    public List<object> CheckUnlockValidation(PlayerUpgrades template, UpgradeType type)
    {
        var missingRequirements = new List<object>();
        UpgradeItem upgradeItem = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (upgradeItem == null)
        {
            return null;
        }

        VehicleUnlockRequirementOtherVehicle requireVehicle = upgradeItem.requireOtherVehicle;
        if (requireVehicle != null && Garage.Vehicles.Find(s => s.Template == requireVehicle.vehicle_id) == null)
        {
            missingRequirements.Add(requireVehicle);
        }

        VehicleUnlockRequirementPlayerLevel requirePlayerLevel = upgradeItem.requirePlayerLevel;
        if (requirePlayerLevel != null && Resources.Level < requirePlayerLevel.level)
        {
            missingRequirements.Add(requirePlayerLevel);
        }

        VehicleUnlockRequirementStat requireStat = upgradeItem.requireStat;
        if (requireStat != null)
        {
            // The stat is compared as a float and an equal value passes. Example: with requirement
            // value 10, a stat of 10 is met and 9 is listed as missing.
            float stat = Stats.Get(requireStat.stat, StatScopeType.Global);
            if (stat < requireStat.value)
            {
                missingRequirements.Add(requireStat);
            }
        }

        return missingRequirements;
    }

    /// <summary>
    /// Returns 0 both for a locked upgrade and for one unlocked at level 0; IsUpgradeUnlocked tells
    /// the two apart.
    /// </summary>
    public int GetUpgradeLevel(UpgradeType type)
    {
        int count = 0;
        UpgradeItem itemUpgrade = ItemUpgrades.Find(s => s.upgradeType == type);
        if (itemUpgrade == null)
        {
            return count;
        }

        count = itemUpgrade.level;
        return count;
    }

    /// <summary>
    /// Returns the cost of the next level, or null when there is none. It uses the template's
    /// maxLevel, not the star-based cap that Upgrade applies.
    /// </summary>
    public Resource GetUpgradeCost(PlayerUpgrades template, UpgradeType type)
    {
        // Example: maxLevel 5 at level 3 gives 4 < 5, so levelCost[3] is returned; at level 4 the
        // test 5 >= 5 returns null, matching Upgrade's level >= maxLevel - 1 refusal.
        int level = GetUpgradeLevel(type);
        int maxLevel = GetUpgradeMaxLevel(template, type);

        if (level + 1 >= maxLevel) //The next level would hit it
        {
            return null;
        }

        UpgradeItem itemUpgrade = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (itemUpgrade == null)
        {
            return null;
        }

        UpgradeItem nextItemUpgrade = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        return nextItemUpgrade == null ? null : itemUpgrade.levelCost[GetUpgradeLevel(type)];
    }

    /// <summary>
    /// Returns 0 for a null template or an unknown type, otherwise the option's maxLevel.
    /// </summary>
    public int GetUpgradeMaxLevel(PlayerUpgrades template, UpgradeType type)
    {
        int maxLevel = 0;
        if (template == null)
        {
            return maxLevel;
        }

        UpgradeItem itemUpgrade = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (itemUpgrade == null)
        {
            return maxLevel;
        }

        UpgradeItem nextItemUpgrade = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (nextItemUpgrade == null)
        {
            return maxLevel;
        }

        maxLevel = itemUpgrade.maxLevel;
        return maxLevel;
    }

    /// <summary>
    /// Unlocked means an entry for the type exists in ItemUpgrades, whatever its level or stars.
    /// </summary>
    public bool IsUpgradeUnlocked(UpgradeType type)
    {
        UpgradeItem profileItem = ItemUpgrades.Find(s => s.upgradeType == type);
        if (profileItem == null)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure is returned. With OpTypes.Real the cost
    /// for the current level is spent, the level raised by one and OnPlayerUpgraded fired; other op
    /// types only validate.
    /// </summary>
    public UpgradeResult Upgrade(PlayerUpgrades template, UpgradeType type, OpTypes opType = OpTypes.Real)
    {
        if (template == null)
        {
            return UpgradeResult.Error_InvalidTemplate;
        }

        UpgradeItem templateItem = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (templateItem == null)
        {
            return UpgradeResult.Error_InvalidUpgradeType;
        }

        UpgradeItem profileItem = ItemUpgrades.Find(s => s.upgradeType == type);
        if (profileItem == null)
        {
            return UpgradeResult.Error_UpgradeFeatureNotUnlocked;
        }

        // Star-limited upgrades have stars * levelsPerStar levels. Example: 2 stars with 5 levels
        // per star gives maxLevel 10, and the level can be raised only while it is below 9.
        var maxLevel = templateItem.stars > 0 ? profileItem.stars * templateItem.levelsPerStar : templateItem.maxLevel;
        if (profileItem.level >= maxLevel - 1)
        {
            return UpgradeResult.Error_MaxLevelReached;
        }

        // levelCost is indexed by the current level, so it needs at least level + 1 entries; a
        // shorter array or a null entry is reported as invalid cost data.
        if (templateItem.levelCost.Length <= profileItem.level)
        {
            return UpgradeResult.Error_InvalidLevelCostData;
        }

        Resource cost = templateItem.levelCost[profileItem.level];
        if (cost == null)
        {
            return UpgradeResult.Error_InvalidLevelCostData;
        }

        if (!Resources.CanAfford(cost))
        {
            return UpgradeResult.Error_CantAffordUpgrade;
        }

        if (opType == OpTypes.Real)
        {
            Resources.Spend(cost);
            profileItem.level++;
            OnPlayerUpgraded.Fire(template, type);
            // Sound and purchase tracking happen only for a cost with a positive amount; free
            // levels skip both.
            if (cost.amount > 0)
            {
                if (templateItem != null && !string.IsNullOrEmpty(templateItem.sfx))
                {
                    App.Instance.Sound.Play(templateItem.sfx);
                }

                PangolinAnalytics.TrackIGPurchase(template.id, "Pickup", type, cost);
            }

            MarkDirty();
        }

        return UpgradeResult.Success;
    }

    /// <summary>
    /// Raises the entry's stars by one, up to the template's star count, at no cost. For
    /// star-limited upgrades each extra star raises Upgrade's level cap by levelsPerStar. Only
    /// OpTypes.Real changes state.
    /// </summary>
    public UpgradeStarsResult UpgradeStars(PlayerUpgrades template, UpgradeType type, OpTypes opType = OpTypes.Real)
    {
        if (template == null)
        {
            return UpgradeStarsResult.Error_InvalidTemplate;
        }

        UpgradeItem templateItem = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (templateItem == null)
        {
            return UpgradeStarsResult.Error_InvalidUpgradeType;
        }

        if (templateItem.stars == 0)
        {
            return UpgradeStarsResult.Error_UpgradeHasNoStarLimit;
        }

        UpgradeItem profileItem = ItemUpgrades.Find(s => s.upgradeType == type);
        if (profileItem == null)
        {
            return UpgradeStarsResult.Error_UpgradeNotUnlocked;
        }

        if (profileItem.stars >= templateItem.stars)
        {
            return UpgradeStarsResult.Error_AlreadyAtMaximumStars;
        }

        if (opType == OpTypes.Real)
        {
            profileItem.stars++;
        }

        return UpgradeStarsResult.Success;
    }

    /// <summary>
    /// Requirements are checked before ownership, so a type already unlocked that now misses a
    /// requirement reports Error_RequirementNotMet. A null unlockCost means the unlock is free.
    /// </summary>
    public UnlockUpgradeResult UnlockUpgrade(PlayerUpgrades template, UpgradeType type, OpTypes opType = OpTypes.Real)
    {
        if (template == null)
        {
            return UnlockUpgradeResult.Error_InvalidTemplate;
        }

        UpgradeItem templateItem = ArrayUtils.Find(template.upgradeOptions, s => s.upgradeType == type);
        if (templateItem == null)
        {
            return UnlockUpgradeResult.Error_InvalidUpgradeType;
        }

        // CheckUnlockValidation returns null only for an unknown type, which the lookup just above
        // has already excluded.
        List<object> missingRequirements = CheckUnlockValidation(template, type);
        if (missingRequirements.Count > 0)
        {
            return UnlockUpgradeResult.Error_RequirementNotMet;
        }

        UpgradeItem profileItem = ItemUpgrades.Find(s => s.upgradeType == type);
        if (profileItem != null)
        {
            return UnlockUpgradeResult.Error_UpgradeFeatureAlreadyUnlocked;
        }

        Resource cost = templateItem.unlockCost;
        if (cost != null && !Resources.CanAfford(cost))
        {
            return UnlockUpgradeResult.Error_CantAffordUnlock;
        }

        if (opType == OpTypes.Real)
        {
            if (cost != null)
            {
                Resources.Spend(cost);
            }

            // New entries start at level 0 with one star, so a star-limited upgrade begins with
            // levelsPerStar levels of headroom.
            ItemUpgrades.Add(new UpgradeItem {level = 0, upgradeType = type, stars = 1});
            OnPlayerUpgradeUnlocked.Fire(template, type);
            MarkDirty();
        }

        return UnlockUpgradeResult.Success;
    }

    /// <summary>
    /// Rewards come from the room of the tier being left, read before LeagueTier changes. The delta
    /// may exceed 1 and goes to AddTierDelta so the counters follow. Example: from tier 2 to tier 4
    /// pays tier 2's rewards and applies a delta of 2.
    /// </summary>
    public void LeaguePromotion(int toTier)
    {
        var league = GameConfigHandler.Instance.GetLeagueRoom(LeagueTier);
        foreach (var resource in league.Rewards)
        {
            Resources.Add(resource, autoUpdateUI: true);
        }


        var delta = toTier - LeagueTier;

        LeagueTier = toTier;
        AddTierDelta(delta);
        LeagueBossKilled = false;
        Stats.Add(StatType.LeaguePromotions, 1);
        MarkDirty();

        EventBus.Fire(new PlayerProfileUtil.LeaguePromotionEvent {League = toTier});
    }


    /// <summary>
    /// Total draws recorded for a chest across all its prizes; 0 for a chest never drawn.
    /// </summary>
    public int GetNumberOfChestItemsConsumed(string chestId)
    {
        var map = BoxedGachaRecords.TryGetValue(chestId, out var boxKeys) ? boxKeys : null;
        return map != null
            ? map.Sum(v => v.Value)
            : 0;
    }

    /// <summary>
    /// Selects rewards by chest type, announces them with ChestAwardingEvent, applies them, updates
    /// boxed-draw counts for Gacha_Box and marks the profile dirty. A null chest or unknown type
    /// returns Error_InvalidChest; an empty selection returns Error_NoRewards before any side
    /// effect.
    /// </summary>
    public AwardChestResult AwardChest(ChestTemplate chest, bool addToPurchaseStats = false,
        bool userInitiated = false)
    {
        if (chest == null)
        {
            return AwardChestResult.Error_InvalidChest;
        }

        var alreadyOpenedRewards = BoxedGachaRecords.TryGetValue(chest.id, out var boxKeys) ? boxKeys : null;

        var randomizedReward = new List<Reward>();
        var rewards = chest.GetRewards();
        switch (chest.chestType)
        {
            // All grants every reward, each applied quantity times below.
            case ChestType.All:
                randomizedReward.AddRange(rewards);
                break;
            case ChestType.Gacha_Any:
                // Gacha_Any weights each reward by Weighting times quantity, so quantity makes a
                // prize likelier rather than larger; only one copy is applied.
                var gachaReward =
                    GameSessionModel.SelectWeighted(rewards, r => r.Weighting * r.quantity);
                if (gachaReward != null)
                {
                    randomizedReward.Add(gachaReward);
                }

                break;
            case ChestType.Gacha_Box:
                // Gacha_Box weights by remaining copies: Weighting times (quantity minus times
                // already drawn), floored at 0. Example: Weighting 10, quantity 3, drawn once
                // gives 20; drawn three times gives 0, so an emptied prize can no longer be
                // picked.
                var gachaBoxReward = GameSessionModel.SelectWeighted(rewards, reward =>
                {
                    var boxedPrizeOpenedCount = 0;
                    alreadyOpenedRewards?.TryGetValue(reward.Id, out boxedPrizeOpenedCount);
                    return reward.Weighting * Mathf.Max(0, reward.quantity - boxedPrizeOpenedCount);
                });
                if (gachaBoxReward != null)
                {
                    randomizedReward.Add(gachaBoxReward);
                }

                break;
            default:
                return AwardChestResult.Error_InvalidChest;
        }

        if (randomizedReward.Count == 0)
        {
            return AwardChestResult.Error_NoRewards;
        }

        EventBus.Fire(new ChestAwardingEvent {ChestTemplate = chest, Rewards = randomizedReward.ToArray(), UserInitiated = userInitiated});

        var needsBoxedGachaCountUpdate = false;

        for (var i = 0; i < randomizedReward.Count; i++)
        {
            var rew = randomizedReward[i];

            // Only the All type applies quantity copies; a gacha pick applies a single copy.
            if (chest.chestType == ChestType.All)
            {
                ApplyReward(rew, chest.id, addToPurchaseStats);
            }
            else
            {
                // single item
                ApplySingleReward(rew, chest.id, addToPurchaseStats);
            }

            // The count from alreadyOpenedRewards was read before this loop; a Gacha_Box selection
            // holds at most one reward, so adding one to it gives the new total. Rewards with an
            // empty Id are not counted.
            if (chest.chestType == ChestType.Gacha_Box && !string.IsNullOrEmpty(rew.Id))
            {
                int boxedPrizeOpenedCount = 0;
                alreadyOpenedRewards?.TryGetValue(rew.Id, out boxedPrizeOpenedCount);
                needsBoxedGachaCountUpdate = true;
                BoxedGachaRecords.Ensure(chest.id)[rew.Id] = boxedPrizeOpenedCount + 1;
            }
        }

        if (needsBoxedGachaCountUpdate)
        {
            EventBus.Fire(new PlayerProfileUtil.BoxedGachaCountUpdatedEvent {ChestTemplate = chest});
        }

        MarkDirty();
        return AwardChestResult.Success;
    }

    /// <summary>
    /// Applies the reward quantity times; a quantity of 0 or less applies nothing.
    /// </summary>
    internal void ApplyReward(Reward reward, string source, bool addToPurchaseStats = false)
    {
        for (int i = 0; i < reward.quantity; i++)
        {
            ApplySingleReward(reward, source, addToPurchaseStats);
        }
    }

    /// <summary>
    /// Dispatches on the reward's runtime type; a type matched by no branch changes nothing but is
    /// still sent to analytics.
    /// </summary>
    internal void ApplySingleReward(Reward reward, string source, bool addToPurchaseStats = false)
    {
        if (reward is CurrencyReward)
        {
            var currencyReward = (CurrencyReward) reward;

            Logger.InfoCh("reward", "PlayerProfile.ApplySingleReward currency ", currencyReward.Currency);

            if (currencyReward.Currency != null)
            {
                // The configured amount is adjusted for the current level by RewardUtil before
                // being added.
                var amount = RewardUtil.GetModifiedRewardAmountAtCurrentLevel(currencyReward);
                ApplyResource(currencyReward.Currency.type, amount, addToPurchaseStats);

                if (currencyReward.Currency.type == ResourceType.MaxSoftCurrency2)
                {
                    // Raising the max also tops up SoftCurrency2 by at least the reward amount,
                    // using the cap as read after the MaxSoftCurrency2 add above. Example: cap
                    // 100, held 70, amount 10 gives a difference of 30; with 100 held the
                    // difference is 0 and 10 is added instead.
                    var difference = 0;
                    // If we are already tarnished do not set it back to chrome, only add the difference between max and min
                    if (Resources.Get(ResourceType.SoftCurrency2) < Resources.GetCap(ResourceType.SoftCurrency2))
                    {
                        difference = Resources.GetCap(ResourceType.SoftCurrency2) -
                                     Resources.Get(ResourceType.SoftCurrency2);
                    }

                    if (difference < amount)
                    {
                        difference = amount;
                    }

                    ApplyResource(ResourceType.SoftCurrency2, difference, addToPurchaseStats, true);
                }
            }
        }
        else if (reward is PlayerBuffReward)
        {
            var buffReward = (PlayerBuffReward) reward;
            Logger.InfoCh("reward", "PlayerProfile.ApplySingleReward buff ", buffReward.PlayerBuff_id);

            Buffs.AddBuff(buffReward.PlayerBuff);
        }
        else if (reward is DroneReward)
        {
            var droneReward = (DroneReward) reward;

            PlayerGarage.UnlockDroneResult result = Garage.UnlockDrone(droneReward.Drone, OpTypes.Real);

            Logger.InfoCh("reward", "PlayerProfile.ApplySingleReward getting drone", droneReward.Drone_id, "from database", droneReward.GetDb<GameConfig>().GetHashCode(), ": ", droneReward.Drone.GetHashCode());

            // A drone already owned becomes a star upgrade instead; other failures are only
            // logged.
            switch (result)
            {
                case PlayerGarage.UnlockDroneResult.Success:
                    break;
                case PlayerGarage.UnlockDroneResult.Error_AlreadyUnlocked:
                    PlayerGarage.UpgradeDroneStarsResult upgradeResult =
                        Garage.UpgradeDroneStars(droneReward.Drone, OpTypes.Real);
                    if (upgradeResult != PlayerGarage.UpgradeDroneStarsResult.Success)
                    {
                        Logger.WarnCh("Gacha", "Error upgrading drone " + droneReward.Drone_id);
                    }

                    break;
                default:
                    Logger.WarnCh("Gacha", "Error unlocking drone " + droneReward.Drone_id + " " + result);
                    break;
            }
        }
        else if (reward is SkinReward)
        {
            var skinReward = (SkinReward) reward;
            Logger.InfoCh("reward", "PlayerProfile.ApplySingleReward skin ", skinReward.Skin_id);

            Skins.UnlockSkin(skinReward.Skin, true);
        }
        else if (reward is SubscriptionReward)
        {
            var subReward = (SubscriptionReward) reward;
            Logger.InfoCh("reward", "PlayerProfile.ApplySingleReward subscription ", subReward.subscriptionConfig_id, subReward.orderId);

            Subscriptions.AddSubscription(subReward);
        }
        else if (reward is StatReward statReward)
        {
            // A stat reward of StatType.None is ignored, and so is any awardType other than Set or
            // Add.
            if (statReward != null && statReward.stat != StatType.None)
            {
                // set or add stat
                switch (statReward.awardType)
                {
                    case StatAwardType.Set:
                        Stats.Set(statReward.stat, statReward.amount);
                        break;
                    case StatAwardType.Add:
                        Stats.Add(statReward.stat, statReward.amount);
                        break;
                    default:
                        // explicitly nothing
                        break;
                }

                MarkDirty();
            }
        }

        // Analytics are sent only for the application's active profile, so rewards applied to any
        // other PlayerProfile instance are not reported.
        if (this == App.Instance.Profile)
        {
            PangolinAnalytics.TrackReward(reward, source);
        }
    }

    /// <summary>
    /// Applies each resource type and amount from the collection in turn through ApplyResource.
    /// </summary>
    internal void ApplyResources(ResourcesCollection resources, bool addToPurchaseStats = false,
        bool autoUpdateUI = false)
    {
        foreach (KeyValuePair<ResourceType, int> kvp in resources.ResourcesByType)
        {
            ApplyResource(kvp.Key, kvp.Value, addToPurchaseStats, autoUpdateUI);
        }
    }

    /// <summary>
    /// Adds the amount, then, when addToPurchaseStats is set, also counts it in the matching Bought
    /// stat; only the four currency types listed have one, and other types are added without
    /// purchase stats.
    /// </summary>
    internal void ApplyResource(ResourceType type, int amount, bool addToPurchaseStats = false,
        bool autoUpdateUI = false)
    {
        Resources.Add(type, amount, autoUpdateUI);

        if (addToPurchaseStats)
        {
            switch (type)
            {
                case ResourceType.PremiumCurrency:
                    Stats.Add(StatType.PremiumCurrencyBought, amount);
                    break;
                case ResourceType.SoftCurrency1:
                    Stats.Add(StatType.SoftCurrency1Bought, amount);
                    break;
                case ResourceType.SoftCurrency2:
                    Stats.Add(StatType.SoftCurrency2Bought, amount);
                    break;
                case ResourceType.EventCurrency1:
                    Stats.Add(StatType.EventCurrency1Bought, amount);
                    break;
            }
        }
    }

    #region IAP purchases

    internal enum BuyResult
    {
        Unknown,
        Success,
        Error_CannotAfford,
    }

    /// <summary>
    /// Fails only when the cost is unaffordable. With OpTypes.Real the cost is spent first; an item
    /// with a chest awards it at once with purchase stats and as user initiated, otherwise a
    /// matching IAP chest starts a store purchase. With other op types nothing is spent and Success
    /// reports affordability.
    /// </summary>
    internal BuyResult BuyShopItem(ShopItemTemplate itemTemplate, OpTypes op, string trafficSource)
    {
        if (!Resources.CanAfford(itemTemplate.Cost))
        {
            return BuyResult.Error_CannotAfford;
        }

        if (op == OpTypes.Real)
        {
            Resources.Spend(itemTemplate.Cost);
            var iap = App.Instance.Profile.Shop.GetIapChestTemplate(itemTemplate);
            if (itemTemplate.Chest != null)
            {
                AwardChest(itemTemplate.Chest, true, true);
                PangolinAnalytics.TrackIGPurchase(itemTemplate);
            }
            else if (iap != null)
            {
                PangolinIAP.StartPurchase(iap, trafficSource);
            }
        }

        return BuyResult.Success;
    }

    #endregion

    #region Server Only

    /// <summary>
    /// send the server's rewards to the player.
    /// 
    /// this method calls ApplyReward, which normally sets NeedsSaving = true
    /// on App.Instance.ProfileUtil
    /// 
    /// since e.g. TorviNexZone resets the profile on receiving a new zone config, NeedsSaving must 
    /// remain true in this method. App.Instance.ProfileUtil.NeedsSaving is set to true inside ApplyReward.
    /// 
    /// so the plan is:
    /// now - connect to server
    /// 1. send user token for verification
    /// 2. receive response
    /// 3. apply server rewards. ApplyReward called in here sets NeedsSaving = true
    /// 4. receive new zone config (bundle switch).
    /// 5. new player config loaded
    /// 6. values from reward are not overwritten by new config because NeedsSaving wasnt reset
    /// 7. save profile
    /// if rewards arent applied before the new zone config is received, the player receives the
    /// gold from the zone config and not the correct number.
    /// </summary>
    /// <param name="rewards"></param>
    internal void ApplyServerRewards(Reward[] rewards)
    {
        // Each reward goes through ApplyReward with purchase stats on and source Server, so it is
        // applied quantity times; the MarkDirty afterwards covers reward types that do not mark
        // dirty themselves.
        foreach (var reward in rewards)
        {
            ApplyReward(reward, "Server", true);
        }

        MarkDirty();
    }

    #endregion

    #region Counters

    /// <summary>
    /// Rebuilds the live counters from current values; used on load when the save has no counters,
    /// and by ResetCounters.
    /// </summary>
    private void SetupCounters()
    {
        Logger.Info("Counter setup");
        SetCounters(counters);
    }

    /// <summary>
    /// Computes each accumulator from scratch into the given object. C# binds + and - tighter than
    /// ^, so accum2 is (xp * maxSoftCurrency2 + league) XOR premiumCurrency and accum5 is
    /// (premiumCurrency * highscore - league) XOR softCurrency1; the incremental handlers undo and
    /// redo that XOR to stay equal to these formulas.
    /// </summary>
    private void SetCounters(UserCounters counters)
    {
        long softCurrency1 = Resources.Get(ResourceType.SoftCurrency1);
        long softCurrency2 = Resources.Get(ResourceType.SoftCurrency2);
        long maxSoftCurrency2 = Resources.Get(ResourceType.MaxSoftCurrency2);
        long level = Resources.Get(ResourceType.Level);
        long xp = Resources.Get(ResourceType.Xp);
        long premiumCurrency = Resources.Get(ResourceType.PremiumCurrency);
        long boosterCurrency1 = Resources.Get(ResourceType.PickupCurrency1);
        long eventCurrency1 = Resources.Get(ResourceType.EventCurrency1);
        long highscore = Stats.Get(StatType.HighScore, StatScopeType.Global);
        long league = LeagueTier;

        // Each accumulator mixes products of resources, high score and tier; when one of these
        // values changes, the handlers below must update every accumulator containing it, or
        // CheckCounters reports a mismatch.
        counters.accum1 = softCurrency1 * highscore - softCurrency2 * level;
        counters.accum2 = xp * maxSoftCurrency2 + league ^ premiumCurrency;
        counters.accum3 = highscore * (level + softCurrency2) - softCurrency1 * maxSoftCurrency2;
        counters.accum4 = xp * league - highscore * level;
        counters.accum5 = premiumCurrency * highscore - league ^ softCurrency1;
        counters.accum6 = boosterCurrency1 * league - eventCurrency1 * level;
        counters.accum7 = eventCurrency1 * (xp + premiumCurrency) - softCurrency1;
        InitAccum8(counters);
    }

    /// <summary>
    /// accum8 starts as highscore * 7 and is XORed with eight bytes of an MD5 digest over, on
    /// Android, the packaged files listed in the config's Table, followed by the UTF-8 local id. An
    /// exception before the final XOR leaves it at highscore * 7.
    /// </summary>
    private void InitAccum8(UserCounters counters)
    {
        long highscore = Stats.Get(StatType.HighScore, StatScopeType.Global);
        counters.accum8 = highscore * 7;
        try
        {
            using (MD5 md5 = MD5.Create())
            {
                if (Application.platform == RuntimePlatform.Android)
                {
                    foreach (string path in GameConfigHandler.Instance.Data.GlobalConfig.Table)
                    {
                        // jar:file URLs address entries inside the installed APK, which is where
                        // Application.dataPath points on Android.
                        string url = "jar:file://" + Application.dataPath + "!/" + path;
                        try
                        {
                            WWW www = new WWW(url);
                            DateTime now = DateTime.Now;
                            // Polls for up to three seconds per file; a file still loading or
                            // empty after that adds nothing to the digest, so the result can
                            // differ between runs.
                            while (!www.isDone)
                            {
                                if (DateTime.Now >= now.AddSeconds(3))
                                {
                                    break;
                                }
                            }

                            if (www.bytes != null && www.bytes.Length > 0)
                            {
                                // Feeds the file into the running digest; the output buffer only
                                // receives a copy of the input.
                                md5.TransformBlock(www.bytes, 0, www.bytes.Length, www.bytes, 0);
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                // Encoding.GetBytes throws on a null LocalClide, which the outer catch absorbs,
                // leaving accum8 at highscore * 7.
                byte[] bytes = Encoding.UTF8.GetBytes(LocalClide);
                byte[] hash = md5.TransformFinalBlock(bytes, 0, bytes.Length);

                // Bytes 4 to 11 of the 16-byte digest, read as a long in the machine's byte order.
                counters.accum8 ^= BitConverter.ToInt64(hash, 4);
            }
        }
        catch (Exception ex2)
        {
        }
    }

    /// <summary>
    /// Calls are compiled in only when DEVELOPMENT_BUILD is defined; otherwise the compiler drops
    /// them together with the evaluation of their arguments.
    /// </summary>
    [Conditional("DEVELOPMENT_BUILD")]
    private static void CounterLog(params Object[] parameters)
    {
        Logger.LogCh("count", parameters);
        Console.WriteLine("COUNTERS\t" + Logger.GetStringOf(parameters));
    }

    /// <summary>
    /// Only global HighScore updates touch the counters; any other stat or scope is ignored and not
    /// checked.
    /// </summary>
    private void CounterStatChange(PlayerStats.StatUpdate update)
    {
        bool isCounterStat = false;
        if (update.TrackingScope == StatScopeType.Global)
        {
            isCounterStat = true;
            switch (update.StatType)
            {
                case StatType.HighScore:
                {
                    // Each term containing highscore gains delta times its other factor. Example:
                    // with softCurrency1 at 50 and the high score going from 100 to 130, accum1
                    // gains 50 * 30 = 1500, matching 50*130 - 50*100.
                    long delta = update.NewAmount - update.OldAmount;

                    int level = Resources.Get(ResourceType.Level);
                    int softCurrency1 = Resources.Get(ResourceType.SoftCurrency1);
                    counters.accum1 += softCurrency1 * delta;
                    counters.accum3 += delta * (level + Resources.Get(ResourceType.SoftCurrency2));
                    counters.accum4 -= delta * level;
                    // accum5 is unmasked with softCurrency1, shifted by premiumCurrency * delta
                    // and masked again, because + binds tighter than ^.
                    counters.accum5 = softCurrency1 ^ (counters.accum5 ^ softCurrency1) +
                                      Resources.Get(ResourceType.PremiumCurrency) * delta;

                    // XORing out the old highscore * 7 and in the new one keeps accum8 equal to
                    // the current highscore * 7 combined with the unchanged digest bits.
                    counters.accum8 ^= update.OldAmount * 7 ^ update.NewAmount * 7;
                    break;
                }
                default:
                    isCounterStat = false;
                    break;
            }
        }

        if (isCounterStat)
        {
            CheckCounters(update.StatType + "-" + update.TrackingScope);
        }
    }

    /// <summary>
    /// Called through Resources.Changed with the new value and the change. Only terms containing
    /// the changed resource are adjusted, which matches the full formulas as long as the other
    /// values are unchanged at this point. Types outside the list leave the counters alone and skip
    /// the check.
    /// </summary>
    private void CounterResourceChange(ResourceType type, int newValueIn, int deltaIn)
    {
        long newValue = newValueIn;
        long delta = deltaIn;

        bool test = true;
        switch (type)
        {
            case ResourceType.SoftCurrency1:
                {
                    long highscore = Stats.Get(StatType.HighScore, StatScopeType.Global);
                    counters.accum1 += delta * highscore;
                    counters.accum3 -= Resources.Get(ResourceType.MaxSoftCurrency2) * delta;
                    // Because - binds tighter than ^, this XORs out the old value (newValue -
                    // delta) and XORs in the new one. Example: going from 40 to 55 (delta 15)
                    // removes 40 from the mask and applies 55.
                    counters.accum5 = counters.accum5 ^ newValue - delta ^ newValue;
                    counters.accum7 -= delta;
                    break;
                }
            case ResourceType.SoftCurrency2:
            {
                counters.accum1 -= delta * Resources.Get(ResourceType.Level);
                counters.accum3 += Stats.Get(StatType.HighScore, StatScopeType.Global) * delta;
                break;
            }
            case ResourceType.MaxSoftCurrency2:
                    {
                        long premiumCurrency = Resources.Get(ResourceType.PremiumCurrency);
                        // Unmasks with premiumCurrency, adds xp * delta and masks again, mirroring
                        // accum2's formula.
                        counters.accum2 = (counters.accum2 ^ premiumCurrency) + Resources.Get(ResourceType.Xp) * delta ^
                                          premiumCurrency;
                        counters.accum3 -= Resources.Get(ResourceType.SoftCurrency1) * delta;
                        break;
                    }
                case ResourceType.Level:
                    {
                        long highscore = Stats.Get(StatType.HighScore, StatScopeType.Global);
                        counters.accum1 -= Resources.Get(ResourceType.SoftCurrency2) * delta;
                        counters.accum3 += highscore * delta;
                        counters.accum4 -= highscore * delta;
                        counters.accum6 -= Resources.Get(ResourceType.EventCurrency1) * delta;
                        break;
                    }
                case ResourceType.Xp:
                    {
                        long premiumCurrency = Resources.Get(ResourceType.PremiumCurrency);
                        counters.accum2 = premiumCurrency ^ (counters.accum2 ^ premiumCurrency) +
                                          Resources.Get(ResourceType.MaxSoftCurrency2) * delta;
                        counters.accum4 += delta * LeagueTier;
                        counters.accum7 += delta * Resources.Get(ResourceType.EventCurrency1);
                        break;
                    }
                case ResourceType.PremiumCurrency:
                    {
                        long softCurrency1 = Resources.Get(ResourceType.SoftCurrency1);
                        // Same XOR swap as for SoftCurrency1: the old premium amount leaves the
                        // mask and the new one enters it.
                        counters.accum2 = counters.accum2 ^ newValue - delta ^ newValue;
                        counters.accum5 = (counters.accum5 ^ softCurrency1) +
                                          Stats.Get(StatType.HighScore, StatScopeType.Global) * delta ^ softCurrency1;
                        counters.accum7 += delta * Resources.Get(ResourceType.EventCurrency1);
                        break;
                    }
                case ResourceType.EventCurrency1:
                    {
                        counters.accum6 -= delta * Resources.Get(ResourceType.Level);
                        counters.accum7 +=
                            delta * (Resources.Get(ResourceType.Xp) + Resources.Get(ResourceType.PremiumCurrency));
                        break;
                    }
                case ResourceType.PickupCurrency1:
                    {
                        // PickupCurrency1 appears only in accum6, multiplied by the tier.
                        counters.accum6 += delta * LeagueTier;
                        break;
                    }
                default:
                    test = false;
                    break;
            }

        if (test)
        {
            CheckCounters(type);
        }
    }

    /// <summary>
    /// Applies a tier change to each accumulator containing the tier: accum2 and accum5 through
    /// their masks (plus for accum2, minus for accum5), accum4 scaled by xp and accum6 by
    /// PickupCurrency1. It takes the new tier minus the old one whenever LeagueTier moves.
    /// </summary>
    private void AddTierDelta(int tierDelta)
    {
        int premiumCurrency = Resources.Get(ResourceType.PremiumCurrency);
        int softCurrency1 = Resources.Get(ResourceType.SoftCurrency1);

        counters.accum2 = premiumCurrency ^ (premiumCurrency ^ counters.accum2) + tierDelta;
        counters.accum4 += Resources.Get(ResourceType.Xp) * tierDelta;
        counters.accum5 = softCurrency1 ^ (counters.accum5 ^ softCurrency1) - tierDelta;
        counters.accum6 += tierDelta * Resources.Get(ResourceType.PickupCurrency1);
        CheckCounters("tier");
    }

    /// <summary>
    /// Conditional on UNITY_EDITOR: outside the editor, calls to it are removed by the compiler.
    /// </summary>
    [Conditional("UNITY_EDITOR")]
    public void ResetCounters()
    {
        SetupCounters();
    }

    /// <summary>
    /// Recomputes all accumulators into a scratch object and compares the first five with the live
    /// set; accum6 to accum8 are not compared. A mismatch is only logged with both sets of values,
    /// and the live counters stay as they are. Since SetCounters ends in InitAccum8, each check
    /// also recomputes the digest, including the Android file reads.
    /// </summary>
    public void CheckCounters(object type)
    {
        UserCounters reference = new UserCounters();
        SetCounters(reference);

        if (reference.accum1 != counters.accum1 || reference.accum2 != counters.accum2 ||
            reference.accum3 != counters.accum3 || reference.accum4 != counters.accum4 ||
            reference.accum5 != counters.accum5)
        {
            Logger.ErrorCh("count", "Counter check fail on ", type, "\n\tref1=", reference.accum1, " prof1=",
                counters.accum1, "\n\tref2=", reference.accum2, " prof2=", counters.accum2, "\n\tref3=",
                reference.accum3, " prof3=", counters.accum3, "\n\tref4=", reference.accum4, " prof4=",
                counters.accum4, "\n\tref5=", reference.accum5, " prof5=", counters.accum5);
        }
        
    }

    #endregion

    #region Subscriptions

    /// <summary>
    /// True if at least one reward would change something. Only a subscription reward whose config
    /// is already active counts as having no effect; any other reward counts. An empty array gives
    /// false.
    /// </summary>
    public bool WouldHaveAnyEffect(Reward[] rewards)
    {
        return rewards.Any(r =>
        {
            // subscriptions. if the linked subscription config is active already, we have nothing to do.
            bool test = true;
            if (r is SubscriptionReward subReward &&
                Subscriptions.IsSubscriptionConfigActive(subReward.subscriptionConfig_id))
            {
                test = false;
            }

            return test;
        });
    }

    #endregion

    /// <summary>
    /// Result of Upgrade; Success is also returned by a validation-only call.
    /// </summary>
    public enum UpgradeResult
    {
        Success,
        Error_InvalidUpgradeType,
        Error_UpgradeFeatureNotUnlocked,
        Error_MaxLevelReached,
        Error_InvalidLevelCostData,
        Error_CantAffordUpgrade,
        Error_InvalidTemplate,
    }

    public enum UpgradeStarsResult
    {
        Success,
        Error_InvalidTemplate,
        Error_InvalidUpgradeType,
        Error_UpgradeHasNoStarLimit,
        Error_UpgradeNotUnlocked,
        Error_AlreadyAtMaximumStars,
    }

    /// <summary>
    /// Result of UnlockUpgrade; Error_RequirementNotMet is returned when CheckUnlockValidation
    /// lists anything.
    /// </summary>
    public enum UnlockUpgradeResult
    {
        Success,
        Error_InvalidUpgradeType,
        Error_NotOwned,
        Error_UpgradeFeatureAlreadyUnlocked,
        Error_CantAffordUnlock,
        Error_InvalidTemplate,
        Error_RequirementNotMet,
    }

    public enum AwardDeepLinkRewardResult
    {
        Success,
        Failed_InvalidRefID,
        Failed_InvalidDeepLink,
        Failed_InvalidDeepLinkReward,
        Failed_DeepLinkAlreadyAwarded
    }

    /// <summary>
    /// Fired on the profile EventBus by AwardChest after selection and before any reward is
    /// applied; Rewards holds the selected rewards and UserInitiated the caller's flag.
    /// </summary>
    public struct ChestAwardingEvent
    {
        public ChestTemplate ChestTemplate;
        public Reward[] Rewards;
        public bool UserInitiated;
    }

    // for token flow, but maybe useful overall
    public enum AwardChestResult
    {
        Success,
        Error_InvalidChest,
        Error_NoRewards
    }
}
