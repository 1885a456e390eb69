// Stand-in for the game's server: the game service calls (by RpcType), answered from the
// accounts' stored profiles, league tiers and high scores.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using com.torvinex.rpc;
using Newtonsoft.Json.Linq;
using raksha;

namespace GameServer
{
	public partial class GameServerHost
	{
		private CallHandler GameCall(int rpcType)
		{
			switch ((RpcType)rpcType)
			{
				case RpcType.Ping: return (a, r) => new ProtoItem();
				case RpcType.Sync: return Sync;
				case RpcType.UpdateProfileAudit: return UpdateProfileAudit;
				case RpcType.UpdateLeagueRoom: return UpdateLeagueRoom;
				case RpcType.ConsumeRewards: return ConsumeRewards;
				case RpcType.GetLeaderboard: return GetLeaderboard;
				case RpcType.StartPurchase: return StartPurchase;
				case RpcType.ConsumePurchase: return ConsumePurchase;
				case RpcType.CompleteRestoreAudit: return CompleteRestoreAudit;
				case RpcType.StartEventMission: return StartEventMission;
				case RpcType.CompleteEventMission: return CompleteEventMission;
				case RpcType.StartEvent: return StartEvent;
				default: return null;
			}
		}

		private ProtoItem Sync(Account account, Request request)
		{
			Body<SyncReq>(request);
			if (account.Profile != null)
			{
				account.Profile.IsInMaintenanceMode = !string.IsNullOrEmpty(MaintenanceFile) && File.Exists(MaintenanceFile);
			}
			Note((account.Profile == null ? "no profile" : account.Profile.IsInMaintenanceMode ? "profile held, in maintenance" : "profile held")
				+ (account.RestorePending ? ", restore pending" : ""));
			return new SyncResp
			{
				userProfile = account.Profile,
				restorePending = account.RestorePending,
				isDebug = false,
				leagueRoom = Room(account, account.LeagueTier),
				rewards = null
			};
		}

		private ProtoItem UpdateProfileAudit(Account account, Request request)
		{
			account.StoreProfile(Body<UpdateProfileAuditReq>(request).userProfile);
			Note("high score " + account.HighScore);
			return new UpdateProfileAuditResp();
		}

		/// <summary>The room of the requested tier; with a profile it is a promotion to that tier.</summary>
		private ProtoItem UpdateLeagueRoom(Account account, Request request)
		{
			var update = Body<UpdateLeagueRoomReq>(request);
			if (update.userProfile != null)
			{
				account.StoreProfile(update.userProfile);
				account.LeagueTier = update.leagueTier;
				Note("promoted to tier " + update.leagueTier);
			}
			return new UpdateLeagueRoomResp { leagueRoom = Room(account, update.leagueTier) };
		}

		private ProtoItem ConsumeRewards(Account account, Request request)
		{
			var consume = Body<ConsumeRewardsReq>(request);
			account.StoreProfile(consume.userProfile);
			account.ConsumedRewards.AddRange(consume.rewardIds ?? new string[0]);
			Note(string.Join(",", consume.rewardIds ?? new string[0]));
			return new ConsumeRewardsResp();
		}

		private ProtoItem GetLeaderboard(Account account, Request request)
		{
			var query = Body<GetLeaderboardReq>(request);
			List<Account> ranked = Ranked();
			int me = ranked.IndexOf(account);
			return new GetLeaderboardResp
			{
				Players = ranked.Skip(Math.Max(0, query.offset)).Take(Math.Max(0, query.count)).Select(a => a.Entry()).ToArray(),
				MyPosition = query.includeMyPosition && me >= 0 ? me + 1 : -1
			};
		}

		private ProtoItem StartPurchase(Account account, Request request)
		{
			var start = Body<StartPurchaseReq>(request);
			bool known = game.InAppPurchaseChestDatabase.Any(c => c.id == start.inAppPurchaseChestId);
			account.StartedPurchaseChestId = known ? start.inAppPurchaseChestId : null;
			Note(start.inAppPurchaseChestId + (known ? "" : ": not in the config"));
			return new StartPurchaseResp { result = known ? StartPurchaseResult.Ok : StartPurchaseResult.ChestNotAvailable };
		}

		/// <summary>
		/// One result for the purchase in the receipt. Accepted only for a receipt of the store
		/// stand-in (its token is the Base64 of the receipt JSON without the token) for a SKU of the
		/// config; the rewards are those of the chest the SKU buys.
		/// </summary>
		private ProtoItem ConsumePurchase(Account account, Request request)
		{
			var consume = Body<ConsumePurchaseReq>(request);
			var result = new ConsumePurchaseResult { result = PurchaseResult.Rejected };
			var response = new ConsumePurchaseResp { consumedPurchaseResults = new[] { result } };
			JObject receipt = ReadReceipt(consume.receiptJson);
			if (receipt == null)
			{
				Note("not a store receipt");
				return response;
			}
			string orderId = (string)receipt["orderId"];
			string sku = (string)receipt["sku"];
			result.skuId = sku;
			result.transactionId = orderId;
			InAppPurchaseChestTemplate iapChest =
				game.InAppPurchaseChestDatabase.FirstOrDefault(c => c.id == account.StartedPurchaseChestId && c.sku_id == sku) ??
				game.InAppPurchaseChestDatabase.FirstOrDefault(c => c.sku_id == sku);
			if (iapChest == null)
			{
				Note("no chest sells " + sku);
				return response;
			}
			result.inAppPurchaseChestId = iapChest.chest_id;
			// An order accepted for any account is not accepted again.
			if (accounts.Values.Any(a => a.AcceptedOrders.Contains(orderId)))
			{
				result.result = PurchaseResult.AlreadyConsumed;
				Note(orderId + " already consumed");
				return response;
			}
			account.AcceptedOrders.Add(orderId);
			account.StartedPurchaseChestId = null;
			result.result = PurchaseResult.Accepted;
			response.rewards = ChestRewards(iapChest.chest_id).Select(r => Granted(r, receipt)).ToArray();
			Note(orderId + " accepted, chest " + iapChest.chest_id);
			return response;
		}

