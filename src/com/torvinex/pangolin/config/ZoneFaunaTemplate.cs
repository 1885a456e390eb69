using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The traffic of a zone: the range of seconds between NPC vehicle spawns.
	/// </summary>
	public class ZoneFaunaTemplate : RakshaItem
	{
		public float MinVehicleSpawnInterval;

		public float MaxVehicleSpawnInterval;

		public ZoneFaunaTemplate() {}
		public ZoneFaunaTemplate(RakshaRoot root) : base(root) {}
	}
}
