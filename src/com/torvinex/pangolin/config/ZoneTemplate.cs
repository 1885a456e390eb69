using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A zone of the road (desert, suburbs, highway).
	/// </summary>
	public class ZoneTemplate : RakshaItem
	{
		public ZoneTemplate() {}
		public ZoneTemplate(RakshaRoot root) : base(root) {}
	}
}
