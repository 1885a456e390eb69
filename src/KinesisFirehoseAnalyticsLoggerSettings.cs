using Amazon;

/// <summary>
/// Where KinesisFirehoseAnalyticsLogger would deliver: the firehose app, its AWS region and the
/// Cognito identity pool that grants the device its credentials.
/// </summary>
public class KinesisFirehoseAnalyticsLoggerSettings
{
    public string AppId;
    public RegionEndpoint RegionEndpoint;
    public string IdentityPoolId;
    /// <summary>
    /// Stamp each record with the time it is handed to the firehose, besides the event's own time.
    /// </summary>
    public bool SendEventDispatchTimes;
}
