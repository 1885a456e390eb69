using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A piece of road of a zone.
	/// </summary>
	public class RoadChunkTemplate : RakshaItem
	{
		/// <summary>
		/// Length along the road.
		/// </summary>
		public float length;

		public RoadChunkTemplate() {}
		public RoadChunkTemplate(RakshaRoot root) : base(root) {}
	}
}
