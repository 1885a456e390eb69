/// <summary>
/// Gives the team an object belongs to, read-only through Team.
/// </summary>
public interface ITeamMember
{
	Teams Team { get; }
}
