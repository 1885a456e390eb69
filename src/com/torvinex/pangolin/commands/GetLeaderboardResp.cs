using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class GetLeaderboardResp : ProtoItem
	{
		public LeagueRoomEntryTO[] Players = new LeagueRoomEntryTO[0];
		/// <summary>1-based rank of the player; -1 when there is none.</summary>
		public int MyPosition = -1;
	}
}
