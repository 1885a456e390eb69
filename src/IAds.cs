/// <summary>
/// The game's view of a video ad network. OnAdResult fires once for every PlayAd.
/// </summary>
public interface IAds
{
    Command<AdsType, AdsResult> OnAdResult { get; }

    void Init(IPangolinCoroutineRunner coroutineRunner);
    bool HasAdAvailable(AdsType type);
    void PlayAd(AdsType type);
    bool IsPlayingAd(AdsType type);
}
