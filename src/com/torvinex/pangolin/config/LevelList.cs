using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A list of race levels.
	/// </summary>
	public class LevelList : RakshaItem
	{
		public LevelList() {}
		public LevelList(RakshaRoot root) : base(root) {}
	}
}
