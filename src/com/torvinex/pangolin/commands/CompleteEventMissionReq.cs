/*
 * Request to complete one mission of an event, sending the player's profile along.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class CompleteEventMissionReq : ProtoItem
	{
		public string eventId;
		public string missionId;
		public UserProfileTO userProfile;
	}
}
