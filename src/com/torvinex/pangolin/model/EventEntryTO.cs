/*
 * Saved state of one player event: its state and current mission.
 */
using raksha;

namespace com.torvinex.pangolin.model
{
	public class EventEntryTO : ProtoItem
	{
		/// <summary>Id of the EventTemplate.</summary>
		public string ActiveEvent;
		public EventStateType EventState;
		public MissionEntryTO ActiveMission;
	}
}
