using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>The global leaderboard screen and the league room, and the rules they rest on.</summary>
public class LeaderboardTests : TestData
{
	private readonly int port = FreePort();

	private const string Rows = "GlobalLeaderboardMenu(Clone)/Leaderboard/Scroll/Content/LeaderboardElement(Clone)/";
	private const string Pinned = "GlobalLeaderboardMenu(Clone)/Leaderboard/MyBottom/";
	private const string LeagueRows = "LeagueViewMenu(Clone)/Room/LeaderboardElement(Clone)/";

	/// <summary>The shown rows' values of one kind ("Rank", "Name", "Score"), top to bottom.</summary>
	private static List<string> Shown(string field, string rows = Rows)
	{
		return PlayerHost.Screen().Split('\n').Where(l => l.Contains(rows + field + ": "))
			.Select(l => l.Substring(l.IndexOf(": ") + 2)).ToList();
	}

	/// <summary>Others with high scores 1000, 2000 … count*1000 (best first: Rival{count} … Rival1).</summary>
	private static void AddRivals(GameServerHost server, int count, int leagueTier = 1)
	{
		for (int i = 1; i <= count; i++)
		{
			server.AddPlayer("Rival" + i, i * 1000, leagueTier);
		}
	}

	/// <summary>Runs a model fetch to its end as the game runs it.</summary>
	private static void Fetch(GlobalLeaderboardModel model, int offset, int count)
	{
		bool done = false;
		App.Instance.StartCoroutine(Done(model.FetchRange(offset, count), () => done = true));
		Assert.True(RunUntil(() => done, 20));
	}

	private static System.Collections.IEnumerator Done(System.Collections.IEnumerator routine, System.Action then)
	{
		yield return routine;
		then();
	}

