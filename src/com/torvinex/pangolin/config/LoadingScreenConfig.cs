using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The loading screens shown in turn when FeatureFlags.RandomLoadingScreens is on.
	/// </summary>
	public class LoadingScreenConfig : RakshaItem
	{
		public LoadingScreenTemplate[] LoadingScreens = new LoadingScreenTemplate[0];

		public LoadingScreenConfig() {}
		public LoadingScreenConfig(RakshaRoot root) : base(root) {}
	}
}
