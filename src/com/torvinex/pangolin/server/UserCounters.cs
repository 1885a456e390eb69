using raksha;

namespace com.torvinex.pangolin.server
{
	/// <summary>
	/// The running check values PlayerProfile keeps in step with its counted resources, stats and
	/// league tier.
	/// </summary>
	public class UserCounters : ProtoItem
	{
		public long accum1;
		public long accum2;
		public long accum3;
		public long accum4;
		public long accum5;
		public long accum6;
		public long accum7;
		public long accum8;
	}
}
