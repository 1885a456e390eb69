using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// What a weapon fires.
	/// </summary>
	public class ProjectileTemplate : RakshaItem
	{
		public float speed;

		public float damage;

		public ProjectileTemplate() {}
		public ProjectileTemplate(RakshaRoot root) : base(root) {}
	}
}
