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

		/// <summary>
		/// Added to the race's resources when collected; null for nothing.
		/// </summary>
		public Resource reward;

		public PickupTemplate() {}
		public PickupTemplate(RakshaRoot root) : base(root) {}
	}
}
