using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// An amount of one resource type: a cost, a reward or a balance.
	/// </summary>
	public class Resource : RakshaItem
	{
		public ResourceType type;

		public int amount;

		public Resource() {}
		public Resource(RakshaRoot root) : base(root) {}

		public override string ToString()
		{
			return amount + " " + type;
		}
	}
}
