using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A loading screen transition.
	/// </summary>
	public class LoadingScreenTemplate : RakshaItem
	{
		/// <summary>
		/// Resources path of the transition prefab.
		/// </summary>
		public string prefab = string.Empty;

		public LoadingScreenTemplate() {}
		public LoadingScreenTemplate(RakshaRoot root) : base(root) {}
	}
}
