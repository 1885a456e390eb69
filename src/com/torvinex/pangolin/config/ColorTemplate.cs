using raksha;
using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A colour in the config (components 0..1). It converts to a UnityEngine.Color; a missing
	/// (null) colour converts to default(Color).
	/// </summary>
	public class ColorTemplate : RakshaItem
	{
		public float r;

		public float g;

		public float b;

		public float a = 1f;

		public ColorTemplate() {}
		public ColorTemplate(RakshaRoot root) : base(root) {}

		public static implicit operator Color(ColorTemplate color)
		{
			return color == null ? default(Color) : new Color(color.r, color.g, color.b, color.a);
		}
	}
}
