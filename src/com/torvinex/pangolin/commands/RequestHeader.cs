using raksha;

namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// Sent with each game service request.
	/// </summary>
	public class RequestHeader : ProtoItem
	{
		public string gameConfigVersion;
		public string langConfigVersion;
		/// <summary>Unix milliseconds (UTC) when the request was created.</summary>
		public long clientUtcTimeMs;
		public AnalyticsDataTO analyticsData;
	}
}
