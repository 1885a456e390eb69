/*
 * Holds the user profile for a profile audit update, on top of BaseCommsPersistence.
 */
using com.torvinex.pangolin.model;

public class PersistedUpdateProfileAudit : BaseCommsPersistence
{
	public UserProfileTO userProfile;
}
