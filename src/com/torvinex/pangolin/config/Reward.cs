using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// One prize of a chest. The concrete kinds (CurrencyReward, DroneReward, ...) say what is
	/// granted. A reward listed in GameConfig.ChestTemplateItems belongs to the chest named by
	/// chest_id; one inside ChestTemplate.Rewards leaves chest_id empty.
	/// </summary>
	public class Reward : RakshaItem
	{
		/// <summary>
		/// Identifies the prize inside a boxed gacha chest; empty means it is never counted.
		/// </summary>
		public string Id = string.Empty;

		/// <summary>
		/// How many times the reward is applied, or how many of it a gacha box holds.
		/// </summary>
		public int quantity = 1;

		/// <summary>
		/// Relative chance of being picked from a gacha chest.
		/// </summary>
		public int Weighting = 1;

		public string chest_id = string.Empty;

		public Reward() {}
		public Reward(RakshaRoot root) : base(root) {}
	}
}