		private ProtoItem CompleteRestoreAudit(Account account, Request request)
		{
			account.RestorePending = false;
			Note("restore confirmed, " + account.Clide);
			return new ProtoItem();
		}

		private ProtoItem StartEvent(Account account, Request request)
		{
			var start = Body<StartEventReq>(request);
			account.StartedEvents.Add(start.eventId);
			Note(start.eventId);
			return new StartEventResp { result = StartEventResult.Ok };
		}

		private ProtoItem StartEventMission(Account account, Request request)
		{
			var start = Body<StartEventMissionReq>(request);
			account.StartedMissions.Add(start.eventId + "/" + start.missionId);
			Note(start.eventId + "/" + start.missionId);
			return new StartEventMissionResp();
		}

		private ProtoItem CompleteEventMission(Account account, Request request)
		{
			var complete = Body<CompleteEventMissionReq>(request);
			account.StoreProfile(complete.userProfile);
			account.CompletedMissions.Add(complete.eventId + "/" + complete.missionId);
			Note(complete.eventId + "/" + complete.missionId);
			return new CompleteEventMissionResp();
		}

		/// <summary>
		/// The player, the other accounts of the tier (best first) and the tier's boss (clide "BOSS",
		/// its score the tier's BossScoreToBeat), at most a full room.
		/// </summary>
		private LeagueRoomTO Room(Account account, int tier)
		{
			int size = Math.Max(1, game.GlobalConfig != null && game.GlobalConfig.MaxPlayersPerRoom > 0 ? game.GlobalConfig.MaxPlayersPerRoom : 10);
			LeagueRoomTemplate league = game.GetLeagueRoom(tier);
			LeagueRoomEntryTO[] boss = league == null ? new LeagueRoomEntryTO[0] : new[] { new LeagueRoomEntryTO
			{
				Clide = "BOSS", Score = league.BossScoreToBeat, PlayerInfo = new LeagueRoomPlayerInfoTO { Name = "BOSS", ProfileImage = "", Level = 1 }
			} };
			IEnumerable<Account> others = Ranked().Where(a => a != account && a.LeagueTier == tier).Take(size - 1 - boss.Length);
			return new LeagueRoomTO { Entries = new[] { account }.Concat(others).Select(a => a.Entry()).Concat(boss).ToArray() };
		}

		/// <summary>Accounts with a stored profile, by high score (best first), then clide.</summary>
		private List<Account> Ranked()
		{
			return accounts.Values.Where(a => a.Profile != null)
				.OrderByDescending(a => a.HighScore).ThenBy(a => a.Clide, StringComparer.Ordinal).ToList();
		}

		/// <summary>The receipt when it is one the store stand-in made (see OnePF.Purchase.Serialize); else null.</summary>
		private static JObject ReadReceipt(string json)
		{
			try
			{
				JObject receipt = JObject.Parse(json ?? "");
				var unsigned = (JObject)receipt.DeepClone();
				unsigned.Remove("token");
				JObject signed = JObject.Parse(Encoding.UTF8.GetString(Convert.FromBase64String((string)receipt["token"] ?? "")));
				bool complete = new[] { "itemType", "orderId", "sku", "purchaseTime", "appstoreName" }.All(k => unsigned[k] != null)
					&& !string.IsNullOrEmpty((string)unsigned["orderId"]) && !string.IsNullOrEmpty((string)unsigned["sku"]);
				return complete && JToken.DeepEquals(unsigned, signed) ? receipt : null;
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>
		/// A subscription reward as granted for a purchase: a copy with the receipt's order id and a
		/// period of SubscriptionDays from the purchase time. Other rewards as they are.
		/// </summary>
		private static Reward Granted(Reward reward, JObject receipt)
		{
			var subscription = reward as SubscriptionReward;
			if (subscription == null)
			{
				return reward;
			}
			long start = (long)receipt["purchaseTime"];
			return new SubscriptionReward
			{
				Id = subscription.Id,
				quantity = subscription.quantity,
				Weighting = subscription.Weighting,
				subscriptionConfig_id = subscription.subscriptionConfig_id,
				orderId = (string)receipt["orderId"],
				subscriptionStartTimestamp = start,
				subscriptionExpiryTimestamp = start + (long)TimeSpan.FromDays(SubscriptionDays).TotalMilliseconds
			};
		}

		/// <summary>How long a bought subscription runs.</summary>
		private const int SubscriptionDays = 30;

		/// <summary>A chest's inline rewards and the ChestTemplateItems that name it.</summary>
		private Reward[] ChestRewards(string chestId)
		{
			ChestTemplate chest = game.ChestDatabase.FirstOrDefault(c => c.id == chestId);
			IEnumerable<Reward> inline = chest != null ? chest.Rewards : new Reward[0];
			return inline.Concat(game.ChestTemplateItems.Where(r => r.chest_id == chestId)).ToArray();
		}
	}
}
