/*
 * Keeps one current PlayerProfile and moves it between memory and disk. It can load the profile
 * from the main save file, falling back to the backup file, or from a transfer object received
 * over the network, or it can build a fresh profile from config. Every load path then runs
 * PostLoadProfileChecks and fires OnLoad. The Profile setter links each new profile's EventBus to
 * CurrentProfileBus, so listeners subscribe once and keep hearing events after the profile is
 * replaced. Save fires SaveEvent before serializing, so listeners can write their state into the
 * profile first; it then writes the bytes through a temp file that is read back and checked.
 */
using System;
using System.IO;
using System.Linq;
using com.torvinex.eventbus;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

public class PlayerProfileUtil
{
    /// <summary>
    /// Both paths are appended to persistentDataPath; this is the primary file that every
    /// successful save replaces.
    /// </summary>
    public const string UserProfilePath = "/UserProfile.sav";
    /// <summary>
    /// When File.Replace runs, the previous primary file moves here, and LoadFromDisk falls back to
    /// it if the primary cannot be loaded.
    /// </summary>
    public const string UserProfileBackupPath = "/UserProfileAlt.sav";
    /// <summary>
    /// Outlives individual profiles; the Profile setter attaches it to each new profile's bus and
    /// detaches it from the old one.
    /// </summary>
    public readonly EventBus CurrentProfileBus = new EventBus();

    private PlayerProfile _profile;
    /// <summary>
    /// Save clears both flags, and it clears them before the disk write, so they read false even if
    /// the write then fails.
    /// </summary>
    public bool NeedsSaving;
    public bool NeedsSending;

    /// <summary>
    /// Each firer wraps its arguments in the matching event struct and fires it on
    /// CurrentProfileBus.
    /// </summary>
    public PlayerProfileUtil()
    {
        OnLoad = CurrentProfileBus.CreateFirer<LoadEvent, PlayerProfile>(
            (PlayerProfile p) => { return new LoadEvent { profile = p }; });
        OnVehicleAvailable = CurrentProfileBus.CreateFirer<VehicleAvailableEvent, VehicleTemplate>(
            (VehicleTemplate o) => { return new VehicleAvailableEvent { VehicleTemplate = o }; });
        OnLevelUp = CurrentProfileBus.CreateFirer<LevelUpEvent, int, int>(
            (int oldLevel, int newLevel) => { return new LevelUpEvent { OldLevel = oldLevel, NewLevel = newLevel }; });
    }

    public PlayerProfile Profile
    {
        get { return _profile; }
        // The outgoing profile is disposed and unhooked before the new one is installed; assigning
        // null just releases the current profile.
        private set
        {
            if (_profile != null) {
                _profile.Dispose();
                _profile.EventBus.RemoveChildBusListener(CurrentProfileBus);
            }
            _profile = value;
            if (_profile != null) {
                _profile.EventBus.AddChildBusListener(CurrentProfileBus);
            }
        }
    }

    public readonly com.torvinex.eventbus.EventFirer<LoadEvent, PlayerProfile> OnLoad;

    public readonly com.torvinex.eventbus.EventFirer<VehicleAvailableEvent, VehicleTemplate> OnVehicleAvailable;
    public readonly com.torvinex.eventbus.EventFirer<LevelUpEvent, int, int> OnLevelUp;

    /// <summary>
    /// Profile must be non-null, since it is used without a check. SaveEvent fires before
    /// PopulateToTO so that changes made by listeners end up in the bytes.
    /// </summary>
    public void Save()
    {
        Logger.Log("Saving game...");
        // signal for anyone that needs to do their saving
        CurrentProfileBus.Fire(new SaveEvent { profile = Profile, needsSending = NeedsSending });
        NeedsSending = false;
        NeedsSaving = false;

        // The version is only ever raised, so a profile already at or above the configured
        // SaveVersion keeps its own value.
        if (Profile.Version < GameConfigHandler.Instance.Data.GlobalConfig.SaveVersion)
        {
            Profile.Version = GameConfigHandler.Instance.Data.GlobalConfig.SaveVersion;
        }

        var toObject = Profile.PopulateToTO();

        var bytes = raksha.ProtoOutput.ToBytes(toObject, 128);

        SuperSafeSave(bytes);
    }

