/*
 * Each ad kind moves through two sets: an ad the SDK reports available waits in availableAds until
 * PlayAd moves its kind into playingAds and starts it. A finish callback counts only for a playing
 * kind; it clears that kind, requests a replacement and reports the result. Only the availability
 * callback fills availableAds, so PlayAd finds nothing before Init.
 */
using System.Collections.Generic;
using FyberPlugin;

/// <summary>
/// IAds over the Fyber ad network: Init starts the SDK and requests one ad of each kind; a played
/// ad's finish is reported through OnAdResult, and the next ad of that kind is requested.
/// </summary>
public class AdImplementation_Fyber : IAds
{
    public const string LogCh = "Ads";

    private const string AppId = "pangolin-android";

    private readonly Command<AdsType, AdsResult> onAdResult = new Command<AdsType, AdsResult>();

    /// <summary>
    /// Holds one ad per kind; a later availability callback for the same kind replaces the stored
    /// ad.
    /// </summary>
    private readonly Dictionary<AdsType, Ad> availableAds = new Dictionary<AdsType, Ad>();

    private readonly HashSet<AdsType> playingAds = new HashSet<AdsType>();

    public Command<AdsType, AdsResult> OnAdResult
    {
        get { return onAdResult; }
    }

    public void Init(IPangolinCoroutineRunner coroutineRunner)
    {
        FyberCallback.AdAvailable += OnAdAvailable;
        FyberCallback.AdFinished += OnAdFinished;
        Fyber.With(AppId).Start();
        Request(AdsType.RewardedVideo);
        Request(AdsType.Interstitial);
        Logger.LogCh(LogCh, "Fyber ads initialised");
    }

    public bool HasAdAvailable(AdsType type)
    {
        return availableAds.ContainsKey(type);
    }

    public void PlayAd(AdsType type)
    {
        Ad ad;
        if (!availableAds.TryGetValue(type, out ad))
        {
            // OnAdResult fires for every PlayAd, so the caller is never left waiting.
            onAdResult.Fire(type, AdsResult.Failed);
            return;
        }
        // Removing the ad before Start keeps HasAdAvailable false for this kind until the SDK
        // reports a new one.
        availableAds.Remove(type);
        playingAds.Add(type);
        ad.Start();
    }

    public bool IsPlayingAd(AdsType type)
    {
        return playingAds.Contains(type);
    }

    /// <summary>
    /// Any format other than INTERSTITIAL maps to RewardedVideo.
    /// </summary>
    private static AdsType ToAdsType(AdFormat format)
    {
        return format == AdFormat.INTERSTITIAL ? AdsType.Interstitial : AdsType.RewardedVideo;
    }

    private static void Request(AdsType type)
    {
        if (type == AdsType.Interstitial)
        {
            InterstitialRequester.Create().Request();
        }
        else
        {
            RewardedVideoRequester.Create().Request();
        }
    }

    private void OnAdAvailable(Ad ad)
    {
        availableAds[ToAdsType(ad.AdFormat)] = ad;
    }

    private void OnAdFinished(AdResult result)
    {
        AdsType type = ToAdsType(result.AdFormat);
        // A finish for a kind not started through PlayAd is ignored: no result is fired and no new
        // ad is requested.
        if (!playingAds.Remove(type))
        {
            return;
        }
        Logger.LogCh(LogCh, "Fyber ad finished: " + type + " " + result.Status + " " + result.Message);
        Request(type);
        // Success needs both status OK and the message CLOSE_FINISHED; anything else reports
        // Failed.
        onAdResult.Fire(type, result.Status == AdStatus.OK && result.Message == "CLOSE_FINISHED" ? AdsResult.Success : AdsResult.Failed);
    }
}
