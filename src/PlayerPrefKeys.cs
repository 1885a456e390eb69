using UnityEngine;

public enum PrecachingOption
{
    Disabled = 0,
    Enabled = 1
}

/// <summary>
/// Player options kept in PlayerPrefs. The ...Cached values are copies read by RefreshCaches, for
/// code that checks them often; writing a value through this class updates its copy too.
/// </summary>
public static class PlayerPrefKeys
{
    private const string TutorialKey = "Tutorial";
    private const string MusicEnabledKey = "MusicEnabled";
    private const string PrecachingKey = "Precaching";

    public static bool TutorialValueCached { get; private set; } = true;
    public static bool MusicEnabledValueCached { get; private set; } = true;
    public static PrecachingOption PrecachingValueCached { get; private set; } = PrecachingOption.Enabled;

    public static bool MusicEnabledValue
    {
        get { return PlayerPrefs.GetInt(MusicEnabledKey, 1) != 0; }
        set
        {
            PlayerPrefs.SetInt(MusicEnabledKey, value ? 1 : 0);
            MusicEnabledValueCached = value;
        }
    }

    public static void RefreshCaches()
    {
        TutorialValueCached = PlayerPrefs.GetInt(TutorialKey, 1) != 0;
        MusicEnabledValueCached = MusicEnabledValue;
        PrecachingValueCached = (PrecachingOption)PlayerPrefs.GetInt(PrecachingKey, (int)PrecachingOption.Enabled);
    }
}
