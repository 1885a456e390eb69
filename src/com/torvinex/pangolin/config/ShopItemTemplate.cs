using System.Linq;
using com.torvinex.sharedlang;
using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// A shop card. It sells Chest for Cost, or one of IapChest for real money (the index is the
	/// card's chest level). A Duration above 0 makes it a time-limited bundle.
	/// </summary>
	public class ShopItemTemplate : RakshaItem
	{
		public string Id = string.Empty;

		public string Name_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation Name
		{
			get { return GetDb<LangConfig>().GetTranslationById(Name_id); }
		}

		public string Description_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public Translation Description
		{
			get { return GetDb<LangConfig>().GetTranslationById(Description_id); }
		}

		/// <summary>
		/// Resources path of the card's sprite.
		/// </summary>
		public string Image = string.Empty;

		/// <summary>
		/// Resources path of the ShopItem card prefab.
		/// </summary>
		public string Prefab = string.Empty;

		/// <summary>
		/// Null for an item bought with real money.
		/// </summary>
		public Resource Cost;

		public string Chest_id = string.Empty;

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public ChestTemplate Chest
		{
			get { return GetDb<GameConfig>().GetChestDatabaseById(Chest_id); }
		}

		public string[] IapChest_id = new string[0];

		[JsonFx.Json.JsonIgnore]
		[Newtonsoft.Json.JsonIgnore]
		public InAppPurchaseChestTemplate[] IapChest
		{
			get
			{
				GameConfig config = GetDb<GameConfig>();
				return IapChest_id.Select(id => config.GetInAppPurchaseChestDatabaseById(id)).ToArray();
			}
		}

		/// <summary>
		/// Seconds a time-limited bundle stays on show; 0 for a permanent item.
		/// </summary>
		public int Duration;

		public bool IsSpecialOffer;

		/// <summary>
		/// Asks the player to confirm before buying.
		/// </summary>
		public bool ShowConfirmation;

		public bool IsAppleMusicUpsell;

		public StatCondition[] VisibleRequirement = new StatCondition[0];

		public StatCondition[] UnlockedRequirement = new StatCondition[0];

		/// <summary>
		/// Relative chance of being picked as the next time-limited bundle.
		/// </summary>
		public int Weighting = 1;

		/// <summary>
		/// Position in the shop, ascending.
		/// </summary>
		public int Order;

		/// <summary>
		/// Cards that share a row in the shop; 1 (or 0) gives the card a row of its own.
		/// </summary>
		public int NumPerRow = 1;

		/// <summary>
		/// For a boxed gacha chest: the prizes already taken out before the card shows, and the
		/// most it shows.
		/// </summary>
		public int MinBoxGacha;

		public int MaxBoxGacha;

		public ShopItemTemplate() {}
		public ShopItemTemplate(RakshaRoot root) : base(root) {}
	}
}
