/// <summary>
/// IAds over the Fyber ad network. No ad network is wired in yet, so no ad is ever available
/// and callers, which check HasAdAvailable first, never reach PlayAd.
/// </summary>
public class AdImplementation_Fyber : IAds
{
    public const string LogCh = "Ads";

    private readonly Command<AdsType, AdsResult> onAdResult = new Command<AdsType, AdsResult>();

    public Command<AdsType, AdsResult> OnAdResult
    {
        get { return onAdResult; }
    }

    public void Init(IPangolinCoroutineRunner coroutineRunner)
    {
        Logger.LogCh(LogCh, "Fyber ads initialised (no ad network connected, no ads available)");
    }

    public bool HasAdAvailable(AdsType type)
    {
        return false;
    }

    public void PlayAd(AdsType type)
    {
        throw new System.NotImplementedException("issue 8: play a " + type + " ad through the Fyber ad network stand-in");
    }

    public bool IsPlayingAd(AdsType type)
    {
        return false;
    }
}
