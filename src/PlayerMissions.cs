using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// The player's missions: the daily missions (jobs), and the mission of the live event on show.
/// </summary>
public class PlayerMissions : IDisposable, IProfileComponent
{
    /// <summary>
    /// A mission entry together with its template.
    /// </summary>
    public class MissionEntry
    {
        public MissionTemplate Template;
        public MissionEntryTO Entry;
    }

    public enum ResolveMissionResult
    {
        SUCCESS,
        ERROR_INVALID_MISSION,
        ERROR_NOT_COMPLETE,
    }

    private readonly PlayerProfile profile;
    private readonly JobCharger jobCharger = new JobCharger();
    private List<MissionEntryTO> missions = new List<MissionEntryTO>();

    public PlayerMissions(PlayerProfile profile)
    {
        this.profile = profile;
        profile.EventBus.AddListener<PlayerStats.StatUpdate>(OnStatUpdate);
    }

    public void Dispose()
    {
        profile.EventBus.RemoveListener<PlayerStats.StatUpdate>(OnStatUpdate);
    }

    public void PopulateFromTO(UserProfileTO userProfile)
    {
        missions = userProfile.Missions.Select(m => (MissionEntryTO) m.DeepCopy()).ToList();
        jobCharger.Set(userProfile.JobChargeTsMs, userProfile.JobChargeProgress);
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.Missions = missions.Select(m => (MissionEntryTO) m.DeepCopy()).ToArray();
        userProfile.JobChargeTsMs = DateUtils.DateTimeToUnixMs(jobCharger.JobChargeTime);
        userProfile.JobChargeProgress = jobCharger.JobChargeProgress;
    }

    /// <summary>
    /// Called every frame outside races. While a daily mission is free to hand out or one is
    /// complete, the job charges over GlobalConfig.JobRechargeSeconds (faster under job-recharge
    /// buffs), and each full charge hands one out, replacing a completed one when none is free.
    /// Otherwise the charge waits at zero.
    /// </summary>
    public void CheckForJobRefresh()
    {
        if (!IsJobCharging())
        {
            jobCharger.Reset();
            return;
        }

        DateTime now = ServerTime.Instance.GetCurrentTime();
        // Each span counts at the rate of the buffs in force at its start, as the keys' charge does.
        for (DateTime next = profile.Buffs.GetNextBuffEvent(jobCharger.JobChargeTime); next < now; next = profile.Buffs.GetNextBuffEvent(jobCharger.JobChargeTime))
        {
            jobCharger.AdvanceJobChargeTime(next, profile.Buffs.GetJobRechargeRateMultiplier(jobCharger.JobChargeTime));
        }

        float multiplier = profile.Buffs.GetJobRechargeRateMultiplier(jobCharger.JobChargeTime);
        if (jobCharger.GetJobChargeProgress(now, multiplier) >= 1f)
        {
            jobCharger.AdvanceJobChargeTime(now, multiplier);
            if (!FreeTemplates(MissionCategoryType.Daily).Any())
            {
                missions.Remove(missions.Find(m => m.Complete));
            }
            RefreshDailyMissions(false, true, 1, MissionCategoryType.Daily);
        }
    }

    /// <summary>
    /// The job charges while a daily mission is free to hand out or one is complete.
    /// </summary>
    private bool IsJobCharging()
    {
        return missions.Exists(m => m.Complete) || FreeTemplates(MissionCategoryType.Daily).Any();
    }

    /// <summary>
    /// When the job charge is next full, each span at the rate of the buffs in force at its start as
    /// CheckForJobRefresh counts it; null while the charge waits at zero.
    /// </summary>
    public DateTime? CalculateTimeJobCharged()
    {
        if (!IsJobCharging())
        {
            return null;
        }
        // Steps a copy, so the real charge is not advanced.
        JobCharger charger = new JobCharger(jobCharger);
        while (true)
        {
            float multiplier = profile.Buffs.GetJobRechargeRateMultiplier(charger.JobChargeTime);
            DateTime full = charger.JobChargeTime.AddSeconds((1f - charger.JobChargeProgress) * GameConfigHandler.Instance.Data.GlobalConfig.JobRechargeSeconds / multiplier);
            DateTime next = profile.Buffs.GetNextBuffEvent(charger.JobChargeTime);
            if (full <= next)
            {
                return full;
            }
            charger.AdvanceJobChargeTime(next, multiplier);
        }
    }

    /// <summary>
    /// Hands out missions of the category, in config order, from its templates that have none in
    /// progress or completed (an empty place): count of them, or all there are when count is 0.
    /// Each one spends a job charge, unless force. With notify the profile is marked dirty, so the change is saved and synced.
    /// </summary>
    public void RefreshDailyMissions(bool force, bool notify, int count, MissionCategoryType category)
    {
        foreach (MissionTemplate template in FreeTemplates(category).Take(count > 0 ? count : int.MaxValue).ToArray())
        {
            if (!force)
            {
                if (jobCharger.JobChargeProgress < 1f)
                {
                    return;
                }
                jobCharger.ConsumeOneCharge();
            }

            long start = profile.Stats.Get(template.Stat);
            missions.Add(new MissionEntryTO { Mission = template.id, Start = start, Current = start });
            if (notify)
            {
                profile.MarkDirty();
            }
        }
    }

