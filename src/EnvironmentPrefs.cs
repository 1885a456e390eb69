using UnityEngine;

/// <summary>
/// The values that must outlive a restart of the app (such as a recovered account waiting to be
/// restored) are kept in PlayerPrefs; Save writes them to disk at once.
/// </summary>
public static class EnvironmentPrefs
{
    public static void Save()
    {
        PlayerPrefs.Save();
    }
}
