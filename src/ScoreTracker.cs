using System;
using System.Globalization;

public static class ScoreTracker
{
    /// <summary>
    /// A score with comma thousands separators: 123456 gives "123,456". With shorten set, a
    /// million or more is cut to one decimal (never rounded up) with a suffix: 1234567 gives
    /// "1.2M", 2500000000 gives "2.5B".
    /// </summary>
    public static string GetCommaShortenedScore(long score, bool shorten = true)
    {
        long magnitude = Math.Abs(score);
        if (shorten && magnitude >= 1000000000L)
        {
            return Shorten(score, 1000000000L, "B");
        }
        if (shorten && magnitude >= 1000000L)
        {
            return Shorten(score, 1000000L, "M");
        }
        return score.ToString("#,0", CultureInfo.InvariantCulture);
    }

    private static string Shorten(long score, long unit, string suffix)
    {
        decimal tenths = Math.Truncate(score * 10m / unit) / 10m;
        return tenths.ToString("#,0.#", CultureInfo.InvariantCulture) + suffix;
    }
}
