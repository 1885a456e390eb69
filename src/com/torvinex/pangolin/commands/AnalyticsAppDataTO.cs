/*
 * Names the app by id and version, for AnalyticsDataTO's app field.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class AnalyticsAppDataTO : ProtoItem
	{
		public string id;
		public string version;
	}
}
