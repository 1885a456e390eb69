using System;
using System.Collections.Generic;

/// <summary>
/// Times the app's start-up (from this object's creation to AppStartupComplete) and named scene
/// transitions, and reports each through TrackPerformanceEvent.
/// </summary>
public abstract class PerformanceAnalytics
{
    public const string LogCh = "performance";

    private readonly DateTime createdTime = DateTime.UtcNow;
    private TimeSpan? appStartupDuration;
    private readonly Dictionary<string, DateTime> sceneTransitionStarts = new Dictionary<string, DateTime>();

    /// <summary>
    /// Only the first call counts.
    /// </summary>
    public void AppStartupComplete()
    {
        if (appStartupDuration == null)
        {
            appStartupDuration = DateTime.UtcNow - createdTime;
        }
    }

    public void SendAppStartupEvent()
    {
        if (appStartupDuration == null)
        {
            Logger.WarnCh(LogCh, "SendAppStartupEvent before AppStartupComplete; nothing sent");
            return;
        }

        TrackPerformanceEvent("perf.app_startup", new Dictionary<string, object>
        {
            { "attributes:duration_ms", (long)appStartupDuration.Value.TotalMilliseconds }
        });
    }

    /// <summary>
    /// Starting a transition that is already running restarts its clock.
    /// </summary>
    public void StartSceneTransition(string transitionName)
    {
        sceneTransitionStarts[transitionName] = DateTime.UtcNow;
    }

    public void CompleteSceneTransition(string transitionName)
    {
        DateTime start;
        if (!sceneTransitionStarts.TryGetValue(transitionName, out start))
        {
            Logger.WarnCh(LogCh, "CompleteSceneTransition for ", transitionName, " which was not started");
            return;
        }
        sceneTransitionStarts.Remove(transitionName);

        TrackPerformanceEvent("perf.scene_transition", new Dictionary<string, object>
        {
            { "attributes:transition", transitionName },
            { "attributes:duration_ms", (long)(DateTime.UtcNow - start).TotalMilliseconds }
        });
    }

    protected abstract void TrackPerformanceEvent(string eventName, Dictionary<string, object> eventData);
}
