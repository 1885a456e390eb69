namespace com.torvinex.pangolin.commands
{
	/// <summary>
	/// Answer from the server if this purchase was accepted or not.
	/// </summary>
	public enum PurchaseResult
	{
		/// <summary>
		/// Server rejected this purchase, it's invalid.
		/// </summary>
		Rejected = 0,
		/// <summary>
		/// The purchase was accepted and is now consumed.
		/// </summary>
		Accepted = 1,
		/// <summary>
		/// The purchase was already consumed (double purchase).
		/// </summary>
		AlreadyConsumed = 3,
	}
}
