/*
 * Shows the player's premium, two soft and one event currency in a top panel and keeps those
 * numbers current. It fills them from the cached profile on start and on profile load, then
 * adjusts them through static broadcast commands that any code can fire. Every frame it sets the
 * panel's interactability from the app state, shows a refill timer while SoftCurrency2 is below
 * its cap, and shows an optional recharge multiplier. Clicking any currency symbol that has a
 * ButtonSymbol opens the shop.
 */
using UnityEngine;
using UnityEngine.UI;
using com.torvinex.pangolin.config;

public class ResourcesPanel : BaseDialog
{
	[SerializeField]
	Text KeyRechargeTimeText;
	[SerializeField]
	Text KeyRechargeMultiplierText;
	[SerializeField]
	ResourceSymbol PremiumCurrencySymbol;
	[SerializeField]
	ResourceSymbol SoftCurrency1Symbol;
	[SerializeField]
	ResourceSymbol SoftCurrency2Symbol;
	[SerializeField]
	ResourceSymbol EventCurrency1Symbol;
	[SerializeField]
	UIAnimSequence ShowEventCurrency;
	[SerializeField]
	UIAnimSequence HideEventCurrency;

	/// <summary>
	/// These are display values: a reset copies them from the profile, and later deltas change them
	/// without reading the profile again, so they can drift from it until the next reset.
	/// </summary>
	public int PremiumCurrencyAmount { get; private set; }
	public int SoftCurrency1Amount { get; private set; }
	public int SoftCurrency2Amount { get; private set; }
	public int EventCurrency1Amount { get; private set; }

	PlayerProfile Profile;

	// Broadcast to UI to add/remove delta.
	public static readonly Command<ResourceType, int> OnUpdateUICurrency = new Command<ResourceType, int>();
	// Broadast user profile loaded.
	public static readonly Command OnResetUICurrency = new Command();
	/// <summary>
	/// Static, like the two commands above, so every live panel reacts to each broadcast.
	/// </summary>
	public static readonly Command<bool> OnSetEventCurrency1Visibility = new Command<bool>();

	static UnityEngine.Events.UnityAction tw;

	protected override void Start()
	{
		base.Start();
		// Must be set before the Fire below, because onResetUICurrency reads Profile.
		Profile = App.Instance.Profile;

		App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.LoadEvent>(onProfileLoad);

		// Apply all currencies if direct deltas are reported.
		OnUpdateUICurrency.AddListener(onUpdateUICurrency);

		// The listener is added before firing so this panel receives its own first fill; any other
		// live panel also refreshes.
		OnResetUICurrency.AddListener(onResetUICurrency);
		OnResetUICurrency.Fire();

		// Reset the event currency visibility to off.
		onSetEventCurrencyVis(false);
		// Hidden state is applied directly before subscribing, so the symbol starts hidden
		// whatever its scene state was.
		OnSetEventCurrency1Visibility.AddListener(onSetEventCurrencyVis);

		AddClickHandler(PremiumCurrencySymbol);
		AddClickHandler(SoftCurrency1Symbol);
		AddClickHandler(SoftCurrency2Symbol);
		AddClickHandler(EventCurrency1Symbol);
	}

