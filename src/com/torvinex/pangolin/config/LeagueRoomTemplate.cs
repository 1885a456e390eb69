using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A league tier: the boss score to beat and the rewards for leaving it.
	/// </summary>
	public class LeagueRoomTemplate : RakshaItem
	{
		public int Tier;

		public long BossScoreToBeat;

		public Resource[] Rewards = new Resource[0];

		public LeagueRoomTemplate() {}
		public LeagueRoomTemplate(RakshaRoot root) : base(root) {}
	}
}
