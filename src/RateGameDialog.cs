/*
 * Dialog that either sends the player to the store rating URL or opens a prefilled feedback mail,
 * and grants the configured rating reward on both paths. Activate must be called first, since it
 * picks the path and the bubble text. OnYes then credits the profile, blocks input and starts a
 * coroutine. That coroutine opens the URL, launches the reward trail, waits, forces any remaining
 * effects to finish and closes the dialog.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using com.torvinex.pangolin;
using com.torvinex.pangolin.config;
using TorviNex.UnityCommon;

public class RateGameDialog : BaseDialog
{
    public const float kRewardDelay = 0.5f;

    public Text BubbleText;
    public RewardEffects RewardEffects;

    /// <summary>
    /// Set by Activate and read by OnYes to choose between the rating coroutine and the feedback
    /// coroutine.
    /// </summary>
    bool IsGoodCandidateToRate;

    protected override bool CanCloseFromEscKey
    {
        get { return true; }
    }

    internal void Activate(bool isGoodCandidateToRate)
    {
        IsGoodCandidateToRate = isGoodCandidateToRate;

        if (IsGoodCandidateToRate)
        {
            BubbleText.text = Lang.Tran("rate-game-positive", "Great! You can tell others to join the party! I'll give you a few Gems for the effort!");
        }
        else
        {
            BubbleText.text = Lang.Tran("rate-game-negative", "Sad to hear that... Drop me a mail and we'll use your feedback to make it better!");
        }
    }

    public void OnYes()
    {
        // Stops further presses from granting the reward again while the coroutine runs up to
        // Close.
        CanvasGroup.interactable = false;

        Resource resource = GameConfigHandler.Instance.GlobalConfig.RewardForRating;
        // The profile is credited here, up front; the RewardEffects calls that follow only animate
        // the trail and fire the UI update.
        App.Instance.Profile.ApplyResource(resource.type, resource.amount, true);
        App.Instance.Profile.MarkDirty();

        if (IsGoodCandidateToRate)
        {
            StartCoroutine(RatingProcess(resource));
        }
        else
        {
            StartCoroutine(FeedbackProcess(resource));
        }
    }

    public void OnNo()
    {
        Close();
    }

    IEnumerator RatingProcess(Resource resource)
    {
        Application.OpenURL(GameConfigHandler.Instance.GlobalConfig.AndroidRatingURL);
        // The returned coroutine ends once the trail is launched, not when it lands; after another
        // kRewardDelay a trail still in flight lands at once, so the bar gets the reward before Close.
        yield return RewardEffects.AddResource(resource.type, resource.amount, kRewardDelay);
        yield return new WaitForSeconds(kRewardDelay);
        RewardEffects.StopAllActiveEffects();
        Close();
    }

    IEnumerator FeedbackProcess(Resource resource)
    {
        // Opens the prefilled feedback mail before the reward animation, in the same order
        // RatingProcess uses.
        GiveFeedback();
        yield return RewardEffects.AddResource(resource.type, resource.amount, kRewardDelay);
        yield return new WaitForSeconds(kRewardDelay);
        RewardEffects.StopAllActiveEffects();
        Close();
    }

    public void GiveFeedback()
    {
        PlayerProfile playerProfile = App.Instance.Profile;
        SendMail(
            string.Format(Lang.Tran("feedback-report-subject", "Feedback Report: {0}"), playerProfile.GetServerOrLocalClide()),
            string.Format(Lang.Tran("feedback-report-body", "Hi! \n\nI have some feedback regarding Fastlane:\n\n<enter feedback here>\n\nSincerely, \n{0}. \n\nPlease do not write below this line \n________________________________________________________________________ \nClide: {1}\nDevice: {2}\nVersion: {3}\nLanguage: {4}\nLeague: {5}\n"), playerProfile.Name, playerProfile.GetServerOrLocalClide(), SystemInfo.deviceModel, BuildConfig.Version, DeviceSettings.Language, playerProfile.LeagueTier));
    }

    public static void SendMail(string subject, string body)
    {
        // Builds a mailto URL of the form mailto:address?subject=...&body=... addressed to the
        // configured support address.
        string url = "mailto:" + To() + "?" + URLPart("subject=", subject) + URLPart("&body=", body);
        Debug.Log(url);
        Application.OpenURL(url);
    }

    static string To()
    {
        return GameConfigHandler.Instance.Data.SystemConfig.CCSEmailAddress;
    }

    static string URLPart(string prefix, string body)
    {
        if (string.IsNullOrEmpty(body))
        {
            return string.Empty;
        }
        // EscapeURL encodes spaces as +, which mailto URIs do not read as a space, so each + is
        // turned into %20; for example "a b" becomes a%20b.
        return prefix + WWW.EscapeURL(body).Replace("+", "%20");
    }
}
