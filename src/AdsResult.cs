/// <summary>
/// How a played ad ended; only Success earns the ad's reward.
/// </summary>
public enum AdsResult
{
    Success,
    Failed
}
