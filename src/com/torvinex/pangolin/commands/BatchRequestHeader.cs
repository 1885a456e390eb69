using raksha;

namespace com.torvinex.pangolin.commands
{
	public class BatchRequestHeader : ProtoItem
	{
		/// <summary>Unix milliseconds (UTC) when the batch was sent.</summary>
		public long clientUtcTimeMs;
	}
}
