using System.Collections.Generic;

namespace TorviNex.Analytics
{
    /// <summary>
    /// A destination for analytics events, registered with the Analytics hub.
    /// </summary>
    public interface IAnalyticsLogger
    {
        void LogEvent(string eventName, IDictionary<string, object> eventData);
    }
}
