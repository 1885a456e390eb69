using com.torvinex.pangolin.config;

/// <summary>
/// The on/off switches of the game config (its FeatureFlag items, by id). A flag the config does
/// not list is off. The named flags have the ids of their property names.
/// </summary>
public static class FeatureFlags
{
	public static bool MonotonicClock
	{
		get { return CheckFlag("MonotonicClock"); }
	}

	public static bool VideoAds
	{
		get { return CheckFlag("VideoAds"); }
	}

	public static bool RandomLoadingScreens
	{
		get { return CheckFlag("RandomLoadingScreens"); }
	}

	public static bool Transformations
	{
		get { return CheckFlag("Transformations"); }
	}

	/// <summary>When on, fuel (SoftCurrency2) may be filled past its cap.</summary>
	public static bool FuelSoftCap
	{
		get { return CheckFlag("FuelSoftCap"); }
	}

	public static bool CheckFlag(string id)
	{
		FeatureFlag[] flags = GameConfigHandler.Instance.Data.FeatureFlags;
		if (flags == null)
		{
			return false;
		}
		foreach (FeatureFlag flag in flags)
		{
			if (flag != null && flag.id == id)
			{
				return flag.enabled;
			}
		}
		return false;
	}
}
