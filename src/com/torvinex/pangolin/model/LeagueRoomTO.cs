/*
 * One league room's standings, each entry a player's clide and score.
 */
using raksha;

namespace com.torvinex.pangolin.model
{
	public class LeagueRoomTO : ProtoItem
	{
		public LeagueRoomEntryTO[] Entries = new LeagueRoomEntryTO[0];
	}
}
