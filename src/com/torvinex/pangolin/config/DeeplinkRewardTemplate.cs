using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A chest given once per player for opening a deep link whose reference is schemeRef.
	/// </summary>
	public class DeeplinkRewardTemplate : RakshaItem
	{
		public string id = string.Empty;

		public string schemeRef = string.Empty;

		public string reward_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate reward
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(reward_id); }
		}

		public DeeplinkRewardTemplate() {}
		public DeeplinkRewardTemplate(RakshaRoot root) : base(root) {}
	}
}
