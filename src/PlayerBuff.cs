/*
 * Holds one timed buff: its template, a start time from server time and a duration that can be
 * extended, with the end time derived from those two. Setup starts the buff, Update lengthens it,
 * and the transfer methods save the start as Unix milliseconds and the duration as ticks.
 */
using System;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using pangolin.Utility;

public class PlayerBuff
{
    public PlayerBuff()
    {

    }

    public DateTime StartTime { get; private set; }

    public TimeSpan Duration { get; private set; }


    public DateTime EndTime
    {
        get
        {
            return this.StartTime.Add(this.Duration);
        }
    }


    public PlayerBuffTemplate BuffTemplate { get; private set; }


    internal void Setup(PlayerBuffTemplate buffTemplate, Int32? durationSecondsOverride = null)
    {
        BuffTemplate = buffTemplate;
        StartTime = ServerTime.Instance.GetCurrentTime();
        // A non-null override wins over the template: an override of 0 gives a zero duration even
        // if the template says 300 seconds.
        Duration = new TimeSpan(0,0,durationSecondsOverride ?? buffTemplate.DurationSeconds);
    }


    /// <summary>
    /// Adds time without moving StartTime or replacing BuffTemplate, so a 300-second buff extended
    /// by 120 seconds ends 420 seconds after its start.
    /// </summary>
    internal void Update(PlayerBuffTemplate buffTemplate, Int32? durationSecondsOverride = null)
    {        
        TimeSpan duration = new TimeSpan(0,0, durationSecondsOverride ?? buffTemplate.DurationSeconds);
        this.Duration = this.Duration.Add(duration);
    }


    internal void PopulateFromTO(ActiveBuffTO buffTo)
    {
        this.StartTime = DateUtils.UnixMsToDateTime(buffTo.StartTsMs);
        this.BuffTemplate = GameConfigHandler.Instance.Data.GetPlayerBuffTemplateById(buffTo.PlayerBuffId);
        // Stored ticks of 0 are taken as unset and fall back to the template's DurationSeconds.
        this.Duration = buffTo.DurationTicks != 0 ? new TimeSpan(buffTo.DurationTicks) : new TimeSpan(0, 0, this.BuffTemplate.DurationSeconds);
    }

    internal void PopulateToTO(ActiveBuffTO buffTo)
    {
        buffTo.StartTsMs = DateUtils.DateTimeToUnixMs(this.StartTime);
        // A buff without a template saves a null id.
        buffTo.PlayerBuffId = BuffTemplate != null ? this.BuffTemplate.Id : null;
        buffTo.DurationTicks = this.Duration.Ticks;
    }

	public Boolean IsEndOfRaceBuff()
	{
        return BuffTemplate.IsEndOfRaceBuff();
	}
}
