using System;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Type of handling strategy the AI ships use.
	/// </summary>
	public enum HandlingType
	{
		/// <summary>
		/// AI always moves in a predictable pattern.
		/// </summary>
		Fixed = 0,
		/// <summary>
		/// Player controlled ships that simply use the game input.
		/// </summary>
		Input = 1
	}
}
