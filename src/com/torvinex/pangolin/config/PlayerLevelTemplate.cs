using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A player level: the total XP that reaches it, what reaching it grants, and how rewards
	/// scale while the player is at it.
	/// </summary>
	public class PlayerLevelTemplate : RakshaItem
	{
		public int Level;

		public int XpRequired;

		public Resource[] Rewards = new Resource[0];

		/// <summary>
		/// Reaching the level tops the fuel (SoftCurrency2) up to its cap.
		/// </summary>
		public bool RefreshFuel;

		public float RewardScaleSoftCurrency1 = 1f;

		public float RewardScalePremium = 1f;

		public float RewardScaleXp = 1f;

		public float RewardScaleEventCurrency1 = 1f;

		public PlayerLevelTemplate() {}
		public PlayerLevelTemplate(RakshaRoot root) : base(root) {}
	}
}
