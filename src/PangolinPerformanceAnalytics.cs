/*
 * Sends the base class's timing events through PangolinAnalytics.Track, which adds the client and
 * app keys.
 */
using System.Collections.Generic;

public class PangolinPerformanceAnalytics : PerformanceAnalytics
{
    protected override void TrackPerformanceEvent(string eventName, Dictionary<string, object> eventData)
    {
        PangolinAnalytics.Track(eventName, eventData);
    }
}
