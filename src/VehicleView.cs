using UnityEngine;

/// <summary>
/// The view component at the root of a vehicle prefab (VehicleTemplate.prefab).
/// </summary>
public class VehicleView : MonoBehaviour
{
}
