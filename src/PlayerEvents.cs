using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// The live events the player has taken part in, one EventEntryTO each, and the one being shown.
/// The four commands announce the shown event's phases; PlayerStats mirrors them into the event
/// stats and the Event scope.
/// </summary>
public class PlayerEvents : IDisposable, IProfileComponent
{
    /// <summary>
    /// Progress of starting an event that must be activated online.
    /// </summary>
    public enum ActivationStatus
    {
        NotTrying,
        InProgress,
        Failed,
        Offline,
    }

    public readonly Command<EventEntryTO> OnEventShown = new Command<EventEntryTO>();
    public readonly Command<EventEntryTO> OnEventStarted = new Command<EventEntryTO>();
    public readonly Command<EventEntryTO> OnEventFinished = new Command<EventEntryTO>();
    public readonly Command<EventEntryTO> OnEventHidden = new Command<EventEntryTO>();

    public event Action<ActivationStatus> OnActivationStatusChanged;

    private readonly PlayerProfile profile;
    private List<EventEntryTO> events = new List<EventEntryTO>();
    private bool announceShowingEvent;

    public PlayerEvents(PlayerProfile profile)
    {
        this.profile = profile;
        CurrentActivationStatus = ActivationStatus.NotTrying;
    }

    /// <summary>
    /// The entry of the event on show (Starting, Active or Finished), or null.
    /// </summary>
    public EventEntryTO ShowingEvent { get; private set; }

    public ActivationStatus CurrentActivationStatus { get; private set; }

    public void Dispose()
    {
    }

    /// <summary>
    /// The shown event is the first entry past Inactive. Its phase is announced again by the next
    /// CheckEvents, because the Event stat scope is not saved.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        events = userProfile.Events.Select(e => (EventEntryTO) e.DeepCopy()).ToList();
        ShowingEvent = events.FirstOrDefault(e => e.EventState != EventStateType.Inactive);
        announceShowingEvent = ShowingEvent != null;
    }

    public void PopulateToTO(UserProfileTO userProfile)
    {
        userProfile.Events = events.Select(e => (EventEntryTO) e.DeepCopy()).ToArray();
    }

    /// <summary>
    /// Safe at any time, also with no event. Announces the phase of the event shown since the
    /// last load, and hides a shown event whose template left the config. Picking the event to
    /// show from the config dates and moving it through its phases is issue 9.
    /// </summary>
    public void CheckEvents()
    {
        if (ShowingEvent == null)
        {
            return;
        }

        if (GameConfigHandler.Instance.Data.GetEventDatabaseById(ShowingEvent.ActiveEvent) == null)
        {
            EventEntryTO hidden = ShowingEvent;
            events.Remove(hidden);
            ShowingEvent = null;
            announceShowingEvent = false;
            profile.MarkDirty();
            OnEventHidden.Fire(hidden);
            return;
        }

        if (announceShowingEvent)
        {
            announceShowingEvent = false;
            switch (ShowingEvent.EventState)
            {
                case EventStateType.Starting:
                    OnEventShown.Fire(ShowingEvent);
                    break;
                case EventStateType.Active:
                    OnEventStarted.Fire(ShowingEvent);
                    break;
                case EventStateType.Finished:
                    OnEventFinished.Fire(ShowingEvent);
                    break;
            }
        }
    }

    /// <summary>
    /// Time left until the shown event's StartDate (Unix milliseconds), never negative; null
    /// with no shown event.
    /// </summary>
    public TimeSpan? GetTimeUntilEventStarts()
    {
        EventTemplate template = GetShowingTemplate();
        return template != null ? TimeUntil(template.StartDate) : (TimeSpan?) null;
    }

    /// <summary>
    /// Time left until the shown event's EndDate (Unix milliseconds), never negative; null with
    /// no shown event.
    /// </summary>
    public TimeSpan? GetTimeUntilEventEnds()
    {
        EventTemplate template = GetShowingTemplate();
        return template != null ? TimeUntil(template.EndDate) : (TimeSpan?) null;
    }

    private EventTemplate GetShowingTemplate()
    {
        return ShowingEvent != null
            ? GameConfigHandler.Instance.Data.GetEventDatabaseById(ShowingEvent.ActiveEvent)
            : null;
    }

    private static TimeSpan TimeUntil(long unixMs)
    {
        TimeSpan remaining = DateUtils.UnixMsToDateTime(unixMs) - ServerTime.Instance.GetCurrentTime();
        return remaining > TimeSpan.Zero ? remaining : TimeSpan.Zero;
    }
}
