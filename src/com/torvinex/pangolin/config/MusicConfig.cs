using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Apple Music settings: the gift for syncing a library and the upsell link.
	/// </summary>
	public class MusicConfig : RakshaItem
	{
		public string AppleMusicSyncReward_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate AppleMusicSyncReward
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(AppleMusicSyncReward_id); }
		}

		public string AppleMusicUpsellUrl = string.Empty;

		public MusicConfig() {}
		public MusicConfig(RakshaRoot root) : base(root) {}
	}
}
