using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The buffs a drone gives.
	/// </summary>
	public class DroneBuffSystem : RakshaItem
	{
		public DroneBuffSystem() {}
		public DroneBuffSystem(RakshaRoot root) : base(root) {}
	}
}
