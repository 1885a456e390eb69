/// <summary>
/// Lists the two kinds of ad, rewarded video and interstitial.
/// </summary>
public enum AdsType
{
    RewardedVideo,
    Interstitial
}
