using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Race balance: the distance range before the boss and before a transformation appear.
	/// </summary>
	public class BalanceConstants : RakshaItem
	{
		public float BossMinSpawnInterval;

		public float BossMaxSpawnInterval;

		public float TransformationMinSpawnInterval;

		public float TransformationMaxSpawnInterval;

		public BalanceConstants() {}
		public BalanceConstants(RakshaRoot root) : base(root) {}
	}
}
