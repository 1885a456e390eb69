/*
 * Tracks this player's video ad offers, one record per VideoEventType, and runs the ads that pay
 * them out. TriggerVideoEvent checks network state, the daily prompt cap, an already active offer,
 * the per-type and global cooldowns and the daily rollover, then picks a weighted template and
 * writes it into that type's entry. SetActiveVideoEventTemplate writes a given template into its
 * entry with only an ad-availability check. WatchVideo and WatchInterstitial copy the current
 * offer into WatchingEntry/WatchingTemplate, pause music and start playback. OnVideoReward,
 * subscribed in the constructor, reads that copy to record stats, award the reward and end the
 * offer. Entries and the global cooldown round-trip through the profile transfer object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

public class PlayerAds : IDisposable, IProfileComponent
{
    /// <summary>
    /// Compares VideoEventType values directly and hashes them by their underlying int value.
    /// </summary>
    public class VideoEventTypeComparer : IEqualityComparer<VideoEventType>
    {
        public static readonly VideoEventTypeComparer Instance = new VideoEventTypeComparer();

        public bool Equals(VideoEventType x, VideoEventType y)
        {
            return x == y;  
        }

        public int GetHashCode(VideoEventType obj)
        {
            return (int) obj;
        }
    }
    /// <summary>
    /// Outcome of TriggerVideoEvent; only Success means an offer was written into an entry.
    /// </summary>
    public enum TriggerVideoEventResult
    {
        Success,
        ERROR_MaxVideosWatched,
        ERROR_EventOnCooldown,
        ERROR_NoAvailableEvents,
        ERROR_OnGlobalCooldown,
        ERROR_NullEvent,
        ERROR_NullEntry,
        ERROR_Offline,
        ERROR_EventAlreadyActive,
    }


    /// <summary>
    /// WatchVideo and WatchInterstitial set AwaitingResult, and OnVideoReward sets it back to Idle.
    /// </summary>
    public enum VideoStates
    {
        Idle,
        AwaitingResult
    }


    public readonly PlayerProfile Profile;    
    /// <summary>
    /// UTC instant before which TriggerVideoEvent refuses every non-interstitial type; each
    /// activation restarts it from the template's EventCooldown.
    /// </summary>
    public DateTime GlobalCooldown { get; private set; }
    /// <summary>
    /// Entries are created on first activation and kept after an offer ends (only ActiveEvent and
    /// the timer are cleared), so DailyCount, UnixDayCount and Cooldown carry over.
    /// </summary>
    public readonly Dictionary<VideoEventType, VideoEntryTO> VideoEventEntries = new Dictionary<VideoEventType, VideoEntryTO>();

    public VideoStates VideoState { get; private set; }
    /// <summary>
    /// Copy of the offer taken when playback starts; it is null when no offer was active, and
    /// OnVideoReward clears it.
    /// </summary>
    public VideoEntryTO WatchingEntry { get; private set; }
    public VideoEventTemplate WatchingTemplate { get; private set; }

    /// <summary>
    /// Remembers whether PauseMusic found music playing, so ResumeMusic only unpauses music this
    /// class paused.
    /// </summary>
    private bool MusicActive = false;

    public PlayerAds(PlayerProfile profile)
    {
        Profile = profile;
        // Every ad result is routed to OnVideoReward until Dispose removes this listener.
        App.Instance.Ads.OnAdResult.AddListener(OnVideoReward);
    }


    /// <summary>
    /// Returns the first non-interstitial entry with an ActiveEvent that is untimed or not yet past
    /// its end. For example, with UnixEventEndSecs 1000, the entry counts at second 999 but not at
    /// 1000. Expired entries are skipped, not cleared, and dictionary order decides between several
    /// active entries.
    /// </summary>
    public VideoEntryTO ActiveVideoEntry
    {
        get
        {
            foreach (VideoEventType eventType in VideoEventEntries.Keys)
            {
                VideoEntryTO entry = VideoEventEntries[eventType];
                if (entry.Event != VideoEventType.Interstitial)
                {
                    if (string.IsNullOrEmpty(entry.ActiveEvent))
                    {
                        continue;
                    }

                    int currentUnixTime = DateUtils.DateTimeToUnixSecs(DateTime.UtcNow);
                    if (!entry.HasTimer || currentUnixTime < entry.UnixEventEndSecs)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }
    }


    public VideoEventTemplate ActiveVideoTemplate
    {
        get
        {
            VideoEntryTO entry = ActiveVideoEntry;
            // Resolves the active entry's ActiveEvent id to its template in the game config.
            return entry != null ? GameConfigHandler.Instance.Data.GetVideoEventDatabaseById(entry.ActiveEvent) : null;
        }
    }


    /// <summary>
    /// Same test as ActiveVideoEntry, limited to the Interstitial key, of which the dictionary
    /// holds at most one.
    /// </summary>
    public VideoEntryTO ActiveInterstitialEntry
    {
        get
        {
            foreach (VideoEventType eventType in VideoEventEntries.Keys)
            {
                VideoEntryTO entry = VideoEventEntries[eventType];
                if (entry.Event == VideoEventType.Interstitial)
                {
                    if (string.IsNullOrEmpty(entry.ActiveEvent))
                    {
                        continue;
                    }

                    int currentUnixTime = DateUtils.DateTimeToUnixSecs(DateTime.UtcNow);
                    if (!entry.HasTimer || currentUnixTime < entry.UnixEventEndSecs)
                    {
                        return entry;
                    }
                }
            }
            return null;
        }
    }


    public VideoEventTemplate ActiveInterstitialTemplate
    {
        get
        {
            VideoEntryTO entry = ActiveInterstitialEntry;
            return entry != null ? GameConfigHandler.Instance.Data.GetVideoEventDatabaseById(entry.ActiveEvent) : null;
        }
    }


    /// <summary>
    /// Activates the given template directly. It skips the network, prompt, cooldown, daily-count
    /// and condition checks of TriggerVideoEvent, and it neither raises DailyCount nor records an
    /// offer. It does nothing when no ad of the template's kind is available.
    /// </summary>
    public void SetActiveVideoEventTemplate(VideoEventTemplate videoEventTemplate)
    {
        if (videoEventTemplate.IsInterstitial && !App.Instance.Ads.HasAdAvailable(AdsType.Interstitial)
            || !videoEventTemplate.IsInterstitial && !App.Instance.Ads.HasAdAvailable(AdsType.RewardedVideo))
        {
            return;
        }

        VideoEntryTO entry;
        
        if (!VideoEventEntries.TryGetValue(videoEventTemplate.Event, out entry))
        {
            entry = new VideoEntryTO()
            {
                Event = videoEventTemplate.Event
            };
            VideoEventEntries[videoEventTemplate.Event] = entry;
        }

        if (entry != null)
        {
            DateTime now = DateTime.UtcNow;

            entry.ActiveEvent = videoEventTemplate.id;
            entry.UnixDayCount = DateUtils.DateTimeToUnixDays(now);
            // End time is the current Unix second plus EventDuration, e.g. 1,000,000 + 600 =
            // 1,000,600. A duration of 0 or less leaves HasTimer false, so the offer stays active
            // until it is reset.
            entry.UnixEventEndSecs = DateUtils.DateTimeToUnixSecs(now) + videoEventTemplate.EventDuration;
            entry.HasTimer = videoEventTemplate.EventDuration > 0;
            // The global cooldown restarts for interstitials too, although interstitial triggers
            // ignore it.
            GlobalCooldown = now.AddSeconds(videoEventTemplate.EventCooldown);

            // Cooldown counts later TriggerVideoEvent calls for this type that will be refused. It
            // is drawn from the type's configured range; types not listed keep their old value.
            switch (videoEventTemplate.Event)
            {
                case VideoEventType.AfterFirstRace:
                    MinMax afterFirstRaceCooldown = GameConfigHandler.Instance.VideoAdConstants.AfterFirstRaceCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(afterFirstRaceCooldown.Min, afterFirstRaceCooldown.Max);
                    break;

                case VideoEventType.OnMainMenu:
                    MinMax onMainMenuCooldown = GameConfigHandler.Instance.VideoAdConstants.OnMainMenuCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onMainMenuCooldown.Min, onMainMenuCooldown.Max);
                    break;

                case VideoEventType.OnRaceResults:
                    MinMax onRaceResultsCooldown = GameConfigHandler.Instance.VideoAdConstants.OnRaceResultsCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onRaceResultsCooldown.Min, onRaceResultsCooldown.Max);
                    break;

                case VideoEventType.Interstitial:
                    MinMax onInterstitialCooldown = GameConfigHandler.Instance.VideoAdConstants.OnInterstitialCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onInterstitialCooldown.Min, onInterstitialCooldown.Max);
                    break;
            }

            Profile.MarkDirty();
            // The profile is marked dirty before AdEventEvent is fired with the entry and the
            // chosen template.
            Profile.EventBus.Fire(new PlayerProfileUtil.AdEventEvent() { VideoEntry = entry, VideoEvent = videoEventTemplate });
        }
    }


    /// <summary>
    /// Handles every ad result of either type. Reward and reset depend on the copy taken by the
    /// last WatchVideo or WatchInterstitial, which is null if none is pending.
    /// </summary>
    private void OnVideoReward(AdsType type, AdsResult result)
    {
        var entry = WatchingEntry;
        var template = WatchingTemplate;

        // A success is counted even with no offer active, with a duration of 0 and no reward id then.
        // Negative durations are reported as 0.
        if (result == AdsResult.Success)
        {
            int duration = template != null ? template.EventDuration : 0;
            String rewardId = template != null && template.Reward != null ? template.Reward.id : null;
            PangolinAnalytics.TrackAdComplete(type, duration > 0 ? duration : 0, rewardId);

            // Per-type stats and attribution tracking are updated only for successful rewarded
            // videos and interstitials.
            switch (type)
            {
                case AdsType.RewardedVideo:
                    Profile.Stats.Add(StatType.VideoAdsWatched, 1);
                    AppsFlyerUtils.TrackVideoView();
                    break;

                case AdsType.Interstitial:
                    Profile.Stats.Add(StatType.InterstitialsWatched, 1);
                    AppsFlyerUtils.TrackInterstitialView();
                    break;
            }
        }

        // A chest is awarded only on success with a copied offer whose template has a Reward.
        if (result == AdsResult.Success 
            && entry != null && template != null && template.Reward != null)
        {
            Profile.AwardChest(template.Reward, true, true);
        }

        // If a video was completed, reset the event so it's no longer active
        if (result == AdsResult.Success && entry != null)
        {
            ResetEvent(entry);
            // Clearing entry keeps the block below from resetting the same entry again.
            entry = null;
        }

        // If the event happened on race results or if it has no timer (ie never expires) then immediately end the event on any video result
        if (entry != null)
        {
            // A failed or skipped timed offer of any other type stays active, so it can be watched
            // again until it expires.
            if (entry.Event == VideoEventType.OnRaceResults || !entry.HasTimer)
            {
                ResetEvent(entry);
                entry = null;
            }
        }

        // Music, the copied offer and the state are restored after every result, successful or
        // not.
        ResumeMusic();
        WatchingEntry = null;
        WatchingTemplate = null;
        VideoState = VideoStates.Idle;
    }


    public void CheckAllEventDurations()
    {
        // CheckEventDuration only changes entry fields, never the dictionary, so enumerating Keys
        // here stays valid.
        foreach (VideoEventType eventType in VideoEventEntries.Keys)
        {
            this.CheckEventDuration(eventType);
        }
    }


    /// <summary>
    /// Clears the offer of one type once its end second is reached: an end of 1,000,600 is reset at
    /// 1,000,600 since the test is &gt;=. Missing, inactive and untimed entries are left alone.
    /// </summary>
    public void CheckEventDuration(VideoEventType videoEventType)
    {
        VideoEntryTO entry = null;
        if (VideoEventEntries.TryGetValue(videoEventType, out entry))
        {
            if (string.IsNullOrEmpty(entry.ActiveEvent))
            {
                return;
            }

            if (!entry.HasTimer)
            {
                return;
            }

            DateTime utcNow = DateTime.UtcNow;

            int currentUnixTime = DateUtils.DateTimeToUnixSecs(utcNow);
            int eventUnixSecs = entry.UnixEventEndSecs;

            if (currentUnixTime >= eventUnixSecs)
            {
                ResetEvent(entry);
            }
        }
    }


    /// <summary>
    /// DailyCount, UnixDayCount and Cooldown are kept, so daily limits and cooldowns still apply
    /// after an offer ends.
    /// </summary>
    private void ResetEvent(VideoEntryTO entry)
    {
        entry.ActiveEvent = null;
        entry.UnixEventEndSecs = 0;
        entry.HasTimer = false;

        Profile.MarkDirty();
    }

    /// <summary>
    /// Only the non-interstitial active offer is cleared.
    /// </summary>
    public void ResetActiveEvent()
    {
        VideoEntryTO entry = ActiveVideoEntry;
        if (entry != null)
        {
            ResetEvent(entry);
        }
    }

    /// <summary>
    /// Returns false and leaves all state unchanged when no rewarded video is available. The offer
    /// copy may be null, in which case a success only counts stats.
    /// </summary>
    public bool WatchVideo()
    {
        if (!App.Instance.Ads.HasAdAvailable(AdsType.RewardedVideo))
        {
            return false;
        }

        VideoState = VideoStates.AwaitingResult;
        WatchingEntry = this.ActiveVideoEntry;
        WatchingTemplate = this.ActiveVideoTemplate;
        PauseMusic();
        App.Instance.Ads.PlayAd(AdsType.RewardedVideo);
        return true;
    }

    /// <summary>
    /// A sponsor dialog is shown first, and the interstitial plays only when its animation sequence
    /// completes, after which the dialog is destroyed. The dialog instance, or null, is handed back
    /// through sponsorDialog.
    /// </summary>
    public bool WatchInterstitial(out UIAnimSequence sponsorDialog)
    {
        sponsorDialog = null;
        if (!App.Instance.Ads.HasAdAvailable(AdsType.Interstitial))
        {
            return false;
        }

        VideoState = VideoStates.AwaitingResult;
        WatchingEntry = this.ActiveInterstitialEntry;
        WatchingTemplate = this.ActiveInterstitialTemplate;
        PauseMusic();
        UIAnimSequence uiAnim = sponsorDialog = App.Instance.RootUI.AddPrefabToLayer<UIAnimSequence>(ResourceCache.Load<UIAnimSequence>("UIPrefabs/SponsorDialog"), App.Instance.RootUI.TransitionLayer);
        if (uiAnim != null)
        {
            uiAnim.Events.OnSequenceComplete.AddListener(delegate()
                {
                    App.Instance.Ads.PlayAd(AdsType.Interstitial);
                    MonoBehaviour.Destroy((uiAnim.gameObject));
                    return;
                });
        }
        return true;
    }


    private void PauseMusic()
    {
        // Reads the music state before pausing, so the flag reflects what the player heard.
        MusicActive = App.Instance.Sound.MusicState == Sound.MusicStates.Play;
        if (MusicActive)
        {
            App.Instance.Sound.SetMusicPaused(true);
        }
    }


    private void ResumeMusic()
    {
        if (MusicActive)
        {
            App.Instance.Sound.SetMusicPaused(false);
        }
    }

    /// <summary>
    /// Each check below returns early, so their order sets which error is reported and which side
    /// effects happen first.
    /// </summary>
    public TriggerVideoEventResult TriggerVideoEvent(VideoEventType videoEventType)
    {
        // Expired timed offers are cleared first so the already-active check below sees current
        // state.
        CheckAllEventDurations();
        if (App.Instance.Network.State != NetworkManager.NetworkState.Connected)
        {
            return TriggerVideoEventResult.ERROR_Offline;
        }

        // Max prompts for day reached? Only for non interstitials though
        if (videoEventType != VideoEventType.Interstitial && Profile.Stats.Get(StatType.VideoPromptsSeen, StatScopeType.Day) >= GameConfigHandler.Instance.VideoAdConstants.MaxPrompts)
        {
            return TriggerVideoEventResult.ERROR_MaxVideosWatched;
        }

        // Is a video event already active? Only for non interstitials
        if (videoEventType != VideoEventType.Interstitial && ActiveVideoEntry != null)
        {
            return TriggerVideoEventResult.ERROR_EventAlreadyActive;
        }

        DateTime now = DateTime.UtcNow;

        VideoEntryTO entry = null;

        if (VideoEventEntries.TryGetValue(videoEventType, out entry))
        {
            // A refused call uses up one cooldown step: with Cooldown 2 the next two calls for
            // this type fail and the third can go ahead.
            if (entry.Cooldown > 0)
            {
                entry.Cooldown--;
                Profile.MarkDirty();
                return TriggerVideoEventResult.ERROR_EventOnCooldown;
            }

            int currentUnixDayCount = DateUtils.DateTimeToUnixDays(now);
            // When the Unix day has moved on since the last activation, the daily count restarts
            // and any offer of this type is cleared.
            if (currentUnixDayCount > entry.UnixDayCount)
            {
                entry.DailyCount = 0;
                entry.UnixDayCount = currentUnixDayCount;

                ResetEvent(entry);
            }
        }

        // Interstitials ignore the global cooldown.
        if (videoEventType != VideoEventType.Interstitial && now < GlobalCooldown)
        {
            return TriggerVideoEventResult.ERROR_OnGlobalCooldown;
        }            

        // Candidates are templates of this type that are under their daily limit, have their stat
        // conditions met and have an ad of their kind available.
        VideoEventTemplate[] videoEventDatabase = GameConfigHandler.Instance.Data.VideoEventDatabase;
        List<VideoEventTemplate> selection = new List<VideoEventTemplate>(videoEventDatabase.Length);
        for(int i = 0; i < videoEventDatabase.Length; ++i)
        {
            VideoEventTemplate item = videoEventDatabase[i];
            // Check only for event type selected
            if (item.Event != videoEventType)
            {
                continue;
            }

            // Daily count exceeded?
            if (entry != null && item.DailyCount > 0 && entry.DailyCount >= item.DailyCount)
            {
                continue;
            }

            // Check conditions met for active event
            if (!Profile.Stats.CheckConditions(item.Conditions))
            {
                continue;
            }

            if (item.IsInterstitial && !App.Instance.Ads.HasAdAvailable(AdsType.Interstitial))
            {
                continue;
            }

            if (!item.IsInterstitial && !App.Instance.Ads.HasAdAvailable(AdsType.RewardedVideo))
            {
                continue;
            }

            selection.Add(item);
        }

        if (selection.Count == 0)
        {
            return TriggerVideoEventResult.ERROR_NoAvailableEvents;
        }

        // Picks one candidate using each template's Weighting.
        VideoEventTemplate videoEvent = GameSessionModel.SelectWeighted(selection.Count, (s) => selection[s].Weighting, (s) => selection[s]);

        if (videoEvent == null)
        {
            return TriggerVideoEventResult.ERROR_NullEvent;
        }


        if (entry == null)
        {
            entry = new VideoEntryTO()
            {
                Event = videoEventType,
            };
            VideoEventEntries[videoEventType] = entry;
        }

        if (entry != null)
        {
            // DailyCount counts activations of this type on the current Unix day and is compared
            // with each template's limit above.
            entry.DailyCount++;
            entry.ActiveEvent = videoEvent.id;
            entry.UnixDayCount = DateUtils.DateTimeToUnixDays(now);
            entry.UnixEventEndSecs = DateUtils.DateTimeToUnixSecs(now) + videoEvent.EventDuration;
            entry.HasTimer = videoEvent.EventDuration > 0;

            // Either way, set the cooldowns
            GlobalCooldown = now.AddSeconds(videoEvent.EventCooldown);

            switch (videoEventType)
            {
                case VideoEventType.AfterFirstRace:
                    MinMax afterFirstRaceCooldown = GameConfigHandler.Instance.VideoAdConstants.AfterFirstRaceCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(afterFirstRaceCooldown.Min, afterFirstRaceCooldown.Max);
                    break;

                case VideoEventType.OnMainMenu:
                    MinMax onMainMenuCooldown = GameConfigHandler.Instance.VideoAdConstants.OnMainMenuCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onMainMenuCooldown.Min, onMainMenuCooldown.Max);
                    break;

                case VideoEventType.OnRaceResults:
                    MinMax onRaceResultsCooldown = GameConfigHandler.Instance.VideoAdConstants.OnRaceResultsCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onRaceResultsCooldown.Min, onRaceResultsCooldown.Max);
                    break;

                case VideoEventType.Interstitial:
                    MinMax onInterstitialCooldown = GameConfigHandler.Instance.VideoAdConstants.OnInterstitialCooldown;
                    entry.Cooldown = UnityEngine.Random.Range(onInterstitialCooldown.Min, onInterstitialCooldown.Max);
                    break;
            }

            if (videoEventType != VideoEventType.Interstitial)
            {
                // VideoPromptsSeen feeds the daily MaxPrompts check at the top, and interstitials
                // don't count toward it.
                Profile.Stats.Add(StatType.VideoPromptsSeen, 1);
            }

            int duration = videoEvent != null ? videoEvent.EventDuration : 0;
            String rewardId = videoEvent != null && videoEvent.Reward != null ? videoEvent.Reward.id : null;
            // The ad type comes from the template's IsInterstitial, not from the event type.
            PangolinAnalytics.TrackAdOffer(videoEvent.IsInterstitial?AdsType.Interstitial:AdsType.RewardedVideo, duration > 0 ? duration : 0, rewardId);

            Profile.MarkDirty();
            Profile.EventBus.Fire(new PlayerProfileUtil.AdEventEvent() { VideoEntry = entry, VideoEvent = videoEvent });            
            return TriggerVideoEventResult.Success;
        }

        return TriggerVideoEventResult.ERROR_NullEntry;
    }

    public void PopulateFromTO(UserProfileTO profile)
    {
        // Replaces all entries with the loaded objects themselves; if two share an Event, the
        // later one wins.
        VideoEventEntries.Clear();
        foreach(VideoEntryTO entryTO in profile.VideoEvents)
        {
            VideoEventEntries[entryTO.Event] = entryTO;
        }

        // Stored as whole Unix seconds, so any fraction of a second is lost on a save and load.
        this.GlobalCooldown = DateUtils.UnixSecondsToDateTime(profile.VideoAdsCooldown);
    }

    public void PopulateToTO(UserProfileTO profile)
    {
        // Entries are written into a new array in dictionary enumeration order.
        VideoEntryTO[] videoEventEntries = new VideoEntryTO[this.VideoEventEntries.Count];
        int index = 0;
        foreach(var pair in this.VideoEventEntries)
        {
            videoEventEntries[index++] = pair.Value;
        }
        profile.VideoEvents = videoEventEntries;
        profile.VideoAdsCooldown = DateUtils.DateTimeToUnixSecs(this.GlobalCooldown);
    }

    public void Dispose()
    {
        App.Instance.Ads.OnAdResult.RemoveListener(OnVideoReward);
    }
}
