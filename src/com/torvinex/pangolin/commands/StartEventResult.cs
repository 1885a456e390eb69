namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// Result of a <see cref="StartEventRequest" /> command.
	/// </summary>
	public enum StartEventResult
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// The event was started.
		/// </summary>
		Ok = 1,
		/// <summary>
		/// The event was not yet started.
		/// </summary>
		EventNotStarted = 2,
		/// <summary>
		/// The event was not found.
		/// </summary>
		NonExistentEvent = 3,
	}
}
