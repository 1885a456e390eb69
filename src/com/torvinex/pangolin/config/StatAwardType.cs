namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// How to award the stat.
	/// </summary>
	public enum StatAwardType
	{
		/// <summary>
		/// Override the value.
		/// </summary>
		Set = 0,
		/// <summary>
		/// Add to the value.
		/// </summary>
		Add = 1
	}
}
