/*
 * Activates the objects of every group whose name matches and deactivates all others. An unmatched
 * name turns every group off.
 */
using System;
using UnityEngine;

[Serializable]
public class NamedEnableGroup
{
    public string Name;
    public GameObject[] GameObjects;

    public static void Setup(NamedEnableGroup[] groups, string groupName)
    {
        if (groups != null)
        {
            foreach (NamedEnableGroup group in groups)
            {
                GameObjectUtils.SetAllActive((group.Name == groupName), group.GameObjects);
            }
        }
    }
}
