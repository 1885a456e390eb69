/*
 * Keeps a GameObject active only while its feature flag is on; an empty FlagID leaves it
 * untouched.
 */
using System;
using UnityEngine;

public class FeatureFlagControlled : MonoBehaviour
{
    public String FlagID;
	
	void Awake() {

        if (!string.IsNullOrEmpty(FlagID))
        {
            var isActive = FeatureFlags.CheckFlag(FlagID);
            this.gameObject.SetActive(isActive);
        }
    }

    /// <summary>
    /// Deactivates only. An object whose flag is on is not reactivated here.
    /// </summary>
    void OnEnable()
    {
        if (!string.IsNullOrEmpty(FlagID))
        {
            var isValid = FeatureFlags.CheckFlag(FlagID);
            if (!isValid)
            {
                this.gameObject.SetActive(false);
            }
        }
    }
}
