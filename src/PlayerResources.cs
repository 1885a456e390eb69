/*
 * Holds the player's resources, adding level-ups driven by XP and keys (SoftCurrency2) that
 * recharge over time. Key charge is tracked by a KeyCharger, whose rate is scaled by a buff
 * multiplier that changes at buff boundaries. CheckForKeyRefresh and CalculateTimeKeysRecharged
 * both step the charge from one boundary to the next, so each interval uses the multiplier in
 * force at its start; the latter runs on a copy. XP handling in OnChanged works only after
 * AddInternalChangedListener has been called. PopulateFromTO and PopulateToTO move resources and
 * charger state to and from the save object.
 */
using System;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

public class PlayerResources : ResourcesCollection, IDisposable, IProfileComponent
{
    /// <summary>
    /// Holds the time the charge was last advanced to and the fraction of a key charged since then.
    /// </summary>
    private KeyCharger keyCharger;

    public readonly PlayerProfile Profile;
    /// <summary>
    /// Set from the loaded level in PopulateFromTO; level-ups in this class do not update it.
    /// </summary>
    public int LastKnowPlayerLevel = 1;

    public PlayerResources(PlayerProfile profile)
    {
        Profile = profile;
        Set(ResourceType.Level, 1);
        keyCharger = new KeyCharger();
    }

    public float GetCurrentKeyChargeProgress()
    {
        var now = ServerTime.Instance.GetCurrentTime();
        var buffMultiplier = Profile.Buffs.GetKeyRechargeRateMultiplier(now);
        return keyCharger.GetKeyChargeProgress(now, buffMultiplier);
    }

    public void Dispose()
    {
    }

    /// <summary>
    /// Without this registration, XP gains cause no level-ups and resource changes do not mark the
    /// profile dirty.
    /// </summary>
    internal void AddInternalChangedListener()
    {
        Changed.Add(OnChanged);
    }

    /// <summary>
    /// Clears everything, then copies the saved entries; if a type appears twice, the later entry
    /// wins. A level of zero or less is forced to 1. A negative charge progress after restoring
    /// causes the charger to be reset.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        ResourcesByType.Clear();
        for (int i = 0; i < userProfile.Resources.Length; ++i)
        {
            var resource = userProfile.Resources[i];
            ResourcesByType[resource.type] = resource.amount;
        }

        if ( Level <= 0 ) {
            ResourcesByType[ResourceType.Level] = 1;
        }

        LastKnowPlayerLevel = Get(ResourceType.Level);

