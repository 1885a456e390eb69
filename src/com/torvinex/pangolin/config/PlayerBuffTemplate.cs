using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A meta-game buff on the player: faster key (fuel) and job recharge for DurationSeconds, or
	/// end-of-race bonuses on the race's earnings.
	/// </summary>
	public class PlayerBuffTemplate : RakshaItem
	{
		public string Id = string.Empty;

		public int DurationSeconds;

		public string Tag_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Tag Tag
		{
			get { return GetDb<GameConfig>().GetTagDatabaseById(Tag_id); }
		}

		/// <summary>
		/// When set, a buff with the same id or tag that is already active is extended instead of
		/// a second one being added.
		/// </summary>
		public bool AddToExistingBuff;

		public int KeyRechargeRateBonusPercent;

		public int JobRechargeRateBonusPercent;

		public int EndOfRacePremiumBonusPercent;

		public int EndOfRaceXPBonusPercent;

		public int EndOfRaceSoftCurrency1BonusPercent;

		public PlayerBuffTemplate() {}
		public PlayerBuffTemplate(RakshaRoot root) : base(root) {}

		/// <summary>
		/// True for a buff meant for one race: an end-of-race bonus with no duration of its own. A
		/// timed buff lasts its DurationSeconds, end-of-race bonus or not.
		/// </summary>
		public bool IsEndOfRaceBuff()
		{
			return DurationSeconds <= 0 && (EndOfRacePremiumBonusPercent > 0 || EndOfRaceXPBonusPercent > 0 || EndOfRaceSoftCurrency1BonusPercent > 0);
		}
	}
}
