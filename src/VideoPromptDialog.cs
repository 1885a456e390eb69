using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Offers a rewarded video for a video event, naming the event's reward chest. Watch starts the
/// video through the profile's PlayerAds (which awards the chest when it completes) and closes;
/// Cancel just closes.
/// </summary>
public class VideoPromptDialog : BaseDialog
{
    [SerializeField]
    private Text messageText;

    [SerializeField]
    private ButtonSymbol watchButton;

    [SerializeField]
    private ButtonSymbol cancelButton;

    private VideoEventTemplate template;

    public void Show(VideoEntryTO entry, VideoEventTemplate videoEvent)
    {
        template = videoEvent;
        if (messageText != null && template != null && template.Reward != null && template.Reward.ChestValueTranslation != null)
        {
            messageText.text = Lang.Tran(template.Reward.ChestValueTranslation);
        }
        if (watchButton != null)
        {
            watchButton.SetOnClick(OnWatch);
        }
        if (cancelButton != null)
        {
            cancelButton.SetOnClick(Close);
        }
    }

    private void OnWatch()
    {
        if (IsClosed || IsTransitioning)
        {
            return;
        }
        if (template != null)
        {
            PangolinAnalytics.TrackAdStart(AdsType.RewardedVideo, template.EventDuration > 0 ? template.EventDuration : 0,
                template.Reward != null ? template.Reward.id : null);
        }
        if (!App.Instance.Profile.Videos.WatchVideo())
        {
            Logger.InfoCh("VideoAds", "No rewarded video available");
        }
        Close();
    }
}
