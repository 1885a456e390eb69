using com.torvinex.pangolin.config;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds a balance per resource type. Every write goes through Set, which caps the value via GetCap
/// and, unless NegativeAllowed is set, clamps it at zero.
/// </summary>
public class ResourcesCollection
{
	public readonly Dictionary<ResourceType, int> ResourcesByType = new Dictionary<ResourceType, int>(ResourceTypeComparer.Instance);
	public Signal<ResourceType, int, int> Changed = new Signal<ResourceType, int, int>();

	public readonly Command<ResourceType, int> OnResourceAdded = new Command<ResourceType, int>();
	public readonly Command<ResourceType, int> OnResourceSet = new Command<ResourceType, int>();
	public bool NegativeAllowed;
	public ResourcesCollection()
	{

	}

	/// <summary>
	/// Clears first, so any type missing from the input reads as 0 afterwards. Each value passes
	/// through Set, so caps and clamping still apply.
	/// </summary>
	public void SetFrom(IEnumerable<Resource> resources)
	{
		ResourcesByType.Clear();
		foreach (var resource in resources)
		{
			Set(resource);
		}
	}

	public int Get(ResourceType resourceType)
	{
		int val;
		// A type with no entry leaves val at its default, so unknown types read as 0.
		ResourcesByType.TryGetValue(resourceType, out val);
		return val;
	}

	public bool CanAfford(Resource res)
	{
		return (res == null) || CanAfford(res.type, res.amount);
	}

	public bool CanAfford(ResourceType type, int amount)
	{
		// Every type, PremiumCurrency too, is affordable only up to its balance.
		return !(Get(type) < amount);
	}

	public void Spend(ResourcesCollection resources)
	{
		foreach (var resource in resources.ResourcesByType)
		{
			if (resource.Value != 0)
			{
				Spend(resource.Key, resource.Value);
			}
		}
	}

	public void Spend(IEnumerable<Resource> resources)
	{
		foreach (var resource in resources)
		{
			if (resource != null)
			{
				Spend(resource);
			}
		}
	}

	public void Spend(Resource resource)
	{
		if (resource != null)
		{
			Spend(resource.type, resource.amount);
		}
	}

	public void Spend(ResourceType resourceType, int value)
	{
		// Spending is a negative Add, so the zero clamp applies. Spending 50 from 30 leaves 0
		// unless NegativeAllowed.
		value = -value;
		Add(resourceType, value, true);
	}

	public void Add(IEnumerable<Resource> resources, bool autoUpdateUI = false)
	{
		foreach (var resource in resources)
		{
			Add(resource, false, autoUpdateUI);
		}
	}

	public void Add(ResourcesCollection resources, bool autoUpdateUI = false)
	{
		foreach (var resource in resources.ResourcesByType)
		{
			Add(resource.Key, resource.Value, autoUpdateUI);
		}
	}

	public int Add(Resource resource, bool modifiedByLevel = false, bool autoUpdateUI = false)
	{
		if (resource != null)
		{
			return Add(resource.type, modifiedByLevel ? RewardUtil.GetModifiedCurrencyAmountAtCurrentLevel(resource) : resource.amount, autoUpdateUI);
		}
		return 0;
	}

	public int Add(ResourceType resourceType, int value, bool autoUpdateUI = false)
	{
		// Record current value.
		int oldValue = Get(resourceType);

		// Update the value.
		int newValue = oldValue + value;

		// Set the value and notify.
		Set(resourceType, newValue);

		// Fires with the requested amount, not the change left after clamping.
		OnResourceAdded.Fire(resourceType, value);

		// Calculate delta based on actual change.
		int delta = Get(resourceType) - oldValue;
		if (autoUpdateUI)
		{
			ResourcesPanel.OnUpdateUICurrency.Fire(resourceType, delta);
		}
		return delta;
	}

	public virtual void Set(Resource resource)
	{
		Set(resource.type, resource.amount);
	}

	public virtual void Set(ResourceType resourceType, int value)
	{
		int oldValue = Get(resourceType);

		// Clamp any specific resources based on game rules.
		if (!FeatureFlags.FuelSoftCap || resourceType != ResourceType.SoftCurrency2)
		{
			int maxValue = GetCap(resourceType);
			// A negative cap means uncapped. The base GetCap always returns -1.
			if (maxValue >= 0 && value > maxValue)
			{
				value = maxValue;
			}
		}

		// Clamp all negative values
		if (value < 0 && !NegativeAllowed)
		{
			value = 0;
		}

		// If the value has changed, notify changed message.
		if (value != oldValue)
		{
			ResourcesByType[resourceType] = value;
			Changed.Dispatch(resourceType, value, value - oldValue);
		}

		// If the value is set, notify set message.
		OnResourceSet.Fire(resourceType, value);
	}

	public virtual int GetCap(ResourceType type)
	{
		return -1;
	}

	public IEnumerable<Resource> CreateTos()
	{
		// A lazy query over the live dictionary. It reflects balances at enumeration time and
		// throws if the dictionary is modified mid-enumeration.
		return ResourcesByType.Select(resource => new Resource { type = resource.Key, amount = resource.Value });
	}

	/// <summary>
	/// An iterator, so it runs only when enumerated. It yields nothing for a null buff.
	/// </summary>
	public IEnumerable<Resource> ComputeBonusResources(PlayerBuffTemplate playerBuff)
	{
		if (playerBuff == null)
		{
			yield break;
		}

		if (playerBuff.EndOfRacePremiumBonusPercent > 0 && Get(ResourceType.PremiumCurrency) > 0)
		{
			// Integer percent of the current balance, truncated: 250 at 10% gives 25, and 9 at 10%
			// gives 0.
			yield return new Resource { type = ResourceType.PremiumCurrency, amount = Get(ResourceType.PremiumCurrency) * playerBuff.EndOfRacePremiumBonusPercent / 100 };
		}

		if (playerBuff.EndOfRaceXPBonusPercent > 0 && Get(ResourceType.Xp) > 0)
		{
			yield return new Resource { type = ResourceType.Xp, amount = Get(ResourceType.Xp) * playerBuff.EndOfRaceXPBonusPercent / 100 };
		}

		if (playerBuff.EndOfRaceSoftCurrency1BonusPercent > 0 && Get(ResourceType.SoftCurrency1) > 0)
		{
			yield return new Resource { type = ResourceType.SoftCurrency1, amount = Get(ResourceType.SoftCurrency1) * playerBuff.EndOfRaceSoftCurrency1BonusPercent / 100 };
		}
	}

	/// <summary>
	/// Comparer specialized for ResourceType that does not box the ResourceType
	/// when comparing or computing hash codes, reducing garbage collection.
	/// </summary>
	public class ResourceTypeComparer : IEqualityComparer<ResourceType>
	{
		public static readonly ResourceTypeComparer Instance = new ResourceTypeComparer();

		/// <summary>
		/// Compares ResourceType values without calling Equals to prevent boxing.
		/// </summary>
		public bool Equals(ResourceType x, ResourceType y)
		{
			return x == y;
		}

		/// <summary>
		/// Computes a ResourceType hash code without boxing by converting ResourceType
		//  directly to an `int`.  Without the cast, a boxed version of the ResourceType
		/// would be available internally via Convert.ToInt32(obj), generating garbage.
		/// </summary>
		public int GetHashCode(ResourceType obj)
		{
			return (int) obj;
		}
	}
}
