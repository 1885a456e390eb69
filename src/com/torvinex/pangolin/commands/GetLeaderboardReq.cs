/*
 * Requests count entries of a leaderboard type from offset, optionally with the player's position.
 */
using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class GetLeaderboardReq : ProtoItem
	{
		public LeaderboardType leaderboardType;
		public int offset;
		public int count;
		public bool includeMyPosition;
	}
}
