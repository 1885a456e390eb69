using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using TorviNex.Analytics;

/// <summary>
/// Analytics logger for AWS Kinesis Firehose. The AWS service is outside this build, so each
/// record is mapped and logged as it would be put on the stream, and nothing is sent.
/// </summary>
public class KinesisFirehoseAnalyticsLogger : AnalyticsLogger<KinesisFirehoseAnalyticsLoggerSettings>
{
    public const string LogCh = "firehose";

    public override void LogEvent(string eventName, IDictionary<string, object> eventData)
    {
        var data = new Dictionary<string, object>(eventData);
        if (Settings.SendEventDispatchTimes)
        {
            data["event:dispatch_time"] = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
        }

        object record = Mapper != null ? Mapper.Map(eventName, data) : data;
        Logger.DebugCh(LogCh, "Would put record for app ", Settings.AppId,
                       " in ", Settings.RegionEndpoint != null ? Settings.RegionEndpoint.SystemName : "(no region)",
                       ": ", JsonConvert.SerializeObject(record));
    }
}
