/*
 * Plays reward presentations: a cloned reward object that can wait for a confirm button, and
 * particle trails that fly from an origin to a target, explode there and fire a currency UI
 * update. For each resource type, a RewardSetting supplies the default origin, target, trail and
 * explosion prefabs and sound, and Awake indexes these into RewardsMap. Trail tweens are collected
 * in activeEffects so that StopAllActiveEffects can finish them early. AddReward hands currency
 * rewards to AddCurrencyReward, which in turn calls AddResource.
 */
using com.torvinex.audio;
using com.torvinex.log;
using com.torvinex.pangolin;
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using DG.Tweening;
using TorviNex.UnityCommon;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardEffects : MonoBehaviour {

    // Declarations ////////////////////////////////////////////////////////

    [System.Serializable]
    public class RewardSetting
    {
        public ResourceType Type;

        [Header("Positions")]
        public RectTransform Target;
        public RectTransform Origin;

        [Header("Prefabs")]
        public GameObject VFXTrailPrefab;
        public GameObject VFXExplodePrefab;

        [Header("Audio")]
        public string Sound;
    }

    // Fields //////////////////////////////////////////////////////////////

    [SerializeField]
    private RewardProxy rewardProxy;

    [SymbolVariable, SerializeField]
    private ButtonSymbol confirmButtonOverride;

    [SerializeField, SymbolVariable]
    private UIAnimSequence buttonTransitionInOverride;

    [SymbolVariable, SerializeField]
    private UIAnimSequence buttonTransitionOutOverride;

    [SerializeField]
    private ButtonSymbol confirmButton;

    [SerializeField]
    private UIAnimSequence buttonTransitionIn;

    [SerializeField]
    private UIAnimSequence buttonTransitionOut;

    [SerializeField] private RewardSetting[] RewardSettings;

    /// <summary>
    /// Rebuilt from RewardSettings by RefreshRewardsMap; a later setting with the same Type
    /// replaces an earlier one.
    /// </summary>
    public readonly Dictionary<ResourceType, RewardSetting> RewardsMap = new Dictionary<ResourceType, RewardSetting>();

    /// <summary>
    /// Tweens are added here but only removed by StopAllActiveEffects, so the list also holds
    /// tweens that finished on their own.
    /// </summary>
    private List<Tween> activeEffects = new List<Tween>();

    #region Accessors

    private ButtonSymbol ConfirmButton
    {
        // When an override button is set, both transitions switch to the override pair as well,
        // even if those are unassigned.
        get { return confirmButtonOverride ?? confirmButton; }
    }

    private UIAnimSequence ButtonTransitionIn
    {
        get { return confirmButtonOverride != null ? buttonTransitionInOverride : buttonTransitionIn; }
    }

    private UIAnimSequence ButtonTransitionOut
    {
        get { return confirmButtonOverride != null ? buttonTransitionOutOverride : buttonTransitionOut; }
    }

    #endregion //Accessors

    private void Awake()
    {
        RefreshRewardsMap();
    }

    public void RefreshRewardsMap()
    {
        RewardsMap.Clear();

        foreach (RewardSetting setting in RewardSettings)
        {
            RewardsMap[setting.Type] = setting;
        }
    }

    public void StopAllActiveEffects()
    {
        foreach (var effect in activeEffects)
        {
            // Complete jumps each tween to its end and runs its OnComplete, so pending explosions,
            // UI updates and sounds all fire now.
            effect.Complete();
        }

        activeEffects.Clear();
    }

    public IEnumerator AddReward(com.torvinex.pangolin.config.Reward reward, int playerLevelAtTimeOfReward, bool useConfirmButton)
    {
        // Returns without showing anything when there is no proxy or the proxy produces no object
        // for this reward.
        if (rewardProxy == null)
            yield break;

        var rewardGameObject = rewardProxy.CloneInner(reward);

        if (rewardGameObject == null)
            yield break;

        // Passing true for worldPositionStays keeps the clone where the proxy placed it on screen.
        rewardGameObject.transform.SetParent(transform, true);
        rewardGameObject.SetActive(true);


        bool confirmClicked = false;

        if (ConfirmButton && useConfirmButton)
        {
            Logger.DebugCh("reward", "Showing confirm button", ConfirmButton);

            // in case we were trying to hide it, jump to end
            if (ButtonTransitionOut && ButtonTransitionOut.Sequence != null)
            {
                ButtonTransitionOut.Sequence.Complete(true);
            }

            // make sure it's on before transitioning in
            ConfirmButton.gameObject.SetActive(true);

            if (ButtonTransitionIn)
            {
                ButtonTransitionIn.OnTriggerSequence();
            }

            ConfirmButton.SetOnClick(() =>
            {
                if (this)
                    confirmClicked = true;
            });

            // Polls once per frame until the button is clicked; with no click the coroutine never
            // moves on.
            while (!confirmClicked)
            {
                yield return null;
            }

            // Clears the handler so that later clicks do not reach this finished wait.
            ConfirmButton.SetOnClick(null);

            if (ButtonTransitionOut)
            {
                ButtonTransitionOut.OnTriggerSequence();
                ButtonTransitionOut.Sequence.OnComplete(() =>
                {
                    Logger.DebugCh("reward", "Hiding confirm button", ConfirmButton);
                    ConfirmButton.gameObject.SetActive(false);
                });
            }
            else
            {
                ConfirmButton.gameObject.SetActive(false);
            }
        }

        UIAnimSequence uiAnim = rewardGameObject.GetComponent<UIAnimSequence>();
        if (uiAnim != null)
        {
            // Waits for the reward object's own animation; uiAnim is checked too because the
            // object can be destroyed during the wait.
            while (uiAnim && uiAnim.IsPlaying())
            {
                yield return null;
            }
        }
        else if (!confirmClicked)
        {
            // With no animation, the fixed three-second pause is used only when no confirm click
            // has already held the reward on screen.
            yield return new WaitForSeconds(3);
        }

        var currencyReward = reward as com.torvinex.pangolin.config.CurrencyReward;
        if (currencyReward != null)
        {
            RectTransform origin = rewardGameObject.transform as RectTransform;
            // The trail starts at the reward object's position, with no delay and a 0.65 second
            // flight, and the coroutine waits only until the trail is launched.
            yield return AddCurrencyReward(currencyReward, playerLevelAtTimeOfReward, 0.0f, 0.65f, origin);
        }

        rewardGameObject.transform.DOScale(0.0f, 0.25f).OnComplete(() =>
        {
            // The object is destroyed only after it has shrunk to zero over 0.25 seconds.
            Object.DestroyObject(rewardGameObject);
        });

        // A destroyed Unity object compares as false, so this loop ends one frame after the
        // destruction.
        while (rewardGameObject)
        {
            yield return null;
        }
    }

    public Coroutine AddCurrencyReward(CurrencyReward currencyReward, int playerLevelAtTimeOfReward, float delay, float duration = 0.65f, RectTransform origin = null, RectTransform target = null, bool autoUpdateUI = true)
    {
        // A null reward or currency returns null, which a caller's yield treats as a one-frame
        // wait.
        if (currencyReward == null || currencyReward.Currency == null)
            return null;

        // The amount shown comes from RewardUtil for the player's level at the time of the reward,
        // not from the raw reward amount.
        return AddResource(currencyReward.Currency.type, RewardUtil.GetModifiedRewardAmount(currencyReward, playerLevelAtTimeOfReward), delay, duration, origin, target, autoUpdateUI);
    }

    public Coroutine AddResource(ResourceType resourceType, int amount, float delay, float duration = 0.65f, RectTransform origin = null, RectTransform target = null, bool autoUpdateUI = true)
    {
        // Returns the started coroutine; yielding on it waits until the trail has spawned and its
        // tween is registered, not until the trail lands.
        return this.StartProfiledCoroutine("AddResource", AddResourceSequence(resourceType, amount, delay, duration, origin, target, autoUpdateUI));
    }

    private IEnumerator AddResourceSequence(ResourceType resourceType, int amount, float delay, float duration, RectTransform origin, RectTransform target, bool autoUpdateUI)
    {
        // NA, an unmapped type, a missing prefab, or a missing origin or target after defaults all
        // end the sequence without any effect.
        if (resourceType == ResourceType.NA)
            yield break;

        RewardSetting rewardSetting = null;
        if (!RewardsMap.TryGetValue(resourceType, out rewardSetting))
            yield break;

        if (rewardSetting == null)
            yield break;

        if (origin == null)
            origin = rewardSetting.Origin;

        if (target == null)
            target = rewardSetting.Target;

        if (rewardSetting.VFXTrailPrefab == null || rewardSetting.VFXExplodePrefab == null || target == null || origin == null)
            yield break;

        yield return new WaitForSeconds(delay);

        // Spawn trail, move to target
        GameObject activeVFX = Instantiate(rewardSetting.VFXTrailPrefab, transform, false);
        var activeAutoKill = activeVFX.AddComponent<AutoKillParticles>();
        activeVFX.transform.position = origin.position;

        // Moves in world space from origin to target over duration seconds with ease-in-out.
        var tween = activeVFX.transform.DOMove(target.position, duration, false)
        .SetEase(Ease.InOutQuad)
        .OnComplete(() =>
        {
            // On Completion spawn explode, delete trail, update currency ui
            Explode(rewardSetting.VFXExplodePrefab, activeVFX);
            if (autoUpdateUI)
            {
                // The amount reaches the UI only on arrival, so the counters rise when the trail
                // lands.
                ResourcesPanel.OnUpdateUICurrency.Fire(resourceType, amount);
            }
            App.Instance.Sound.Play(rewardSetting.Sound);
            activeAutoKill.Stop();


        });

        activeEffects.Add(tween);
    }

    private void Explode(GameObject explodeVFX, GameObject activeVFX)
    {
        if (explodeVFX != null)
        {
            var explodeInstance = Instantiate(explodeVFX, transform, false);
            // The explosion spawns wherever the trail is at that moment, which is the target once
            // the move has completed.
            explodeInstance.transform.position = activeVFX.transform.position;
            explodeInstance.AddComponent<AutoKillParticles>();
        }
    }
}
