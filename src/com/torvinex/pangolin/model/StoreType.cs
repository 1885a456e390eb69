namespace com.torvinex.pangolin.model
{
	/// <summary>
	/// This model aggregates information about a select few compatible services that sell online items.
	/// </summary>
	public enum StoreType
	{
		/// <summary>
		/// No store (local only stuff)
		/// </summary>
		Unknown		= 0,
		/// <summary>
		/// Google Play Store
		/// </summary>
		GooglePlay	= 1,
		/// <summary>
		/// iTunes App Store
		/// </summary>
		AppStore	= 2,
	}
}
