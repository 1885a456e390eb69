/*
 * Drives one shop entry. Setup must run first, because Update and the gacha handlers read the
 * template and shop it stores. Setup fills the labels, shows either the priced or the free buy
 * button, and branches on the item's chest. A normal chest shows a quantity or per-currency
 * symbols and a value splash. A gacha box shows consumed progress and subscribes once to count
 * updates, so the display refreshes as items are drawn. With no chest, the quantity label is
 * hidden. Each frame, Update rewrites the time-limit label, and OnDestroy removes the
 * subscription.
 */
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

internal class ShopItem : MonoBehaviour
{
    [SerializeField] private Image itemImage;
    [SerializeField] private Text nameLabel;
    [SerializeField] private Text descriptionLabel;
    [SerializeField] private Text itemQuantityLabel;
    [SerializeField] private Image itemProgressImage;
    [SerializeField] private ButtonSymbol buyButtonWithCost;
    [SerializeField] private ButtonSymbol buyButtonNoCost;
    [SerializeField] private ResourceSymbol costResource;
    [SerializeField] private GameObject lockedOverlay;
    [SerializeField] private ResourceSymbol[] ResourceSymbols;
    [SerializeField] private Text durationLabel;
    [SerializeField] private GameObject valueSplash;
    [SerializeField] private Image valueSplashImg;
    [SerializeField] private Text valueLabel;

    private bool boxListenerAdded;
    private PlayerShop playerShop;
    private ShopItemTemplate shopItemTemplate;
    private ChestTemplate boxGachaChestTemplate;

    internal void Setup(ShopItemTemplate itemTemplate, UnityAction action, PlayerShop playerShop)
    {
        this.playerShop = playerShop;

        this.shopItemTemplate = itemTemplate;

        if (itemImage)
        {
            ResourceCache.LoadSpriteIntoImage(itemTemplate.Image, this.itemImage);
        }

        if (nameLabel)
        {
            this.nameLabel.text = Lang.Tran(itemTemplate.Name);
        }

        if (descriptionLabel)
        {
            this.descriptionLabel.text = Lang.Tran(itemTemplate.Description);
        }
        
        // An item counts as priced only with a Cost above zero. That choice decides which of the
        // two buy buttons is active.
        bool cost = itemTemplate.Cost != null && itemTemplate.Cost.amount > 0;

        if (costResource && cost)
        {
            costResource.Set(itemTemplate.Cost.type, itemTemplate.Cost.amount, false);
        }

        GameObjectUtils.SetActiveIfExists(buyButtonNoCost, cost == false);
        GameObjectUtils.SetActiveIfExists(buyButtonWithCost, cost);

        bool displayDuration = itemTemplate.Duration > 0;
        if (durationLabel != null)
        {
            durationLabel.gameObject.SetActive(displayDuration);
        }

        ChestTemplate chestTemplate = RewardUtil.GetChest(itemTemplate);
        if (chestTemplate != null && chestTemplate.chestType != ChestType.Gacha_Box)
        {
            int amount = RewardUtil.GetChestCurrencyAmount(itemTemplate);

            if (itemQuantityLabel != null)
            {
                // With no quantity label, the currency rewards fill ResourceSymbols instead. An
                // amount of 0 leaves the label empty. For example, 1500 uses the fallback
                // "x[Quantity]", which becomes "x1,500".
                itemQuantityLabel.text = amount > 0 ? Lang.Tran("quantity-times-number", "Quantity", StringUtils.AddCommasToNumber(amount), "x[Quantity]") : string.Empty;
            }
            else if (RewardUtil.GetRewards(chestTemplate).Any())
            {
                IEnumerable<Reward> currencyRewards = RewardUtil.GetRewards(chestTemplate).Where(s => s is CurrencyReward);

                // Slot i shows the i-th currency reward, and non-currency rewards are skipped.
                // With two currency rewards and three slots, the third slot is hidden.
                for (int i = 0; i < ResourceSymbols.Length; i++)
                {
                    CurrencyReward reward = currencyRewards.ElementAtOrDefault(i) as CurrencyReward;
                    if (reward != null)
                    {
                        ResourceSymbols[i].Set(reward.Currency.type, RewardUtil.GetModifiedRewardAmountAtCurrentLevel(reward), false);
                    }


                    GameObjectUtils.SetActiveIfExists(ResourceSymbols[i], reward != null);
                }
            }

            // The value splash is touched only when all three of its references are assigned. It
            // shows when ChestValueAmount is above zero, so 20 gives the fallback "+20%!".
            if (valueLabel != null && valueSplash != null && valueSplashImg != null)
            {
                if (chestTemplate.ChestValueAmount > 0 && chestTemplate.ChestValueTranslation != null)
                {
                    ResourceCache.LoadSpriteIntoImage(chestTemplate.ChestValueSprite, valueSplashImg);

                    valueSplash.SetActive(true);
                    valueLabel.text = Lang.Tran(chestTemplate.ChestValueTranslation.id, "value", chestTemplate.ChestValueAmount.ToString(), "+[value]%!");
                }
                else
                {
                    valueSplash.SetActive(false);
                }
            }
        }
        else if (chestTemplate != null)
        {
            UpdateBoxGachaStatus(chestTemplate);

            GachaSpinner spinner = GetComponent<GachaSpinner>();
            if (spinner != null)
            {
                spinner.SetChest(chestTemplate);
            }

            // The flag keeps repeated Setup calls from subscribing more than once. OnDestroy
            // unsubscribes only when it is set.
            if (!this.boxListenerAdded)
            {
                this.boxListenerAdded = true;
                App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.BoxedGachaCountUpdatedEvent>(new Action<PlayerProfileUtil.BoxedGachaCountUpdatedEvent>(this.CheckChestStatus), null);
            }
        }
        else
        {
            GameObjectUtils.SetActiveIfExists(itemQuantityLabel, false);
        }

        // The same action goes on both buttons. Only the one matching the cost state is active.
        if (this.buyButtonWithCost != null)
        {
            this.buyButtonWithCost.OnClick.AddListener(action);
        }

        if (this.buyButtonNoCost != null)
        {
            this.buyButtonNoCost.OnClick.AddListener(action);

            var txtSymbol = buyButtonNoCost.GetComponent<UITextSymbol>();
            // Free-button caption, in order: the store price for the item's IAP chest sku, then
            // "OK" for the music upsell, then "Buy".
            if (!cost)
            {
                var iapChestTemplate = this.playerShop.GetIapChestTemplate(itemTemplate);
                if (iapChestTemplate != null)
                {
                    txtSymbol.Text = PangolinIAP.GetPriceStr(iapChestTemplate.sku);
                }
                else if (itemTemplate.IsAppleMusicUpsell)
                {
                    txtSymbol.Text = Lang.Tran("CallToAction_OK", "OK");
                }
                else
                {
                    txtSymbol.Text = Lang.Tran("button-buy", "Buy");
                }
            }
        }

        // The overlay appears unless all unlock requirements pass, because they are combined with
        // And.
        GameObjectUtils.SetActiveIfExists(lockedOverlay, !App.Instance.Profile.Stats.CheckConditions(itemTemplate.UnlockedRequirement, PlayerStats.TestTypes.And));
    }

