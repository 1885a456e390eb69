using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A race level.
	/// </summary>
	public class LevelTemplate : RakshaItem
	{
		public LevelTemplate() {}
		public LevelTemplate(RakshaRoot root) : base(root) {}
	}
}