        keyCharger.Set(userProfile.KeyChargeTsMs, userProfile.KeyChargeProgress);
        var currentProgress = GetCurrentKeyChargeProgress();
        if (currentProgress < 0)
        {
            keyCharger.Reset();
        }
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.Resources = CreateTos().ToArray();
        userProfile.KeyChargeTsMs = DateUtils.DateTimeToUnixMs(keyCharger.KeyChargeTime);
        userProfile.KeyChargeProgress = keyCharger.KeyChargeProgress;
    }

    /// <summary>
    /// The loop allows several level-ups from one XP change. XP is never subtracted, so XpRequired
    /// works as a running total. For example, at level 3 with 250 XP, where level 4 needs 100,
    /// level 5 needs 200 and level 6 needs 300, the player ends at level 5 with both levels'
    /// rewards. The loop stops once no next level exists.
    /// </summary>
    private void OnChanged(ResourceType type, int total, int delta)
    {
        if (type == ResourceType.Xp)
        {
            while (NextLevel != null && Xp >= NextLevel.XpRequired)
            {
                foreach (var resource in NextLevel.Rewards)
                {
                    Add(resource);
                }

                // Rewards are added before this check, so a reward that raises MaxSoftCurrency2 is
                // already counted in the top-up.
                if (NextLevel.RefreshFuel && Get(ResourceType.SoftCurrency2) < GetCap(ResourceType.SoftCurrency2))
                {
                    Add(ResourceType.SoftCurrency2, GetCap(ResourceType.SoftCurrency2) - Get(ResourceType.SoftCurrency2), autoUpdateUI: true);
                }

                var oldLevel = Get(ResourceType.Level);
                Add(ResourceType.Level, 1, autoUpdateUI: true);
                var newLevel = Get(ResourceType.Level);

                App.Instance.ProfileUtil.OnLevelUp.Fire(oldLevel, newLevel);
                AppsFlyerUtils.TrackLevelUp(Get(ResourceType.Level));
            }
        }

        Logger.DebugCh("Currency", string.Format("[{0}] added to {1}. New total is: [{2}]!", delta, type, total));
        Profile.MarkDirty();
    }

    public PlayerLevelTemplate GetLevel(int level)
    {
        return GameConfigHandler.Instance.GetPlayerLevel(level);
    }

    public PlayerLevelTemplate NextLevel
    {
        get { return GameConfigHandler.Instance.GetPlayerLevel(Level + 1); }
    }

    public PlayerLevelTemplate LevelConfig
    {
        get { return GameConfigHandler.Instance.GetPlayerLevel(Level); }
    }

    public int Level
    {
        get { return Get(ResourceType.Level); }
    }

    public int Xp
    {
        get { return Get(ResourceType.Xp); }
    }

    /// <summary>
    /// The SoftCurrency2 cap is stored as its own resource, so rewards can raise it.
    /// </summary>
    public override int GetCap(ResourceType type)
    {
        if (type == ResourceType.SoftCurrency2)
        {
            return Get(ResourceType.MaxSoftCurrency2);
        }

        return base.GetCap(type);
    }

    /// <returns>True iff a key was spent</returns>
    public bool SpendKey()
    {
        // Worked out before spending. With a cap of 5 and 5 keys held, the charger was idle, so it
        // restarts from now; with 3 held, the running charge carries on.
        var shouldResetTimer = Get(ResourceType.SoftCurrency2) >= GetCap(ResourceType.SoftCurrency2);
        if (Get(ResourceType.SoftCurrency2) == 0)
        {
            return false;
        }
        if (shouldResetTimer)
        {
            keyCharger.Reset();
            Profile.Buffs.PruneBuffsByTime();
        }
        Spend(ResourceType.SoftCurrency2, 1);
        Profile.MarkDirty();
        return true;
    }

    public bool AreThereKeysToRecharge()
    {
        return Get(ResourceType.SoftCurrency2) < GetCap(ResourceType.SoftCurrency2);
    }

    /// <summary>
    /// Advances the charge one buff boundary at a time, up to 5000 steps, and then at most once
    /// more to now. It grants at most one key per call, even if enough charge has built up for
    /// more.
    /// </summary>
    public void CheckForKeyRefresh()
    {
        if (AreThereKeysToRecharge())
        {
            var now = ServerTime.Instance.GetCurrentTime();

            for (var i = 0; i < 5000; i++)
            {
                var nextBuffEvent = Profile.Buffs.GetNextBuffEvent(keyCharger.KeyChargeTime);
                if (now > nextBuffEvent)
                {
                    AdvanceKeyChargeTime(nextBuffEvent);
                }
                else
                {
                    break;
                }
            }

            var currentProgress = GetCurrentKeyChargeProgress();
            if (currentProgress >= 1f)
            {
                AdvanceKeyChargeTime(now);
                keyCharger.ConsumeOneCharge();

                Add(ResourceType.SoftCurrency2, 1, autoUpdateUI: true);
                Profile.MarkDirty();
            }
        }
    }

    /// <param name="targetTime">The time to advance to</param>
    private void AdvanceKeyChargeTime(DateTime targetTime)
    {
        // The multiplier is read at the charger's current time and applied to the whole step; this
        // is correct only because callers stop each step at the next buff boundary.
        var buffMutliplyer = Profile.Buffs.GetKeyRechargeRateMultiplier(keyCharger.KeyChargeTime);
        keyCharger.AdvanceKeyChargeTime(targetTime, buffMutliplyer);
    }

    internal TimeSpan GetTimeUntilNextKey()
    {
        // The time the next key arrives, worked out through the coming buff boundaries.
        return CalculateTimeKeysRecharged(1) - ServerTime.Instance.GetCurrentTime();
    }

    /// <summary>
    /// Calculates the <see cref="DateTime"/> that all keys will be recharged assuming no loss of resources etc.
    ///
    /// If you consume more charges before the time passes, the returned time is not valid and you should call this method again
    /// </summary>
    public DateTime CalculateTimeKeysRecharged()
    {
        return CalculateTimeKeysRecharged(GetCap(ResourceType.SoftCurrency2) - Get(ResourceType.SoftCurrency2));
    }

    /// <summary>
    /// Worked example: with 600 seconds per key, progress 0.5 and multiplier 2, the next key comes
    /// at t + (0.5 × 600) / 2 = t + 150 s. If a buff boundary falls at t + 100 s, the step stops
    /// there and the next pass uses the new multiplier. With zero or fewer keys requested, the
    /// charger's last advance time is returned.
    /// </summary>
    private DateTime CalculateTimeKeysRecharged(int remainingKeys)
    {
        // Simulates on a copy so the real charger is not advanced, from its last advance on.
        var cachedKeyCharger = new KeyCharger(keyCharger);
        var targetTime = cachedKeyCharger.KeyChargeTime;

        var secondsPerKey = GameConfigHandler.Instance.Data.GlobalConfig.KeyRechargeSeconds;

        var infiniteLoopGuard = 5000;
        while (remainingKeys > 0 && infiniteLoopGuard-- > 0)
        {
            var nextBuff = Profile.Buffs.GetNextBuffEvent(targetTime);
            var buffMultiplier = Profile.Buffs.GetKeyRechargeRateMultiplier(targetTime);

            var postKeyTime = targetTime.AddSeconds(((1f - cachedKeyCharger.KeyChargeProgress) * secondsPerKey) / buffMultiplier);
            targetTime = postKeyTime < nextBuff ? postKeyTime : nextBuff;

            cachedKeyCharger.AdvanceKeyChargeTime(targetTime, buffMultiplier);
            // One step can overshoot a whole key, so every completed charge is counted here.
            while (cachedKeyCharger.KeyChargeProgress >= 1f)
            {
                --remainingKeys;
                cachedKeyCharger.ConsumeOneCharge();
            }
        }

        // After the guard runs out, the time returned is wherever the simulation stopped.
        if (infiniteLoopGuard <= 0)
        {
            Logger.Error(LogCategory.ads, "Infinite loop", targetTime, cachedKeyCharger.KeyChargeProgress, cachedKeyCharger.KeyChargeTime);
        }

        return targetTime;
    }
}
