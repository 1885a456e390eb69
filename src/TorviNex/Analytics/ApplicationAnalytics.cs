using System.Collections.Generic;

namespace TorviNex.Analytics
{
    /// <summary>
    /// Supplies the parameters that describe the application (id, version, platform) to events.
    /// </summary>
    public abstract class ApplicationAnalytics
    {
        public abstract void AddApplicationParameters(IDictionary<string, object> eventData);
    }
}
