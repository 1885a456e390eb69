using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Type of mission, used to visually organize it.
	/// </summary>
	public enum MissionCategoryType
	{
		/// <summary>
		/// The original mission category.
		/// </summary>
		Legacy = 0,
		/// <summary>
		/// This mission is part of a tutorial.
		/// </summary>
		Tutorial = 1,
		/// <summary>
		/// This mission is part of the daily set of misions.
		/// </summary>
		Daily = 2,
		/// <summary>
		/// This mission is part of an event.
		/// </summary>
		Event = 3
	}
}