    /// <summary>
    /// Writes to a temp file, reads it back and compares the bytes one by one. Only when they match
    /// does the temp file replace the primary. On a mismatch or an exception, the existing save
    /// files are left as they were and the error is logged, not rethrown.
    /// </summary>
    private static void SuperSafeSave(byte[] saveBytes)
    {
        if (saveBytes == null || saveBytes.Length == 0) {
            Logger.ErrorCh(LogCategory.save, 26, "Saving profile, but got null or len 0 back from the ToBytes conversion.");
            return;
        }
        try {
            var fileName2 = UnityEngine.Application.persistentDataPath + UserProfileBackupPath;
            var fileName = UnityEngine.Application.persistentDataPath + UserProfilePath;

            var tempName = UnityEngine.Application.persistentDataPath + "/UserProfile.sav.temp";

            File.WriteAllBytes(tempName, saveBytes);
            var readBackBytes = File.ReadAllBytes(tempName);
            if (saveBytes.SequenceEqual(readBackBytes)) {
                if (File.Exists(fileName)) {
                    // atomic update
                    File.Replace(tempName, fileName, fileName2, ignoreMetadataErrors: true);
                } else {
                    // no atomic update : move is atomic 
                    File.Move(tempName, fileName);
                }
            } else {
                var savedString = System.Text.Encoding.UTF8.GetString(saveBytes);
                var loadedString = System.Text.Encoding.UTF8.GetString(readBackBytes);
                Logger.ErrorCh(LogCategory.save, 26, "Reading back the saved bytes ", readBackBytes.Length, " was not the same as what we saved",
                    saveBytes.Length, "\n\tsaved", savedString, "\n\treloaded", loadedString);
            }
        } catch (Exception s) {
            var savedString = System.Text.Encoding.UTF8.GetString(saveBytes);
            Logger.ErrorCh(LogCategory.save, 26, "Exception thrown when saving profile: " + s.Message +
                " save len: " + saveBytes.Length + " save content: " + savedString);
        }
    }

    /// <summary>
    /// Sets Profile but does not run PostLoadProfileChecks or fire OnLoad; each caller does that
    /// itself.
    /// </summary>
    public void CreateNewPlayer()
    {
        var profileTO = NewPlayerUtil.CreateFreshProfileTo(GameConfigHandler.Instance);
        Profile = new PlayerProfile();
        Profile.PopulateFromTO(profileTO);
        Profile.MarkDirty(false, false);
    }

    public void LoadFromDisk()
    {
        // try non-alt
        var fileName = UnityEngine.Application.persistentDataPath + UserProfilePath;

        // try alt
        var fileName2 = UnityEngine.Application.persistentDataPath + UserProfileBackupPath;

        // The backup is read only when the primary file is missing or fails to populate.
        var foundProfile = TryLoadProfile(fileName);
        if (!foundProfile)
        {
            TryLoadProfile(fileName2);
        }

        // Reached with null when neither file gave a profile, and possibly from an earlier state
        // if no file existed; a fresh player is then created.
        if (Profile == null)
        {
            CreateNewPlayer();
        }

        Profile.PostLoadProfileChecks();
        OnLoad.Fire(Profile);
    }

    /// <return> true if we successfully loaded the profile</return>
    private bool TryLoadProfile(string saveFileName)
    {
        // Replaces Profile as a side effect. If PopulateFromTO fails, Profile is set back to null,
        // which disposes the half-filled profile. If the file does not exist, Profile is left
        // untouched. Exceptions from reading or from ProtoInput are not caught here.
        bool returnValue = false;
        if (File.Exists(saveFileName))
        {
            var bytes = File.ReadAllBytes(saveFileName);
            var profileTO = raksha.ProtoInput.FromBytes<UserProfileTO>(bytes, null);

            Profile = new PlayerProfile();
            if (!Profile.PopulateFromTO(profileTO))
            {
                var savedContents = System.Text.Encoding.UTF8.GetString(bytes);
                Logger.ErrorCh(LogCategory.save, 26, "Loaded save file, but failed to populate from ProfileTO. bytes len:" + bytes.Length +
                    " save content: " + savedContents + " path: " + saveFileName);
                Profile = null;
            }
            else
            {
                returnValue = true;
            }
        }
        return returnValue;
    }

