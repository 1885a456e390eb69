/*
 * Reply carrying the StartEventResult of an event start.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class StartEventResp : ProtoItem
	{
		public StartEventResult result;
	}
}
