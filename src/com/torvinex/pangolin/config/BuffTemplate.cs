using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// An in-race buff on a vehicle: how long it lasts and what it does to the vehicle's speed
	/// (final speed = (speed + speedBonus) * speedModifier).
	/// </summary>
	public class BuffTemplate : RakshaItem
	{
		public BuffLifetimeType lifetimeType;

		/// <summary>
		/// Seconds, for a Timed buff.
		/// </summary>
		public float duration;

		public float speedBonus;

		public float speedModifier = 1f;

		public BuffTemplate() {}
		public BuffTemplate(RakshaRoot root) : base(root) {}
	}
}
