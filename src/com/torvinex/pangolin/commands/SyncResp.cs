using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class SyncResp : ProtoItem
	{
		/// <summary>Null when the server holds no profile for the player.</summary>
		public UserProfileTO userProfile;
		/// <summary>True when the client must replace its profile with userProfile.</summary>
		public bool restorePending;
		public bool isDebug;
		public LeagueRoomTO leagueRoom = new LeagueRoomTO();
		/// <summary>Rewards waiting to be claimed; may be null.</summary>
		public Reward[] rewards;
	}
}
