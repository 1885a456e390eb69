/*
 * Rebuilds the shop UI from the profile's active shop items, sorted by Order, and packs items that
 * share a row into instances of rowPrefab. The list is rebuilt from scratch on Start, on
 * subscription changes, and on stat updates that some shop item's visible or unlock requirements
 * depend on. Each item gets a click callback that decides between a max-fuel notice, an immediate
 * purchase, or a confirm dialog, and it buys with the stored traffic source.
 */
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

// Handles the display of ShopItems in a scrollable list, grouping items into rows of rowPrefab
public class ShopItemList : MonoBehaviour
{
	[SerializeField]
	private RectTransform content;

	[SerializeField]
	private RectTransform rowPrefab;

	private RectTransform currentRow;

	/// <summary>
	/// The fraction of currentRow's width already used by the items placed in it.
	/// </summary>
	private float currentRowOffset;

	private string trafficSource;

	private readonly List<ShopItem> activeItems = new List<ShopItem>();

	public void SetTrafficSource(string trafficSource)
	{
		this.trafficSource = trafficSource;
	}

	private void Start()
	{
		Refresh();
		var currentProfileBus = App.Instance.ProfileUtil.CurrentProfileBus;
		// Each listener is registered with this gameObject as its owner.
		currentProfileBus.AddListener<PlayerStats.StatUpdate>(HandleStatUpdate, gameObject);
		currentProfileBus.AddListener<PlayerSubscriptions.SubscriptionAddedEvent>(HandleSubscriptionAdded,
			gameObject);
		currentProfileBus.AddListener<PlayerSubscriptions.SubscriptionRemovedEvent>(HandleSubscriptionRemoved,
			gameObject);
	}

	private void HandleSubscriptionRemoved(PlayerSubscriptions.SubscriptionRemovedEvent obj)
	{
		// Unity's bool conversion is false once this component is destroyed, so an event that
		// arrives late does not touch torn-down UI.
		if (this)
		{
			Refresh();
		}
	}

	private void HandleSubscriptionAdded(PlayerSubscriptions.SubscriptionAddedEvent obj)
	{
		if (this)
		{
			Refresh();
		}
	}

	private void HandleStatUpdate(PlayerStats.StatUpdate stat)
	{
		// Refresh runs only if some shop item has a visible or unlock requirement on the same
		// scope and stat as the update.
		if (this && GameConfigHandler.Instance.Data.ShopItems.Any(
			    si => si.VisibleRequirement.Concat(si.UnlockedRequirement)
				    .Any(vr => vr.Scope == stat.TrackingScope && vr.Stat == stat.StatType)))
		{
			Refresh();
		}
	}

	public void Refresh()
	{
		content.gameObject.DestroyChildren();
		activeItems.Clear();
		App.Instance.Profile.Shop.RefreshShop();
		App.Instance.Profile.Shop.PlayerHasSeenOffer();
		IEnumerable<ShopItemTemplate> items = App.Instance.Profile.Shop.GetActiveShopItems();
		foreach (var shopItemConfig in items.OrderBy(si => si.Order))
		{
			var rowTransform = content;
			if (shopItemConfig.NumPerRow > 1)
			{
				float rowEntryOffset = 1f / shopItemConfig.NumPerRow;
				// The small tolerance absorbs float rounding. With NumPerRow 3, each entry is 1/3;
				// for the third item 2/3+1/3-1 is about 0, so it stays in the row, while the
				// fourth gives 1/3 and opens a new row.
				if (currentRow == null || currentRowOffset + rowEntryOffset - 1 > 0.00024414062f)
				{
					currentRow = App.Instance.RootUI.AddPrefabToLayer(rowPrefab, content);
					currentRowOffset = rowEntryOffset;
				}
				else
				{
					currentRowOffset = (currentRowOffset + rowEntryOffset);
				}

				rowTransform = currentRow;
			}
			else
			{
				// A full-width item ends the current row, so the next shared-row item starts a new
				// one.
				currentRow = null;
				currentRowOffset = 0;
			}

			var shopItemPrefab = Resources.Load<ShopItem>(shopItemConfig.Prefab);
			var shopItemInstance = App.Instance.RootUI.AddPrefabToLayer(shopItemPrefab, rowTransform);
			var itemTemplateClosure = shopItemConfig;
			// This callback runs when the item is clicked. The handled flag makes the steps below
			// run in order: the max-fuel check, then the purchase without confirmation, then the
			// confirm dialog.
			shopItemInstance.Setup(shopItemConfig, () =>
			{
				System.Action purchase = () =>
				{
					if (itemTemplateClosure.IsAppleMusicUpsell)
					{
						RenviDex.SAAppleMusic.RequestAppleMusicAuthOrUpsell();
					}
					else
					{
						var result =
							App.Instance.Profile.BuyShopItem(itemTemplateClosure, OpTypes.Real,
								trafficSource);
						Logger.Info("UI", "IAP BuyShopItem result=", result);
					}
				};
				var handled = false;
				if (!handled)
				{
					var chest = RewardUtil.GetChest(itemTemplateClosure);
					if (chest != null)
					{
						var reward =
							RewardUtil.GetRewards(chest).FirstOrDefault(
								s => s is CurrencyReward && (s as CurrencyReward).Currency.type ==
								     ResourceType.SoftCurrency2);
						if (reward != null)
						{
							// If the chest grants SoftCurrency2 and the player is already at its
							// cap, a message is shown and no purchase happens.
							if (App.Instance.Profile.Resources.Get(ResourceType.SoftCurrency2) >=
							    App.Instance.Profile.Resources.GetCap(ResourceType.SoftCurrency2))
							{
								ConfirmDialog.AppendSequence(new ConfirmDialog.Parameters
								(
									Lang.Tran("shop-maxfuel-message",
										"You're already at max fuel!"),
									Lang.Tran("shop-maxfuel-button", "Ok"),
									null,
									null
								));
								handled = true;
							}
						}
					}
				}

				if (!handled)
				{
					if (!itemTemplateClosure.ShowConfirmation)
					{
						purchase();
						handled = true;
					}
				}

				if (!handled)
				{
					var iapTemplate = App.Instance.Profile.Shop.GetIapChestTemplate(itemTemplateClosure);
					// The confirm dialog shows a resource cost if one is set, otherwise the store
					// price of the IAP sku, otherwise a generic Buy label.
					if (itemTemplateClosure.Cost != null && itemTemplateClosure.Cost.amount > 0)
					{
						var resourceCost = itemTemplateClosure.Cost;
						ConfirmDialog.DoConfirm(resourceCost, purchase,
							null, Lang.Tran(itemTemplateClosure.Name));
					}
					else if (iapTemplate != null)
					{
						string priceSting = PangolinIAP.GetPriceStr(iapTemplate.sku);
						ConfirmDialog.DoConfirm(priceSting, purchase,
							null, Lang.Tran(itemTemplateClosure.Name));
					}
					else
					{
						ConfirmDialog.DoConfirm(Lang.Tran("button-buy", "Buy"), purchase,
							null);
					}
				}
			}, App.Instance.Profile.Shop);
		}
	}
}
