/*
 * Names the event to start by its id.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class StartEventReq : ProtoItem
	{
		public string eventId;
	}
}
