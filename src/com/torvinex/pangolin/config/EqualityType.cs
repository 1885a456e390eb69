using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// The type of equality we do check for
	/// </summary>
	public enum EqualityType
	{
		/// <summary>
		/// Does a == b.
		/// </summary>
		EqualTo = 0,
		/// <summary>
		/// Does a lt b.
		/// </summary>
		LessThan = 1,
		/// <summary>
		/// Does a gt b.
		/// </summary>
		GreaterThan = 2,
		/// <summary>
		/// Does a le b.
		/// </summary>
		LessThanOrEqual = 3,
		/// <summary>
		/// Does a ge b.
		/// </summary>
		GreaterThanOrEqual = 4,
		/// <summary>
		/// Does a != b.
		/// </summary>
		NotEqual = 5
	}
}
