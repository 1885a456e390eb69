using System.Collections.Generic;

namespace TorviNex.Analytics
{
    /// <summary>
    /// Turns an event's flat parameters into the object a logger sends.
    /// </summary>
    public interface IObjectSchemaMapper
    {
        object Map(string eventName, IDictionary<string, object> eventData);
    }
}
