/*
 * Pooled UI symbol that shows a timed boost through an amount or description label, a duration
 * label and an icon. The PlayerBuffTemplate overload decides what to show: a key recharge percent
 * appears as a SoftCurrency2 boost, or the global timed-boost tag appears by its description and
 * icon. Either case is forwarded to one of the two display overloads. Any other buff leaves the
 * symbol as it was, and each UI reference is skipped when it is unassigned.
 */
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using com.torvinex.utils;
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.UI;

public class ResourceBoostSymbol : MonoBehaviour, IPoolableGameObject, UISymbolic
{
    // Declarations ////////////////////////////////////////////////////////

    public PooledGameObject PooledObject { get; private set; }

    [SerializeField] protected Text BoostAmountLabel;
    [SerializeField] protected Text BoostDurationLabel;
    [SerializeField] protected Image ResourceIcon;

    // Methods /////////////////////////////////////////////////////////////

    #region Unity API

    private void Awake()
    {
        PooledObject = gameObject.AddMissingComponent<PooledGameObject>();
    }

    #endregion //Unity API

    #region IPoolableGameObject

    public void OnPoolAwake()
    {
    }

    public void OnPoolSleep()
    {
    }

    #endregion //IPoolableGameObject

    public void Set(ResourceType type, int bonusPercent, TimeSpan duration)
    {
        if (BoostAmountLabel)
        {
            BoostAmountLabel.text = NumberUtil.TranBonusPercent(bonusPercent);
        }

        if (BoostDurationLabel)
        {
            // A zero or negative duration hides the duration label twice over, by deactivating it
            // and by disabling the Text component, though the text is still written.
            BoostDurationLabel.SetActiveIfExists(duration.Ticks > 0);
            BoostDurationLabel.text = Lang.Tran("resource-boost-for-duration", "Duration", DateUtils.CreateShortTimeSpanString(duration), "for [Duration]");
            BoostDurationLabel.enabled = duration.Ticks > 0;
        }

        if (ResourceIcon)
        {
            ResourceIcon.sprite = GameConfigHandler.Instance.GetResourceSprite(type);
        }
    }

    public void Set(Tag tag, TimeSpan duration)
    {
        if (BoostAmountLabel)
        {
            BoostAmountLabel.text = Lang.Tran(tag.desc);
        }

        if (BoostDurationLabel)
        {
            BoostDurationLabel.SetActiveIfExists(duration.Ticks > 0);
            BoostDurationLabel.text = Lang.Tran("player-buff-for-duration", "Duration", DateUtils.CreateShortTimeSpanString(duration), "[Duration]");
            BoostDurationLabel.enabled = duration.Ticks > 0;
        }

        if (ResourceIcon)
        {
            ResourceIcon.sprite = ResourceCache.Load<Sprite>(tag.icon);
        }
    }

    internal void Set(PlayerBuffTemplate playerBuff)
    {
        // The recharge bonus wins whenever it is nonzero, negative values included, and the tag is
        // only checked when the bonus is zero.
        if (playerBuff.KeyRechargeRateBonusPercent != 0)
        {
            Set(ResourceType.SoftCurrency2, playerBuff.KeyRechargeRateBonusPercent, TimeSpan.FromSeconds(playerBuff.DurationSeconds));
        }
        else if (playerBuff.Tag != null && playerBuff.Tag == GameConfigHandler.Instance.GlobalConfig.TimedBoostBuffTag)
        {
            // Only the configured timed-boost tag gets shown; any other tag falls through and
            // nothing is set.
            Set(playerBuff.Tag, TimeSpan.FromSeconds(playerBuff.DurationSeconds));
        }
    }
}