    private void Update()
    {
        if (this.shopItemTemplate.Duration > 0 && this.durationLabel != null)
        {
            DateTime expiryTime = this.playerShop.GetExpiryTime(this.shopItemTemplate);
            // A future expiry shows the remaining time span. Once the expiry is reached or passed,
            // the label switches to the about-to-expire text.
            if (expiryTime > DateTime.UtcNow)
            {
                TimeSpan remainingTime = expiryTime - DateTime.UtcNow;
                this.durationLabel.text = Lang.Tran("shop-item-timelimit", "date", DateUtils.CreateFriendlyTimeSpanString(remainingTime, string.Empty, false), "[date]\nremaining");
            }
            else
            {
                this.durationLabel.text = Lang.Tran("shop-item-timelimit-abouttogo", "About to expire!");
            }
        }
    }

    private void OnDestroy()
    {
        if (this.boxListenerAdded)
        {
            App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerProfileUtil.BoxedGachaCountUpdatedEvent>(new Action<PlayerProfileUtil.BoxedGachaCountUpdatedEvent>(this.CheckChestStatus));
        }
    }

    private void CheckChestStatus(PlayerProfileUtil.BoxedGachaCountUpdatedEvent e)
    {
        ChestTemplate chest = e.ChestTemplate;
        // Reacts only to the chest that UpdateBoxGachaStatus last recorded, so updates for other
        // chests are ignored.
        if (chest != null && chest == this.boxGachaChestTemplate)
        {
            UpdateBoxGachaStatus(chest);
        }
    }

    private void UpdateBoxGachaStatus(ChestTemplate chestTemplate)
    {
        // Both totals are measured from MinBoxGacha. With 30 box items, Min 5 and Max 20, total is
        // min(25, 15) = 15. If 12 items are consumed, the shown value is 7 and the fill is 7/15,
        // about 0.47.
        int totalForChest = Mathf.Min(RewardUtil.GetTotalBoxItems(chestTemplate) - this.shopItemTemplate.MinBoxGacha, this.shopItemTemplate.MaxBoxGacha - this.shopItemTemplate.MinBoxGacha);
        int consumed = App.Instance.Profile.GetNumberOfChestItemsConsumed(chestTemplate.id) - this.shopItemTemplate.MinBoxGacha;

        if (itemQuantityLabel)
        {
            this.boxGachaChestTemplate = chestTemplate;
            var locals = new System.Collections.Generic.Dictionary<string, string>()
            {
                { "NumRemaining", StringUtils.AddCommasToNumber(consumed) },
                { "TotalAtStart", StringUtils.AddCommasToNumber(totalForChest) }
            };

            itemQuantityLabel.text = Lang.Tran("boxgacha-number-of-number", locals, "[NumRemaining]/[TotalAtStart]");
        }

        if (itemProgressImage != null)
        {
            this.itemProgressImage.fillAmount = (float)consumed / (float)totalForChest;
        }

        // Once consumed reaches the total, both buy buttons are hidden. Nothing in this method
        // shows them again.
        bool isBoxGachaFinished = chestTemplate != null && chestTemplate.chestType == ChestType.Gacha_Box && consumed >= totalForChest;
        if (isBoxGachaFinished)
        {
            GameObjectUtils.SetActiveIfExists(this.buyButtonNoCost, false);
            GameObjectUtils.SetActiveIfExists(this.buyButtonWithCost, false);
        }

    }


}
