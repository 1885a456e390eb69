/*
 * Shows one event's state on screen: event artwork and texts, the active mission's title, progress
 * and rewards, and a countdown. The owning widget calls Set with the event template first and then
 * Set with the mission entry and its template, so per-mission overrides replace the event's own
 * images. SetTime is called separately each frame. The external URL stored by the mission Set is
 * the one the link button opens later.
 */
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using pangolin.Utility;

using com.torvinex.pangolin.config;
using ConfigMission = com.torvinex.pangolin.config.MissionTemplate;
using ConfigEvent = com.torvinex.pangolin.config.EventTemplate;
using ConfigLevel = com.torvinex.pangolin.config.LevelTemplate;
using com.torvinex.pangolin.model;

public class EventStateElement : MonoBehaviour
{
    /// <summary>
    /// Localisation key and fallback for the countdown label; the translated string must contain a
    /// {0} placeholder for the time text.
    /// </summary>
    [SerializeField] private string RemainingTimeLang = string.Empty;
    [SerializeField] private string RemainingTimeLangFallback = string.Empty;

    [SerializeField] private Text Title;
    [SerializeField] private Text Desc;
    [SerializeField] private Text JobTitle;
    [SerializeField] private Text JobDesc;
    [SerializeField] private Text JobProgress;
    [SerializeField] private Image JobFiller;
    [SerializeField] private Text TimeRemaining;
    [SerializeField] private Image EventImage;

    [SerializeField] private Image CharacterImage;
    [SerializeField] private Image CharacterBgImage;
    [SerializeField] private Image VehicleImage;
    [SerializeField] private Image EventStampImage;

    [SerializeField] private GameObject MissionActiveRoot;
    [SerializeField] private GameObject MissionInactiveRoot;

    [SerializeField] private Text AllMissionsComplete;
    [SerializeField] private Text EventCompleted;

    [SerializeField] private Image ClaimButtonImage;
    [SerializeField] private ResourceSymbol[] ResourceRewards;
    [SerializeField] private UnityEngine.UI.Button ExternalUrlButton;

    /// <summary>
    /// Tint applied to the completed-amount part of the progress label.
    /// </summary>
    [SerializeField] private Color TrackerColor = Color.green;

    /// <summary>
    /// Filled from the mission overrides on each mission Set and read when the link button is
    /// clicked.
    /// </summary>
    private string externalUrl;

    /// <summary>
    /// A null template is ignored, so whatever the element showed before stays on screen.
    /// </summary>
    public void Set(ConfigEvent eventTemplate)
    {
        if (eventTemplate != null)
        {
            SetElement(Title, Lang.Tran(eventTemplate.Name));
            SetElement(Desc, Lang.Tran(eventTemplate.Desc));
            SetElement(EventImage, eventTemplate.Image);
            SetElement(CharacterImage, eventTemplate.CharacterSprite);
            SetElement(CharacterBgImage, eventTemplate.CharacterBgSprite);
            SetElement(VehicleImage, eventTemplate.VehicleSprite);
            SetElement(EventStampImage, eventTemplate.MissionStampSprite);

            SetElement(AllMissionsComplete, Lang.Tran(eventTemplate.AllMissionsCompleted));
            SetElement(EventCompleted, Lang.Tran(eventTemplate.EventEnded));
        }
    }

