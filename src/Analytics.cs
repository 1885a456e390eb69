using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorviNex.Analytics;

/// <summary>
/// The analytics hub: keeps the session and the logged-in user, stamps every tracked event with
/// them, logs it and hands it to each registered logger. Events go nowhere else.
/// </summary>
public static class Analytics
{
    public const string LogCh = "analytics";

    public static ApplicationAnalytics ApplicationAnalytics { get; set; }

    private static readonly List<IAnalyticsLogger> loggers = new List<IAnalyticsLogger>();

    private static bool sessionOpen;
    private static string userId = string.Empty;

    /// <summary>
    /// Guid.Empty until the first session starts.
    /// </summary>
    public static Guid SessionId { get; private set; }

    /// <summary>
    /// The start of the current or last session; the time the hub was first used until a session
    /// starts.
    /// </summary>
    public static DateTime SessionStartTime { get; private set; } = DateTime.UtcNow;

    public static void AddLogger<TLogger, TSettings>(TSettings settings, IObjectSchemaMapper mapper)
        where TLogger : AnalyticsLogger<TSettings>, new()
    {
        var logger = new TLogger();
        logger.Init(settings, mapper);
        loggers.Add(logger);
        Logger.LogCh(LogCh, "Added logger ", typeof(TLogger).Name);
    }

    /// <summary>
    /// Ends any open session first, so each start begins a new session id.
    /// </summary>
    public static void StartSession()
    {
        EndSession();
        SessionId = Guid.NewGuid();
        SessionStartTime = DateTime.UtcNow;
        sessionOpen = true;
        Logger.LogCh(LogCh, "Session started ", SessionId);
    }

    public static void EndSession()
    {
        if (!sessionOpen)
        {
            return;
        }
        sessionOpen = false;
        Logger.LogCh(LogCh, "Session ended ", SessionId, " after ", (DateTime.UtcNow - SessionStartTime).TotalSeconds, "s");
    }

    public static void OnLoggedIn(string loggedInUserId)
    {
        userId = loggedInUserId ?? string.Empty;
        Logger.LogCh(LogCh, "Logged in as ", userId);
    }

    /// <summary>
    /// The caller's dictionary is not changed; the event, session and user stamps are added to a
    /// copy.
    /// </summary>
    public static void TrackEvent(string eventName, Dictionary<string, object> eventData)
    {
        var data = eventData != null ? new Dictionary<string, object>(eventData) : new Dictionary<string, object>();
        data["event:name"] = eventName;
        data["event:time"] = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
        data["session:id"] = SessionId.ToString();
        data["session:start_time"] = DateUtils.DateTimeToUnixMs(SessionStartTime);
        data["user:id"] = userId;

        Logger.DebugCh(LogCh, eventName, " ", JsonConvert.SerializeObject(data));

        foreach (var logger in loggers)
        {
            logger.LogEvent(eventName, data);
        }
    }
}
