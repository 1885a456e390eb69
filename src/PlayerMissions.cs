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
    }

    public void Dispose()
    {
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
    /// Claims a completed mission.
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

        throw new NotImplementedException("issue 9: resolving a mission (rewards, next mission, server notice)");
    }
}
