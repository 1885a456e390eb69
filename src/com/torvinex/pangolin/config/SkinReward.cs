/*
 * A chest prize that unlocks a vehicle skin, stored only as the skin's id.
 */
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Unlocks a vehicle skin.
	/// </summary>
	public class SkinReward : Reward
	{
		public string Skin_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public SkinConfig Skin
		{
			// Looked up in GameConfig on every read.
			get { return GetDb<GameConfig>().GetSkinConfigById(Skin_id); }
		}

		public SkinReward() {}
		public SkinReward(RakshaRoot root) : base(root) {}
	}
}
