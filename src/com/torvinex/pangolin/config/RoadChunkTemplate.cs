using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A piece of road of a zone.
	/// </summary>
	public class RoadChunkTemplate : RakshaItem
	{
		public RoadChunkTemplate() {}
		public RoadChunkTemplate(RakshaRoot root) : base(root) {}
	}
}
