using com.torvinex.pangolin.model;

public class PersistedUpdateLeagueRoom : BaseCommsPersistence
{
	/// <summary>The league tier the room is for.</summary>
	public int leagueTier;
	public bool ignoreClaimSchedule;
	/// <summary>The profile at the time of a promotion; null otherwise.</summary>
	public UserProfileTO userProfile;
}
