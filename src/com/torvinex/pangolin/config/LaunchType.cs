using System;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of launch strategies an AI unit can adopt
	/// </summary>
	public enum LaunchType
	{
		/// <summary>
		/// Launch at a fixed time.
		/// </summary>
		Fixed = 0,
		/// <summary>
		/// Enemy and Random hold 1 and 2, which keeps Input at 3 and Wave at 4.
		/// </summary>
		Enemy = 1,
		Random = 2,
		/// <summary>
		/// Trigger the launch when the player triggers it.
		/// </summary>
		Input = 3,
		/// <summary>
		/// Trigger the launch when the wave calls it.
		/// </summary>
		Wave = 4
	}
}
