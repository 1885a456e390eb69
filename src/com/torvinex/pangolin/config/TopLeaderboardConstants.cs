using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Limits of the global leaderboard: its size, how many entries one fetch asks for and the
	/// seconds between fetches.
	/// </summary>
	public class TopLeaderboardConstants : RakshaItem
	{
		public int Size;

		public int FetchChunkSize;

		public int MinTimeBetweenFetches;

		public TopLeaderboardConstants() {}
		public TopLeaderboardConstants(RakshaRoot root) : base(root) {}
	}
}
