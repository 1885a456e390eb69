/*
 * Reply carrying the league room; it starts as an empty LeagueRoomTO, not null.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class UpdateLeagueRoomResp : ProtoItem
	{
		public LeagueRoomTO leagueRoom = new LeagueRoomTO();
	}
}
