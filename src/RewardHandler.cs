/*
 * Turns profile events into queued UI sequences. Init subscribes each handler to the current
 * profile's event bus. Most handlers return early while SuppressNotifications is set; otherwise
 * they append a coroutine to the app's SequenceRunner, or insert one with InsertAppend for chest
 * and server rewards. Each coroutine loads a dialog prefab from Resources, configures it and
 * yields every frame until the dialog closes, so its sequence does not end until the player
 * dismisses the dialog. Tutorial phases go to a separate TutorialSequenceRunner and wait until the
 * main runner has nothing to do.
 */
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;
using System.Collections;
using System.Linq;

public class RewardHandler
{
    /// <summary>
    /// When true, most handlers drop their events instead of deferring them; server reward claims
    /// ignore this flag.
    /// </summary>
    public bool SuppressNotifications { get; set; }

    public App App { get; private set; }

    public PlayerProfileUtil PlayerUtil { get; private set; }

    /// <summary>
    /// Must run before any profile event is raised. PlayerUtil supplies the player level captured
    /// for reward dialogs.
    /// </summary>
    public void Init(App app)
    {
        App = app;
        PlayerUtil = App.ProfileUtil;

        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.VehicleAvailableEvent>(OnVehicleAvailable);

        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.DroneUnlockedEvent>(OnDroneUnlocked);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.DroneRankedUpEvent>(OnDroneRankedUp);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.LeaguePromotionEvent>(OnLeaguePromotion);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.TutorialStartedEvent>(OnTutorialStarted);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.AdEventEvent>(OnAdEvent);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfile.ChestAwardingEvent>(OnChestAwarding);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.ServerRewardClaimCompleteEvent>(OnServerRewardsClaimed);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.TutorialPhaseEvent>(OnTutorialPhase);
        PlayerUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.LevelUpEvent>(OnLevelUp);
    }

    private void OnLevelUp(PlayerProfileUtil.LevelUpEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        // The level change is pushed onto the dialog's shared static queue, and the queued
        // sequence checks that queue when it runs.
        LevelUpDialog.LevelEventQueue.Enqueue(new LevelUpDialog.LevelEvent { FromLevel = e.OldLevel, ToLevel = e.NewLevel });

        App.Instance.SequenceRunner.QueueAppend<int, int>(
            OnLevelUp_Sequence,
            e.OldLevel,
            e.NewLevel);
    }

    private IEnumerator OnLevelUp_Sequence(int oldLevel, int newLevel)
    {
        // If the shared queue is already empty when this sequence runs, no dialog is shown and the
        // sequence ends at once.
        if(LevelUpDialog.LevelEventQueue.Count > 0)
        {
            // show the level up dialog
            LevelUpDialog dialog = App.Instance.RootUI.AddDialogPrefab<LevelUpDialog>(Resources.Load<LevelUpDialog>("UIPrefabs/LevelUpAlert"));
            while(!dialog.IsClosed)
            {
                yield return null;
            }
        }
    }

    private void OnTutorialPhase(PlayerProfileUtil.TutorialPhaseEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

		// A phase raised during gameplay is dropped, not deferred.
		if(App.Instance.IsGameActive == false)
		{
            App.Instance.TutorialSequenceRunner.QueueAppend<OnboardingFlowTemplate, TutorialPhaseTemplate, bool>(
                OnTutorialPhase_Sequence,
                e.OnboardingFlowTemplate,
                e.TutorialPhaseTemplate,
                e.Save);
		}
    }

