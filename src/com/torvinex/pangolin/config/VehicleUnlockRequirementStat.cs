using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Requires a global stat to be at least value.
	/// </summary>
	public class VehicleUnlockRequirementStat : RakshaItem
	{
		public StatType stat = StatType.None;

		public long value;

		public VehicleUnlockRequirementStat() {}
		public VehicleUnlockRequirementStat(RakshaRoot root) : base(root) {}
	}
}
