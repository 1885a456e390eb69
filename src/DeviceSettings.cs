using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// Settings that belong to this device rather than to the player's profile, kept in PlayerPrefs
/// so they survive restarts and profile changes.
/// </summary>
public static class DeviceSettings
{
    /// <summary>
    /// An on/off setting stored in PlayerPrefs as 0 or 1. It reads as a bool wherever one is
    /// expected.
    /// </summary>
    public class Flag
    {
        private readonly string key;
        private readonly bool defaultValue;

        public Flag(string key, bool defaultValue)
        {
            this.key = key;
            this.defaultValue = defaultValue;
        }

        public bool Value
        {
            get { return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) != 0; }
            set { PlayerPrefs.SetInt(key, value ? 1 : 0); }
        }

        public static implicit operator bool(Flag flag)
        {
            return flag.Value;
        }
    }

    private const string RegistrationTimestampKey = "DeviceSettings.RegistrationTimestamp";
    private const string LanguageKey = "DeviceSettings.Language";
    private const string DefaultLanguage = "en";

    public static readonly Flag AppsFlyerEnabled = new Flag("DeviceSettings.AppsFlyerEnabled", true);
    public static readonly Flag KinesisFirehoseEnabled = new Flag("DeviceSettings.KinesisFirehoseEnabled", true);

    /// <summary>Debug: the store answers purchases with "ask to buy" (deferred, awaiting approval).</summary>
    public static readonly Flag SimulateAskToBuyInSandbox = new Flag("DeviceSettings.SimulateAskToBuyInSandbox", false);

    /// <summary>Debug: an error is thrown after a store purchase succeeds, before the server consumes it.</summary>
    public static readonly Flag IAP_ErrorBeforeServerConsumes = new Flag("DeviceSettings.IAP_ErrorBeforeServerConsumes", false);

    /// <summary>Debug: every server consume is handled as if the server had asked for a retry.</summary>
    public static readonly Flag IAP_ConsumePurchaseAlwaysRetry = new Flag("DeviceSettings.IAP_ConsumePurchaseAlwaysRetry", false);

    /// <summary>Debug: the next server consume is handled as a retry; the caller then clears it.</summary>
    public static readonly Flag IAP_ConsumePurchaseRetryOnce = new Flag("DeviceSettings.IAP_ConsumePurchaseRetryOnce", false);

    public static event Action<string> LanguageChanged;

    /// <summary>
    /// Unix milliseconds of this device's first launch; 0 until App records it.
    /// </summary>
    public static long RegistrationTimestamp
    {
        get
        {
            long value;
            return long.TryParse(PlayerPrefs.GetString(RegistrationTimestampKey, "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }
        set { PlayerPrefs.SetString(RegistrationTimestampKey, value.ToString(CultureInfo.InvariantCulture)); }
    }

    /// <summary>
    /// The language code the game is shown in ("en" until changed). Setting a different one
    /// raises LanguageChanged with the new code.
    /// </summary>
    public static string Language
    {
        get { return PlayerPrefs.GetString(LanguageKey, DefaultLanguage); }
        set
        {
            if (value == Language)
            {
                return;
            }
            PlayerPrefs.SetString(LanguageKey, value);
            if (LanguageChanged != null)
            {
                LanguageChanged(value);
            }
        }
    }
}
