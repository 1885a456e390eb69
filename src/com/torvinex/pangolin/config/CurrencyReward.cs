using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Grants an amount of a resource, optionally scaled by the player's level.
	/// </summary>
	public class CurrencyReward : Reward
	{
		public Resource Currency;

		public bool ScalesWithPlayerLevel;

		public CurrencyReward() {}
		public CurrencyReward(RakshaRoot root) : base(root) {}
	}
}
