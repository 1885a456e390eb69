/*
 * Names an event and one of its missions to start.
 */
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class StartEventMissionReq : ProtoItem
	{
		public string eventId;
		public string missionId;
	}
}
