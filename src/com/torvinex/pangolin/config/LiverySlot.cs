using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Describes where the colors of the livery are supposed to go.
	/// </summary>
	public enum LiverySlot
	{
		/// <summary>
		/// There are no explicit values, so inserting a member renumbers every member after it.
		/// </summary>
		None,
		Plain,
		TwoTone1,
		TwoTone2,
		TwoTone3,
		TwoTone4,
		TwoTone5,
		ThreeTone1,
		ThreeTone2,
		ThreeTone3,
		ThreeTone4,
		ThreeTone5,
	}
}
