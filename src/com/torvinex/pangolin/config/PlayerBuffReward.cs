/*
 * A chest prize that grants a player buff, stored only as the buff's id.
 */
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Gives the player a buff.
	/// </summary>
	public class PlayerBuffReward : Reward
	{
		public string PlayerBuff_id = string.Empty;

		/// <summary>
		/// Skipped by both JSON serializers; resolved from GameConfig on each read.
		/// </summary>
		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public PlayerBuffTemplate PlayerBuff
		{
			get { return GetDb<GameConfig>().GetPlayerBuffTemplateById(PlayerBuff_id); }
		}

		public PlayerBuffReward() {}
		public PlayerBuffReward(RakshaRoot root) : base(root) {}
	}
}
