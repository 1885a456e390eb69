using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Requires the player to own another vehicle.
	/// </summary>
	public class VehicleUnlockRequirementOtherVehicle : RakshaItem
	{
		public string vehicle_id = string.Empty;

		public VehicleUnlockRequirementOtherVehicle() {}
		public VehicleUnlockRequirementOtherVehicle(RakshaRoot root) : base(root) {}
	}
}
