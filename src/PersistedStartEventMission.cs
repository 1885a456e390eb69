/// <summary>
/// Holds the event id and mission id for starting an event mission.
/// </summary>
public class PersistedStartEventMission : BaseCommsPersistence
{
	public string eventId;
	public string missionId;
}
