using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// How a drone charges up before it can be used.
	/// </summary>
	public class DroneChargeSystem : RakshaItem
	{
		public DroneChargeSystem() {}
		public DroneChargeSystem(RakshaRoot root) : base(root) {}
	}
}
