using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A range for a random pick (UnityEngine.Random.Range(Min, Max)).
	/// </summary>
	public class MinMax : RakshaItem
	{
		public int Min;

		public int Max;

		public MinMax() {}
		public MinMax(RakshaRoot root) : base(root) {}
	}
}
