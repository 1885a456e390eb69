using raksha;

namespace com.torvinex.pangolin.model
{
	public class ActiveBuffTO : ProtoItem
	{
		/// <summary>Unix milliseconds (UTC) when the buff started.</summary>
		public long StartTsMs;
		public string PlayerBuffId;
		/// <summary>TimeSpan ticks; 0 means the template's duration.</summary>
		public long DurationTicks;
	}
}
