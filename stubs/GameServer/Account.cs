// Stand-in for the game's server: what it keeps for one account (in memory only).
using System.Collections.Generic;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

namespace GameServer
{
	/// <summary>
	/// One account: its ids, the last profile it sent, its league tier and high score, and what the
	/// event and purchase calls told the server. Read it through GameServerHost.GetAccount.
	/// </summary>
	public class Account
	{
		public readonly string Clide;

		/// <summary>The device token the account logs in with; a recovery gives it a new one.</summary>
		public string Cinta { get; internal set; }

		/// <summary>The last profile the account sent; null until it sends one.</summary>
		public UserProfileTO Profile { get; internal set; }

		/// <summary>The HighScore stat (Global) of the stored profile.</summary>
		public long HighScore { get; internal set; }

		/// <summary>
		/// The league tier: the one of the last promotion, or a higher one of a stored profile (a
		/// profile sent before its promotion's answer arrived does not take the tier back); 1 at first.
		/// </summary>
		public int LeagueTier { get; internal set; } = 1;

		/// <summary>Set when a recovery code is consumed; its Syncs say restorePending until CompleteRestoreAudit.</summary>
		public bool RestorePending { get; internal set; }

		/// <summary>The IAP chest id of the last StartPurchase; null when none.</summary>
		public string StartedPurchaseChestId { get; internal set; }

		public readonly List<string> StartedEvents = new List<string>();

		/// <summary>"eventId/missionId" of each StartEventMission.</summary>
		public readonly List<string> StartedMissions = new List<string>();

		/// <summary>"eventId/missionId" of each CompleteEventMission.</summary>
		public readonly List<string> CompletedMissions = new List<string>();

		/// <summary>The reward ids of each ConsumeRewards, in order.</summary>
		public readonly List<string> ConsumedRewards = new List<string>();

		/// <summary>The order ids of the purchases accepted for this account.</summary>
		public readonly List<string> AcceptedOrders = new List<string>();

		internal Account(string clide, string cinta)
		{
			Clide = clide;
			Cinta = cinta;
		}

		internal void StoreProfile(UserProfileTO profile)
		{
			if (profile == null)
			{
				return;
			}
			Profile = profile;
			if (profile.LeagueTier > LeagueTier)
			{
				LeagueTier = profile.LeagueTier;
			}
			HighScore = 0;
			foreach (StatEntryTO stat in profile.Stats)
			{
				if (stat != null && stat.Stat == StatType.HighScore)
				{
					HighScore = stat.Amount;
				}
			}
		}

		/// <summary>The account's row in a league room or leaderboard.</summary>
		internal LeagueRoomEntryTO Entry()
		{
			var info = new LeagueRoomPlayerInfoTO { Name = Clide, ProfileImage = "", Level = 1 };
			if (Profile != null)
			{
				info.Name = string.IsNullOrEmpty(Profile.Name) ? Clide : Profile.Name;
				info.ProfileImage = Profile.ProfileImage ?? "";
				foreach (Resource resource in Profile.Resources)
				{
					if (resource != null && resource.type == ResourceType.Level)
					{
						info.Level = resource.amount;
					}
				}
			}
			return new LeagueRoomEntryTO { Clide = Clide, Score = HighScore, PlayerInfo = info };
		}
	}
}
