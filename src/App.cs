/*
 * Boots and runs the game as one persistent App singleton. Awake claims the singleton, caps the
 * screen resolution and shows the splash. Start runs StartupInit, then the StartupTask coroutine,
 * which checks cached configs, loads the profile, logs in (the dev login path or the normal one),
 * starts analytics, precaches assets and opens the main menu. Racing loops through StartNewGame,
 * StartNewGameTask and a GameRunner. The profile bus's GameStartedEvent and GameEndedEvent flip
 * IsGameActive, and GameEnded returns to the menu through GotoMainMenu and GotoMenuTask.
 * IsGameActive and IsStartingGame decide when the sequence runners resume, when notifications are
 * serviced and when LateUpdate saves the profile.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon;
using com.torvinex.pangolin.cms;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using com.torvinex.pangolin.time;
using com.torvinex.servertime;
using com.torvinex.unityui;
using UnityEngine;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

public class App : MonoBehaviour
{
    /// <summary>
    /// Screens taller than this many pixels are scaled down to exactly this height by
    /// CheckResolutionCap, which keeps the aspect ratio.
    /// </summary>
    public const int MaxResolutionHeight = 1920;

    /// <summary>
    /// Set by the first App to run Awake and cleared by Restart, so the App in the reloaded Startup
    /// scene can claim it.
    /// </summary>
    private static App _instance;
    public static App Instance
    {
        get { return _instance; }
    }

    public PlayerProfileUtil ProfileUtil;
    public RootUI RootUI { get; private set; }
    public IPangolinCoroutineRunner CoroutineRunner { get; private set; }
    public RewardHandler RewardHandler { get; private set; }

    public PlayerProfile Profile
    {
        get { return ProfileUtil.Profile; }
    }

    /// <summary>
    /// True only when an App exists and its ProfileUtil currently holds a loaded profile.
    /// </summary>
    public static bool HasProfile
    {
        get
        {
            return _instance != null && Instance.Profile != null;
        }
    }

    /// <summary>
    /// Both runners are activated on CoroutineRunner in StartupInit and start paused. GotoMenuTask
    /// resumes them when no race is starting or running, and StartNewGameTask pauses them again.
    /// </summary>
    public readonly SequenceRunner SequenceRunner = new SequenceRunner();
    public readonly SequenceRunner TutorialSequenceRunner = new SequenceRunner();

    public Radio RadioManager { get; private set; }
    public Sound Sound { get; private set; }
    public NetworkManager Network { get; private set; }
    public IAds Ads	 { get; set; }
    public bool IsGameActive { get; private set; }
    public bool IsStartingGame { get; private set; }

    public string FakeGameConfigVersionForServer;

    public string FakeLangConfigVersionForServer;

    public GameObject RadioView { get; private set; }
    public GameObject ResourcesView { get; private set; }
    public static float DPI { get; private set; }
    /// <summary>
    /// Loaders queued here are applied in FIFO order by GotoMainMenu outside the editor. In the
    /// editor they are discarded unapplied.
    /// </summary>
    public readonly Queue<ConfigLoader> PendingConfigLoaders = new Queue<ConfigLoader>();

    // Reference to app-level performance analytics (as opposed to session performance analytics stored on the player profile
    public PerformanceAnalytics Performance = new PangolinPerformanceAnalytics();

    /// <summary>
    /// Maps each precached resource path to its load time in milliseconds. A path loaded twice
    /// keeps only its latest duration.
    /// </summary>
    private Dictionary<string, float> PrecacheDurations = new Dictionary<string, float>();

    /// <summary>
    /// Flows already started during this App's lifetime, compared by reference. Entries are never
    /// removed, so CheckOnboardingFlow can run at startup and on every menu entry without firing a
    /// flow's phases twice.
    /// </summary>
    private readonly List<OnboardingFlowTemplate> ActiveOnboardingFlows = new List<OnboardingFlowTemplate>();

    public MelvaRa.SAStereo Stereo;

    public com.torvinex.pangolin.model.GlobalLeaderboardModel GlobalLeaderboard;

    /// <summary>
    /// Used by StartNewGame whenever the caller passes no overrides of its own.
    /// </summary>
    public RaceSettingOverrides RaceOverrides { get; set; }

    /// <summary>
    /// Added in Awake. The dev login branch, the account recovery hold or GotoMenuTask closes it
    /// and sets it to null, whichever reaches it first. While it is non-null, GotoMenuTask shows no
    /// random transition.
    /// </summary>
    public SplashDialog SplashScreen { get; private set; }

    [Serializable]
    public class RaceSettingOverrides
    {
        public ZoneTemplate ZoneTemplate;
    }

    /// <summary>
    /// The duplicate check comes before any state is touched, so a second App destroys itself
    /// without replacing the singleton or re-running setup.
    /// </summary>
    protected void Awake()
    {
        if (_instance != null)
        {
            Debug.LogError("You already have an App object!");
            Destroy(gameObject);
            return;
        }

        // This marker file lives in persistent storage, so a ban recorded in one launch is still
        // seen by CheckForBanned in later launches.
        bannedFilePath = Application.persistentDataPath + "/extra.info";

        _instance = this;
        CheckResolutionCap();
        Screen.orientation = ScreenOrientation.Portrait;

        LogSetup.Init();

        if ((bool)DeviceSettings.AppsFlyerEnabled)
        {
            AppsFlyerUtils.Start();
        }

        GameObject rootUIPrefab = Resources.Load("RootUI") as GameObject;
        // The RootUI component is looked up in the instantiated prefab's children. The splash goes
        // onto its overlay layer at once, so it covers everything loaded during startup.
        RootUI = Instantiate(rootUIPrefab).GetComponentInChildren<RootUI>();

        SplashScreen = RootUI.AddPrefabToLayer(Resources.Load<SplashDialog>("Transitions/Transition_Splash"), RootUI.OverlayLayer);

    }

    /// <summary>
    /// DPI is captured even when no scaling is needed. Example: a 1440x2960 screen has aspect
    /// 0.4865, giving width round(1920 × 0.4865) = 934. The width ratio 934/1440 ≈ 0.649 then
    /// scales DPI down in proportion.
    /// </summary>
    private static void CheckResolutionCap()
    {
        DPI = Screen.dpi;
        if (Screen.height > MaxResolutionHeight)
        {
            int initWidth = Screen.width;
            int initHeight = Screen.height;
            float aspect = (float)initWidth / (float)initHeight;

            int height = MaxResolutionHeight;
            int width = Mathf.RoundToInt(MaxResolutionHeight * aspect);
            // Scale the DPI too.
            float widthRatio = (float)width / (float)initWidth;

            // The resolution is set fullscreen at the capped size. Screen.width and Screen.height
            // were read before this call, so the ratio uses the original width.
            Screen.SetResolution(width, height, true);
            DPI *= widthRatio;
        }
    }

    /// <summary>
    /// Runs from Start before StartupTask. CoroutineRunner must exist before the leaderboard model
    /// and the sequence runners are given it. ProfileUtil is created last, and the leaderboard's
    /// listener setup follows it.
    /// </summary>
    private void StartupInit()
    {
        QualitySettings.vSyncCount = 1;
        Application.targetFrameRate = 60;

        // The App survives the LoadBlank scene loads made before the menu and before each race.
        DontDestroyOnLoad(gameObject);

        // The runner has its own root GameObject rather than being a child of App. Restart
        // therefore stops its coroutines and destroys it explicitly.
        GameObject coroutineRunnerGameObject = new GameObject("CoroutineRunner", typeof(PangolinCoroutineRunner));
        CoroutineRunner = coroutineRunnerGameObject.GetComponent<PangolinCoroutineRunner>();

        GlobalLeaderboard = new GlobalLeaderboardModel(CoroutineRunner);

        SequenceRunner.Activate(CoroutineRunner);
        // Pause the sequenceRunner until the main menu has been loaded and the pause menu has been setup
        // which happens after the transition has started
        SequenceRunner.Pause();
        TutorialSequenceRunner.Activate(CoroutineRunner);
        TutorialSequenceRunner.Pause();

        // Everything is setup, so following are (re)loaded after a restart
        ProfileUtil = new PlayerProfileUtil();

        GlobalLeaderboard.SetupProfileUtilListeners();
    }

    /// <summary>
    /// Every phase waits on frames instead of blocking. Configs are validated before anything reads
    /// them, and the profile is loaded before analytics, the network and the menu use it. The
    /// coroutine ends only after any account recovery has finished and its transition has faded
    /// out.
    /// </summary>
    private IEnumerator StartupTask()
    {
        Logger.LogCh("startup", "StartupTask starting");

        yield return null;

        // Startup work begins only once the splash's fade-in animation has stopped playing.
        while(SplashScreen != null && SplashScreen.TransitionIn.IsPlaying())
        {
            yield return null;
        }

        var gameConfigHandler = GameConfigHandler.Instance;
        // Compatibility is checked only when a cached file exists. An incompatible cache is
        // deleted and the handler reloaded, so later reads of Data no longer see the cached
        // version. The language config below gets the same treatment.
        if(File.Exists(gameConfigHandler.GetCachePath()) && !AppConfig.IsConfigCompatibleWithApp(gameConfigHandler.Data))
        {
            Logger.InfoCh("config", "Deleting cached gameconfig version ", gameConfigHandler.Data.version,
                " it has client acceptable range min=", gameConfigHandler.Data.minimumClientVersion,
                " max=", gameConfigHandler.Data.maximumClientVersion);
            gameConfigHandler.DeleteCached();
            gameConfigHandler.Reload();
        }

        var langConfigHandler = LangConfigHandler.Instance;
        if(File.Exists(langConfigHandler.GetCachePath()) && !AppConfig.IsConfigCompatibleWithApp(langConfigHandler.Data))
        {
            Logger.InfoCh("config", "Deleting cached langconfig version ", langConfigHandler.Data.version,
                " it has client acceptable range min=", langConfigHandler.Data.minimumClientVersion,
                " max=", langConfigHandler.Data.maximumClientVersion);
            langConfigHandler.DeleteCached();
            langConfigHandler.Reload();
        }

        Logger.InfoCh("config", "Game config version ", gameConfigHandler.Data.version,
                      " (baked ", gameConfigHandler.BakedConfig.version, ")",
                      "; Lang config version ", langConfigHandler.Data.version,
                      " (baked ", langConfigHandler.BakedConfig.version, ")");

        // The server time implementation is picked once per startup from the feature flag and
        // assigned before any NetworkManager is created.
        if (FeatureFlags.MonotonicClock)
        {
            ServerTime.Instance = new MonotonicServerTime();
        }
        else
        {
            ServerTime.Instance = new BasicServerTime();
        }

        // A value of zero or less means no registration time has been stored yet. The current UTC
        // time is then saved in Unix milliseconds, and later launches keep it.
        if (DeviceSettings.RegistrationTimestamp <= 0)
        {
            DeviceSettings.RegistrationTimestamp = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
        }

        // An ads object is always created, so Ads is non-null from here on. It is initialised only
        // when video ads are enabled.
        Ads = new AdImplementation_Fyber();
        
        if (FeatureFlags.VideoAds)
        {
            Ads.Init(CoroutineRunner);
        }

        PlayerPrefKeys.RefreshCaches();

        // Stays Online unless the dev login branch switches it to DevLogin.
        LoginStartMode StartMode = LoginStartMode.Online;

        // The key is deleted before anything else, so this branch runs once for each time the key
        // is set.
        if (PlayerPrefs.HasKey("DEV_LOGIN"))
        {
            Logger.LogCh("startup", "StartupTask starting dev login");

            // remove key used for login
            PlayerPrefs.DeleteKey("DEV_LOGIN");

            // in dev login, we reload from disk to make sure the profile is the most recently saved state
            ProfileUtil.LoadFromDisk();

            // begin logging out of current profile
            Network = new NetworkManager();
            // This first NetworkManager serves only to flush and sync the currently saved profile
            // before the switch.
            Network.Init(CoroutineRunner, ProfileUtil, StartMode);

            // kick off force flush so that any pending changes are saved and finish before we create a new account
            Network.ForceFlushAllPending();

            // The loop waits until the flush, outstanding responses and the initial sync are all
            // done, for at most 5 seconds of wall-clock time. Example: if the initial sync never
            // completes, the loop breaks after about 5 s and login proceeds anyway.
            var startWait = DateTime.UtcNow;
            var waitTime = TimeSpan.FromSeconds(5);
            while (Network.IsForceFlushPending || Network.IsAwaitingResponses || !Network.HaveDoneInitialSync)
            {
                // log out was too slow, log error and move on to log in (meaning changes made on previous account since last RC may not be saved)
                if ( (DateTime.UtcNow - startWait) > waitTime )
                {
                    Logger.ErrorCh("startup", "Dev logout network flush took too long, skipping. Recent profile changes may be lost if you log in to a new account now.");
                    break;
                }

                yield return null;
            }

            // transition out if splash screen is still there

            if (SplashScreen != null && !SplashScreen.IsClosed)
            {
                // The splash is faded out and cleared before the second login. GotoMenuTask later
                // finds SplashScreen null and covers the menu load with a random transition
                // instead.
                SplashScreen.Close();
                while(SplashScreen.TransitionOut.IsPlaying())
                {
                    yield return null;
                }
                SplashScreen = null;
            }

            // start new strategy object for login process
            Network = new NetworkManager();
            // Both objects are replaced. Everything registered on ProfileUtil from here on, such
            // as the game event listeners, attaches to the new instance.
            ProfileUtil = new PlayerProfileUtil();

            // set mode and kick off login process
            StartMode = LoginStartMode.DevLogin;
            Network.Init(CoroutineRunner, ProfileUtil, StartMode);

            // Unlike the logout wait above, this wait has no timeout.
            while (!Network.HaveDoneInitialSync)
            {
                yield return null;
            }
        }
        else
        {
            // On production app, we'll reload profile here to keep everything in an
            // application context for the rest of the app's life cycle. (The Dev login flow above accounts for reloads for context initialization as well)
            ProfileUtil.LoadFromDisk();
        }

        // prevent multi-touch
        Input.multiTouchEnabled = false;

        Sound = Sound.EnsureInitialized();

        PlayerPrefKeys.RefreshCaches();

        // Android and the editor get a SAStereo child of App, other platforms a Radio prefab
        // instance. SpawnPersistentUIs uses the same platform test to choose the matching UI.
        if (Application.platform == RuntimePlatform.Android || Application.isEditor)
        {
            Stereo = MelvaRa.SAStereo.CreateInstance();
            Stereo.transform.SetParent(transform, false);
        }
        else
        {
            Radio radioPrefab = Resources.Load<Radio>("Radio");
            RadioManager = Instantiate(radioPrefab);
            RadioManager.transform.SetParent(transform, false);
        }

        // Both handlers are registered with this App's GameObject as owner. GameStarted and
        // GameEnded are what keep IsGameActive in sync with races.
        ProfileUtil.CurrentProfileBus.AddListener<GameStartedEvent>(GameStarted, gameObject);
        ProfileUtil.CurrentProfileBus.AddListener<GameEndedEvent>(GameEnded, gameObject);

        Logger.LogCh("startup", "StartupTask starting analytics");

        Analytics.ApplicationAnalytics = new PangolinApplicationAnalytics();

        // The Firehose analytics logger is added only when the device setting enables it.
        if ((bool)DeviceSettings.KinesisFirehoseEnabled)
        {
            Analytics.AddLogger<KinesisFirehoseAnalyticsLogger, KinesisFirehoseAnalyticsLoggerSettings>(new KinesisFirehoseAnalyticsLoggerSettings
                {
                    AppId = "<FIREHOSE_APP_ID>",
                    RegionEndpoint = RegionEndpoint.USEast1,
                    IdentityPoolId = "<COGNITO_IDENTITY_POOL_ID>",
                    SendEventDispatchTimes = true
            }, new PangolinObjectSchemaMapper());
        }

        Analytics.StartSession();
        // Both branches above have loaded a profile by now, so Profile can be dereferenced here.
        Analytics.OnLoggedIn(Profile.LocalClide);

        // Removing before adding leaves exactly one subscription, even if a previous App, for
        // example one before a Restart, already added this static handler.
        gameConfigHandler.ConfigChanged -= PangolinAnalytics.TrackConfigChange;
        gameConfigHandler.ConfigChanged += PangolinAnalytics.TrackConfigChange;

        PangolinAnalytics.TrackSessionStart();

        // In dev login a NetworkManager already exists, so only the online path creates one here.
        // OnBanInfo is subscribed only on this path.
        if (Network == null)
        {
            Logger.LogCh("startup", "StartupTask starting network");
            Network = new NetworkManager();
            Network.OnBanInfo += OnBanInfo;
            Network.Init(CoroutineRunner, ProfileUtil, StartMode);
        }

        // With random loading screens enabled and configured, every listed prefab is registered.
        // Otherwise a single default wipe transition is registered. Each listed prefab path has to
        // load, since its component is read directly.
        if (FeatureFlags.RandomLoadingScreens && gameConfigHandler.GlobalConfig.LoadingScreenConfig != null)
        {
            // after network comes up, update global config and random transitions
            foreach (LoadingScreenTemplate loadingScreen in gameConfigHandler.GlobalConfig.LoadingScreenConfig.LoadingScreens)
            {
                GameObject transitionGO = Resources.Load<GameObject>(loadingScreen.prefab);
                RootUI.RegisterRandomTransition(transitionGO.GetComponent<SAUITransition>());
            }
        }
        else
        {
            GameObject transitionGO = Resources.Load<GameObject>("Transitions/WipeTransition_old");
            RootUI.Transitions.RegisterDefaultTransition(transitionGO.GetComponent<SAUITransition>());
        }

        // The recovery transition is registered under this type name only if recovery is already
        // in progress. The hold further down shows it under the same name.
        string recoveryTransition = "accountrecover";
        if (Network.AccountRecoveryInProgress)
        {
            GameObject recoverTransitionGO = Resources.Load<GameObject>("Transitions/WipeTransition_accountrecover");
            RootUI.Transitions.RegisterTransitionType(recoverTransitionGO.GetComponent<SAUITransition>(), recoveryTransition);
        }

        SAUITransitionLock transition = null;

        RewardHandler = new RewardHandler();
        RewardHandler.Init(this);

        PrecacheCommonResources();

        Logger.LogCh("startup", "StartupTask start mode = ", StartMode);

        // Both current start modes open the main menu. GotoMainMenu only starts a coroutine, so
        // the checks below run in this same frame, before the menu dialog exists.
        switch (StartMode)
        {
            case LoginStartMode.Online:
            case LoginStartMode.DevLogin:
                GotoMainMenu();
                break;
        }

        CheckForDeviceSupport();
        CheckForBanned();
        UpdateMaintenanceMode();
        CheckOnboardingFlow();

        // If a subscription expired while
        // the app was not running, claim
        // the reward now
        Profile.Subscriptions.TryClaimAnyReward();

        PangolinIAP.Initialise();

        SetupDeepLinkCallbacks();

        yield return null;

        //Award a session stat
        Profile.Stats.Add(StatType.Sessions, 1);

        yield return null;

        Logger.LogCh("startup", "StartupTask finished");

        // When we complete a game session, reschedule all the notifications we've automagically enabled
        ProfileUtil.CurrentProfileBus.AddListener<GameEndedEvent>(m => Notifications.Register(), null);
        // Both listeners fire on every race end: one re-registers notifications, the other starts
        // a coroutine that reschedules them. No owner object is passed for either.
        ProfileUtil.CurrentProfileBus.AddListener<GameEndedEvent>(m => this.StartProfiledCoroutine("RescheduleNotifications", PangolinNotifications.RescheduleAll()), null);

        Performance.AppStartupComplete();
        Performance.SendAppStartupEvent();

        // mild hack to hold the loading screen until the login completes
        if (Network.AccountRecoveryInProgress)
        {
            // The splash is closed and the recovery transition shown even when the splash is
            // already gone. The transition is kept until the wait below ends.
            Logger.LogCh("startup", "Account recovery in progress, holding at loading screen");

            if (SplashScreen != null && !SplashScreen.IsClosed)
            {
                SplashScreen.Close();

                while(SplashScreen.TransitionOut.IsPlaying())
                {
                    yield return null;
                }

                SplashScreen = null;
            }

            transition = RootUI.Transitions.Show(recoveryTransition);

        }

        // This wait runs whether or not the hold above happened. It ends only when the network
        // reports recovery finished.
        while (Network.AccountRecoveryInProgress)
        {
            yield return null;
        }

        // release transition if necessary
        if (transition != null)
        {
            transition.Release();
            yield return transition.WaitForFadeOut();
        }
    }

    /// <summary>
    /// The device model is compared to each configured model, ignoring case under the invariant
    /// culture. The first match queues one unsupported-device dialog and stops the loop. A null or
    /// empty list skips the check.
    /// </summary>
    private void CheckForDeviceSupport()
    {
        if (GameConfigHandler.Instance.Data.SystemConfig != null && GameConfigHandler.Instance.Data.SystemConfig.UnsupportedDeviceModels != null && GameConfigHandler.Instance.Data.SystemConfig.UnsupportedDeviceModels.Length > 0)
        {
            foreach (string model in GameConfigHandler.Instance.Data.SystemConfig.UnsupportedDeviceModels)
            {
                if (String.Equals(SystemInfo.deviceModel, model, StringComparison.InvariantCultureIgnoreCase))
                {
                    BasicDialog.AppendSequence(Lang.Tran("device-unsupported", "Sorry - Fastlane does not support your device model."), true, new BasicDialog.Button
                        {
                            Text = Lang.Tran("CallToAction_OK", "OK"),
                            IsClose = true
                        }
                    );

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Times a single ResourceCache.Load by wall-clock UTC and records the result in milliseconds
    /// under its path.
    /// </summary>
    private void Precache<T>(string path) where T : UnityEngine.Object
    {
        var start = DateTime.UtcNow;
        ResourceCache.Load<T>(path);
        var loadTime = DateTime.UtcNow - start;
        PrecacheDurations[path] = (float)loadTime.TotalMilliseconds;
    }

    /// <summary>
    /// The player preference can turn precaching off entirely. Each group (sprites, textures,
    /// dialogs, vehicles, weapons) is timed on its own, because start is reset after each log line.
    /// </summary>
    private void PrecacheCommonResources()
    {
        if (PlayerPrefKeys.PrecachingValueCached == PrecachingOption.Disabled)
        {
            return;// disable precaching for tester devs with no cache setting
        }

        GameConfigHandler config = GameConfigHandler.Instance;

        Logger.LogCh("Pooling", "PrecacheCommonResources START");
        DateTime start = DateTime.UtcNow;

        foreach(var path in config.GlobalConfig.PreCacheSprites)
        {
            Precache<Sprite>(path);
        }

        var loadDuration = DateTime.UtcNow - start;
        Logger.LogCh("Pooling", "PreCacheSprites took " + loadDuration.TotalMilliseconds + "ms");
        start = DateTime.UtcNow;

        foreach (var path in config.GlobalConfig.PreCacheTextures)
        {
            Precache<Texture2D>(path);
        }

        loadDuration = DateTime.UtcNow - start;
        Logger.LogCh("Pooling", "PreCacheTextures took " + loadDuration.TotalMilliseconds + "ms");
        start = DateTime.UtcNow;

        foreach(var path in config.GlobalConfig.PreCacheDialogs)
        {
            Precache<BaseDialog>(path);
        }

        loadDuration = DateTime.UtcNow - start;
        Logger.LogCh("Pooling", "PreCacheDialogs took " + loadDuration.TotalMilliseconds + "ms");
        start = DateTime.UtcNow;

        // Precache basic resources for all vehicles so we don't have to hit the disk mid-race
        foreach(var template in config.Data.PlayerVehicleDatabase)
        {
            // The same vehicle prefab path is loaded twice, once as VehicleView and once as
            // SpriteRenderer. Every livery adds a mask and an icon texture.
            Precache<VehicleView>(template.prefab);
            Precache<SpriteRenderer>(template.prefab);
            Precache<ArmorView>(template.armorPrefab);
            Precache<Texture2D>(template.specular);

            foreach (var livery in template.liveries)
            {
                Precache<Texture2D>(livery.mask);
                Precache<Texture2D>(livery.icon);
            }
        }

        loadDuration = DateTime.UtcNow - start;
        Logger.LogCh("Pooling", "PlayerVehicleDatabase took " + loadDuration.TotalMilliseconds + "ms");
        start = DateTime.UtcNow;

        // Precache basic resources for all weapons so we don't hit the disk mid-race
        foreach(var template in config.Data.WeaponDatabase)
        {
            Precache<SpriteRenderer>(template.prefab);

            // Weapons with no Colors skip the livery and specular textures and load only their
            // prefab.
            if(template.Colors != null)
            {
                Precache<Texture2D>(template.Colors.Livery);
                Precache<Texture2D>(template.Colors.Specular);
            }
        }

        loadDuration = DateTime.UtcNow - start;
        Logger.LogCh("Pooling", "WeaponDatabase took " + loadDuration.TotalMilliseconds + "ms");

        Logger.LogCh("Pooling", "PrecacheCommonResources END");
    }


    /// <summary>
    /// Links buffered by AppsFlyerUtils before this point are replayed in arrival order from a
    /// copy, and then the buffer is cleared. Only after that is the callback installed, so each
    /// link is handled once.
    /// </summary>
    private void SetupDeepLinkCallbacks()
    {
        string[] allLinks = AppsFlyerUtils.DeepLinkAttributionReferences.ToArray();
        for (int i = 0; i < allLinks.Length; ++i)
            OnDeepLinkAttributionRecieved(allLinks[i]);

        AppsFlyerUtils.DeepLinkAttributionReferences.Clear();

        Logger.DebugCh("DeepLinking", "[HOOKED UP AppsFlyerUtils.OnDeepLinkAttributionRecieved]");
        AppsFlyerUtils.OnDeepLinkAttributionRecieved = OnDeepLinkAttributionRecieved;
    }

    /// <summary>
    /// The whole link is unescaped and parsed as a Uri, and a parse failure is logged and dropped.
    /// A link whose scheme is fastlane is used as it is. Any other link must carry the real link in
    /// its af_dp query parameter.
    /// </summary>
    private void OnDeepLinkAttributionRecieved(string link)
    {
        Logger.InfoCh("DeepLinking", "OnDeepLinkAttributionRecieved", link);
        if (string.IsNullOrEmpty(link))
        {
            Logger.ErrorCh("DeepLinking", "[NULL DEEP LINK]");
            return;
        }

        // Unescaping before parsing also decodes a percent-encoded af_dp value, so its fastlane
        // prefix can be matched below.
        link = System.Uri.UnescapeDataString(link);

        Uri uri = null;
        try
        {
            uri = new Uri(link);
        }
        catch (Exception ex)
        {
            Logger.ErrorCh("DeepLinking", "[ERROR PARSING LINK]", link, ex.Message);
            return;
        }

        string dp = link;

        // Only fastlane://
        if (uri.Scheme != "fastlane")
        {
            Dictionary<string, string> queries = uri.ParseQueryString();
            if (!queries.TryGetValue("af_dp", out dp))
            {
                Logger.ErrorCh("DeepLinking", "Could not find parameter af_dp in link: " + link);
                return;
            }
        }

        // If profile is not load, we can't apply the reward so
        // hold the deep link ref until profile and other dependencies are loaded.
        if (Profile != null)
        {
            // Replace strips every occurrence of the prefix, not only a leading one, which leaves
            // just the ref passed to AwardDeepLinkReward.
            dp = dp.Replace("fastlane://", string.Empty);
            PlayerProfile.AwardDeepLinkRewardResult result = Profile.AwardDeepLinkReward(dp, OpTypes.Real);

            if (result != PlayerProfile.AwardDeepLinkRewardResult.Success)
            {
                // Only the three invalid-link results and the already-awarded result show a
                // dialog. Every failure, including any other result, is logged.
                switch (result)
                {
                    case PlayerProfile.AwardDeepLinkRewardResult.Failed_InvalidRefID:
                    case PlayerProfile.AwardDeepLinkRewardResult.Failed_InvalidDeepLink:
                    case PlayerProfile.AwardDeepLinkRewardResult.Failed_InvalidDeepLinkReward:                        
                        BasicDialog.AppendSequence(Lang.Tran("deeplink-invalid", "This loot link is not valid."), true);
                        break;
                    case PlayerProfile.AwardDeepLinkRewardResult.Failed_DeepLinkAlreadyAwarded:
                        BasicDialog.AppendSequence(Lang.Tran("deeplink-redeemed", "This loot link has already been redeemed."), true);
                        break;
                }

                Logger.ErrorCh("DeepLinking", "Attempted to redeem deeplink ref " + dp + " with result: " + result.ToString("G"));
            }
            else
            {
                // On success the redemption is tracked in analytics and the ref is stored on the
                // profile.
                PangolinAnalytics.TrackDeeplinkRedeem(dp);

                Logger.LogCh("DeepLinking", "Successfully redeemed deeplink ref " + dp + " with result: " + result.ToString("G"));
                Profile.SetDeeplinkRef(dp);
            }
        }
        else
        {
            Logger.ErrorCh("DeepLinking", "Profile was null.");
        }
    }

    private string bannedFilePath;
    /// <summary>
    /// Reads only the local marker file, so a ban recorded in an earlier launch shows its dialog
    /// without waiting for the network.
    /// </summary>
    private void CheckForBanned()
    {
        if (File.Exists(bannedFilePath))
        {
            // Device is banned, so the GameConfig, Item Config and Login services didn't run which sets isBanned. Show the ban notification.
            SetBannedDialog(true);
        }
    }

    /// <summary>
    /// Showing queues a ConfirmDialog built from the suspended-account prefab and tagged with the
    /// name "banned". Hiding closes it only if it is the current dialog, so a banned dialog still
    /// queued and not yet shown stays queued.
    /// </summary>
    private void SetBannedDialog(bool show)
    {
        string name = "banned";
        if (show)
        {
            ConfirmDialog.AppendSequence(new ConfirmDialog.Parameters("", "", null, null, "UIPrefabs/AccountSuspendedDialog",name));
        }
        else
        {
            var activeDialog = Instance.RootUI.Dialogs.CurrentDialog as ConfirmDialog;
            if (activeDialog != null && activeDialog.DebugName == name)
            {
                activeDialog.Close();
            }
        }
    }

    /// <summary>
    /// On a ban the marker is written so later launches show the dialog through CheckForBanned. On
    /// an unban the dialog is closed and the marker removed. File.Delete does not throw when the
    /// file is absent.
    /// </summary>
    private void OnBanInfo(bool isBanned)
    { 
        if (isBanned)
        {
            // A marked ban is already on screen (CheckForBanned or an earlier refused login), so
            // the refusals of later login retries queue no second dialog for the unban to reveal.
            if (!File.Exists(bannedFilePath))
            {
                SetBannedDialog(true);
            }
            File.WriteAllText(bannedFilePath, "banned");
        }
        else
        {
            SetBannedDialog(false);
            File.Delete(bannedFilePath);
        }
    }

    /// <summary>
    /// Set by OnMaintenenceModeDialogShown once the maintenance dialog is on screen, and used by
    /// UpdateMaintenanceMode to close it when maintenance ends.
    /// </summary>
    public BasicDialog ActiveMaintenanceModeDialog { get; private set; }

    /// <summary>
    /// Nothing happens without a config instance or a profile. The loop does not break, so every
    /// listed flow that is not yet completed and whose conditions all pass (And) is started, in
    /// list order.
    /// </summary>
    void CheckOnboardingFlow()
    {

        if (GameConfigHandler.Instance == null)
        {
            return;
        }

        if (Profile == null)
        {
            return;
        }

        // this is less than ideal design wise but it solves a couple of issues caused by creep in the onboarding process

        // ideally, we'd have some onboarding state info on the player profile and some more controlled init state
        // but just running condition checks against the profile and stopping when we find a flow that has uncompleted phases
        // is good enough for now to move forward w/ Fastlane 1.1 requirements; refactor towards design detailed above

        // there may also be some problems if the cloud sync doesn't happen before this point- may need to relocate this
        // check/execution to after the network has responded and been filled and updated to any new values stored on the
        // the server

        foreach (OnboardingFlowTemplate flow in GameConfigHandler.Instance.Data.GlobalConfig.onboardingFlows)
        {
            if (flow == null)
            {
                continue;
            }

            if (!Profile.CompletedOnboardingFlows.Contains(flow.id) && Profile.Stats.CheckConditions(flow.conditions, PlayerStats.TestTypes.And))
            {
                StartOnboardingFlow(flow);
            }
        }
    }

    /// <summary>
    /// Fires one TutorialPhaseEvent for each phase, in order. Save is true for checkpoint phases
    /// and for the last phase. Example: three phases where only phase 0 is a checkpoint give Save
    /// values true, false, true.
    /// </summary>
    public void StartOnboardingFlow(OnboardingFlowTemplate onboardingFlow)
    {
        if (ActiveOnboardingFlows.Contains(onboardingFlow))
        {
            return;
        }

        ActiveOnboardingFlows.Add(onboardingFlow);

        for (int i = 0; i < onboardingFlow.tutorialPhases.Length; i++)
        {
            TutorialPhaseTemplate phase = onboardingFlow.tutorialPhases[i];

            bool save = (i == onboardingFlow.tutorialPhases.Length - 1 || phase.IsCheckpoint);

            ProfileUtil.CurrentProfileBus.Fire(new PlayerProfileUtil.TutorialPhaseEvent
            {
                OnboardingFlowTemplate = onboardingFlow,
                TutorialPhaseTemplate = phase,
                Save = save
            });
        }
    }

    protected void Start()
    {
        // StartupInit must run before StartupTask, since the task needs CoroutineRunner and
        // ProfileUtil.
        StartupInit();

        StartCoroutine(StartupTask());
    }

    private void OnDisable()
    {
        Logger.Info("App disabled");
    }

    /// <summary>
    /// Only the live App clears the deep link callback, so a duplicate destroyed in Awake leaves it
    /// alone. Restart calls DestroyImmediate before nulling _instance, so the check still passes
    /// there. RootUI was instantiated as its own root, so that root is destroyed too.
    /// </summary>
    protected void OnDestroy()
    {
        // Links that arrive before the next App (after Restart) installs its callback are held
        // for it, instead of going to this App's discarded profile.
        if (_instance == this)
        {
            AppsFlyerUtils.OnDeepLinkAttributionRecieved = null;
        }
        if (RootUI)
        {
            DestroyImmediate(RootUI.transform.root.gameObject);
        }
        if(GlobalLeaderboard != null)
        {
            GlobalLeaderboard.Dispose();
            GlobalLeaderboard = null;
        }
    }

    /// <summary>
    /// Key, mission and event refreshes run only outside a race. Notifications are serviced only
    /// while the main menu is the current dialog and no race is starting or running. The Logstash
    /// logger is serviced every frame.
    /// </summary>
    protected void Update()
    {
        if (Profile != null && !IsGameActive)
        {
            if (Profile.Resources != null)
            {
                Profile.Resources.CheckForKeyRefresh();
            }

            if (Profile.Missions != null)
            {
                Profile.Missions.CheckForJobRefresh();
            }

            if (Profile.Events != null)
            {
                Profile.Events.CheckEvents();
            }
        }

        if (!IsGameActive && !IsStartingGame && Instance.RootUI.Dialogs.CurrentDialog is MainMenu)
        {
            PangolinNotifications.Service();
        }

        if (LogstashLogger.Instance != null)
        {
            LogstashLogger.Instance.Service();
        }
    }

    /// <summary>
    /// Nothing runs until a profile is loaded. The daily stats reset is checked on both pause and
    /// resume. A pause ends the analytics session, and a resume starts a new one and queues a sync,
    /// but only after the initial sync has completed.
    /// </summary>
    private void OnApplicationPause(bool paused)
    {
        Logger.InfoCh("startup", "OnApplicationPause", paused);

        if (ProfileUtil == null || Profile == null)
        {
            return;
        }

        if(Profile != null && Profile.Stats != null)
        {
            Profile.Stats.CheckDailyStatsReset();
        }

        if (paused)
        {
            Analytics.EndSession();
        }
        else
        {
            Analytics.StartSession();
            // A resumed session syncs again, so maintenance switched on the server meanwhile reaches
            // the running game.
            if (Network != null && Network.HaveDoneInitialSync)
            {
                Network.ConnectionProvider.GameService.Queue(new SyncRpcCommand());
            }
        }
    }

    private void OnApplicationQuit()
    {
        Analytics.EndSession();
    }

    public bool DidAppVersionChange()
    {
        return false;
    }

    private void LoadBlank()
    {
        // Loading this scene replaces the current one. The App survives because of
        // DontDestroyOnLoad in StartupInit.
        SceneManager.LoadScene("Blank");
    }

    /**
     * Restarts the application. Destroys the app and all app-level game objects, then reruns startup
     */
    public void Restart()
    {
        Logger.InfoCh("startup", "Restart");
        // The coroutines are stopped and their runner destroyed first, then the App.
        // DestroyImmediate runs OnDestroy at once, and nulling _instance lets the new App in the
        // Startup scene claim the singleton in Awake.
        CoroutineRunner.StopAllCoroutines();
        DestroyImmediate(CoroutineRunner.gameObject);
        DestroyImmediate(gameObject);
        _instance = null;
        SceneManager.LoadScene("Startup");
    }
    
    /// <summary>
    /// Outside the editor, queued config loaders are applied in FIFO order and null entries
    /// skipped. In the editor they are cleared unapplied. The menu coroutine runs on
    /// CoroutineRunner, not on this component.
    /// </summary>
    public void GotoMainMenu()
    {
        if(PendingConfigLoaders != null)
        {
            if (!Application.isEditor)
            {
                Logger.Info("Applying " + PendingConfigLoaders.Count + "ConfigLoaders");
                while (PendingConfigLoaders.Count > 0)
                {
                    ConfigLoader loader = PendingConfigLoaders.Dequeue();
                    if (loader != null)
                    {
                        loader.Apply();
                    }
                }
            }
            PendingConfigLoaders.Clear();
        }
        CoroutineRunner.StartProfiledCoroutine("GoToMenu", GotoMenuTask("UIPrefabs/MainMenu"));
    }

    /// <summary>
    /// Ignored while a start is already under way. GameStartingEvent fires before the task even
    /// when the task then stops for lack of fuel.
    /// </summary>
    public void StartNewGame(RaceSettingOverrides raceSettingOverride = null)
    {
        if (!IsStartingGame)
        {
            if (raceSettingOverride == null)
            {
                raceSettingOverride = RaceOverrides;
            }

            Profile.EventBus.Fire(new GameStartingEvent());
            CoroutineRunner.StartProfiledCoroutine("StartNewGame", StartNewGameTask(raceSettingOverride));
        }
    }

    /// <summary>
    /// With the splash still up, no random transition is shown; the splash covers the scene swap
    /// and is closed last. Sequences resume only after the menu dialog, the name prompt and
    /// onboarding setup are done, and not while a race tapped meanwhile is starting or running.
    /// </summary>
    private IEnumerator GotoMenuTask(string prefab)
    {
        Performance.StartSceneTransition("GotoMenuTask");

        SAUITransitionLock transition = null;

        // A random transition is shown only when no splash remains, and the scene swap waits until
        // it has faded in.
        if(SplashScreen == null)
        {
            transition = RootUI.ShowRandomTransition();

            while (transition != null && transition.FadingIn)
            {
                yield return null;
            }
        }

        LoadBlank();

        if(Profile != null)
        {
            Profile.Events.CheckEvents();
        }

        yield return null;

        // The menu dialog is added one frame after the Blank scene load, and the daily missions
        // are refreshed right after it.
        BaseDialog dialog = RootUI.AddDialogPrefab<BaseDialog>(Resources.Load<BaseDialog>(prefab));
        Profile.Missions.RefreshDailyMissions(true, true, 0, MissionCategoryType.Daily);

        if (transition != null)
        {
            transition.Release();
        }

        yield return null;

        Performance.CompleteSceneTransition("GotoMenuTask");

        yield return null;

        CheckMenuVideoPrompts();
        // Waits for profile verification to finish, including any name prompt, before onboarding
        // and tutorial checks run.
        yield return CoroutineRunner.StartProfiledCoroutine("VerifyPlayerProfile", VerifyPlayerProfile());

        while (dialog.IsTransitioning)
        {
            yield return null;
        }

        CheckOnboardingFlow();
        Profile.CheckTutorials();

        SpawnPersistentUIs();

        // A race tapped during the steps above keeps the runners paused. StartNewGameTask paused
        // them, and they resume on the next menu entry.
        if (!IsStartingGame && !IsGameActive)
        {
            SequenceRunner.Pause(false);
            TutorialSequenceRunner.Pause(false);
        }

        if (SplashScreen != null && !SplashScreen.IsClosed)
        {
            SplashScreen.Close();
            
            while(SplashScreen.TransitionOut.IsPlaying())
            {
                yield return null;
            }

            SplashScreen = null;
        }
    }

    /// <summary>
    /// Each persistent view is created once and reused. Both are re-enabled on every menu entry
    /// because StartNewGameTask hides them for the race.
    /// </summary>
    void SpawnPersistentUIs()
    {
        Logger.LogCh("startup", "StartupTask loading persistent UIs");
        if (RadioView == null)
        {
            bool useStereo = (Application.platform == RuntimePlatform.Android || Application.isEditor);
            RadioView = RootUI.AddPrefabToLayer(Resources.Load<GameObject>(useStereo ? "UIPrefabs/StereoUI" : "UIPrefabs/RadioMenu"), RootUI.OverlayLayer);
        }

        if (ResourcesView == null)
        {
            ResourcesView = RootUI.AddPrefabToLayer(Resources.Load<GameObject>("UIPrefabs/ResourcesMenu"), RootUI.OverlayLayer);
        }

        RadioView.SetActive(true);
        ResourcesView.SetActive(true);
    }

    /// <summary>
    /// The trigger result is only logged here.
    /// </summary>
    void CheckMenuVideoPrompts()
    {
        Profile.Videos.CheckAllEventDurations();

        PlayerAds.TriggerVideoEventResult result = Profile.Videos.TriggerVideoEvent(VideoEventType.OnMainMenu);
        Logger.DebugCh(DebugConsoleMenu.VideoCh, String.Format("Video prompt check '{0}' result: {1}!", VideoEventType.OnMainMenu, result));
    }

    /// <summary>
    /// Post-load checks run after one frame. If the profile still has no name, a name change dialog
    /// is shown and the coroutine waits until it closes.
    /// </summary>
    private IEnumerator VerifyPlayerProfile()
    {
        yield return null;
        Profile.PostLoadProfileChecks();

        yield return null;

        if (String.IsNullOrEmpty(App.Instance.Profile.Name))
        {
            BaseDialog nameChangeDialog = App.Instance.RootUI.AddDialogPrefab<BaseDialog>(Resources.Load<BaseDialog>("UIPrefabs/NameChange"));
            while (!nameChangeDialog.IsClosed)
            {
                yield return null;
            }
        }
    }

    public static void DebugLog(string msg)
    {
        // The frame count and game time are prefixed to the message.
        Debug.Log(string.Format("Frame {0} at {1}: {2}", Time.frameCount, Time.time, msg));
    }

    /// <summary>
    /// Does nothing when the UI is already in the Shop state. The source string is passed on as the
    /// traffic source, for example "no_fuel_dialog" from the no-fuel dialog.
    /// </summary>
    public void OpenShopMenu(string purchaseSource)
    {
        if(_instance.RootUI.ActiveUIState == UIStates.Shop)
        {
            return;
        }
        ShopMenu shopMenu = App.Instance.RootUI.AddDialogPrefab<ShopMenu>(Resources.Load<ShopMenu>("UIPrefabs/ShopMenu"));
        shopMenu.SetTrafficSource(purchaseSource);
    }

    /// <summary>
    /// When no key can be spent, a no-fuel dialog is queued and the task ends without setting
    /// IsStartingGame, so a later tap can try again. Otherwise it pauses the runners, covers the
    /// screen, loads Blank, builds the game through a new GameRunner, uncovers, hides the
    /// persistent views and starts RunGame without waiting for it.
    /// </summary>
    private IEnumerator StartNewGameTask(RaceSettingOverrides raceSettingOverride = null)
    {
        if(!Profile.Resources.SpendKey())
        {
            BasicDialog.AppendSequence(Lang.Tran("nofueldialog-message", "You've run out of fuel dude! You need to wait a while until you're topped up or go to the shop. " +
                                                 "I'm sure Amanda can help you out!"), true, new BasicDialog.Button
            {
                Text = Lang.Tran("nofueldialog-buttontext", "REFUEL"),
                IsClose = true,
                Action = () => { OpenShopMenu("no_fuel_dialog"); }
            });
            yield break;
        }

        // Set before the first yield, so a second tap in the same frame finds the game starting.
        IsStartingGame = true;

        yield return null;

        SequenceRunner.Pause();
        TutorialSequenceRunner.Pause();

        Performance.StartSceneTransition("StartNewGameTask");

        SAUITransitionLock transition = RootUI.ShowRandomTransition();
        // Unlike GotoMenuTask, this does not check for a null transition, so a random transition
        // must be registered.
        while (transition.FadingIn)
        {
            yield return null;
        }

        yield return null;

        LoadBlank();

        yield return null;

        GameObject GameRunnerGO = new GameObject("GameRunner", typeof(GameRunner));
        GameRunner runner = GameRunnerGO.GetComponent<GameRunner>();

        PlayerPrefKeys.RefreshCaches();

        // The transition stays down until CreateGame has fully finished.
        yield return CoroutineRunner.StartProfiledCoroutine("CreateGame", runner.CreateGame(Profile, CoroutineRunner, raceSettingOverride));

        transition.Release();

        // Waits until the released transition is no longer fully faded in before clearing
        // IsStartingGame.
        while (transition.FadedIn)
        {
            yield return null;
        }

        yield return null;

        IsStartingGame = false;
        Performance.CompleteSceneTransition("StartNewGameTask");

        // RadioView and ResourcesView are expected to exist by now, created by SpawnPersistentUIs
        // in GotoMenuTask.
        RadioView.gameObject.SetActive(false);
        ResourcesView.gameObject.SetActive(false);

        CoroutineRunner.StartProfiledCoroutine("RunGame", runner.RunGame());

    }

    /// <summary>
    /// When the profile is in maintenance mode, the maintenance dialog is queued, and its callback
    /// records it once it is shown. Otherwise a recorded dialog is closed if Unity still considers
    /// it alive.
    /// </summary>
    public void UpdateMaintenanceMode()
    {
        if (Profile.IsInMaintenanceMode)
        {
            BasicDialog.AppendSequence(Lang.Tran("maintenancedialog-message", "Sorry, the game is currently down for maintenance. Please check back later!"), false, "UIPrefabs/MaintenanceMode", OnMaintenenceModeDialogShown);
        }
        else if (ActiveMaintenanceModeDialog)
        {
            ActiveMaintenanceModeDialog.Close();
        }
    }

    public void OnMaintenenceModeDialogShown(BasicDialog dialog)
    {
        ActiveMaintenanceModeDialog = dialog;
    }

    protected void LateUpdate()
    {
        // Outside races, the profile is saved at most once per frame, after all Update calls have
        // made their changes.
        if (!IsGameActive && ProfileUtil != null && ProfileUtil.NeedsSaving)
        {
            ProfileUtil.Save();
        }
    }

    /// <summary>
    /// A Race stat scope is added. The boss and transformation distances are each set to a random
    /// value between the configured minimum and maximum, cast to long. The lambda passed with each
    /// returns true for a current value of zero or less.
    /// </summary>
    private void GameStarted(GameStartedEvent @event)
    {
        IsGameActive = true;
        Profile.Stats.AddScope(StatScopeType.Race);

        Profile.Stats.Set(StatType.DistanceToBoss, (long)UnityEngine.Random.Range(GameConfigHandler.Instance.BalanceConstants.BossMinSpawnInterval, GameConfigHandler.Instance.BalanceConstants.BossMaxSpawnInterval),
                          (long current) => { return current <= 0; }, false);

        Profile.Stats.Set(StatType.DistanceToTransformation, (long)UnityEngine.Random.Range(GameConfigHandler.Instance.BalanceConstants.TransformationMinSpawnInterval, GameConfigHandler.Instance.BalanceConstants.TransformationMaxSpawnInterval),
                          (long current) => { return current <= 0; }, false);
    }

    /// <summary>
    /// Bonus resources are computed from the session before race buffs are pruned and shown on the
    /// bar as they are added. The session resources are then added, the UI is notified per type, and the profile is saved before
    /// returning to the menu.
    /// </summary>
    private void GameEnded(GameEndedEvent @event)
    {
        IsGameActive = false;
        ResourcesCollection bonusResources = Profile.Buffs.GetBonusResources(@event.gameSessionModel.SessionResources);
        Profile.ApplyResources(bonusResources, false, true);
        Profile.Buffs.PruneRaceRewardsBuffs();
        Profile.Stats.RemoveScope(StatScopeType.Race);

        // Session resources are added after the bonus has been applied.
        Profile.Resources.Add(@event.gameSessionModel.SessionResources, false);

        // One UI currency event fires per resource type, carrying the session amount only and not
        // the bonus.
        foreach (KeyValuePair<ResourceType, int> resource in @event.gameSessionModel.SessionResources.ResourcesByType)
        {
            ResourcesPanel.OnUpdateUICurrency.Fire(resource.Key, resource.Value);
        }

        // The profile is saved directly rather than waiting for LateUpdate, before the menu
        // coroutine starts.
        ProfileUtil.Save();
        GotoMainMenu();
    }

    /**
     * Returns true if the specified keycode was pressed.  This function should only be checked in the editor, otherwise return false
     */
    public static bool CheatKeyDown(KeyCode code)
    {
        if (Application.isEditor)
        {
            return Input.GetKeyDown(code);
        }
        return false;
    }

    /**
     * Returns true if the specified keycode was held.  This function should only be checked in the editor, otherwise return false
     */
    public static bool CheatKeyHeld(KeyCode code)
    {
        if (Application.isEditor)
        {
            return Input.GetKey(code);
        }
        return false;
    }

    /// <summary>
    /// Carries the race's session model on the profile bus. GameEndedEvent's model supplies the
    /// SessionResources read by GameEnded.
    /// </summary>
    public struct GameStartedEvent
    {
        public GameSessionModel gameSessionModel;
    }
    
    public struct GameEndedEvent
    {
        public GameSessionModel gameSessionModel;
    }
}
