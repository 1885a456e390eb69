using TorviNex.Logger;
using UnityEngine;

/// <summary>
/// Chooses how much Logger prints. Players print Info and above, the editor everything; an
/// account the server marks as a debug account prints everything too.
/// </summary>
public static class LogSetup
{
    public static void Init()
    {
        Logger.MinimumLevel = Application.isEditor ? LogLevel.Debug : LogLevel.Info;
    }

    /// <summary>
    /// Called when the server's sync says this is a debug account: opens the Debug-level lines to
    /// it for the rest of the session.
    /// </summary>
    public static void EnablePasswordProtectedAccess()
    {
        Logger.MinimumLevel = LogLevel.Debug;
        Logger.InfoCh("log", "Debug account: debug logging enabled");
    }
}
