/*
 * Supplies the app: keys (id, version, platform) that PangolinAnalytics adds to every event
 * through the hub.
 */
using System.Collections.Generic;
using TorviNex.Analytics;
using UnityEngine;

public class PangolinApplicationAnalytics : ApplicationAnalytics
{
    public override void AddApplicationParameters(IDictionary<string, object> eventData)
    {
        eventData["app:id"] = PangolinAnalytics.GetAppId();
        eventData["app:version"] = BuildConfig.Version;
        eventData["app:platform"] = Application.platform.ToString();
    }
}
