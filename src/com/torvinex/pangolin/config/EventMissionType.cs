namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Defines the category of missions for an event.
	/// </summary>
	public enum EventMissionType
	{
		/// <summary>
		/// The mission is a sequence of a few missions.
		/// </summary>
		Sequence = 1
	}
}
