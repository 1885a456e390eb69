using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.commands;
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
    /// last load, hides a shown event whose template left the config, picks an enabled event whose
    /// ShowDate has come (once per event) and moves the shown event through Starting, Active and
    /// Finished by its dates (Unix milliseconds), hiding it at its HideDate. An event that must go
    /// online to start stays Starting until the server accepts the start; after a refusal it is
    /// not asked again while this profile is loaded. Called every frame outside races.
    /// </summary>
    public void CheckEvents()
    {
        EventTemplate template = GetShowingTemplate();
        if (ShowingEvent != null && template == null)
        {
            EventEntryTO hidden = ShowingEvent;
            events.Remove(hidden);
            ShowingEvent = null;
            announceShowingEvent = false;
            profile.MarkDirty();
            OnEventHidden.Fire(hidden);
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

        DateTime now = ServerTime.Instance.GetCurrentTime();

        if (ShowingEvent == null)
        {
            EventTemplate next = GameConfigHandler.Instance.Data.EventDatabase.FirstOrDefault(t =>
                t.Enabled && DateUtils.UnixMsToDateTime(t.ShowDate) <= now &&
                now < DateUtils.UnixMsToDateTime(t.HideDate) && events.All(e => e.ActiveEvent != t.id));
            if (next == null)
            {
                return;
            }

            ShowingEvent = new EventEntryTO { ActiveEvent = next.id, EventState = EventStateType.Starting };
            events.Add(ShowingEvent);
            profile.MarkDirty();
            OnEventShown.Fire(ShowingEvent);
            template = GetShowingTemplate();
        }

        EventEntryTO entry = ShowingEvent;

        if (now >= DateUtils.UnixMsToDateTime(template.HideDate))
        {
            entry.EventState = EventStateType.Inactive;
            ShowingEvent = null;
            profile.MarkDirty();
            OnEventHidden.Fire(entry);
            return;
        }

        if (now >= DateUtils.UnixMsToDateTime(template.EndDate))
        {
            if (entry.EventState != EventStateType.Finished)
            {
                entry.EventState = EventStateType.Finished;
                profile.MarkDirty();
                OnEventFinished.Fire(entry);
            }
            return;
        }

        if (entry.EventState == EventStateType.Starting && now >= DateUtils.UnixMsToDateTime(template.StartDate))
        {
            if (!template.MustGoOnlineToStart)
            {
                StartShowingEvent(entry);
            }
            else if (CurrentActivationStatus != ActivationStatus.InProgress &&
                     CurrentActivationStatus != ActivationStatus.Failed)
            {
                NetworkManager network = App.Instance.Network;
                if (network == null || network.State != NetworkManager.NetworkState.Connected)
                {
                    SetActivationStatus(ActivationStatus.Offline);
                    return;
                }

                SetActivationStatus(ActivationStatus.InProgress);
                App.Instance.CoroutineRunner.StartProfiledCoroutine("RequestEventStart",
                    network.RequestEventStart(entry.ActiveEvent, response =>
                    {
                        if (response.result == StartEventResult.Ok && ShowingEvent == entry)
                        {
                            SetActivationStatus(ActivationStatus.NotTrying);
                            StartShowingEvent(entry);
                        }
                        else
                        {
                            SetActivationStatus(ActivationStatus.Failed);
                        }
                    }));
            }
        }
    }

    private void StartShowingEvent(EventEntryTO entry)
    {
        entry.EventState = EventStateType.Active;
        EventTemplate template = GameConfigHandler.Instance.Data.GetEventDatabaseById(entry.ActiveEvent);
        profile.Missions.StartEventMission(entry, template.EventMissions.FirstOrDefault());
        profile.MarkDirty();
        OnEventStarted.Fire(entry);
    }

    private void SetActivationStatus(ActivationStatus status)
    {
        if (CurrentActivationStatus == status)
        {
            return;
        }

        CurrentActivationStatus = status;
        if (OnActivationStatusChanged != null)
        {
            OnActivationStatusChanged(status);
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
