/*
 * Chooses which of five EventStateElement panels is visible, based on the player's showing event,
 * its state and the player's level, and keeps that panel filled in. Profile event callbacks,
 * level-ups and the activation status all funnel into RefreshActiveElement and then Set.
 * RefreshActiveElement must run first so that Set writes into the panel that is actually shown.
 * Update pushes the remaining time each frame. The CTA button queues a coroutine that resolves the
 * current mission, plays reward effects and animations, and then refreshes to the next mission.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using pangolin.Utility;

using com.torvinex.pangolin.config;
using ConfigMission = com.torvinex.pangolin.config.MissionTemplate;
using ConfigLevelList = com.torvinex.pangolin.config.LevelList;
using ConfigLevel = com.torvinex.pangolin.config.LevelTemplate;
using ConfigEvent = com.torvinex.pangolin.config.EventTemplate;
using com.torvinex.pangolin.model;
using System.Collections;

using EventStateType = com.torvinex.pangolin.model.EventStateType;

public class EventsDisplayWidget : MonoBehaviour {
    [SerializeField] private EventStateElement EventInactiveRoot;
    [SerializeField] private EventStateElement EventStartingRoot;
    [SerializeField] private EventStateElement EventActiveRoot;
    [SerializeField] private EventStateElement EventFinishedRoot;
    [SerializeField] private EventStateElement EventLevelLockedRoot;

    [SerializeField] private RewardEffects RewardEffects;

    [SerializeField] private UIAnimSequence CompleteSequence;
    [SerializeField] private UIAnimSequence IntroSequence;

    [SerializeField] private Text EventLevelLockedText;

    [SerializeField] private Text EventActivationText;
    [SerializeField] private UnityEngine.UI.Button CTAButton;


	private PlayerProfile Profile;

    private EventEntryTO _activeEvent;
    /// <summary>
    /// Setting the event also looks up its config template, so ActiveTemplate is null whenever the
    /// event is null or unknown to the config.
    /// </summary>
    private EventEntryTO ActiveEvent {
		get { return _activeEvent; }
		set {
			_activeEvent = value;
			ActiveTemplate = value != null ? GameConfigHandler.Instance.Data.GetEventDatabaseById(value.ActiveEvent) : null;

		}
	}	
    
    /// <summary>
    /// Read from the profile's missions rather than from ActiveEvent.
    /// </summary>
    private PlayerMissions.MissionEntry ActiveMission {
        get { return this.Profile.Missions.GetActiveEventMission(); }
    }

    private ConfigEvent ActiveTemplate { get; set; }
    private EventStateElement ActiveElement { get; set; }

	/// <summary>
	/// CheckEvents runs before ShowingEvent is read so the initial state is current. The panel is
	/// then chosen, filled, and given its activation text.
	/// </summary>
	private void Awake() {
        this.Profile = App.Instance.Profile;

		if (this.Profile != null && this.Profile.Events != null) {

			Profile.Events.CheckEvents();

			this.Profile.Events.OnEventShown.AddListener(this.onEventShown);
			this.Profile.Events.OnEventStarted.AddListener(this.onEventStarted);
			this.Profile.Events.OnEventFinished.AddListener(this.onEventFinished);
			this.Profile.Events.OnEventHidden.AddListener(this.onEventHidden);
            this.Profile.Events.OnActivationStatusChanged += OnActivationStatusChanged;
			
			App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.LevelUpEvent>(this.onLevelUp);

            this.ActiveEvent = Profile.Events.ShowingEvent;
        
			this.RefreshActiveElement();
			this.Set( ActiveEvent );

            OnActivationStatusChanged(Profile.Events.CurrentActivationStatus);
        }
	}

    /// <summary>
    /// The status text is shown only on the starting panel; every other panel hides it.
    /// </summary>
    void OnActivationStatusChanged(PlayerEvents.ActivationStatus newStatus)
    {
        // only both with the text if we're in the "starting" state
        if (ActiveElement == EventStartingRoot)
        {
            GameObjectUtils.SetActiveIfExists(EventActivationText, true);
            if (EventActivationText != null)
            {
                EventActivationText.text = GetTextForStatus(newStatus);
            }
        }
        else
        {
            // otherwise, disable the text
            GameObjectUtils.SetActiveIfExists(EventActivationText, false);
        }
    }

    /// <summary>
    /// NotTrying and any unlisted status give an empty string, leaving the text object visible but
    /// blank.
    /// </summary>
    string GetTextForStatus(PlayerEvents.ActivationStatus status)
    {
        switch (status)
        {
            case PlayerEvents.ActivationStatus.NotTrying: return string.Empty;
            case PlayerEvents.ActivationStatus.InProgress: return Lang.Tran("event-activating", "Event starting, please wait...");
            case PlayerEvents.ActivationStatus.Failed: return Lang.Tran("event-activating-failed", "There was a problem starting the event.\nPlease try again later.");
            case PlayerEvents.ActivationStatus.Offline: return Lang.Tran("event-activating-offline", "Go online to start the event!");
            default: return string.Empty;
        }        
    }

    void onLevelUp(PlayerProfileUtil.LevelUpEvent e)
    {
        RefreshActiveElement();
        this.Set(ActiveEvent);
    }

    /// <summary>
    /// The level lock is checked after the state switch and overrides it. For example, with
    /// MinPlayerLevel 10 and player level 7, the locked panel wins even for an active event.
    /// Afterwards exactly one of the five roots is active.
    /// </summary>
    void RefreshActiveElement()
    {
        if (ActiveEvent == null)
        {
            ActiveElement = EventInactiveRoot;
        }
        else
        {
            switch (ActiveEvent.EventState)
            {
                case EventStateType.Starting: ActiveElement = EventStartingRoot; break;
                case EventStateType.Active: ActiveElement = EventActiveRoot; break;
                case EventStateType.Finished: ActiveElement = EventFinishedRoot; break;
                default: ActiveElement = EventInactiveRoot; break;
            }
        }

        // Player Level Lock
        if (Profile.Events.ShowingEvent != null)
        {
            // The lock looks at the profile's ShowingEvent, not at ActiveEvent.
            var eventTemplate = GameConfigHandler.Instance.Data.GetEventDatabaseById(Profile.Events.ShowingEvent.ActiveEvent);
            if (eventTemplate != null && eventTemplate.MinPlayerLevel > Profile.Resources.Level)
            {
                ActiveElement = EventLevelLockedRoot;
                // Lang.Tran replaces the [levelreq] token in the text with the required level.
                EventLevelLockedText.text = Lang.Tran("event-playerlevellocked-desc", "levelreq", eventTemplate.MinPlayerLevel.ToString(), "Come back when you're level [levelreq] to join this event.");
            }
        }

        this.EventLevelLockedRoot.gameObject.SetActive(ActiveElement == EventLevelLockedRoot);
        this.EventStartingRoot.gameObject.SetActive(ActiveElement == EventStartingRoot);
        this.EventActiveRoot.gameObject.SetActive(ActiveElement == EventActiveRoot);
        this.EventFinishedRoot.gameObject.SetActive(ActiveElement == EventFinishedRoot);
        this.EventInactiveRoot.gameObject.SetActive(ActiveElement == EventInactiveRoot);
    }

	/// <summary>
	/// Mirrors every subscription made in Awake.
	/// </summary>
	void OnDestroy() {
		if (this.Profile != null && this.Profile.Events != null) {
			this.Profile.Events.OnEventShown.RemoveListener(this.onEventShown);
			this.Profile.Events.OnEventStarted.RemoveListener(this.onEventStarted);
			this.Profile.Events.OnEventFinished.RemoveListener(this.onEventFinished);
			this.Profile.Events.OnEventHidden.RemoveListener(this.onEventHidden);
            this.Profile.Events.OnActivationStatusChanged -= OnActivationStatusChanged;
			
			App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerProfileUtil.LevelUpEvent>(this.onLevelUp);
		}
	}

	void onEventShown(EventEntryTO entry) {
		// Entries are compared by reference; only a different instance updates ActiveEvent and its
		// template.
		if (this.ActiveEvent != entry) {
			this.ActiveEvent = entry;
		}
		RefreshActiveElement();

		this.Set(entry);
	}
	
	void onEventStarted(EventEntryTO entry) {
		if (this.ActiveEvent != entry) {
			this.ActiveEvent = entry;
		}
		RefreshActiveElement();

		this.Set(entry);
	}

	void onEventFinished(EventEntryTO entry) {
		if (this.ActiveEvent != entry) {
			this.ActiveEvent = entry;
		}
		RefreshActiveElement();

		this.Set(entry);
	}
	
	void onEventHidden(EventEntryTO entry) {
		// ActiveEvent is cleared only if the hidden entry is the one being shown, but the panel is
		// always refreshed and emptied.
		if (this.ActiveEvent == entry) {
			this.ActiveEvent = null;
		}
		RefreshActiveElement();

		this.Set(null);
	
	}
	
	/// <summary>
	/// The event template is applied before the mission so that mission overrides replace event
	/// images. A null entry passes a null template, which the element ignores.
	/// </summary>
	void Set(EventEntryTO entry) {
		if (this.ActiveElement == null) {
			RefreshActiveElement();
		}
		if (this.ActiveElement != null) {
			if (entry == null) {
				this.ActiveElement.Set((ConfigEvent)null);
			} else {
				var template = GameConfigHandler.Instance.Data.GetEventDatabaseById(entry.ActiveEvent);
				this.ActiveElement.Set(template);

				MissionEntryTO activeMission = entry.ActiveMission;
				ConfigMission activeMissionTemplate = null;
				if (activeMission != null) {
                    activeMissionTemplate = GameConfigHandler.Instance.Data.GetMissionDatabaseById(activeMission.Mission);
				}

                ActiveElement.Set(activeMission, activeMissionTemplate);
			}
		}
	}

	void Update() {
		// Requires a known template. Only the starting and active states have a countdown; for any
		// other state null is passed, which hides the label.
		if (this.ActiveElement != null && this.ActiveEvent != null && ActiveTemplate != null) {
			TimeSpan? remainingTime = null;

			switch (this.ActiveEvent.EventState) {
            case EventStateType.Starting:
				remainingTime = this.Profile.Events.GetTimeUntilEventStarts();
				break;

            case EventStateType.Active:
				remainingTime = this.Profile.Events.GetTimeUntilEventEnds();
				break;

			default:
				// no times when finished
				break;
			}

			this.ActiveElement.SetTime(remainingTime);
		}
	}

	public void OnCTAButtonClicked() {
		if (this.ActiveEvent != null) {
			var mission = this.ActiveMission;
			if (mission != null) {

				// Queued on the app's sequence runner, so it plays after any sequences already
				// queued.
				App.Instance.SequenceRunner.QueueAppend<PlayerMissions.MissionEntry>(this.CompleteMissionSequence, mission);
			}
		}
	}

	public IEnumerator CompleteMissionSequence(PlayerMissions.MissionEntry mission) {
		// Captured before ResolveMission so scaled rewards use the level at claim time even if
		// resolving changes it.
		int playerLevelAtRewardTime = Profile.Resources.Level;

		PlayerMissions.ResolveMissionResult result = this.Profile.Missions.ResolveMission(mission);
		if (result == PlayerMissions.ResolveMissionResult.SUCCESS) {
			
			// Reward effects play only on a successful resolve; null reward entries are skipped.
			if (mission.Template != null && mission.Template.Rewards != null) {
                foreach (com.torvinex.pangolin.config.Resource res in mission.Template.Rewards) {
                    if (res == null) { continue; }

					int amount = mission.Template.RewardsScaleWithLevel ? res.GetModifiedCurrencyAmount(playerLevelAtRewardTime) : res.amount;
                    RewardEffects.AddResource(res.type, amount, 0f, 0.65f, this.transform as RectTransform);
				}
 			}
			
			if (CompleteSequence != null) {
				CompleteSequence.OnTriggerSequence();
			
				// The completion animation is waited on frame by frame before the panel is
				// refreshed to the next mission, and then the intro animation plays.
				while (CompleteSequence != null && CompleteSequence.IsPlaying()) {
					yield return null;
				}
			}
	
            Set(ActiveEvent);
			
			if (IntroSequence != null) {
				IntroSequence.OnTriggerSequence();
			
				while (IntroSequence != null && IntroSequence.IsPlaying()) {
					yield return null;
				}
			}
		}
	}
}
