using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Changes the weighting of rewards while an event runs.
	/// </summary>
	public class RewardWeightingOverride : RakshaItem
	{
		public RewardWeightingOverride() {}
		public RewardWeightingOverride(RakshaRoot root) : base(root) {}
	}
}
