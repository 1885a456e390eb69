using UnityEngine;

/// <summary>
/// The view component at the root of a vehicle's armour prefab (VehicleTemplate.armorPrefab).
/// </summary>
public class ArmorView : MonoBehaviour
{
}