	[Fact]
	public void TheLeaderboardButtonListsTheRankedHighScoresPinsThePlayersRowAndLoadsMorePagesOnScroll()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 45);
			StartAtTheMainMenu(port);
			Assert.True(RunUntil(() => server.HighScores.Any(e => e.Clide == Profile.ServerClide), 10));
			Assert.True(PlayerHost.Tap("Leaderboard"));
			Assert.True(RunUntil(() => Shown("Rank").Count > 0, 10));
			RunUntil(() => false, 0.5f);

			Assert.Equal(new[] { "1", "2", "3" }, Shown("Rank"));
			Assert.Equal(new[] { "Rival45", "Rival44", "Rival43" }, Shown("Name"));
			Assert.Equal(new[] { "45,000", "44,000", "43,000" }.Select(s => s.Replace(",", "")), Shown("Score").Select(s => s.Replace(",", "")));
			// Ann has no score yet: last of 46, pinned at the bottom.
			Assert.Contains(Pinned + "Rank: 46", PlayerHost.Screen());
			Assert.Contains(Pinned + "Name: Ann", PlayerHost.Screen());
			Assert.Null(App.Instance.GlobalLeaderboard.LastError);

			// The first page held ranks 1 to 40; dragging the list far down loads the next one.
			Assert.True(PlayerHost.Scroll("Leaderboard/Scroll", 4500));
			Assert.True(RunUntil(() => Shown("Rank").Contains("46"), 10));
			RunUntil(() => false, 0.5f);
			Assert.Equal("Ann", Shown("Name").Last());
			Assert.Equal(Profile.Resources.Level.ToString(), Shown("Level").Last());
			// Her own row is on screen now, so the pin is gone.
			Assert.DoesNotContain(Pinned + "Rank", PlayerHost.Screen());
		}
	}

	[Fact]
	public void WithTheServerDownTheLeaderboardShowsOffline()
	{
		StartAtTheMainMenu(port, "[Leaderboard]", 20);
		Assert.True(RunUntil(() => App.Instance.Network.State == NetworkManager.NetworkState.Disconnected, 20));
		Assert.True(PlayerHost.Tap("Leaderboard"));
		Assert.True(PlayerHost.WaitFor("Leaderboard/Offline: Offline", 5));
		Assert.DoesNotContain("Leaderboard/Loading", PlayerHost.Screen());
		Assert.Empty(Shown("Rank"));
	}

	[Fact]
	public void PromotionBringsTheLeagueScreenWithTheRoomSortedAndThePlayersPosition()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 3);
			AddRivals(server, 2, 2);
			StartAtTheMainMenu(port);

			// The Sync answer's room reached the model: the player's row from the live profile, sorted,
			// the position kept in the profile and the room cached.
			LeagueRoomModel room = App.Instance.Network.LeagueRoom;
			Assert.True(RunUntil(() => room.Entries != null, 10));
			Assert.Equal(new[] { "Rival3", "Rival2", "Rival1", "BOSS", "Ann" }, room.Entries.Select(e => e.Name));
			Assert.Equal(4, Profile.LeaguePosition);
			Assert.True(File.Exists(Application.persistentDataPath + LeagueRoomModel.LeagueCacheFilename));

			Profile.Stats.Set(StatType.HighScore, 1500);
			App.Instance.Network.CheckRequestLeagueRoom();
			Assert.True(RunUntil(() => room.Entries.Any(e => e.Score == 1500), 10));
			Assert.Equal(new[] { "Rival3", "Rival2", "Ann", "Rival1", "BOSS" }, room.Entries.Select(e => e.Name));
			Assert.Equal(2, Profile.LeaguePosition);

			int coins = Profile.Resources.Get(ResourceType.SoftCurrency1);
			App.Instance.Network.RequestLeaguePromotion(2);
			Assert.True(PlayerHost.WaitFor("Promoted!", 10));
			Assert.Equal(2, Profile.LeagueTier);
			Assert.Equal(2, server.GetAccount(Profile.ServerClide).LeagueTier);
			Assert.Equal(coins + 500, Profile.Resources.Get(ResourceType.SoftCurrency1));
			// The bar's own count got the tier's reward too.
			Assert.Equal(coins + 500, App.Instance.ResourcesView.GetComponent<ResourcesPanel>().SoftCurrency1Amount);
			Assert.True(PlayerHost.Tap("OK"));

			Assert.True(PlayerHost.WaitFor("LeagueViewMenu(Clone)/Position", 5));
			Assert.Equal(new[] { "Rival2", "Ann", "Rival1", "BOSS" }, Shown("Name", LeagueRows));
			Assert.Contains("LeagueViewMenu(Clone)/Position: Your position: 2", PlayerHost.Screen());
		}
	}

	[Fact]
	public void ARacePastTheTiersBossKillsItAndPromotesThePlayer()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 2, 2);
			StartAtTheMainMenu(port);
			LeagueRoomModel room = App.Instance.Network.LeagueRoom;
			Assert.True(RunUntil(() => room.Entries != null, 10));
			Assert.Equal(GameConfigHandler.Instance.GetLeagueRoom(1).BossScoreToBeat, room.Entries.Single(e => e.Clide == "BOSS").Score);

			// The race's score is its distance: a second in, the player is put past the boss.
			GameSessionModel session = null;
			App.Instance.ProfileUtil.CurrentProfileBus.AddListener<App.GameStartedEvent>(e => session = e.gameSessionModel, null);
			RaceAndComeBack(() => session.ActiveVehicle.Runner.Distance += 5000, true);
			Assert.Equal(1, Profile.Stats.Get(StatType.LeagueBossesKilled, StatScopeType.Global));

			// The menu's video offer may come first.
			DeclineTheVideoOffer();
			Assert.True(PlayerHost.WaitFor("Promoted!", 10));
			Assert.Equal(2, Profile.LeagueTier);
			Assert.False(Profile.LeagueBossKilled);
			Assert.Equal(2, server.GetAccount(Profile.ServerClide).LeagueTier);
			Assert.True(PlayerHost.Tap("OK"));

			Assert.True(PlayerHost.WaitFor("LeagueViewMenu(Clone)/Position", 5));
			Assert.Equal(new[] { "Ann", "Rival2", "Rival1", "BOSS" }, Shown("Name", LeagueRows));
		}
	}

	[Fact]
	public void APromotionAskedForAtStartUpKeepsTheNewTiersRoomOverTheOldTiersRefresh()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 3);
			AddRivals(server, 2, 2);
			StartAtTheMainMenu(port);
			// The tier's boss was beaten, and the app closed before the promotion was answered.
			Profile.LeagueBossKilled = true;
			Profile.MarkDirty(true);
			EngineLoop.Quit();

			// The start's catch-up asks for the promotion; the Sync then refreshes the tier 1 room.
			PlayerHost.Boot();
			Assert.True(PlayerHost.WaitFor("Promoted!", 20));
			Assert.True(PlayerHost.Tap("OK"));
			Assert.True(PlayerHost.WaitFor("LeagueViewMenu(Clone)/Position", 5));
			Assert.Equal(new[] { "Rival2", "Rival1", "BOSS", "Ann" }, Shown("Name", LeagueRows));
			NetworkManager network = App.Instance.Network;
			Assert.True(RunUntil(() => !network.NetworkRequests.Concat(network.AwaitingResponses).OfType<UpdateLeagueRoomRpcCommand>().Any(), 10));
			Assert.Equal(new[] { "Rival2", "Rival1", "BOSS", "Ann" }, network.LeagueRoom.Entries.Select(e => e.Name));
		}
	}

	[Fact]
	public void AfterARaceTheLeagueScreenShowsThePlayersRowWithTheNewScore()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartAtTheMainMenu(port);
			Assert.True(RunUntil(() => App.Instance.Network.LeagueRoom.Entries != null, 10));
			RaceAndComeBack();
			DeclineTheVideoOffer();

			Assert.True(PlayerHost.Tap("League"));
			Assert.True(PlayerHost.WaitFor("LeagueViewMenu(Clone)/Position", 5));
			int own = Shown("Name", LeagueRows).IndexOf("Ann");
			Assert.Equal(Profile.Stats.Get(StatType.HighScore, StatScopeType.Global).ToString("#,0"), Shown("Score", LeagueRows)[own]);
		}
	}

	[Fact]
	public void OfflineARaceTakesItsRivalsFromTheCachedRoom()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 3);
			StartAtTheMainMenu(port);
			Assert.True(RunUntil(() => App.Instance.Network.LeagueRoom.Entries != null, 10));
			EngineLoop.Quit();
		}

		// A new start with the server gone: no Sync, so only the cache can give the race its rivals.
		PlayerHost.Boot();
		Assert.True(PlayerHost.WaitFor("[Play]", 20));
		Assert.True(PlayerHost.Tap("Play"));
		Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Continue?"), 60));
		Assert.Matches(@"ContinueHUD\(Clone\)/(Regular/Rival/Name: Rival|Boss/Boss/Name: BOSS)", PlayerHost.Screen());
	}

	[Fact]
	public void TheModelKeepsOneContiguousCacheBubblesTheFresherOwnScoreAndKeepsTheFetchError()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			AddRivals(server, 45);
			StartAtTheMainMenu(port);
			Assert.True(RunUntil(() => server.HighScores.Any(e => e.Clide == Profile.ServerClide), 10));
			GlobalLeaderboardModel model = App.Instance.GlobalLeaderboard;
			var updated = new List<int>();
			model.OnEntryUpdated += (index, entry) => updated.Add(index);

			// Fetches go in chunks of 20; one just below the cache is appended.
			Fetch(model, 0, 10);
			Assert.True(model.HaveRangeCached(0, 20));
			Assert.False(model.HaveRangeCached(0, 21));
			Fetch(model, 20, 10);
			Assert.True(model.HaveRangeCached(0, 40));
			Assert.Equal(new[] { "Rival26", "Rival25" }, model.GetRange(19, 2).Select(e => e.PlayerInfo.Name));
			Assert.Equal(Enumerable.Range(0, 40), updated);

			// A fetch past a gap replaces the cache; one just above it is prepended.
			model.ClearCache();
			Fetch(model, 0, 20);
			Fetch(model, 40, 5);
			Assert.False(model.HaveRangeCached(0, 1));
			Assert.Equal(new[] { "Rival5", "Rival4", "Rival3", "Rival2", "Rival1", "Ann" }, model.GetRange(40, 6).Select(e => e.PlayerInfo.Name));
			Assert.Equal(46, model.GetMyPosition());
			Fetch(model, 20, 20);
			Assert.True(model.HaveRangeCached(20, 26));
			Assert.Equal("Rival25", model.GetRange(20, 1)[0].PlayerInfo.Name);

			// A new local high score the server has not ranked yet: the own row climbs to its place
			// and pushes the page's last row out; a tie leaves the other player above.
			Profile.Stats.Set(StatType.HighScore, 25500);
			Assert.False(model.HaveRangeCached(20, 1));
			Fetch(model, 0, 20);
			Fetch(model, 20, 20);
			Assert.Equal(21, model.GetMyPosition());
			Assert.Equal(Profile.ServerClide, model.GetRange(20, 1)[0].Clide);
			Assert.Equal(25500, model.GetRange(20, 1)[0].Score);
			Assert.Equal(new[] { "Rival25", "Rival7" }, model.GetRange(21, 19).Where((e, i) => i == 0 || i == 18).Select(e => e.PlayerInfo.Name));
			Assert.False(model.HaveRangeCached(0, 41));
			Assert.True(model.AmIABlackWidow());

			model.ClearCache();
			Profile.Stats.Set(StatType.HighScore, 30000);
			Fetch(model, 0, 20);
			Assert.Equal(17, model.GetMyPosition());
			Assert.Equal(new[] { "Rival30", "Ann" }, model.GetRange(15, 2).Select(e => e.PlayerInfo.Name));
			Assert.Null(model.LastError);

			// The server goes away: the fetch's error reaches the model.
			server.Stop();
			model.ClearCache();
			Fetch(model, 0, 20);
			Assert.NotNull(model.LastError);
		}
	}

	[Fact]
	public void TheRoomSortsByScoreWithTheLiveOwnRowKeepsThePositionAndReadsItsCacheBack()
	{
		// No server: the room starts from the config's bots.
		StartAtTheMainMenu(port, "[Play]", 20);
		Profile.Stats.Set(StatType.HighScore, 40);
		string me = Profile.GetServerOrLocalClide();

		LeagueRoomModel room = App.Instance.Network.LeagueRoom;
		App.Instance.Network.RefreshLeaderboardData();
		Assert.Equal(15, room.Entries.Count);
		Assert.Subset(new HashSet<string>(room.Entries.Select(e => e.Name)), new HashSet<string> { "Rusty", "Nitro", "Blaze", "Ann" });
		Assert.Equal(room.Entries.Select(e => e.Score).OrderByDescending(x => x), room.Entries.Select(e => e.Score));
		// Bots at 13 … 182 (tier 1's boss score 200 over 15): 40 is below 11 of them.
		Assert.Equal(11, Profile.LeaguePosition);
		Assert.Equal(me, room.Entries[11].Clide);

		// The cache reads back as it was written.
		var reloaded = new LeagueRoomModel();
		reloaded.StartRefresh();
		Assert.Equal(room.Entries.Select(e => e.Name + e.Score), reloaded.Entries.Select(e => e.Name + e.Score));

		// A server room: a row without player info takes it from the cache, equal scores order by
		// clide, and the server's stale copy of the own row gives way to the live profile.
		string botName = room.Entries.First(e => e.Clide == "bot0").Name;
		App.Instance.Network.RecievedLeagueRoom(new LeagueRoomTO
		{
			Entries = new[]
			{
				new LeagueRoomEntryTO { Clide = "bot0", Score = 30 },
				new LeagueRoomEntryTO { Clide = "C7", Score = 2000, PlayerInfo = new LeagueRoomPlayerInfoTO { Name = "Cy", Level = 3 } },
				new LeagueRoomEntryTO { Clide = me, Score = 9999, PlayerInfo = new LeagueRoomPlayerInfoTO { Name = "Old" } },
				new LeagueRoomEntryTO { Clide = "C9", Score = 2000, PlayerInfo = new LeagueRoomPlayerInfoTO { Name = "Di", Level = 4 } },
			}
		});
		Assert.Equal(new[] { "Di", "Cy", "Ann", botName }, room.Entries.Select(e => e.Name));
		Assert.Equal(40, room.Entries[2].Score);
		Assert.Equal(2, Profile.LeaguePosition);
		Assert.Contains("\"Di\"", File.ReadAllText(Application.persistentDataPath + LeagueRoomModel.LeagueCacheFilename));
	}
}
