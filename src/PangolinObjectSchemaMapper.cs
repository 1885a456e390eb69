using System.Collections.Generic;
using TorviNex.Analytics;

/// <summary>
/// Shapes Pangolin events for sending: a parameter named "section:field" goes into the object
/// "section" as "field" (so "attributes:iap_sku" becomes attributes.iap_sku); a name without a
/// colon stays at the top level.
/// </summary>
public class PangolinObjectSchemaMapper : IObjectSchemaMapper
{
    public object Map(string eventName, IDictionary<string, object> eventData)
    {
        var record = new Dictionary<string, object>();
        foreach (var pair in eventData)
        {
            int colon = pair.Key.IndexOf(':');
            if (colon < 0)
            {
                record[pair.Key] = pair.Value;
                continue;
            }

            string section = pair.Key.Substring(0, colon);
            object existing;
            var sectionObject = record.TryGetValue(section, out existing) ? existing as Dictionary<string, object> : null;
            if (sectionObject == null)
            {
                sectionObject = new Dictionary<string, object>();
                record[section] = sectionObject;
            }
            sectionObject[pair.Key.Substring(colon + 1)] = pair.Value;
        }
        return record;
    }
}
