namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of scopes that stats can live on.
	/// </summary>
	public enum StatScopeType
	{
		/// <summary>
		/// Nobody cares about this scope, this type should not exist.
		/// </summary>
		Global = 0,
		/// <summary>
		/// Scope is tied to the races the player completes.
		/// </summary>
		Race = 1,
		/// <summary>
		/// Scope is tied to the transformations the player completes.
		/// </summary>
		Transformation = 2,
		/// <summary>
		/// Scope is tied to the sessions the player completes.
		/// </summary>
		Session = 3,
		/// <summary>
		/// Scope that is tied to the amount of days that passed.
		/// </summary>
		Day = 4,
		/// <summary>
		/// Scope that is tied to the current event the player is in.
		/// </summary>
		Event = 5
	}
}
