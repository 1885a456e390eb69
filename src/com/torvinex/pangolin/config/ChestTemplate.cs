using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A chest of rewards. chestType says how it opens: All grants every reward, Gacha_Any picks
	/// one, Gacha_Box picks one of the prizes left in the box. Its rewards are the inline Rewards
	/// plus the GameConfig.ChestTemplateItems whose chest_id is this id (RewardUtil.GetRewards).
	/// </summary>
	public class ChestTemplate : RakshaItem
	{
		public string id = string.Empty;

		public ChestType chestType;

		public Reward[] Rewards = new Reward[0];

		/// <summary>
		/// Resources path of the reward dialog prefab; empty for the default dialog.
		/// </summary>
		public string prefab = string.Empty;

		/// <summary>
		/// The value shown on the shop card's splash ("+[value]%!"); 0 shows none.
		/// </summary>
		public int ChestValueAmount;

		public string ChestValueTranslation_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation ChestValueTranslation
		{
			get { return GetDb<LangConfig>().GetTranslationById(ChestValueTranslation_id); }
		}

		public string ChestValueSprite = string.Empty;

		public ChestTemplate() {}
		public ChestTemplate(RakshaRoot root) : base(root) {}
	}
}
