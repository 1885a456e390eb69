using UnityEngine;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Types of chest that the game has.
	/// </summary>
	public enum ChestType
	{
		/// <summary>
		/// This type can never be in a chest.
		/// </summary>
		All = 0,
		/// <summary>
		/// Gacha chest only, rewards are never guaranteed.
		/// </summary>
		Gacha_Any = 1,
		/// <summary>
		/// Normal chest, but avoids granting for/any gacha rewards.
		/// </summary>
		Gacha_Box = 2,
	}
}
