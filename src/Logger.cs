using com.torvinex.log;
using TorviNex.Logger;
using UnityEngine;

/// <summary>
/// The game's log. It lives in the global namespace so that, in files importing UnityEngine, the
/// name Logger finds this class before UnityEngine.Logger. Every call takes its message as parts
/// that are joined with single spaces; a "Ch" call names a channel. Lines below the level set by
/// LogSetup are dropped; the rest go to Debug.Log.
/// </summary>
public static class Logger
{
    internal static LogLevel MinimumLevel = LogLevel.Info;

    public static void Log(params object[] parts)
    {
        Write(LogLevel.Info, null, parts);
    }

    public static void Info(params object[] parts)
    {
        Write(LogLevel.Info, null, parts);
    }

    public static void Error(LogCategory category, params object[] parts)
    {
        Write(LogLevel.Error, category.ToString(), parts);
    }

    public static void LogCh(string channel, params object[] parts)
    {
        Write(LogLevel.Info, channel, parts);
    }

    public static void InfoCh(string channel, params object[] parts)
    {
        Write(LogLevel.Info, channel, parts);
    }

    public static void DebugCh(string channel, params object[] parts)
    {
        Write(LogLevel.Debug, channel, parts);
    }

    public static void WarnCh(string channel, params object[] parts)
    {
        Write(LogLevel.Warn, channel, parts);
    }

    public static void ErrorCh(string channel, params object[] parts)
    {
        Write(LogLevel.Error, channel, parts);
    }

    /// <summary>
    /// The code is printed before the message, as "code=26".
    /// </summary>
    public static void ErrorCh(LogCategory category, int code, params object[] parts)
    {
        Write(LogLevel.Error, category.ToString(), new object[] { "code=" + code, GetStringOf(parts) });
    }

    public static string GetStringOf(params object[] parts)
    {
        return LogFormat.Join(parts);
    }

    private static void Write(LogLevel level, string channel, object[] parts)
    {
        if (level < MinimumLevel)
        {
            return;
        }
        Debug.Log(LogFormat.Line(level, channel, parts));
    }
}
