/*
 * Cycles a shop card's icon through the distinct currency types a gacha chest can reward. SetChest
 * rebuilds the icon list and shows the first one. Update steps to the next icon once Time.time
 * passes nextSwitch, and ShowCurrent both sets the sprite and schedules the next switch.
 */
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Cycles the icons of the currencies a gacha chest can give, one every Interval seconds, on a
/// shop card.
/// </summary>
public class GachaSpinner : MonoBehaviour
{
    public float Interval = 1f;

    [SerializeField]
    private Image rewardIcon;

    private readonly List<Sprite> icons = new List<Sprite>();
    private float nextSwitch;
    private int index;

    public void SetChest(ChestTemplate chest)
    {
        icons.Clear();
        index = 0;
        if (chest != null)
        {
            foreach (ResourceType type in RewardUtil.GetRewards(chest).OfType<CurrencyReward>()
                .Where(r => r.Currency != null).Select(r => r.Currency.type).Distinct())
            {
                icons.Add(GameConfigHandler.Instance.GetResourceSprite(type));
            }
        }
        ShowCurrent();
    }

    private void Update()
    {
        // With fewer than two icons there is nothing to cycle.
        if (icons.Count < 2 || Time.time < nextSwitch)
        {
            return;
        }
        // Wraps around: with 3 icons the index goes 0, 1, 2, 0.
        index = (index + 1) % icons.Count;
        ShowCurrent();
    }

    private void ShowCurrent()
    {
        nextSwitch = Time.time + Interval;
        if (rewardIcon != null && icons.Count > 0)
        {
            rewardIcon.sprite = icons[index];
        }
    }
}
