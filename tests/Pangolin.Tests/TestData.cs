using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using UnityEngine;
using Xunit;

// The engine and the game keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test a fresh, empty persistent data folder (saves, prefs, config cache) with the
/// baked configs loaded, and quits the game after it, even when an assertion ended it early;
/// and the steps the tests share.
/// </summary>
public abstract class TestData : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "pangolin-tests", Guid.NewGuid().ToString("N"));

	protected TestData()
	{
		Application.persistentDataPath = DataPath;
		GameConfigHandler.Instance.Reload();
		LangConfigHandler.Instance.Reload();
	}

	public virtual void Dispose()
	{
		EngineLoop.Quit();
		Directory.Delete(DataPath, true);
	}

	/// <summary>The server's clock moved on by Offset, as if that much time had passed.</summary>
	protected class LaterServerTime : ServerTime
	{
		public TimeSpan Offset;

		public override DateTime GetCurrentTime()
		{
			return DateTime.UtcNow + Offset;
		}
	}

	protected static PlayerProfile Profile
	{
		get { return App.Instance.Profile; }
	}

	protected static int Get(ResourceType type)
	{
		return Profile.Resources.Get(type);
	}

	/// <summary>
	/// Starts the game against the server on port, names the player Ann, waits for the menu's text
	/// and closes the first-race tutorial's prompt over it.
	/// </summary>
	protected static void StartAtTheMainMenu(int port, string menuText = "[Play]", float seconds = 10)
	{
		AppConfig.Selected().Login.port = port;
		PlayerHost.Boot();
		Assert.True(PlayerHost.WaitFor("What's your name?", 20));
		PlayerHost.Type("Name", "Ann");
		PlayerHost.Tap("OK");
		Assert.True(PlayerHost.WaitFor(menuText, seconds));
		CloseTheTutorialPrompt(FirstRaceTutorial);
	}

	/// <summary>The prompts of the config's tutorials: on a new player's first main menu, and once two races are played.</summary>
	protected const string FirstRaceTutorial = "Tap Play and take to the road!";
	protected const string UpgradesTutorial = "Spend your coins on upgrades to go further.";

	/// <summary>Waits for the tutorial's prompt, which covers the menu, and closes it with its OK.</summary>
	protected static void CloseTheTutorialPrompt(string text)
	{
		Assert.True(PlayerHost.WaitFor(text, 20));
		Assert.True(PlayerHost.Tap("CharacterPrompt(Clone)/OK"));
		PlayerHost.RunFrames(1);
	}

	/// <summary>
	/// Plays a race from Play to the continue offer and declines it, back to the main menu;
	/// duringTheRace runs a second into it. A race past the tier's boss brings the promotion and
	/// then the league screen (after the menu's video offer, if one came back); unless the caller
	/// keeps them, they are closed as a player does.
	/// </summary>
	protected static void RaceAndComeBack(Action duringTheRace = null, bool keepThePromotion = false)
	{
		long bossesKilled = Profile.Stats.Get(StatType.LeagueBossesKilled, StatScopeType.Global);
		Assert.True(PlayerHost.Tap("Play"));
		if (duringTheRace != null)
		{
			RunGameUntil(() => false, 1);
			duringTheRace();
		}
		Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Continue?"), 60));
		RunGameUntil(() => false, 1);
		Assert.True(PlayerHost.Tap("No thanks"));
		Assert.True(RunGameUntil(() => PlayerHost.Screen().Contains("Main Menu") && !App.Instance.IsGameActive, 10));
		if (!keepThePromotion && Profile.Stats.Get(StatType.LeagueBossesKilled, StatScopeType.Global) > bossesKilled)
		{
			DeclineTheVideoOffer();
			Assert.True(PlayerHost.WaitFor("Promoted!", 10));
			Assert.True(PlayerHost.Tap("OK"));
			// Its close button answers once the screen has come in.
			Assert.True(PlayerHost.WaitFor("LeagueViewMenu(Clone)/Position", 5));
			PlayerHost.RunFrames(30);
			Assert.True(PlayerHost.Tap("LeagueViewMenu(Clone)/Close"));
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("LeagueViewMenu(Clone)"), 5));
		}
	}

	/// <summary>Declines the main menu's video offer, if one opens.</summary>
	protected static void DeclineTheVideoOffer()
	{
		if (RunUntil(() => PlayerHost.Screen().Contains("[Not now]"), 3))
		{
			Assert.True(PlayerHost.Tap("Not now"));
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("[Not now]"), 3));
		}
	}

	protected static int FreePort()
	{
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	/// <summary>Runs game frames without waiting for the clock, so a race takes game time only.</summary>
	protected static bool RunGameUntil(Func<bool> condition, float gameSeconds)
	{
		for (int frame = 0; frame < gameSeconds / EngineLoop.FrameSeconds && !condition(); frame++)
		{
			EngineLoop.Step();
		}
		return condition();
	}

	/// <summary>Runs frames, paced to the clock, until the condition holds; false if it did not in time.</summary>
	protected static bool RunUntil(Func<bool> condition, float seconds)
	{
		for (int frame = 0; frame < seconds / EngineLoop.FrameSeconds && !condition(); frame++)
		{
			PlayerHost.RunFrames(1);
		}
		return condition();
	}
}
