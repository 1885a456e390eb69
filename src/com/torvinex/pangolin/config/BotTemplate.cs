using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A rival shown on the offline league board. Empty fields fall back to a numbered name and
	/// the missing picture.
	/// </summary>
	public class BotTemplate : RakshaItem
	{
		public string name = string.Empty;

		/// <summary>
		/// Resources path of the profile image.
		/// </summary>
		public string picture = string.Empty;

		public BotTemplate() {}
		public BotTemplate(RakshaRoot root) : base(root) {}
	}
}
