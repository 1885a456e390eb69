using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Sets a stat or adds to it. StatType.None grants nothing.
	/// </summary>
	public class StatReward : Reward
	{
		public StatType stat = StatType.None;

		public StatAwardType awardType;

		public long amount;

		public StatReward() {}
		public StatReward(RakshaRoot root) : base(root) {}
	}
}
