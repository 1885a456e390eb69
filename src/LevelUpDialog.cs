using System.Collections;
using System.Collections.Generic;
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The level-up alert. Level-ups wait in LevelEventQueue; an open alert takes all of them at its
/// start and shows the level reached, so later queued steps find the queue empty. The rewards of
/// every level reached (already in the balances) show as copies of its RewardProxy; OK flies them
/// to their counters through its RewardEffects and closes.
/// </summary>
public class LevelUpDialog : BaseDialog
{
    public struct LevelEvent
    {
        public int FromLevel;
        public int ToLevel;
    }

    public static readonly Queue<LevelEvent> LevelEventQueue = new Queue<LevelEvent>();

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private ButtonSymbol okButton;

    [SerializeField]
    private RewardProxy rewardProxy;

    [SerializeField]
    private RewardEffects rewardEffects;

    private readonly List<Resource> rewards = new List<Resource>();

    protected override void Start()
    {
        base.Start();

        int toLevel = 0;
        while (LevelEventQueue.Count > 0)
        {
            LevelEvent levelEvent = LevelEventQueue.Dequeue();
            for (int level = levelEvent.FromLevel + 1; level <= levelEvent.ToLevel; level++)
            {
                PlayerLevelTemplate levelTemplate = GameConfigHandler.Instance.GetPlayerLevel(level);
                if (levelTemplate != null && levelTemplate.Rewards != null)
                {
                    rewards.AddRange(levelTemplate.Rewards);
                }
            }
            toLevel = Mathf.Max(toLevel, levelEvent.ToLevel);
        }
        if (levelText != null)
        {
            levelText.text = toLevel.ToString();
        }
        if (rewardProxy != null)
        {
            foreach (Resource reward in rewards)
            {
                RewardProxy shown = Instantiate(rewardProxy, rewardProxy.transform.parent);
                shown.Set(reward);
                shown.gameObject.SetActive(true);
            }
        }
        if (okButton != null)
        {
            okButton.SetOnClick(OnOk);
        }
    }

    private void OnOk()
    {
        StartCoroutine(FlyRewardsAndClose());
    }

    /// <summary>
    /// Launches every trail, then lands them at once, so each counter gets its amount before the
    /// alert goes.
    /// </summary>
    private IEnumerator FlyRewardsAndClose()
    {
        if (rewardEffects != null)
        {
            foreach (Resource reward in rewards)
            {
                yield return rewardEffects.AddResource(reward.type, reward.amount, 0.0f);
            }
            rewardEffects.StopAllActiveEffects();
        }
        Close();
    }
}
