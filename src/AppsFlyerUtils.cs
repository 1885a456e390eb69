using System;
using System.Collections.Generic;
using Newtonsoft.Json;

/// <summary>
/// The game's wrapper around the AppsFlyer attribution SDK. The SDK is outside this build: once
/// started, in-app events are logged as they would be sent, and deep links arrive through
/// ReceiveDeepLink.
/// </summary>
public static class AppsFlyerUtils
{
    public const string LogCh = "AppsFlyer";

    /// <summary>
    /// Deep links that arrived while no callback was installed, oldest first. App replays and
    /// clears them when it installs the callback.
    /// </summary>
    public static readonly List<string> DeepLinkAttributionReferences = new List<string>();

    /// <summary>
    /// Receives each deep link once installed; until then links are buffered.
    /// </summary>
    public static Action<string> OnDeepLinkAttributionRecieved;

    private static bool started;

    public static void Start()
    {
        if (started)
        {
            return;
        }
        started = true;
        Logger.LogCh(LogCh, "AppsFlyer started");
    }

    /// <summary>
    /// The SDK's deep-link (app open attribution) callback. Links are only delivered once the SDK
    /// has been started, as with the real SDK.
    /// </summary>
    public static void ReceiveDeepLink(string link)
    {
        if (!started)
        {
            Logger.WarnCh(LogCh, "Deep link ignored, AppsFlyer not started: ", link);
            return;
        }

        Logger.LogCh(LogCh, "Deep link received: ", link);
        if (OnDeepLinkAttributionRecieved != null)
        {
            OnDeepLinkAttributionRecieved(link);
        }
        else
        {
            DeepLinkAttributionReferences.Add(link);
        }
    }

    public static void TrackLevelUp(int level)
    {
        TrackEvent("af_level_achieved", new Dictionary<string, string> { { "af_level", level.ToString() } });
    }

    public static void TrackVideoView()
    {
        TrackEvent("video_view", new Dictionary<string, string>());
    }

    public static void TrackInterstitialView()
    {
        TrackEvent("interstitial_view", new Dictionary<string, string>());
    }

    public static void TrackFirstPayment(string sku)
    {
        TrackEvent("first_purchase", new Dictionary<string, string> { { "af_content_id", sku } });
    }

    public static void TrackPayment(Dictionary<string, string> eventValues)
    {
        TrackEvent("af_purchase", eventValues);
    }

    private static void TrackEvent(string eventName, Dictionary<string, string> eventValues)
    {
        if (!started)
        {
            return;
        }
        Logger.DebugCh(LogCh, "Would send event ", eventName, " ", JsonConvert.SerializeObject(eventValues));
    }
}
