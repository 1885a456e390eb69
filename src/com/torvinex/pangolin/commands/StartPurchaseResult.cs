namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// Result of a <see cref="StartPurchaseRequest" /> command.
	/// </summary>
	public enum StartPurchaseResult
	{
		/// <summary>
		/// Unknown state.
		/// </summary>
		Unknown = 0,
		/// <summary>
		/// The purchase was cleared to start.
		/// </summary>
		Ok = 1,
		/// <summary>
		/// The chest is no longer avaiable, the player changed the UI, or the data shown does not match the server.
		/// </summary>
		ChestNotAvailable = 2,
	}
}
