using System;

namespace com.torvinex.servertime
{
    /// <summary>
    /// The device's clock as it is: moving the device clock moves this time too.
    /// </summary>
    public class BasicServerTime : ServerTime
    {
        public override DateTime GetCurrentTime()
        {
            return DateTime.UtcNow;
        }
    }
}
