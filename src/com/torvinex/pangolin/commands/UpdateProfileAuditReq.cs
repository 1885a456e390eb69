/*
 * Sends the player's profile for a profile audit update.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class UpdateProfileAuditReq : ProtoItem
	{
		public UserProfileTO userProfile;
	}
}
