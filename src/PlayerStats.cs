/*
 * Keeps long-valued player statistics per stat and per scope. Global, Day and Session scopes open
 * at construction, and an Event scope opens and closes with event lifecycle callbacks. Every write
 * goes through Set, which updates all active scopes at once, publishes a StatUpdate on the profile
 * event bus for each changed value and marks the profile dirty. Listeners wired by InitListeners
 * turn resource and event notifications into stat writes. Only Global and Day values survive a
 * save through the transfer-object methods, and Day values are dropped when the UTC day changes; a
 * separate boolean tag set serves mission checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// Provides player statistics tracking with long precision
/// </summary>
public class PlayerStats : IDisposable, IProfileComponent
{
    public readonly PlayerProfile Profile;
    /// <summary>
    /// Outer key is the stat and inner key the scope; a missing entry at either level reads as 0
    /// through Get.
    /// </summary>
    private Dictionary<StatType, Dictionary<StatScopeType, long>> StatStore = new Dictionary<StatType, Dictionary<StatScopeType, long>>(StatTypeComparer.Instance);
    /// <summary>
    /// Scopes that Set writes into; the list order decides the order of StatUpdate events for one
    /// write.
    /// </summary>
    private List<StatScopeType> ActiveScopes = new List<StatScopeType>();
    /// <summary>
    /// The UTC day (Unix days) that the Day values belong to.
    /// </summary>
    private int dayStatsUnixDays = DateUtils.DateTimeToUnixDays(DateTime.UtcNow);
    /// <summary>
    /// Tags set to false stay in the map, so presence alone does not mean active; read it through
    /// IsTagActive.
    /// </summary>
    private Dictionary<MissionTagType, bool> ActiveTags = new Dictionary<MissionTagType, bool>(MissionTagTypeComparer.Instance);

    /// <summary>
    /// Fired only when a scope actually becomes active, not on repeated AddScope calls.
    /// </summary>
    public readonly Command<StatScopeType> ScopeAdded = new Command<StatScopeType>();
    /// <summary>
    /// Fired after the scope's values have already been cleared.
    /// </summary>
    public readonly Command<StatScopeType> ScopeRemoved = new Command<StatScopeType>();

    public enum TestTypes
    {
        And,
        Or,
    }

    /// <summary>
    /// Published on the profile event bus for each scope whose value changes in Set; OldAmount is 0
    /// when the scope had no value yet.
    /// </summary>
    public struct StatUpdate
    {
        public StatType StatType;
        public StatScopeType TrackingScope;
        public long NewAmount;
        public long OldAmount;
    }

    /// <summary>
    /// Registering the three standing scopes here means even the first write lands in Global, Day
    /// and Session; Event is added only when an event starts.
    /// </summary>
    public PlayerStats(PlayerProfile profile)
    {
        Profile = profile;

        AddScope(StatScopeType.Global);
        AddScope(StatScopeType.Day);
        AddScope(StatScopeType.Session);
    }

    /// <summary>
    /// Compares the stored value (0 when never set) with the condition amount; an unrecognised test
    /// yields false.
    /// </summary>
    public bool CheckCondition(StatCondition condition)
    {
        long count = Get(condition.Stat, condition.Scope);

        switch (condition.Test)
        {
            case EqualityType.EqualTo:
                return (count == condition.Amount);
            case EqualityType.LessThan:
                return (count < condition.Amount);
            case EqualityType.GreaterThan:
                return (count > condition.Amount);
            case EqualityType.LessThanOrEqual:
                return (count <= condition.Amount);
            case EqualityType.GreaterThanOrEqual:
                return (count >= condition.Amount);
            case EqualityType.NotEqual:
                return (count != condition.Amount);
            default:
                break;
        }

        return false;
    }

    /// <summary>
    /// And starts from true and Or from false, so an empty array passes under And and fails under
    /// Or. Every condition is evaluated with no early exit; e.g. results false, false, true under
    /// Or give true.
    /// </summary>
    public bool CheckConditions(StatCondition[] conditions, TestTypes testTypes = TestTypes.And)
    {
        bool pass = testTypes == TestTypes.And;

        for (int i = 0; i < conditions.Length; ++i)
        {
            if (testTypes == TestTypes.And)
            {
                pass &= CheckCondition(conditions[i]);
            }
            else
            {
                pass |= CheckCondition(conditions[i]);
            }
        }

        return pass;
    }

    public void Dispose()
    {

    }

    #region Stat Tracking
    /// <summary>
    /// Dereferences the profile's Resources and Events, so it must run after both exist.
    /// </summary>
    public void InitListeners()
    {
        Profile.Resources.OnResourceSet.AddListener(onResourceSet);
        Profile.Resources.OnResourceAdded.AddListener(onResourceAdded);

        Profile.Events.OnEventShown.AddListener(onEventShown);
        Profile.Events.OnEventStarted.AddListener(onEventStarted);
        Profile.Events.OnEventFinished.AddListener(onEventFinished);
        Profile.Events.OnEventHidden.AddListener(onEventHidden);
    }

    /// <summary>
    /// The three event stats work as a one-hot phase flag: shown, started and finished each set
    /// exactly one of them to 1, and hidden clears all three.
    /// </summary>
    private void onEventShown(EventEntryTO obj)
    {
        Set(StatType.EventsStarting, 1);
        Set(StatType.EventsActive, 0);
        Set(StatType.EventsEnding, 0);
    }

    private void onEventStarted(EventEntryTO eventEntry)
    {
        Set(StatType.EventsStarting, 0);
        Set(StatType.EventsActive, 1);
        Set(StatType.EventsEnding, 0);

        // Removing first clears any leftover Event values, so each started event counts its
        // Event-scope stats from zero even if an earlier event never finished.
        RemoveScope(StatScopeType.Event);
        AddScope(StatScopeType.Event);
    }

    private void onEventFinished(EventEntryTO eventEntry)
    {
        Set(StatType.EventsStarting, 0);
        Set(StatType.EventsActive, 0);
        Set(StatType.EventsEnding, 1);

        // Closing the scope clears its values; later writes skip Event until the next start.
        RemoveScope(StatScopeType.Event);
    }

    private void onEventHidden(EventEntryTO obj)
    {
        Set(StatType.EventsStarting, 0);
        Set(StatType.EventsActive, 0);
        Set(StatType.EventsEnding, 0);
    }

    /// <summary>
    /// Negative deltas are spending and are stored as positive totals, e.g. -30 premium currency
    /// adds 30 to PremiumCurrencySpent; positive deltas count only for SoftCurrency2, and other
    /// resources are ignored.
    /// </summary>
    private void onResourceAdded(ResourceType resource, int amount)
    {
        if (amount < 0)
        {
            switch (resource)
            {
                case ResourceType.PremiumCurrency:
                    Add(StatType.PremiumCurrencySpent, -amount);
                    break;

                case ResourceType.SoftCurrency1:
                    Add(StatType.SoftCurrency1Spent, -amount);
                    break;

                case ResourceType.SoftCurrency2:
                    Add(StatType.SoftCurrency2Spent, -amount);
                    break;
            }
        }
        else
        {
            switch (resource)
            {
                case ResourceType.SoftCurrency2:
                    Add(StatType.SoftCurrency2Generated, amount);
                    break;
            }
        }
    }

    /// <summary>
    /// Mirrors absolute resource values into stats; since it uses Set, every active scope receives
    /// the same absolute value.
    /// </summary>
    private void onResourceSet(ResourceType resource, int value)
    {
        switch (resource)
        {
            case ResourceType.Level:
                Set(StatType.Level, value);
                break;

            case ResourceType.PremiumCurrency:
                Set(StatType.PremiumCurrencyAmount, value);
                break;

            case ResourceType.SoftCurrency1:
                Set(StatType.SoftCurrency1Amount, value);
                break;

            case ResourceType.SoftCurrency2:
                Set(StatType.SoftCurrency2Amount, value);
                break;

            case ResourceType.MaxSoftCurrency2:
                Set(StatType.SoftCurrency2MaxAmount, value);
                break;

            case ResourceType.EventCurrency1:
                Set(StatType.EventCurrency1Amount, value);
                break;            
            
            case ResourceType.PickupCurrency1:
                Set(StatType.PickupCurrency1Amount, value);
                break;
        }
    }

    #endregion

    #region Tagging
    /// <summary>
    /// NA is ignored by all three tag writers, so it can never become active.
    /// </summary>
    public void SetTag(MissionTagType tag, bool value)
    {
        if (tag == MissionTagType.NA)
        {
            return;
        }

        ActiveTags[tag] = value;
    }

    public void AddTag(MissionTagType tag)
    {
        if (tag == MissionTagType.NA)
        {
            return;
        }

        ActiveTags[tag] = true;
    }

    public void RemoveTag(MissionTagType tag)
    {
        if (tag == MissionTagType.NA)
        {
            return;
        }

        ActiveTags[tag] = false;
    }

    public bool IsTagActive(MissionTagType tag)
    {
        bool value;
        if (ActiveTags.TryGetValue(tag, out value))
        {
            return value;
        }

        return false;
    }

    public void ClearTags()
    {
        ActiveTags.Clear();
    }
    #endregion

    #region Scopes
    /// <summary>
    /// Duplicate adds are ignored and fire nothing.
    /// </summary>
    public void AddScope(StatScopeType scope)
    {
        if (ActiveScopes.Contains(scope))
        {
            return;
        }

        ActiveScopes.Add(scope);

        ScopeAdded.Fire(scope);
    }

    public void RemoveScope(StatScopeType scope)
    {
        if (!ActiveScopes.Contains(scope))
        {
            return;
        }

        // Values are cleared before the scope leaves the list, so re-adding a scope always starts
        // it empty.
        Reset(scope);

        ActiveScopes.Remove(scope);

        ScopeRemoved.Fire(scope);
    }
    #endregion

    #region Arithmetic

    /// <summary>
    /// Same as Set with additive true: each active scope gets its own stored value plus amount.
    /// </summary>
    public void Add(StatType stat, long amount, Predicate<long> predicate = null)
    {
        Set(stat, amount, predicate, true);
    }

    /// <summary>
    /// Writes amount into every active scope, skipping scopes whose current value fails the
    /// predicate. With additive the amount is added to each scope's own value; e.g. Add(stat, 5)
    /// with Global 10 and Session unset gives Global 15 (update 10 to 15) and Session 5 (update 0
    /// to 5).
    /// </summary>
    public void Set(StatType stat, long amount, Predicate<long> predicate = null, bool additive = false)
    {
        if (!StatStore.ContainsKey(stat))
        {
            // A new stat gets a Global entry of 0 up front, so Global exists even when the
            // predicate then skips it.
            StatStore[stat] = new Dictionary<StatScopeType, long>(StatScopeTypeComparer.Instance);
            StatStore[stat][StatScopeType.Global] = 0;
        }

        bool dirty = false;
        for (int i = 0; i < ActiveScopes.Count; ++i)
        {
            StatScopeType scope = ActiveScopes[i];
            long outValue = 0;
            long newValue = amount;

            // The predicate sees only this scope's value, so scopes can diverge, e.g. a new
            // maximum in Session but not in Global.
            if (predicate != null && !predicate(Get(stat, scope)))
            {
                continue;
            }

            // TryGetValue runs first, so outValue holds the stored value even for non-additive
            // writes and the change check below compares against it; unset scopes compare against
            // 0.
            if (StatStore[stat].TryGetValue(scope, out outValue) && additive)
            {
                newValue += outValue;
            }

            StatStore[stat][scope] = newValue;

            // Writing a value equal to the old one publishes nothing, and writing 0 to an unset
            // scope stores 0 silently.
            if (newValue != outValue)
            {
                dirty = true;
                StatUpdate command = new StatUpdate
                {
                    StatType = stat,
                    TrackingScope = scope,
                    NewAmount = newValue,
                    OldAmount = outValue,
                };

                // Issue command using profile bus
                Profile.EventBus.Fire(command);
            }
        }

        if (dirty)
        {
            // The second flag is true only for HighScore writes.
            Profile.MarkDirty(false, stat == StatType.HighScore);
        }
    }

    public long Get(StatType stat, StatScopeType scope = StatScopeType.Global)
    {
        long result;
        Dictionary<StatScopeType, long> statObject;
        if (StatStore.TryGetValue(stat, out statObject) && statObject.TryGetValue(scope, out result))
        {
            return result;
        }

        return 0;
    }

    /// <summary>
    /// Clears every stat in every scope; the scopes themselves stay active.
    /// </summary>
    public void Reset()
    {
        StatStore.Clear();
    }

    public void Reset(StatType stat)
    {
        StatStore.Remove(stat);
    }

    /// <summary>
    /// Only the inner dictionaries are changed while the outer keys are enumerated, so the
    /// enumeration stays valid.
    /// </summary>
    public void Reset(StatScopeType scope)
    {
        foreach (StatType stat in StatStore.Keys)
        {
            StatStore[stat].Remove(scope);
        }
    }

    public void Reset(StatType stat, StatScopeType scope)
    {
        StatStore[stat].Remove(scope);
    }
    #endregion

    /// <summary>
    /// Clears Day values when they belong to an earlier UTC day than today. The Day scope itself
    /// stays active. The profile is marked dirty either way.
    /// </summary>
    public void CheckDailyStatsReset()
    {
        if (Profile == null)
        {
            return;
        }

        // Compares whole UTC day numbers, so the first call after UTC midnight clears Day values,
        // e.g. stored day N and now N+1.
        int unixDaysUtcNow = DateUtils.DateTimeToUnixDays(DateTime.UtcNow);
        if (unixDaysUtcNow != dayStatsUnixDays)
        {
            Reset(StatScopeType.Day);
            dayStatsUnixDays = unixDaysUtcNow;
        }

        Profile.MarkDirty(false);
    }

    #region Transfer Objects
    /// <summary>
    /// Drops all current values, loads Global entries, and loads Day entries only when the last
    /// save fell on the current UTC day; Session and Event values are not restored.
    /// </summary>
    public void PopulateFromTO(UserProfileTO profile)
    {
        Reset();

        foreach (StatEntryTO statsEntry in profile.Stats)
        {
            if (!StatStore.ContainsKey(statsEntry.Stat))
            {
                StatStore.Add(statsEntry.Stat, new Dictionary<StatScopeType, long>(StatScopeTypeComparer.Instance));
            }

            StatStore[statsEntry.Stat].Add(StatScopeType.Global, statsEntry.Amount);
        }

        int unixDaysUtcNow = DateUtils.DateTimeToUnixDays(DateTime.UtcNow);
        int unixDaysLastSave = DateUtils.DateTimeToUnixDays(DateUtils.UnixSecondsToDateTime(profile.LastSaveSecs));
        // Day values count as today's whether or not they were loaded, so CheckDailyStatsReset
        // does not clear them again today.
        dayStatsUnixDays = unixDaysUtcNow;

        if (unixDaysUtcNow == unixDaysLastSave)
        {
            foreach (StatEntryTO statsEntry in profile.DayStats)
            {
                if (!StatStore.ContainsKey(statsEntry.Stat))
                {
                    StatStore.Add(statsEntry.Stat, new Dictionary<StatScopeType, long>(StatScopeTypeComparer.Instance));
                }

                StatStore[statsEntry.Stat].Add(StatScopeType.Day, statsEntry.Amount);
            }
        }
    }

    /// <summary>
    /// Writes only Global and Day values; a stat lacking one of these scopes is left out of that
    /// list, and Session and Event values are not saved.
    /// </summary>
    public void PopulateToTO(UserProfileTO profile)
    {
        List<StatEntryTO> globalStats = new List<StatEntryTO>();
        List<StatEntryTO> dayStats = new List<StatEntryTO>();

        foreach (var statPair in StatStore)
        {
            long value;
            if (statPair.Value.TryGetValue(StatScopeType.Global, out value))
            {
                globalStats.Add(new StatEntryTO()
                {
                    Stat = statPair.Key,
                    Amount = value
                });
            }

            if (statPair.Value.TryGetValue(StatScopeType.Day, out value))
            {
                dayStats.Add(new StatEntryTO()
                {
                    Stat = statPair.Key,
                    Amount = value
                });
            }
        }

        profile.Stats = globalStats.ToArray();
        profile.DayStats = dayStats.ToArray();
    }
    #endregion

    #region comparer
    /// <summary>
    /// Equality by enum value with the underlying integer as hash; the other two comparers follow
    /// the same pattern for their enums.
    /// </summary>
    public class StatTypeComparer : IEqualityComparer<StatType>
    {
        public static readonly StatTypeComparer Instance = new StatTypeComparer();

        public bool Equals(StatType x, StatType y)
        {
            return x == y;
        }

        public int GetHashCode(StatType obj)
        {
            return (int) obj;
        }
    }

    public class StatScopeTypeComparer : IEqualityComparer<StatScopeType>
    {
        public static readonly StatScopeTypeComparer Instance = new StatScopeTypeComparer();

        public bool Equals(StatScopeType x, StatScopeType y)
        {
            return x == y;
        }

        public int GetHashCode(StatScopeType obj)
        {
            return (int) obj;
        }
    }

    public class MissionTagTypeComparer : IEqualityComparer<MissionTagType>
    {
        public static readonly MissionTagTypeComparer Instance = new MissionTagTypeComparer();

        public bool Equals(MissionTagType x, MissionTagType y)
        {
            return x == y;
        }

        public int GetHashCode(MissionTagType obj)
        {
            return (int)obj;
        }
    }
    #endregion
}