    public void Set(MissionEntryTO entry, ConfigMission template)
    {
        // A missing entry or template switches to the inactive layout and shows the link button
        // without changing any texts or images.
        if (entry == null || template == null)
        {
            GameObjectUtils.SetActiveIfExists(MissionActiveRoot, false);
            GameObjectUtils.SetActiveIfExists(MissionInactiveRoot, true);
            GameObjectUtils.SetActiveIfExists(ExternalUrlButton, true);
        }
        else
        {
            GameObjectUtils.SetActiveIfExists(MissionActiveRoot, true);
            GameObjectUtils.SetActiveIfExists(MissionInactiveRoot, false);
            GameObjectUtils.SetActiveIfExists(ClaimButtonImage, entry.Complete);
            // The link button shows only when the overrides carry a non-empty URL.
            GameObjectUtils.SetActiveIfExists(ExternalUrlButton, template.EventOverrides != null && !string.IsNullOrEmpty(template.EventOverrides.ExternalLinkUrl));

            SetElement(JobTitle, Lang.Tran(template.Name));
            // The description's {0} placeholder receives the mission's target amount as text.
            SetElement(JobDesc, string.Format(Lang.Tran(template.Desc), template.GetAmountAsText()));
            // Unity rich text: only the done amount and the slash take TrackerColor. For example,
            // Start 10, Current 25 and a target of 30 read "15/30", with "15/" tinted.
            SetElement(JobProgress, string.Format("<color=#{0}>{1}/</color>{2}", UnityStringUtils.GetHexFromColor(TrackerColor), template.GetAmountAsText(entry.Current - entry.Start), template.GetAmountAsText()));
            // Progress counts from Start rather than from zero. With the same numbers, 15 / 30
            // fills half the bar, and overshooting such as 40 / 30 is clamped to 1.
            SetElementFill(JobFiller, Mathf.Clamp01((float)(entry.Current - entry.Start) / template.Amount));

            // Extra reward slots are hidden; for example, 3 slots and 2 rewards leave the third
            // slot off. Rewards beyond the slot count are not shown.
            for (int i = 0; i < ResourceRewards.Length; i++)
            {
                var showElement = template.Rewards.Length > i;
                ResourceRewards[i].gameObject.SetActive(showElement);

                if (showElement)
                {
                    // When rewards scale with level, the amount is recomputed for the player's
                    // current level instead of using the fixed configured amount.
                    int amount = template.RewardsScaleWithLevel ? template.Rewards[i].GetModifiedCurrencyAmountAtCurrentLevel() : template.Rewards[i].amount;
                    ResourceRewards[i].Set(template.Rewards[i].type, amount);
                }
            }

            // Cleared first, so a mission without overrides leaves the click handler with nothing
            // to open.
            externalUrl = string.Empty;
            if (template.EventOverrides != null)
            {
                // override the background image for the event if it has one.
                if (template.EventOverrides.BackgroundImage != null)
                {
                    SetElement(EventImage, template.EventOverrides.BackgroundImage);
                }

                // override the character sprite for the event if it has one.
                if (template.EventOverrides.CharacterSprite != null)
                {
                    SetElement(CharacterImage, template.EventOverrides.CharacterSprite);
                }
                // override the character sprite background for the event if it has one.
                if (template.EventOverrides.CharacterBgSprite != null)
                {
                    SetElement(CharacterBgImage, template.EventOverrides.CharacterBgSprite);
                }

                // override the vehicle sprite for the event if it has one.
                if (template.EventOverrides.VehicleSprite != null)
                {
                    SetElement(VehicleImage, template.EventOverrides.VehicleSprite);
                }

                // override the mission stamp sprite for the event if it has one
                if (template.EventOverrides.MissionStampSprite != null)
                {
                    SetElement(EventStampImage, template.EventOverrides.MissionStampSprite);
                }

                externalUrl = template.EventOverrides.ExternalLinkUrl;
            }
        }
    }

    public void OnExternalUrlButtonClick()
    {
        if (!string.IsNullOrEmpty(externalUrl))
        {
            Application.OpenURL(externalUrl);
        }
    }

    /// <summary>
    /// A null span hides the label; the text is rewritten only when a value is present.
    /// </summary>
    public void SetTime(TimeSpan? timeSpan)
    {
        if (TimeRemaining != null)
        {
            TimeRemaining.enabled = timeSpan.HasValue;
        }
        if (timeSpan.HasValue)
        {
            SetElement(TimeRemaining, string.Format(Lang.Tran(RemainingTimeLang, RemainingTimeLangFallback), DateUtils.CreateFriendlyTimeSpanString(timeSpan.Value)));
        }
    }

    private void SetElement(Text label, string text)
    {
        if (label != null)
        {
            label.text = text;
        }
    }

    private void SetElementFill(Image filler, float progress)
    {
        if (filler != null)
        {
            filler.fillAmount = progress;
        }
    }

    /// <summary>
    /// An empty sprite name leaves the image's current sprite in place, which lets the override
    /// steps above skip absent sprites.
    /// </summary>
    private void SetElement(Image image, string sprite)
    {
        if (image != null && !string.IsNullOrEmpty(sprite))
        {
            ResourceCache.LoadSpriteIntoImage(sprite, image);
        }
    }
}
