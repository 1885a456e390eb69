using System;
using com.torvinex.servertime;

/// <summary>
/// The clock that game rules read (recharges, buffs, subscriptions), in UTC. App chooses the
/// implementation at start-up; until then a BasicServerTime serves.
/// </summary>
public abstract class ServerTime
{
    private static ServerTime instance;

    public static ServerTime Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new BasicServerTime();
            }
            return instance;
        }
        set { instance = value; }
    }

    public abstract DateTime GetCurrentTime();

    /// <summary>
    /// The current time in milliseconds since the Unix epoch.
    /// </summary>
    public long GetCurrentTimeLongMs()
    {
        return DateUtils.DateTimeToUnixMs(GetCurrentTime());
    }
}
