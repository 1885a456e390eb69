using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Describes what the upgrade fits.
	/// </summary>
	public enum UpgradeCategoryType
	{
		/// <summary>
		/// Not assigned.
		/// </summary>
		NA = 0,
		/// <summary>
		/// Item is a vehicle upgrade.
		/// </summary>
		Vehicles = 1,
		/// <summary>
		/// Item is a drone upgrade.
		/// </summary>
		Drones = 2,
		/// <summary>
		/// Item is a pickup upgrade.
		/// </summary>
		Pickups = 3,
	}
}
