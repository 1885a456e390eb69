using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class UpdateLeagueRoomReq : ProtoItem
	{
		/// <summary>The league tier the room is for.</summary>
		public int leagueTier;
		public bool ignoreClaimSchedule;
		/// <summary>The profile at the time of a promotion; null otherwise.</summary>
		public UserProfileTO userProfile;
	}
}