    private IEnumerator OnTutorialPhase_Sequence(OnboardingFlowTemplate onboardingFlow, TutorialPhaseTemplate tutorialPhase, bool save)
    {
        // Ends without showing anything unless the tutorial preference value is cached.
        if(!PlayerPrefKeys.TutorialValueCached)
        {
            yield break;
        }

        // The dialog opens only after three waits in turn: until the main runner reports nothing
        // to do, then until the phase's required UI state is active (if one is set), then until
        // the current dialog stops transitioning.
        while(App.Instance.SequenceRunner.HasAnythingToDo())
        {
            yield return null;
        }

        Debug.LogFormat("Started OnTutorialPhase_Sequence For {0}", tutorialPhase.id);

        if(tutorialPhase.requiredUIState != UIStates.None)
        {
            while(App.Instance.RootUI.ActiveUIState != tutorialPhase.requiredUIState)
            {
                yield return null;
            }
        }

        // The current dialog is read once, so a dialog opened after this point is not waited on.
        BaseDialog currentDialog = App.Instance.RootUI.Dialogs.CurrentDialog as BaseDialog;
        if(currentDialog != null)
        {
            while(currentDialog.IsTransitioning)
            {
                yield return null;
            }
        }

        TutorialPhaseDialog tutorialPhaseDialog = App.Instance.RootUI.AddDialogPrefab<TutorialPhaseDialog>(Resources.Load<TutorialPhaseDialog>(tutorialPhase.uiPrefab));
        tutorialPhaseDialog.Init(onboardingFlow, tutorialPhase, save);

        // The phase's index within the flow's phase array is reported as the tutorial step.
        PangolinAnalytics.TrackTutorial(onboardingFlow.id, ArrayUtils.IndexOf(onboardingFlow.tutorialPhases, tutorialPhase), tutorialPhase.id);

        while(tutorialPhaseDialog != null && !tutorialPhaseDialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnChestAwarding(PlayerProfile.ChestAwardingEvent e)
    {
        // The chest view is inserted only when notifications aren't suppressed, the rewards would
        // change the profile and no game is running. Otherwise only a log entry is written, and
        // that also covers the no-effect case even though it lists just the two flags. The
        // player's level is captured now for the dialog, and the confirm button is used when the
        // player didn't start the award.
        if(!SuppressNotifications && App.Instance.Profile.WouldHaveAnyEffect(e.Rewards) && !App.Instance.IsGameActive)
        {
            App.Instance.SequenceRunner.InsertAppend<ChestTemplate, Reward[], int, bool>(
            OpenChestRewardDialog_Sequence,
            e.ChestTemplate,
            e.Rewards,
            PlayerUtil.Profile.Resources.Level,
            !e.UserInitiated);
        }
        else
        {
            Logger.InfoCh("reward", "Suppressing chest awarding view because SuppressNotifications=", SuppressNotifications, "App.Instance.IsGameActive=", App.Instance.IsGameActive);
        }
    }

    private void OnAdEvent(PlayerProfileUtil.AdEventEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        Logger.Log("VideoAds", "REWARD HANDLER OnAdEvent" + e.VideoEntry.Event);

        // Only app-install and main-menu entries, and interstitial entries outside gameplay, are
        // acted on; all others are ignored.
        if(e.VideoEntry.Event == VideoEventType.AppInstall || e.VideoEntry.Event == VideoEventType.OnMainMenu || (e.VideoEntry.Event == VideoEventType.Interstitial && !App.Instance.IsGameActive))
        {
            Logger.Log("VideoAds", "REWARD HANDLER OnAdEvent" + e.VideoEvent.id);

            // The event template decides the presentation: an interstitial plays directly, and
            // anything else gets a prompt dialog.
            if(e.VideoEvent.IsInterstitial)
            {
                App.Instance.SequenceRunner.QueueAppend<VideoEntryTO, VideoEventTemplate>(OnInterstitialEvent_Sequence, e.VideoEntry, e.VideoEvent);
            }
            else
            {
                App.Instance.SequenceRunner.QueueAppend<VideoEntryTO, VideoEventTemplate>(OnVideoEvent_Sequence, e.VideoEntry, e.VideoEvent);
            }
        }
    }

    private IEnumerator OnInterstitialEvent_Sequence(VideoEntryTO entry, VideoEventTemplate template)
    {
        UIAnimSequence sponsorAnim;
        // WatchInterstitial reports whether an interstitial started and returns the sponsor
        // animation to wait on.
        bool           playing = App.Instance.Profile.Videos.WatchInterstitial(out sponsorAnim);

        // Tracked whether or not playback started. A non-positive event duration is sent as 0, and
        // a missing reward as a null id.
        PangolinAnalytics.TrackAdStart(AdsType.Interstitial, template.EventDuration > 0 ? template.EventDuration : 0, (template.Reward != null) ? template.Reward.id : null);

        if(playing)
        {
            // Keeps waiting until the sponsor animation is playing and the interstitial ad is no
            // longer playing.
            while(!sponsorAnim.IsPlaying() || App.Instance.Ads.IsPlayingAd(AdsType.Interstitial))
            {
                yield return null;
            }
        }
    }

    private IEnumerator OnVideoEvent_Sequence(VideoEntryTO entry, VideoEventTemplate template)
    {
        VideoPromptDialog videoAdDialog = App.Instance.RootUI.AddDialogPrefab<VideoPromptDialog>(Resources.Load<VideoPromptDialog>("UIPrefabs/VideoAdPrompt"));
        videoAdDialog.Show(entry, template);

        while(!videoAdDialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnVehicleAvailable(PlayerProfileUtil.VehicleAvailableEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        App.Instance.SequenceRunner.QueueAppend<VehicleTemplate>(OnVehicleAvailable_Sequence, e.VehicleTemplate);
    }

    private IEnumerator OnVehicleAvailable_Sequence(VehicleTemplate vehicle)
    {
        // Database membership picks the dialog. A player vehicle gets the vehicle alert; a
        // transformation vehicle gets the transform alert only when that feature flag is on; any
        // other vehicle shows nothing.
        if(ArrayUtils.Contains(GameConfigHandler.Instance.Data.PlayerVehicleDatabase, vehicle))
        {
            VehicleUnlockedDialog dialog = App.Instance.RootUI.AddDialogPrefab<VehicleUnlockedDialog>(Resources.Load<VehicleUnlockedDialog>("UIPrefabs/VehicleAlert"));
            dialog.Set(vehicle);

            while(!dialog.IsClosed)
            {
                yield return null;
            }
        }
        else if(FeatureFlags.Transformations && ArrayUtils.Contains(GameConfigHandler.Instance.Data.TransformationVehicleDatabase, vehicle))
        {
            TransformUnlockedDialog dialog = App.Instance.RootUI.AddDialogPrefab<TransformUnlockedDialog>(Resources.Load<TransformUnlockedDialog>("UIPrefabs/TransformAlert"));
            dialog.Set(vehicle);

            while(!dialog.IsClosed)
            {
                yield return null;
            }
        }
    }

    private void OnTutorialStarted(PlayerProfileUtil.TutorialStartedEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        App.Instance.SequenceRunner.QueueAppend<TutorialTemplate>(OnTutorialCommand_Sequence, e.TutorialTemplate);
    }

    private IEnumerator OnTutorialCommand_Sequence(TutorialTemplate template)
    {
        TutorialPromptDialog tutorialDialog = App.Instance.RootUI.AddDialogPrefab<TutorialPromptDialog>(Resources.Load<TutorialPromptDialog>("UIPrefabs/CharacterPrompt"));
        tutorialDialog.Show(template);

        while(!tutorialDialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnDroneUnlocked(PlayerProfileUtil.DroneUnlockedEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        App.Instance.SequenceRunner.QueueAppend<DroneTemplate>(OnDroneUnlocked_Sequence, e.DroneTemplate);
    }

    private IEnumerator OnDroneUnlocked_Sequence(DroneTemplate drone)
    {
        DroneUnlockedDialog dialog = App.Instance.RootUI.AddDialogPrefab<DroneUnlockedDialog>(Resources.Load<DroneUnlockedDialog>("UIPrefabs/DroneAlert"));
        // Unlock and rank-up use the same prefab and differ only in the unlock type passed here.
        dialog.Set(drone, DroneUnlockedDialog.UnlockTypes.Unlocked);

        while(!dialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnDroneRankedUp(PlayerProfileUtil.DroneRankedUpEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        App.Instance.SequenceRunner.QueueAppend<DroneTemplate>(OnDroneRankedUp_Sequence, e.DroneTemplate);
    }

    private IEnumerator OnDroneRankedUp_Sequence(DroneTemplate drone)
    {
        DroneUnlockedDialog dialog = App.Instance.RootUI.AddDialogPrefab<DroneUnlockedDialog>(Resources.Load<DroneUnlockedDialog>("UIPrefabs/DroneAlert"));
        dialog.Set(drone, DroneUnlockedDialog.UnlockTypes.RankedUp);

        while(!dialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnLeaguePromotion(PlayerProfileUtil.LeaguePromotionEvent e)
    {
        if(SuppressNotifications)
        {
            return;
        }

        // Seen league scores are reset with null before the promotion sequence is queued.
        App.Instance.Network.LeagueRoom.SetSeenLeagueScores(null);
        App.Instance.SequenceRunner.QueueAppend<int>(OnLeaguePromotion_Sequence, e.League);
    }

    private IEnumerator OnLeaguePromotion_Sequence(int toTier)
    {
        LeaguePromotionDialog promotionDialog = App.Instance.RootUI.AddDialogPrefab<LeaguePromotionDialog>(Resources.Load<LeaguePromotionDialog>("UIPrefabs/LeaguePromotionAlert"));
        // The dialog takes the tier minus one; for example, promotion to league 3 passes 2.
        promotionDialog.Set(toTier - 1);

        while(!promotionDialog.IsClosed)
        {
            yield return null;
        }

        // After the promotion alert closes, the league view opens with its animations and is
        // waited on as well.
        LeagueViewDialog leagueViewDialog = App.Instance.RootUI.AddDialogPrefab<LeagueViewDialog>(Resources.Load<LeagueViewDialog>("UIPrefabs/LeagueViewMenu"));
        leagueViewDialog.PlayAnims();

        while(!leagueViewDialog.IsClosed)
        {
            yield return null;
        }
    }

    private void OnServerRewardsClaimed(PlayerProfileUtil.ServerRewardClaimCompleteEvent e)
    {
        // Unlike the other handlers, this one checks neither SuppressNotifications nor
        // IsGameActive; it only requires that the rewards would have an effect.
        if(App.Instance.Profile.WouldHaveAnyEffect(e.Rewards))
        {
            int playerLevelAtTimeOfReward = PlayerUtil.Profile.Resources.Level;
            App.Instance.SequenceRunner.InsertAppend<Reward[], int, bool>(OnServerRewardsClaimed_Sequence, e.Rewards, playerLevelAtTimeOfReward, !e.UserInitiated);
        }
    }

    private IEnumerator OnServerRewardsClaimed_Sequence(Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton)
    {
        ChestTemplate chest = GameConfigHandler.Instance.Data.GlobalConfig.ServerAwardedChestConfig;
        // Server rewards are shown with the global server chest config. The nested enumerator is
        // stepped by hand and each yielded value is passed on, so the outer runner waits exactly
        // as long as the chest dialog sequence does.
        IEnumerator chestSequence = OpenChestRewardDialog_Sequence(chest, rewards, playerLevelAtTimeOfReward, useConfirmButton);
        while(chestSequence.MoveNext())
        {
            yield return chestSequence.Current;
        }
    }

    public static IEnumerator OpenChestRewardDialog_Sequence(ChestTemplate chest, Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton)
    {
        BaseDialog chestRewardDialog;
        // A chest-specific prefab takes priority and is shown as a currency dialog. Failing that,
        // gacha box and gacha any chests use the gacha dialog, and all other chests the default
        // currency dialog.
        if (!string.IsNullOrEmpty(chest.prefab))
        {
            chestRewardDialog = OpenChestRewardDialog<CurrencyRewardDialog>(chest.prefab, chest, rewards, playerLevelAtTimeOfReward, useConfirmButton);
        }
        else if (chest.chestType == ChestType.Gacha_Box || chest.chestType == ChestType.Gacha_Any)
        {
            chestRewardDialog = OpenChestRewardDialog<GachaRewardDialog>("UIPrefabs/GatchaRewardDialog", chest, rewards, playerLevelAtTimeOfReward, useConfirmButton);
        }
        else
        {
            chestRewardDialog = OpenChestRewardDialog<CurrencyRewardDialog>("UIPrefabs/CurrencyRewardDialog", chest, rewards, playerLevelAtTimeOfReward, useConfirmButton);
        }

        while(!chestRewardDialog.IsClosed)
        {
            yield return null;
        }
    }

    private static T OpenChestRewardDialog<T>(string resourcePath, ChestTemplate chest, Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton) where T : BaseDialog, IChestRewardDialog
    {
        // The dialog is added to the root UI's transition layer rather than through
        // AddDialogPrefab. The type constraint lets one Show call configure either dialog type.
        T chestRewardDialog = App.Instance.RootUI.AddPrefabToLayer<T>(Resources.Load<T>(resourcePath), App.Instance.RootUI.TransitionLayer);
        chestRewardDialog.Show(chest, rewards, playerLevelAtTimeOfReward, useConfirmButton);

        return chestRewardDialog;
    }
}
