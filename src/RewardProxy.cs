/*
 * Shows one reward of several kinds, either by switching the matching child display already in the
 * hierarchy or by cloning that display as a new child. Set(Reward) picks an overload by the
 * reward's runtime type. Each Set overload first hides every reward slot and then lets one static
 * SetOn helper turn its slot back on and fill it. CloneInner uses the same SetOn helpers on a
 * fresh copy of the slot and leaves the template slots alone. A reward that matches none of the
 * checked types changes nothing and makes CloneInner return null.
 */
using com.torvinex.pangolin.config;
using UI.Subscription;
using UnityEngine;

public class RewardProxy : MonoBehaviour
{
    [SerializeField] private ResourceSymbol RewardResourceSymbol;
    [SerializeField] private ResourceBoostSymbol RewardBoostItem;
    [SerializeField] private DroneItem RewardDrone;
    [SerializeField] private SprayCanItem sprayCanItem;
    [SerializeField] private SubscriptionInfo subscriptionInfo;

    /// <summary>
    /// Dispatches on the runtime type, checking in this order. Buff, drone and skin rewards pass
    /// their inner template onward, while currency and subscription rewards are passed whole.
    /// </summary>
    public void Set(Reward item)
    {
        if (item is PlayerBuffReward)
        {
            PlayerBuffReward playerBuffReward = item as PlayerBuffReward;
            Set(playerBuffReward.PlayerBuff);
        }
        else if (item is CurrencyReward)
        {
            Set((CurrencyReward)item);
        }
        else if (item is DroneReward)
        {
            DroneReward droneReward = item as DroneReward;
            Set(droneReward.Drone);
        } else if (item is SkinReward) {
            SkinReward skinReward = item as SkinReward;
            Set(skinReward.Skin);
        } else if (item is SubscriptionReward) {
            Set((SubscriptionReward) item);
        }
    }

    /// <summary>
    /// Each branch instantiates the matching serialized slot, fills it through the same SetOn used
    /// by Set, and parents it under this transform. The copy starts in the template's current
    /// active state. If the template was hidden by an earlier Set and SetOn skips it, for example a
    /// currency reward of amount 0, the clone stays hidden.
    /// </summary>
    public GameObject CloneInner(Reward item)
    {
        GameObject go = null;
        if (item is PlayerBuffReward)
        {
            PlayerBuffReward playerBuffReward = item as PlayerBuffReward;

            ResourceBoostSymbol resourceBoostSymbol = CloneReward(RewardBoostItem);
            if (resourceBoostSymbol)
            {
                SetOn(resourceBoostSymbol, playerBuffReward.PlayerBuff);
                go = resourceBoostSymbol.gameObject;
            }
        }
        else if (item is CurrencyReward)
        {
            CurrencyReward currencyReward = item as CurrencyReward;

            ResourceSymbol rewardResourceSymbol = CloneReward(RewardResourceSymbol);
            if (rewardResourceSymbol)
            {
                SetOn(rewardResourceSymbol, currencyReward);
                go = rewardResourceSymbol.gameObject;
            }
        }
        else if (item is DroneReward)
        {
            DroneReward droneReward = item as DroneReward;

            DroneItem rewardDrone = CloneReward(RewardDrone);
            if (rewardDrone)
            {
                SetOn(rewardDrone, droneReward.Drone);
                go = rewardDrone.gameObject;
            }
        } else if (item is SkinReward) {
            SkinReward skinReward = item as SkinReward;
            SprayCanItem canItem = CloneReward(sprayCanItem);
            if (canItem) {
                SetOn(canItem, skinReward.Skin);
                go = canItem.gameObject;
            }
        } else if (item is SubscriptionReward) {
            var subInfo = CloneReward(subscriptionInfo);
            if (subInfo) {
                SetOn(subInfo, (SubscriptionReward) item);
                go = subInfo.gameObject;
            }
        }

        if (go != null)
        {
            // worldPositionStays is false, so the clone keeps its prefab-local layout under this
            // transform.
            go.transform.SetParent(transform, false);
        }

        return go;
    }

    private T CloneReward<T>(T prefab) where T : Component 
    {
        return Instantiate(prefab);
    }

