using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Time-limited bundles: how many show at once and the seconds before a new one is picked.
	/// </summary>
	public class ShopConfig : RakshaItem
	{
		public int TimeLimitedBundleCooldown;

		public int TimeLimitedBundleDisplayAmount;

		public ShopConfig() {}
		public ShopConfig(RakshaRoot root) : base(root) {}
	}
}
