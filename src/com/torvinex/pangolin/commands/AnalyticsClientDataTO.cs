/*
 * Holds the player's local id, for AnalyticsDataTO's client field.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class AnalyticsClientDataTO : ProtoItem
	{
		public string playerLocalId;
	}
}