    private IEnumerable<MissionTemplate> FreeTemplates(MissionCategoryType category)
    {
        return GameConfigHandler.Instance.Data.MissionDatabase.Where(t => t.Category == category && missions.All(m => m.Mission != t.id));
    }

    /// <summary>
    /// The current mission of the shown event while that event is Active, or null.
    /// </summary>
    public MissionEntry GetActiveEventMission()
    {
        EventEntryTO showingEvent = profile.Events.ShowingEvent;
        if (showingEvent == null || showingEvent.EventState != EventStateType.Active ||
            showingEvent.ActiveMission == null)
        {
            return null;
        }

        return new MissionEntry
        {
            Template = GameConfigHandler.Instance.Data.GetMissionDatabaseById(showingEvent.ActiveMission.Mission),
            Entry = showingEvent.ActiveMission,
        };
    }

    /// <summary>
    /// Makes the mission the event's current one, counting its stat (Global) from now, and tells
    /// the server. A null mission leaves the event with none (all missions done).
    /// </summary>
    public void StartEventMission(EventEntryTO eventEntry, MissionTemplate template)
    {
        if (template == null)
        {
            eventEntry.ActiveMission = null;
            return;
        }

        long start = profile.Stats.Get(template.Stat);
        eventEntry.ActiveMission = new MissionEntryTO { Mission = template.id, Start = start, Current = start };
        profile.MarkDirty();
        if (App.Instance.Network != null)
        {
            App.Instance.Network.NotifyEventMissionStart(eventEntry.ActiveEvent, template.id);
        }
    }

    /// <summary>
    /// The active event mission and the daily missions follow their stat's Global value until it
    /// reaches their Amount. Daily missions have no claim button: one pays out as it completes,
    /// and keeps its place until the job charge replaces it.
    /// </summary>
    private void OnStatUpdate(PlayerStats.StatUpdate update)
    {
        if (update.TrackingScope != StatScopeType.Global)
        {
            return;
        }

        MissionEntry eventMission = GetActiveEventMission();
        if (eventMission != null)
        {
            Follow(eventMission, update);
        }

        foreach (MissionEntryTO entry in missions.ToArray())
        {
            MissionEntry daily = new MissionEntry { Template = GameConfigHandler.Instance.Data.GetMissionDatabaseById(entry.Mission), Entry = entry };
            if (Follow(daily, update))
            {
                ResolveMission(daily);
            }
        }
    }

    /// <returns>True when this update completed the mission.</returns>
    private bool Follow(MissionEntry mission, PlayerStats.StatUpdate update)
    {
        if (mission.Template == null || mission.Entry.Complete || mission.Template.Stat != update.StatType)
        {
            return false;
        }

        mission.Entry.Current = update.NewAmount;
        mission.Entry.Complete = mission.Entry.Current - mission.Entry.Start >= mission.Template.Amount;
        profile.MarkDirty();
        return mission.Entry.Complete;
    }

    /// <summary>
    /// Claims a completed mission, once: a daily one, or the event's current mission. Its rewards
    /// are added to the profile (the claim animation updates the resources bar; a daily mission has
    /// none, so its rewards update the bar as they are added). A daily mission stays, complete,
    /// until the job charge replaces it; for the event's the server is told, and the event's next
    /// mission starts.
    /// </summary>
    public ResolveMissionResult ResolveMission(MissionEntry mission)
    {
        if (mission == null || mission.Template == null || mission.Entry == null)
        {
            return ResolveMissionResult.ERROR_INVALID_MISSION;
        }

        if (!mission.Entry.Complete)
        {
            return ResolveMissionResult.ERROR_NOT_COMPLETE;
        }

        EventEntryTO showingEvent = profile.Events.ShowingEvent;
        bool daily = missions.Contains(mission.Entry);
        if (!daily && (showingEvent == null || showingEvent.ActiveMission != mission.Entry))
        {
            return ResolveMissionResult.ERROR_INVALID_MISSION;
        }

        int level = profile.Resources.Level;
        foreach (Resource reward in mission.Template.Rewards)
        {
            profile.Resources.Add(reward.type,
                mission.Template.RewardsScaleWithLevel ? reward.GetModifiedCurrencyAmount(level) : reward.amount, daily);
        }

        if (daily)
        {
            profile.MarkDirty();
            return ResolveMissionResult.SUCCESS;
        }

        if (App.Instance.Network != null)
        {
            App.Instance.Network.NotifyEventMissionCompleted(showingEvent.ActiveEvent, mission.Template.id);
        }

        MissionTemplate[] eventMissions = GameConfigHandler.Instance.Data.GetEventDatabaseById(showingEvent.ActiveEvent).EventMissions;
        StartEventMission(showingEvent, eventMissions.SkipWhile(m => m != mission.Template).Skip(1).FirstOrDefault());
        profile.MarkDirty();
        return ResolveMissionResult.SUCCESS;
    }
}
