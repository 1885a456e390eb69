using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// The player's missions: the saved mission entries, and the mission of the live event on show.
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
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.Missions = missions.Select(m => (MissionEntryTO) m.DeepCopy()).ToArray();
    }

    /// <summary>
    /// Called every frame outside races. Jobs (mission slots) recharging over time is issue 9;
    /// until then there is nothing to refresh.
    /// </summary>
    public void CheckForJobRefresh()
    {
    }

    /// <summary>
    /// Called on every return to the main menu. Choosing the daily missions is issue 9, which
    /// also settles what the two flags and the count mean; until then no mission is handed out.
    /// </summary>
    public void RefreshDailyMissions(bool force, bool notify, int count, MissionCategoryType category)
    {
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
    /// The active event mission follows its stat's Global value until it reaches its Amount.
    /// </summary>
    private void OnStatUpdate(PlayerStats.StatUpdate update)
    {
        MissionEntry mission = GetActiveEventMission();
        if (update.TrackingScope != StatScopeType.Global || mission == null || mission.Template == null ||
            mission.Entry.Complete || mission.Template.Stat != update.StatType)
        {
            return;
        }

        mission.Entry.Current = update.NewAmount;
        mission.Entry.Complete = mission.Entry.Current - mission.Entry.Start >= mission.Template.Amount;
        profile.MarkDirty();
    }

    /// <summary>
    /// Claims a completed mission: only the event's current mission, once. Its rewards are added
    /// to the profile (the claim animation updates the resources bar), the server is told, and the
    /// event's next mission starts.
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
        if (showingEvent == null || showingEvent.ActiveMission != mission.Entry)
        {
            return ResolveMissionResult.ERROR_INVALID_MISSION;
        }

        int level = profile.Resources.Level;
        foreach (Resource reward in mission.Template.Rewards)
        {
            profile.Resources.Add(reward.type,
                mission.Template.RewardsScaleWithLevel ? reward.GetModifiedCurrencyAmount(level) : reward.amount);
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