    public void LoadFromNetwork(UserProfileTO profileTO)
    {
        UnityEngine.Debug.LogFormat("Loading a profile from network: NAME={0}", profileTO == null ? "<NULL>" : profileTO.Name);
        Profile = new PlayerProfile();
        // A failed populate leaves Profile null, so the next check swaps in a fresh player and the
        // load still ends with OnLoad.
        if (!Profile.PopulateFromTO(profileTO))
        {
            Logger.ErrorCh(LogCategory.save, 25, "Tried to load profile from network, but failed to populate from ProfileTO:", profileTO);
            Profile = null;
        }

        if (Profile == null)
        {
            CreateNewPlayer();
        }

        Profile.PostLoadProfileChecks();
        OnLoad.Fire(Profile);
    }

    /// <summary>
    /// Does nothing when a profile is already loaded, so OnLoad fires only when a new profile is
    /// created.
    /// </summary>
    public void CreateNewPlayerIfNeeded()
    {
        if (Profile == null)
        {
            CreateNewPlayer();
            Profile.PostLoadProfileChecks();
            OnLoad.Fire(Profile);
        }
    }

    private void CreateAutoPlayProfile()
    {
        var profileTO = NewPlayerUtil.CreateFreshProfileTo(GameConfigHandler.Instance);
        Profile = new PlayerProfile();
        Profile.PopulateFromTO(profileTO);
        Profile.MarkDirty(false, false);
        // Range with int arguments excludes its upper bound, so the suffix is a 7-digit number
        // from 1000000 to 9999998, for example AutoPlay_4821375.
        Profile.Name = "AutoPlay_" + UnityEngine.Random.Range(1000000, 9999999);
        Profile.PostLoadProfileChecks();
        OnLoad.Fire(Profile);
    }

    #region Events

    /// <summary>
    /// Payload of the SaveEvent fired by Save. Of the structs in this region, this class builds
    /// only SaveEvent, LoadEvent, VehicleAvailableEvent and LevelUpEvent.
    /// </summary>
    public struct SaveEvent
    {
        public PlayerProfile profile;
        public bool needsSending;
    }

    public struct LoadEvent
    {
        public PlayerProfile profile;
    }

    public struct VehicleAvailableEvent
    {
        public VehicleTemplate VehicleTemplate;
    }

    public struct LevelUpEvent
    {
        public int OldLevel;
        public int NewLevel;
    }

    public delegate void DroneUnlocked(DroneTemplate template);

    public struct DroneUnlockedEvent
    {
        public DroneTemplate DroneTemplate;
    }

    public struct DroneRankedUpEvent
    {
        public DroneTemplate DroneTemplate;
    }

    public struct BoxedGachaCountUpdatedEvent
    {
        public ChestTemplate ChestTemplate;
    }

    public struct TutorialStartedEvent
    {
        public TutorialTemplate TutorialTemplate;
    }

    public struct TutorialPhaseEvent
    {
        public OnboardingFlowTemplate OnboardingFlowTemplate;
        public TutorialPhaseTemplate TutorialPhaseTemplate;
        public bool Save;
    }

    public struct PlayerDetailsChangedEvent
    {
        public PlayerProfile PlayerProfile;
    }

    public struct ServerRewardClaimCompleteEvent
    {
        public Reward[] Rewards;
        public bool UserInitiated;
    }

    public struct ServerRewardClaimStartEvent
    {
        public Reward[] Rewards;
        public bool UserInitiated;
    }

    public struct AdEventEvent
    {
        public VideoEntryTO VideoEntry;
        public VideoEventTemplate VideoEvent;
    }

    public struct LeaguePromotionEvent
    {
        public int League;
    }
    #endregion
}
