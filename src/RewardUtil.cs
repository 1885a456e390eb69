/*
 * Extension methods that turn configured reward and resource amounts into level-scaled amounts,
 * and that read chest contents. Scaling multiplies the amount by the level template's factor for
 * soft, premium, XP or event currency and rounds to an integer; other types pass through
 * unchanged. The current-level variants fall back to the raw amount when there is no app or
 * profile. A chest's contents are its own rewards plus config items that reference the chest's id.
 */
using com.torvinex.pangolin.config;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public static class RewardUtil
{
    public static int GetModifiedRewardAmountAtCurrentLevel(this CurrencyReward reward)
    {
        // The raw amount is returned when App.Instance or its profile is missing.
        var amount = reward.Currency.amount;

        if(App.Instance != null && App.Instance.Profile != null)
        {
            // Uses the profile's level template directly instead of looking one up by level
            // number.
            amount = GetModifiedRewardAmount(reward, App.Instance.Profile.Resources.LevelConfig);
        }

        return amount;
    }

    public static int GetModifiedRewardAmount(this CurrencyReward reward, int playerLevel)
    {
        PlayerLevelTemplate template = GameConfigHandler.Instance.GetPlayerLevel(playerLevel);
        return GetModifiedRewardAmount(reward, template);
    }

    public static int GetModifiedRewardAmount(this CurrencyReward reward, PlayerLevelTemplate levelTemplate)
    {
        int amount = reward.Currency.amount;

        // Rewards not flagged as level-scaling keep their configured amount. For example, 100 at a
        // scale of 1.25 gives 125, and 10 at 0.33 gives 3.3, which rounds to 3.
        if(reward.ScalesWithPlayerLevel)
        {
            switch(reward.Currency.type)
            {
                case ResourceType.SoftCurrency1:
                    amount = Mathf.RoundToInt(amount * levelTemplate.RewardScaleSoftCurrency1);
                    break;
                case ResourceType.PremiumCurrency:
                    amount = Mathf.RoundToInt(amount * levelTemplate.RewardScalePremium);
                    break;
                case ResourceType.Xp:
                    amount = Mathf.RoundToInt(amount * levelTemplate.RewardScaleXp);
                    break;
                case ResourceType.EventCurrency1:
                    amount = Mathf.RoundToInt(amount * levelTemplate.RewardScaleEventCurrency1);
                    break;
            }
        }

        return amount;
    }

    public static int GetModifiedCurrencyAmountAtCurrentLevel(this Resource resource)
    {
        // A null resource counts as 0.
        if(resource == null)
        {
            return 0;
        }

         int amount = resource.amount;

        if(App.Instance != null && App.Instance.Profile != null)
        {
            amount = GetModifiedCurrencyAmount(resource, App.Instance.Profile.Resources.Level);
        }

        return amount;
    }

    public static int GetModifiedCurrencyAmount(this Resource resource, int playerLevel)
    {
        if(resource == null)
        {
            return 0;
        }

        int amount = resource.amount;

        PlayerLevelTemplate template = GameConfigHandler.Instance.GetPlayerLevel(playerLevel);

        // Unlike the reward variant, every resource of these four types is scaled, because there
        // is no flag to opt out.
        switch(resource.type)
        {
            case ResourceType.SoftCurrency1:
                amount = Mathf.RoundToInt(amount * template.RewardScaleSoftCurrency1);
                break;
            case ResourceType.PremiumCurrency:
                amount = Mathf.RoundToInt(amount * template.RewardScalePremium);
                break;
            case ResourceType.Xp:
                amount = Mathf.RoundToInt(amount * template.RewardScaleXp);
                break;
            case ResourceType.EventCurrency1:
                amount = Mathf.RoundToInt(amount * template.RewardScaleEventCurrency1);
                break;
        }

        return amount;
    }

    public static int GetTotalBoxItems(this ChestTemplate chest)
    {
        // Adds up quantity over both the chest's own rewards and the matching config items.
        return GetRewards(chest).Sum(r => r.quantity);
    }

    public static ChestTemplate GetChest(this ShopItemTemplate shopItem)
    {
        // The IAP chest is looked up first but used only when the shop item has no chest of its
        // own; the result is null when neither exists.
        InAppPurchaseChestTemplate iapChest = App.Instance.Profile.Shop.GetIapChestTemplate(shopItem);

        if(shopItem.Chest != null)
        {
            return shopItem.Chest;
        }
        else if(iapChest != null)
        {
            return iapChest.chest;
        }

        return null;
    }

    public static int GetChestCurrencyAmount(this ShopItemTemplate shopItem)
    {
        int result = 0;
        int count = 0;

        ChestTemplate chest = GetChest(shopItem);

        if(chest == null)
        {
            return result;
        }

        foreach(var reward in chest.GetRewards())
        {
            CurrencyReward currencyReward = reward as CurrencyReward;
            // MaxSoftCurrency2 rewards are neither added nor counted.
            if(currencyReward != null && currencyReward.Currency.type != ResourceType.MaxSoftCurrency2)
            {
                result += currencyReward.GetModifiedRewardAmountAtCurrentLevel();
                count++;
            }
        }

        // A value comes back only for exactly one currency reward: rewards of 50 and 20 give 0,
        // not 70, and a chest with no currency reward also gives 0.
        return (count == 1) ? result : 0;
    }

    public static IEnumerable<Reward> GetRewards(this ChestTemplate chest)
    {
        // The result is lazy, so config items are filtered again each time it is enumerated.
        return chest.Rewards.Concat(chest.GetDb<GameConfig>().ChestTemplateItems.Where(item => item.chest_id == chest.id));
    }
}