    /// <summary>
    /// Every Set overload calls this first, so at most one slot is left active.
    /// </summary>
    private void DisableAllRewards()
    {
        GameObjectUtils.SetActiveIfExists(RewardResourceSymbol, false);
        GameObjectUtils.SetActiveIfExists(RewardBoostItem, false);
        GameObjectUtils.SetActiveIfExists(RewardDrone, false);
        GameObjectUtils.SetActiveIfExists(sprayCanItem, false);
        GameObjectUtils.SetActiveIfExists(subscriptionInfo, false);
    }

    private void Set(CurrencyReward reward)
    {
        DisableAllRewards();
        SetOn(RewardResourceSymbol, reward);
    }

    public void Set(Resource currency)
    {
        DisableAllRewards();
        SetOn(RewardResourceSymbol, currency);
    }

    private void Set(PlayerBuffTemplate playerBuff)
    {
        DisableAllRewards();
        SetOn(RewardBoostItem, playerBuff);
    }

    private void Set(DroneTemplate drone)
    {
        DisableAllRewards();
        SetOn(RewardDrone, drone);
    }
    
    private void Set(SkinConfig skin)
    {
        DisableAllRewards();
        SetOn(sprayCanItem, skin);
    }

    public void Set(ResourceType type, int amount)
    {
        DisableAllRewards();
        SetOn(RewardResourceSymbol, type, amount);
    }

    private void Set(SubscriptionReward subscriptionReward) {
        DisableAllRewards();
        SetOn(subscriptionInfo, subscriptionReward);
    } 

    /// <summary>
    /// The shown amount is the level-modified value from RewardUtil, not the raw Currency.amount. A
    /// null reward, a null Currency or an amount of 0 falls through as NA with 0, and the final
    /// SetOn then leaves the symbol hidden.
    /// </summary>
    static private void SetOn(ResourceSymbol rewardResourceSymbol, CurrencyReward reward)
    {
        ResourceType type = ResourceType.NA;
        int amount = 0;

        if (reward != null && reward.Currency != null && reward.Currency.amount != 0)
        {
            type = reward.Currency.type;
            amount = RewardUtil.GetModifiedRewardAmountAtCurrentLevel(reward);
        }

        SetOn(rewardResourceSymbol, type, amount);
    }

    /// <summary>
    /// The bool test on the component is Unity's object check, so a destroyed symbol counts as
    /// absent.
    /// </summary>
    private static void SetOn(ResourceBoostSymbol resourceBoostSymbol, PlayerBuffTemplate playerBuff)
    {
        if (playerBuff != null && resourceBoostSymbol)
        {
            GameObjectUtils.SetActiveIfExists(resourceBoostSymbol, true);
            resourceBoostSymbol.Set(playerBuff);
        }
    }
    
    private static void SetOn(SprayCanItem canItem, SkinConfig skin)
    {
        if (canItem != null)
        {
            GameObjectUtils.SetActiveIfExists(canItem, true);
            canItem.Setup(skin);
            canItem.SetState(SprayCanItem.State.Available);
        }
    }

    private static void SetOn(DroneItem rewardDrone, DroneTemplate drone)
    {
        if (rewardDrone != null)
        {
            GameObjectUtils.SetActiveIfExists(rewardDrone, true);
            // The displayed level is one above the garage's current star level. For example, star
            // level 2 is shown as 3.
            int level = App.Instance.Profile.Garage.GetStarLevel(drone) + 1;
            rewardDrone.Setup(drone, level, 1, false, false, null);
        }
    }

    /// <summary>
    /// Unlike the CurrencyReward overload, this one uses the raw amount with no level modification.
    /// </summary>
    static private void SetOn(ResourceSymbol rewardResourceSymbol, Resource currency)
    {
        ResourceType type = ResourceType.NA;
        int amount = 0;

        if (currency != null)
        {
            type = currency.type;
            amount = currency.amount;
        }

        SetOn(rewardResourceSymbol, type, amount);
    }

    /// <summary>
    /// Only a non-zero amount activates the symbol. Negative amounts still pass this test.
    /// </summary>
    static private void SetOn(ResourceSymbol rewardResourceSymbol, ResourceType type, int amount)
    {
        if (amount != 0 && rewardResourceSymbol)
        {
            GameObjectUtils.SetActiveIfExists(rewardResourceSymbol, true);
            rewardResourceSymbol.Set(type, amount, false);
        }
    }

    static private void SetOn(SubscriptionInfo info, SubscriptionReward subscriptionReward) {
        if (info) {
            GameObjectUtils.SetActiveIfExists(info, true);
            info.Setup(subscriptionReward);
        }
    }
}
