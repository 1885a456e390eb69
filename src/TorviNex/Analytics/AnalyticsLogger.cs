using System.Collections.Generic;

namespace TorviNex.Analytics
{
    /// <summary>
    /// Base of the loggers the Analytics hub creates: the hub constructs one and hands it its
    /// settings and the mapper that shapes each event before it is sent.
    /// </summary>
    public abstract class AnalyticsLogger<TSettings> : IAnalyticsLogger
    {
        protected TSettings Settings { get; private set; }
        protected IObjectSchemaMapper Mapper { get; private set; }

        public void Init(TSettings settings, IObjectSchemaMapper mapper)
        {
            Settings = settings;
            Mapper = mapper;
        }

        public abstract void LogEvent(string eventName, IDictionary<string, object> eventData);
    }
}
