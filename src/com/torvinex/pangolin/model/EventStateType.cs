namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// States the event can be on
	/// </summary>
	public enum EventStateType
	{
		/// <summary>
		/// Event is inactive.
		/// </summary>
		Inactive = 0,
		/// <summary>
		/// Event is getting ready to start.
		/// </summary>
		Starting = 1,
		/// <summary>
		/// Event is currently active and can be played.
		/// </summary>
		Active = 2,
		/// <summary>
		/// The event is ended.
		/// </summary>
		Finished = 3
	}
}
