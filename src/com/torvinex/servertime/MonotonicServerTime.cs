using System;
using System.Diagnostics;
using com.torvinex.pangolin.time;

namespace com.torvinex.servertime
{
    /// <summary>
    /// Reads the device clock once, when created, and from then on advances by a monotonic clock,
    /// so changing the device's date or time while the app runs does not move this time.
    /// </summary>
    public class MonotonicServerTime : ServerTime
    {
        /// <summary>
        /// Both times in milliseconds: the monotonic time from the Stopwatch, the boot time as the
        /// Unix time at which the system started.
        /// </summary>
        private class StopwatchTimeProvider : ISystemTimeProvider
        {
            public long GetMonotonicTime()
            {
                return Stopwatch.GetTimestamp() * 1000 / Stopwatch.Frequency;
            }

            public long GetBootTime()
            {
                return DateUtils.DateTimeToUnixMs(DateTime.UtcNow) - Environment.TickCount64;
            }
        }

        private readonly ISystemTimeProvider provider = new StopwatchTimeProvider();
        private readonly DateTime startTime;
        private readonly long startMonotonicMs;

        public MonotonicServerTime()
        {
            startTime = DateTime.UtcNow;
            startMonotonicMs = provider.GetMonotonicTime();
        }

        public override DateTime GetCurrentTime()
        {
            return startTime.AddMilliseconds(provider.GetMonotonicTime() - startMonotonicMs);
        }
    }
}
