using raksha;

namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// The app, session and player a request was made from.
	/// </summary>
	public class AnalyticsDataTO : ProtoItem
	{
		public AnalyticsAppDataTO app;
		public AnalyticsSessionDataTO session;
		public AnalyticsClientDataTO client;
	}
}
