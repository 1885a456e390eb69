using System.Collections;
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Reveals a chest's rewards one after another through its RewardEffects (each shown, confirmed
/// if asked, and flown to its counter), then closes.
/// </summary>
public class CurrencyRewardDialog : BaseDialog, IChestRewardDialog
{
    [SerializeField]
    private Text titleText;

    [SerializeField]
    private RewardEffects rewardEffects;

    public void Show(ChestTemplate chest, Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton)
    {
        if (titleText != null && chest != null && chest.ChestValueTranslation != null)
        {
            titleText.text = Lang.Tran(chest.ChestValueTranslation);
        }
        StartCoroutine(RevealRewards(rewards, playerLevelAtTimeOfReward, useConfirmButton));
    }

    private IEnumerator RevealRewards(Reward[] rewards, int playerLevelAtTimeOfReward, bool useConfirmButton)
    {
        if (rewardEffects != null && rewards != null)
        {
            foreach (Reward reward in rewards)
            {
                if (reward != null)
                {
                    yield return StartCoroutine(rewardEffects.AddReward(reward, playerLevelAtTimeOfReward, useConfirmButton));
                }
            }
            // The last trail may still be in flight: it lands now, so its counter gets the amount
            // before the dialog goes.
            rewardEffects.StopAllActiveEffects();
        }
        Close();
    }
}
