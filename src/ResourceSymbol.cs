/*
 * Pooled UI symbol that shows a resource's name, amount and icon, and can track one resource on
 * the current profile live. OnEnable subscribes to profile load events and calls Setup. Setup
 * drops the old profile's change listener, stores the new profile and, when AutoTrackResource is
 * not NA, subscribes to its changes and shows the current amount. Every change then goes through
 * Set, which can count the label up from the last shown amount with a DOTween tally. OnDisable
 * undoes both subscriptions.
 */
using com.torvinex.pangolin.config;
using com.torvinex.unityui;
using com.torvinex.utils;
using DG.Tweening;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;

public class ResourceSymbol : MonoBehaviour, IPoolableGameObject, UISymbolic, UISymbolLiveUpdatable
{
    // Declarations ////////////////////////////////////////////////////////

    public PooledGameObject PooledObject { get; private set; }

    #region Tunables

    [UISymbolField]
    public ResourceType AutoTrackResource;
    [UISymbolField]
    public float TallyDuration;
    [UISymbolField]
    public float TallyDelay;
    [UISymbolField]
    public bool TallyPop;

    #endregion //Tunables

    protected PlayerProfile Profile;

    [SerializeField] protected Text NameAndAmountLabel;
    [SerializeField] protected Text AmountLabel;
    [SerializeField] protected Image ResourceIcon;

    /// <summary>
    /// The amount last passed to Set, which a tally starts from; zero means nothing has been shown
    /// yet, so no tally runs.
    /// </summary>
    private long lastAmount;
    private Tween tallyTween;

    [SerializeField] private bool BlurredIcon;

    // Methods /////////////////////////////////////////////////////////////

    #region Unity API

    protected virtual void Awake()
    {
        PooledObject = gameObject.AddMissingComponent<PooledGameObject>();
    }

    private void OnEnable()
    {
        App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.LoadEvent>(HandleLoadEvent);
        Setup(App.Instance.Profile);
    }

    private void OnDisable()
    {
        App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerProfileUtil.LoadEvent>(HandleLoadEvent);
        RemoveAutoTrack();
    }

    #endregion //Unity API

    private void RemoveAutoTrack()
    {
        // This must run against the profile that was subscribed, which is why Setup calls it
        // before it replaces Profile.
        if (AutoTrackResource != ResourceType.NA && Profile != null)
        {
            Profile.Resources.Changed.Remove(HandleProfileChanged);
        }
    }

    private void HandleLoadEvent(PlayerProfileUtil.LoadEvent load)
    {
        Setup(load.profile);
    }

    private void Setup(PlayerProfile playerProfile)
    {
        RemoveAutoTrack();
        Profile = playerProfile;
        if (AutoTrackResource != ResourceType.NA)
        {
            AutoUpdateFromProfile(AutoTrackResource);
        }
    }

    private void AutoUpdateFromProfile(ResourceType type)
    {
        AutoTrackResource = type;
        Profile.Resources.Changed.AddUnique(HandleProfileChanged);
        // Shows the current amount straight away instead of waiting for the next change.
        Set(AutoTrackResource, Profile.Resources.Get(AutoTrackResource));
    }

    protected virtual void HandleProfileChanged(ResourceType type, int total, int delta)
    {
        if (type == AutoTrackResource)
        {
            Set(AutoTrackResource, total);
        }
    }

    public virtual void Set(ResourceType type, int amount, bool showCapacityIfAvailable=false)
    {
        if (NameAndAmountLabel)
        {
            NameAndAmountLabel.text = GameConfigHandler.Instance.GetResourceName(type) + ": " + amount;
        }

        if (ResourceIcon)
        {
            if (BlurredIcon)
            {
                ResourceIcon.sprite = GameConfigHandler.Instance.GetBlurredResourceSprite(type);
            }
            else
            {
                ResourceIcon.sprite = GameConfigHandler.Instance.GetResourceSprite(type);
            }
        }

        if (AmountLabel)
        {
            // A tally still running would write its higher amount over the one written below.
            if (tallyTween != null)
            {
                tallyTween.Kill();
            }
            string amountFormat = "{0}";
            if (showCapacityIfAvailable && type == ResourceType.SoftCurrency2)
            {
                // Appends the cap in a smaller rich-text size; for example, amount 3 with cap 5
                // shows as 3/5 with "/5" at size 30. The cap is read from App.Instance.Profile,
                // not from the Profile field.
                amountFormat += string.Format("<size=30>/{0}</size>", App.Instance.Profile.Resources.GetCap(ResourceType.SoftCurrency2));
            }

            // Tallies only increases that come after a first nonzero amount. Going from 0 to 500,
            // or from 500 to 200, writes the text directly, while 200 to 500 counts up over
            // TallyDuration after TallyDelay.
            if ((lastAmount != 0) && (amount > lastAmount) && (TallyDuration > 0))
            {
                var tween = AmountLabel.DoCountScore(lastAmount, amount, TallyDuration, amountFormat)
                    .SetDelay(TallyDelay);
                tallyTween = tween;

                if (TallyPop)
                {
                    tween.OnComplete(() =>
                    {
                        // Once counting finishes, the symbol jumps to 1.25 scale and eases back to
                        // 1 over 0.45 seconds.
                        transform.localScale = Vector3.one * 1.25f;
                        transform.DOScale(Vector3.one, 0.45f);
                    });
                }
            }
            else
            {
                AmountLabel.text = string.Format(amountFormat, ScoreTracker.GetCommaShortenedScore(amount));
            }
            // Recorded even when a tally is starting, so the next Set counts from this target and
            // not from the value currently on screen.
            lastAmount = amount;
        }
    }

    public void OnSymbolUpdated()
    {
        if (AutoTrackResource != ResourceType.NA)
        {
            // Redraws with a fixed amount of 1000000 instead of the profile's value.
            Set(AutoTrackResource, 1000000);
        }
    }

    #region IPoolableGameObject

    public void OnPoolAwake()
    {
    }

    public void OnPoolSleep()
    {
    }

    #endregion //IPoolableGameObject
}
