/*
 * Boots the game through the player host against an in-process game server on a port picked per
 * test instance, and checks start-up three ways. A new player is asked for a name, reaches the
 * main menu, and the server keeps that name. A second start loads the saved profile without
 * asking; profile changes made while no server listens are queued on disk and reach the server on
 * a later start. With no server, a cached config that is not allowed for this client is dropped
 * for the baked one, and the connection is retried once a server starts.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>Start-up to the main menu through the host, as a player starts the game.</summary>
public class StartupTests : TestData
{
	private readonly int port = FreePort();

	/// <summary>Starts the game against a server at the given port (none need be listening).</summary>
	private static void StartGame(int serverPort)
	{
		// Set before Boot, so the game it starts connects to this port.
		AppConfig.Selected().Login.port = serverPort;
		PlayerHost.Boot();
	}

	private static string ServerClide
	{
		// Each link is checked before it is read, so this can be polled from the first frames,
		// before the App or its profile exist; it is empty until then, which is why callers wait
		// for Length > 0.
		get { return App.Instance != null && App.Instance.ProfileUtil != null && App.HasProfile ? App.Instance.Profile.ServerClide ?? "" : ""; }
	}

	/// <summary>The name in the profile the server holds for this player; null for none.</summary>
	private static string NameOnServer(GameServerHost server)
	{
		var profile = server.GetProfile(ServerClide);
		return profile != null ? profile.Name : null;
	}

	private string[] QueuedRequestFiles()
	{
		// Every file in the queue folder except those ending in persistentId; the second test
		// compares their count with the queued requests, one file per request.
		return Directory.GetFiles(Path.Combine(DataPath, "network-transactions")).Where(f => !f.EndsWith("persistentId")).ToArray();
	}

	[Fact]
	public void StartUpReachesTheMainMenuAndTheServerKeepsTheNamedProfile()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartGame(port);
			Assert.True(PlayerHost.WaitFor("What's your name?", 20));
			Assert.True(RunUntil(() => ServerClide.Length > 0, 10));
			PlayerHost.Type("Name", "Ann");
			PlayerHost.Tap("OK");

			Assert.True(PlayerHost.WaitFor("Main Menu", 10));
			Assert.True(RunUntil(() => NameOnServer(server) == "Ann", 20));
			Assert.True(RunUntil(() => App.Instance.PendingConfigLoaders.Count == 2, 10));
			string screen = PlayerHost.Screen();
			Assert.Contains("ResourcesMenu(Clone)/Fuel", screen);
			Assert.Contains("StereoUI(Clone)/SongDetails/Track", screen);
			Assert.DoesNotContain("What's your name?", screen);
			Assert.Equal("cms-1", App.Instance.PendingConfigLoaders.First().ServerInfo.version);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheSavedProfileLoadsAndRequestsQueuedOfflineReachTheServerOnTheNextStart()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartGame(port);
			PlayerHost.WaitFor("What's your name?", 20);
			RunUntil(() => ServerClide.Length > 0, 10);
			PlayerHost.Type("Name", "Ann");
			PlayerHost.Tap("OK");
			Assert.True(RunUntil(() => NameOnServer(server) == "Ann", 20));
			EngineLoop.Quit();

			// A fresh free port has no listener, so this start is offline and the name changes
			// below can only be queued.
			StartGame(FreePort());
			Assert.True(PlayerHost.WaitFor("Main Menu", 20));
			Assert.DoesNotContain("What's your name?", PlayerHost.Screen());
			App.Instance.Profile.SetNameAndProfileImage("Ann2", "");
			PlayerHost.RunFrames(2);
			App.Instance.Profile.SetNameAndProfileImage("Ann3", "");
			PlayerHost.RunFrames(2);
			// The newer profile upload replaces the older one still queued, in the log too.
			Assert.Single(App.Instance.Network.NetworkRequests.OfType<UpdateProfileAuditCommand>());
			Assert.Equal(App.Instance.Network.NetworkRequests.Count, QueuedRequestFiles().Length);
			EngineLoop.Quit();

			// As if the last upload were long ago, so the replayed one is not held back.
			PlayerPrefs.DeleteKey("pangolin.LastProfileSendTime");
			// Back to the server's port, so the queued requests are sent on this start.
			StartGame(port);
			Assert.True(RunUntil(() => NameOnServer(server) == "Ann3", 20));
			Assert.True(RunUntil(() => QueuedRequestFiles().Length == 0, 5));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void WithoutServerAnIncompatibleCacheIsDroppedAndTheConnectionIsRetried()
	{
		var handler = GameConfigHandler.Instance;
		// A copy, so changing its version fields leaves the baked config as it is for the
		// comparison at 465.
		var cached = ProtoItemCopy(handler.BakedConfig);
		cached.version = "cms-old";
		cached.maximumClientVersion = "1.0";
		File.WriteAllBytes(handler.GetCachePath(), cached.ToBytes());
		// Loads the cache just written; the assert confirms the old version is in use before
		// start-up.
		handler.Reload();
		Assert.Equal("cms-old", handler.Data.version);

		// No server is listening yet, so the first connection attempt fails.
		StartGame(port);
		Assert.True(PlayerHost.WaitFor("What's your name?", 20));
		Assert.Equal(handler.BakedConfig.version, handler.Data.version);
		Assert.False(File.Exists(handler.GetCachePath()));
		Assert.True(RunUntil(() => App.Instance.Network.LastConnectionAttemptTime != default(DateTime)
			&& App.Instance.Network.State == NetworkManager.NetworkState.Disconnected, 10));

		// Shortens the wait between attempts, so a retry comes within the 15 s allowed below.
		App.Instance.Network.MininumConnectionAttemptWait = TimeSpan.FromSeconds(0.5);
		using (GameServerHost.Start(port))
		{
			Assert.True(RunUntil(() => App.Instance.Network.State == NetworkManager.NetworkState.Connected, 15));
			Assert.True(App.Instance.Network.HaveDoneInitialSync);
		}
		EngineLoop.Quit();
	}

	private static GameConfig ProtoItemCopy(GameConfig config)
	{
		// A round trip through bytes gives an object with no shared state with the source.
		return raksha.ProtoItem.FromBytes<GameConfig>(config.ToBytes());
	}
}
