using System;
using System.Collections.Generic;

/// <summary>
/// Unix time conversions (all in UTC) and short display strings for time spans. A DateTime of
/// unspecified kind is taken as UTC; a local one is converted first.
/// </summary>
public static class DateUtils
{
    private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public static long DateTimeToUnixMs(DateTime dateTime)
    {
        return (long)Math.Floor((ToUtc(dateTime) - UnixEpoch).TotalMilliseconds);
    }

    /// <summary>
    /// Times outside the int range (before 1901 or after 2038) are clamped to it.
    /// </summary>
    public static int DateTimeToUnixSecs(DateTime dateTime)
    {
        double seconds = Math.Floor((ToUtc(dateTime) - UnixEpoch).TotalSeconds);
        return (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, seconds));
    }

    /// <summary>
    /// Whole days since the epoch, so every time within one UTC day gives the same number.
    /// </summary>
    public static int DateTimeToUnixDays(DateTime dateTime)
    {
        return (int)Math.Floor((ToUtc(dateTime) - UnixEpoch).TotalDays);
    }

    public static DateTime UnixMsToDateTime(long unixMs)
    {
        return UnixEpoch.AddMilliseconds(unixMs);
    }

    public static DateTime UnixSecondsToDateTime(long unixSeconds)
    {
        return UnixEpoch.AddSeconds(unixSeconds);
    }

    /// <summary>
    /// The span in days, hours, minutes and seconds, leaving out zero units: "2d 5h 3m 10s",
    /// "4m 32s". With allUnits false only the two largest units are shown ("2d 5h", "4m 32s").
    /// A span of zero or less gives elapsedText.
    /// </summary>
    public static string CreateFriendlyTimeSpanString(TimeSpan span, string elapsedText = "0s", bool allUnits = true)
    {
        List<string> units = Units(span);
        if (units.Count == 0)
        {
            return elapsedText;
        }
        if (!allUnits && units.Count > 2)
        {
            units.RemoveRange(2, units.Count - 2);
        }
        return string.Join(" ", units);
    }

    /// <summary>
    /// The largest unit only: "2d", "5h", "12m", "30s"; "0s" for a span of zero or less.
    /// </summary>
    public static string CreateShortTimeSpanString(TimeSpan span)
    {
        List<string> units = Units(span);
        return units.Count == 0 ? "0s" : units[0];
    }

    private static List<string> Units(TimeSpan span)
    {
        var units = new List<string>();
        if (span.Ticks <= 0)
        {
            return units;
        }
        if (span.Days > 0)
        {
            units.Add(span.Days + "d");
        }
        if (span.Hours > 0)
        {
            units.Add(span.Hours + "h");
        }
        if (span.Minutes > 0)
        {
            units.Add(span.Minutes + "m");
        }
        if (span.Seconds > 0)
        {
            units.Add(span.Seconds + "s");
        }
        return units;
    }

    private static DateTime ToUtc(DateTime dateTime)
    {
        switch (dateTime.Kind)
        {
            case DateTimeKind.Local:
                return dateTime.ToUniversalTime();
            case DateTimeKind.Unspecified:
                return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
            default:
                return dateTime;
        }
    }
}
