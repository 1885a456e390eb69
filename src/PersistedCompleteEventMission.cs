/*
 * Holds the event id, mission id and user profile for completing an event mission.
 */
using com.torvinex.pangolin.model;

public class PersistedCompleteEventMission : BaseCommsPersistence
{
	public string eventId;
	public string missionId;
	public UserProfileTO userProfile;
}
