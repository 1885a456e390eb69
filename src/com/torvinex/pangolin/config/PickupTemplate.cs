using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A race pickup.
	/// </summary>
	public class PickupTemplate : RakshaItem
	{
		/// <summary>
		/// Seconds the pickup's effect lasts.
		/// </summary>
		public float duration;

		public PickupTemplate() {}
		public PickupTemplate(RakshaRoot root) : base(root) {}
	}
}