	/// <summary>
	/// Symbols without a ButtonSymbol get no click; every one that has one opens the shop with the
	/// same "resource_button" argument.
	/// </summary>
	void AddClickHandler(ResourceSymbol currencySymbol)
	{
		var button = currencySymbol.GetComponent<ButtonSymbol>();
		if (button)
		{
			button.SetOnClick(() => {
				App.Instance.OpenShopMenu("resource_button");
			});
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Removes the listeners added in Start; the static commands would otherwise keep calling
		// into this destroyed panel.
		App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerProfileUtil.LoadEvent>(onProfileLoad);
		OnUpdateUICurrency.RemoveListener(onUpdateUICurrency);
		OnResetUICurrency.RemoveListener(onResetUICurrency);
		OnSetEventCurrency1Visibility.RemoveListener(onSetEventCurrencyVis);
	}

	void onProfileLoad(PlayerProfileUtil.LoadEvent e)
	{
		// Re-reads the app's profile because a load may have replaced it, then broadcasts a reset
		// that rereads all four amounts.
		Profile = App.Instance.Profile;
		OnResetUICurrency.Fire();
	}

	// <summary>
	// Sets the visibility of the EventCurrency1 resource symbol in the
	// Top Resources Panel UI.
	// </summary>
	// <param name="wantVisible">True if the Resource Panel should show the
	//     EventCurrency1 symbol.</param>
	void onSetEventCurrencyVis(bool wantVisible)
	{
		// Each branch checks the current active state, so repeating the same request does not run
		// its animation again.
		if (wantVisible)
		{
			// Check if EventSecurrency1 symbol is hidden.
			if (!EventCurrency1Symbol.gameObject.activeSelf)
			{
				// Activated before the show sequence is triggered.
				EventCurrency1Symbol.gameObject.SetActive(true);
				ShowEventCurrency.OnTriggerSequence();
			}
		}
		else
		{
			// Hide EventCurrency1 Symbol if it is visible.
			if (EventCurrency1Symbol.gameObject.activeSelf)
			{
				// Only the hide sequence is triggered; this method does not deactivate the object.
				HideEventCurrency.OnTriggerSequence();
			}
		}
	}

	void onResetUICurrency()
	{
		PremiumCurrencyAmount = Profile.Resources.Get(ResourceType.PremiumCurrency);
		PremiumCurrencySymbol.Set(ResourceType.PremiumCurrency, PremiumCurrencyAmount, false);

		SoftCurrency1Amount = Profile.Resources.Get(ResourceType.SoftCurrency1);
		SoftCurrency1Symbol.Set(ResourceType.SoftCurrency1, SoftCurrency1Amount, false);

		SoftCurrency2Amount = Profile.Resources.Get(ResourceType.SoftCurrency2);
		// The third argument is true only for SoftCurrency2, here and in onUpdateUICurrency.
		SoftCurrency2Symbol.Set(ResourceType.SoftCurrency2, SoftCurrency2Amount, true);

		EventCurrency1Amount = Profile.Resources.Get(ResourceType.EventCurrency1);
		EventCurrency1Symbol.Set(ResourceType.EventCurrency1, EventCurrency1Amount, false);
	}

	/// <summary>
	/// Adds a signed delta to one display value and redraws that symbol; types not listed are
	/// ignored.
	/// </summary>
	void onUpdateUICurrency(ResourceType type, int amount)
	{
		switch (type)
		{
		case ResourceType.PremiumCurrency:
			PremiumCurrencyAmount += amount;
			PremiumCurrencySymbol.Set(ResourceType.PremiumCurrency, PremiumCurrencyAmount, false);
			break;

		case ResourceType.SoftCurrency1:
			SoftCurrency1Amount += amount;
			SoftCurrency1Symbol.Set(ResourceType.SoftCurrency1, SoftCurrency1Amount, false);
			break;

		case ResourceType.SoftCurrency2:
			SoftCurrency2Amount += amount;
			// With the soft-cap flag off the value is clamped: at 8 with cap 10, a +5 delta gives
			// 13, shown as 10.
			if (!FeatureFlags.FuelSoftCap)
				SoftCurrency2Amount = Mathf.Min(SoftCurrency2Amount, Profile.Resources.GetCap(ResourceType.SoftCurrency2));
			SoftCurrency2Symbol.Set(ResourceType.SoftCurrency2, SoftCurrency2Amount, true);
			break;

		case ResourceType.EventCurrency1:
			EventCurrency1Amount += amount;
			EventCurrency1Symbol.Set(ResourceType.EventCurrency1, EventCurrency1Amount, false);
			break;

		default:
			break;
		}
	}

	protected override void Update()
	{
		base.Update();

		// Interactable only when no game is active and the UI is in one of four menu states.
		CanvasGroup.interactable = !App.Instance.IsGameActive &&
			(App.Instance.RootUI.ActiveUIState == UIStates.MainMenu ||
			App.Instance.RootUI.ActiveUIState == UIStates.Garage ||
			App.Instance.RootUI.ActiveUIState == UIStates.Drones ||
			App.Instance.RootUI.ActiveUIState == UIStates.Pickups);

		// Show/Hide the refile timer
		if (Profile.Resources.Get(ResourceType.SoftCurrency2) < Profile.Resources.GetCap(ResourceType.SoftCurrency2))
		{
			// Compares the profile's stored amount, not the panel's display value, so the timer
			// can show while the displayed amount is at cap.
			var span = Profile.Resources.GetTimeUntilNextKey();
			KeyRechargeTimeText.gameObject.SetActive(true);
			KeyRechargeTimeText.text = DateUtils.CreateFriendlyTimeSpanString(span, string.Empty, false);
		}
		else
		{
			KeyRechargeTimeText.gameObject.SetActive(false);
		}

		// Multiplier text is optional.
		if (KeyRechargeMultiplierText)
		{
			// Recomputed each frame at server time; the text is hidden whenever the conversion
			// returns null.
			float chargeMulti = Profile.Buffs.GetKeyRechargeRateMultiplier(ServerTime.Instance.GetCurrentTime());
			string chargeMultiText = NumberUtil.TranMultiplierAsBonusPercent(chargeMulti);
			KeyRechargeMultiplierText.gameObject.SetActive(chargeMultiText != null);
			if (chargeMultiText != null)
				KeyRechargeMultiplierText.text = chargeMultiText;
		}
	}
}
