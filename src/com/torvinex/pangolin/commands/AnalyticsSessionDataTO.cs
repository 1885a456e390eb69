/*
 * Identifies a session and when it began, for AnalyticsDataTO's session field.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class AnalyticsSessionDataTO : ProtoItem
	{
		public string id;
		/// <summary>Unix milliseconds (UTC).</summary>
		public long startTime;
	}
}
