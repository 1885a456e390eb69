using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Buffs granted by the level of one upgrade slot: buffLevels[level], clamped to the last one.
	/// </summary>
	public class LevelSystemTemplate : RakshaItem
	{
		public UpgradeType buffUpgrade = UpgradeType.None;

		public BuffTemplate[] buffLevels = new BuffTemplate[0];

		public LevelSystemTemplate() {}
		public LevelSystemTemplate(RakshaRoot root) : base(root) {}
	}
}
