using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A tutorial prompt that fires when a global stat passes Test against Amount.
	/// </summary>
	public class TutorialTemplate : RakshaItem
	{
		public string id = string.Empty;

		public StatType Stat = StatType.None;

		public EqualityType Test;

		public long Amount;

		/// <summary>
		/// Recorded as completed when it fires, so it fires only once.
		/// </summary>
		public bool OnceOnly;

		public TutorialTemplate() {}
		public TutorialTemplate(RakshaRoot root) : base(root) {}
	}
}
