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

		/// <summary>
		/// The cost of the first continue in a race, of the second, and so on; the last applies to
		/// every later one.
		/// </summary>
		public Resource[] ContinueCosts = new Resource[0];

		public BalanceConstants() {}
		public BalanceConstants(RakshaRoot root) : base(root) {}
	}
}
