/*
 * Builds the game's analytics events. Each public Track method fills a dictionary with
 * "attributes:" keys. The shared Track then adds the "client:" device and player keys and, when
 * the hub has an ApplicationAnalytics, its "app:" keys, and passes the event to
 * Analytics.TrackEvent. The three ad events share TrackAd, and the two purchase overloads share
 * AddCost. The session start time and session id come straight from the Analytics hub.
 */
using System;
using System.Collections.Generic;
using com.torvinex.pangolin.config;
using UnityEngine;

/// <summary>
/// The game's analytics events. Each one carries its own "attributes:" parameters plus the client
/// and application parameters, and goes through the Analytics hub.
/// </summary>
public static class PangolinAnalytics
{
    /// <summary>
    /// GetAppId returns this, and PangolinApplicationAnalytics writes it into every event as
    /// app:id.
    /// </summary>
    private const string AppId = "com.torvinex.pangolin";

    public static DateTime SessionStartTime
    {
        get { return Analytics.SessionStartTime; }
    }

    public static string GetAppId()
    {
        return AppId;
    }

    public static Guid GetSessionId()
    {
        return Analytics.SessionId;
    }

    /// <summary>
    /// Parameters that describe the player and the device; the player's are left out while no
    /// profile is loaded.
    /// </summary>
    public static void AddClientParameters(Dictionary<string, object> eventData)
    {
        eventData["client:device_model"] = SystemInfo.deviceModel;
        eventData["client:language"] = DeviceSettings.Language;
        // With no profile loaded, App.Instance.Profile is never read. Events sent before a profile
        // exists still carry the device model and language, but no local id or level.
        if (App.HasProfile)
        {
            eventData["client:local_id"] = App.Instance.Profile.LocalClide;
            eventData["client:level"] = App.Instance.Profile.Resources.Level;
        }
    }

    public static void AddApplicationParameters(Dictionary<string, object> eventData)
    {
        // When the hub has no ApplicationAnalytics, events go out without the app: keys instead of
        // failing.
        if (Analytics.ApplicationAnalytics != null)
        {
            Analytics.ApplicationAnalytics.AddApplicationParameters(eventData);
        }
    }

    public static void TrackSessionStart()
    {
        Track("session.start", new Dictionary<string, object>
        {
            { "attributes:registration_time", DeviceSettings.RegistrationTimestamp }
        });
    }

    /// <summary>
    /// Subscribed to the game config handler's ConfigChanged.
    /// </summary>
    public static void TrackConfigChange()
    {
        // The handler may not exist yet, or may have no data. In either case the version is sent
        // as null and the event is still recorded.
        var handler = GameConfigHandler.Instance;
        Track("config.change", new Dictionary<string, object>
        {
            { "attributes:config_version", handler != null && handler.Data != null ? handler.Data.version : null }
        });
    }

    public static void TrackDeeplinkRedeem(string deeplinkRef)
    {
        Track("deeplink.redeem", new Dictionary<string, object>
        {
            { "attributes:deeplink_ref", deeplinkRef }
        });
    }

    public static void TrackAdOffer(AdsType type, int eventDuration, string rewardId)
    {
        TrackAd("ad.offer", type, eventDuration, rewardId);
    }

    public static void TrackAdStart(AdsType type, int eventDuration, string rewardId)
    {
        TrackAd("ad.start", type, eventDuration, rewardId);
    }

    public static void TrackAdComplete(AdsType type, int eventDuration, string rewardId)
    {
        TrackAd("ad.complete", type, eventDuration, rewardId);
    }

    public static void TrackTutorial(string onboardingFlowId, int step, string tutorialPhaseId)
    {
        Track("tutorial.step", new Dictionary<string, object>
        {
            { "attributes:flow_id", onboardingFlowId },
            { "attributes:step", step },
            { "attributes:phase_id", tutorialPhaseId }
        });
    }

    public static void TrackAppleMusicSync()
    {
        Track("applemusic.sync", new Dictionary<string, object>());
    }

    public static void TrackUserProperties()
    {
        var data = new Dictionary<string, object>();
        // With no profile, the event is still sent, holding only the client and application keys.
        if (App.HasProfile)
        {
            data["attributes:name"] = App.Instance.Profile.Name;
            data["attributes:profile_image"] = App.Instance.Profile.ProfileImage;
        }
        Track("user.properties", data);
    }

    /// <summary>
    /// The upgrade type is sent as its enum name. The cost keys are added only when cost is
    /// non-null.
    /// </summary>
    public static void TrackIGPurchase(string itemId, string category, UpgradeType upgradeType, Resource cost)
    {
        var data = new Dictionary<string, object>
        {
            { "attributes:item_id", itemId },
            { "attributes:category", category },
            { "attributes:upgrade_type", upgradeType.ToString() }
        };
        AddCost(data, cost);
        Track("ig.purchase", data);
    }

    public static void TrackIGPurchase(ShopItemTemplate shopItem)
    {
        // Shop purchases always report the category "Shop" and have no upgrade_type key.
        var data = new Dictionary<string, object>
        {
            { "attributes:item_id", shopItem.Id },
            { "attributes:category", "Shop" }
        };
        AddCost(data, shopItem.Cost);
        Track("ig.purchase", data);
    }

    public static void TrackReward(Reward reward, string source)
    {
        // reward_type is the runtime class name of the reward object, so each Reward subclass
        // reports its own name.
        Track("reward", new Dictionary<string, object>
        {
            { "attributes:reward_id", reward.Id },
            { "attributes:reward_type", reward.GetType().Name },
            { "attributes:quantity", reward.quantity },
            { "attributes:source", source }
        });
    }

    /// <summary>
    /// Shared body of the offer, start and complete ad events, which differ only in event name.
    /// </summary>
    private static void TrackAd(string eventName, AdsType type, int eventDuration, string rewardId)
    {
        Track(eventName, new Dictionary<string, object>
        {
            { "attributes:ad_type", type.ToString() },
            { "attributes:event_duration", eventDuration },
            { "attributes:reward_id", rewardId }
        });
    }

    private static void AddCost(Dictionary<string, object> data, Resource cost)
    {
        // A null cost leaves both cost keys out, rather than sending null values.
        if (cost != null)
        {
            data["attributes:cost_type"] = cost.type.ToString();
            data["attributes:cost_amount"] = cost.amount;
        }
    }

    /// <summary>
    /// Adds the client and application parameters and hands the event to the Analytics hub; also
    /// the path of PangolinPerformanceAnalytics' events.
    /// </summary>
    internal static void Track(string eventName, Dictionary<string, object> data)
    {
        // The client and application keys are written into the caller's dictionary, which is
        // changed in place. A caller key with the same name is overwritten by the indexer.
        AddClientParameters(data);
        AddApplicationParameters(data);
        Analytics.TrackEvent(eventName, data);
    }
}
