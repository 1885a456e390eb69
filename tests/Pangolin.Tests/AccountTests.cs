/*
 * Drives the game as a player would, against a local game server started for each test on a free
 * port. StartGame writes that port into the selected config's login settings and boots the host;
 * the tests then wait for screen text, type into named fields and tap named buttons. The
 * constructor swaps the engine log for a StringWriter and Dispose puts it back, so OpenURL lines
 * the game writes can be asserted on. A restart is EngineLoop.Quit followed by StartGame, which
 * keeps the data under DataPath, while pointing Application.persistentDataPath elsewhere acts as a
 * second device.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using GameServer;
using UnityEngine;
using Xunit;

/// <summary>
/// Deep-link rewards, account notices (ban, maintenance, unsupported device), recovery by code,
/// dev login, and the onboarding flow that asks for a rating: through the host, as a player does.
/// </summary>
public class AccountTests : TestData
{
	private const string LaunchGiftLink = "https://go.example/launch?af_dp=launchgift";
	private const string Suspended = "Your account has been suspended.";

	/// <summary>
	/// The one port both the test's server listens on and StartGame writes into the login config;
	/// tests that start no server leave it with nothing listening.
	/// </summary>
	private readonly int port = FreePort();
	private readonly StringWriter log = new StringWriter();
	/// <summary>
	/// Read before the constructor replaces EngineLoop.Log, so Dispose can restore it; otherwise
	/// later tests would keep writing into this instance's StringWriter.
	/// </summary>
	private readonly TextWriter consoleLog = EngineLoop.Log;

	public AccountTests()
	{
		EngineLoop.Log = log;
	}

	public override void Dispose()
	{
		EngineLoop.Log = consoleLog;
		base.Dispose();
	}

	private void StartGame()
	{
		// Set before Boot so the game's first login already goes to this test's server.
		AppConfig.Selected().Login.port = port;
		PlayerHost.Boot();
	}

	/// <summary>A first start on this device: the name prompt answered, the menu up, the account on the server.</summary>
	private string StartNamed(GameServerHost server, string name)
	{
		StartGame();
		Assert.True(PlayerHost.WaitFor("What's your name?", 20));
		// The clide is set once the game has reached the server, before the name is entered;
		// waiting for it here means the value returned at the end is the account the server knows.
		Assert.True(RunUntil(() => !string.IsNullOrEmpty(App.Instance.Profile.ServerClide), 10));
		PlayerHost.Type("Name", name);
		PlayerHost.Tap("OK");
		Assert.True(PlayerHost.WaitFor("Main Menu", 10));
		// A new profile has no race played, so the first-race tutorial's prompt comes with the
		// first main menu and would cover the buttons the tests tap next.
		CloseTheTutorialPrompt(FirstRaceTutorial);
		// The profile reaches the server after the menu shows; tests that ban, recover or look up
		// this clide need it there first.
		Assert.True(RunUntil(() => server.GetProfile(App.Instance.Profile.ServerClide) != null, 20));
		return App.Instance.Profile.ServerClide;
	}

	private static int Gems
	{
		get { return App.Instance.Profile.Resources.Get(ResourceType.PremiumCurrency); }
	}

	private string BannedMarker
	{
		// The file the game leaves in its data folder when a login is refused; the tests check
		// only whether it exists.
		get { return Path.Combine(DataPath, "extra.info"); }
	}

	[Fact]
	public void ADeepLinkGivesItsChest()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartNamed(server, "Ann");
			int gems = Gems;

			// The link goes straight to the handler with the profile already loaded; its af_dp
			// value becomes the profile's DeeplinkRef, and the reward redeemed is
			// deeplink_launch_gift.
			AppsFlyerUtils.ReceiveDeepLink(LaunchGiftLink);
			Assert.True(PlayerHost.WaitFor("Gems: 25", 5));
			Assert.True(PlayerHost.Tap("Collect"));

			// For example, 100 gems before the link gives 125 after Collect.
			Assert.Equal(gems + 25, Gems);
			Assert.Contains("deeplink_launch_gift", App.Instance.Profile.RedeemedDeepLinkRewards);
			Assert.Equal("launchgift", App.Instance.Profile.DeeplinkRef);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void ARefusedLoginShowsTheSuspensionAndItsMailLink()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			string clide = StartNamed(server, "Ann");
			EngineLoop.Quit();

			// The ban is set while the game is stopped, so the next start's login is the first one
			// refused.
			server.Ban(clide);
			StartGame();
			Assert.True(PlayerHost.WaitFor(Suspended, 20));
			Assert.True(File.Exists(BannedMarker));

			Assert.True(PlayerHost.Tap("Contact support"));
			// The clide ends the mail subject, which is URL-encoded: each space as %20 and the
			// colon as %3A.
			Assert.Contains("OpenURL: mailto:support@torvinex.example?subject=Account%20suspension%20query%3A%20" + clide, log.ToString());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void MaintenanceSwitchedByTheServerShowsItsDialogUntilItEnds()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			server.MaintenanceFile = Path.Combine(DataPath, "maintenance.txt");
			StartNamed(server, "Ann");
			// Only the file's existence switches maintenance on; the pause and resume below make
			// the game contact the server again, which is how it sees the change within the wait.
			File.WriteAllText(server.MaintenanceFile, "");
			EngineLoop.Pause(true);
			EngineLoop.Pause(false);
			Assert.True(PlayerHost.WaitFor("down for maintenance", 5));

			File.Delete(server.MaintenanceFile);
			EngineLoop.Pause(true);
			EngineLoop.Pause(false);
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("down for maintenance"), 5));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void ARecoveryCodeMovesTheAccountToAnotherDevice()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			// Kept so the first device can be started again once the account has moved.
			string firstDevice = DataPath;
			string clide = StartNamed(server, "Ann");
			string code = server.IssueRecoveryCode(clide);
			EngineLoop.Quit();

			Application.persistentDataPath = Path.Combine(DataPath, "second-device");
			StartNamed(server, "Bob");
			Assert.True(PlayerHost.Tap("Options"));
			// A wrong code first; its dialog has to be closed before the field is used again.
			PlayerHost.Type("RecoveryCode", "WRONG123");
			PlayerHost.Tap("Recover");
			Assert.True(PlayerHost.WaitFor("That recovery code is not valid.", 10));
			PlayerHost.Tap("BasicDialog(Clone)/Close");
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("That recovery code is not valid."), 5));

			PlayerHost.Type("RecoveryCode", code);
			PlayerHost.Tap("Recover");
			// App.Instance and its Network are null-checked before they are read, so the poll
			// cannot throw if either is missing at some point while the recovery runs.
			Assert.True(RunUntil(() => App.Instance != null && App.Instance.Network != null && App.Instance.Profile.Name == "Ann"
				&& !App.Instance.Network.AccountRecoveryInProgress, 20));
			Assert.True(PlayerHost.WaitFor("Main Menu", 10));
			Assert.Equal(clide, App.Instance.Profile.ServerClide);
			// The restore is pending on the server until the next Sync's profile is applied and confirmed.
			Assert.True(server.GetAccount(clide).RestorePending);
			// Pausing and resuming sets off the Sync the server is waiting for.
			EngineLoop.Pause(true);
			EngineLoop.Pause(false);
			Assert.True(RunUntil(() => !server.GetAccount(clide).RestorePending, 10));
			Assert.Equal("Ann", App.Instance.Profile.Name);
			EngineLoop.Quit();

			Application.persistentDataPath = firstDevice;
			StartGame();
			// The first device still holds the account locally, but it now belongs to the second
			// device, so its start shows the moved-account notice instead of the menu.
			Assert.True(PlayerHost.WaitFor("You've moved this account to a new device", 20));
			Assert.True(PlayerHost.Tap("Contact us"));
			Assert.Contains("OpenURL: mailto:support@torvinex.example?subject=Account%20recovery%20query%3A%20" + clide, log.ToString());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheCodeOfAnAccountThatNeverSavedAProfileIsRefused()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			// Player E quits at the name prompt.
			StartGame();
			Assert.True(PlayerHost.WaitFor("What's your name?", 20));
			// The account exists on the server as soon as the clide is set, but with no name
			// entered no profile is ever saved for it.
			Assert.True(RunUntil(() => !string.IsNullOrEmpty(App.Instance.Profile.ServerClide), 10));
			string code = server.IssueRecoveryCode(App.Instance.Profile.ServerClide);
			EngineLoop.Quit();

			Application.persistentDataPath = Path.Combine(DataPath, "second-device");
			StartNamed(server, "Fay");
			Assert.True(PlayerHost.Tap("Options"));
			PlayerHost.Type("RecoveryCode", code);
			PlayerHost.Tap("Recover");
			Assert.True(PlayerHost.WaitFor("That recovery code is not valid.", 10));
			// A refused code leaves no pending restore in PlayerPrefs.
			Assert.False(PlayerPrefs.HasKey("PENDING_RESTORE_CINTA"));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void DevLoginFlushesTheProfileAndSwitchesToANewAccount()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			string clide = StartNamed(server, "Ann");
			// A local change not yet on the server; the assert on the server's profile below shows
			// the dev-login restart sends it before leaving the account.
			App.Instance.Profile.SetNameAndProfileImage("Ann2", "");
			PlayerHost.RunFrames(2);

			// The flag makes the restart create a new account, and it is consumed, as the last
			// assert checks.
			PlayerPrefs.SetString("DEV_LOGIN", "1");
			App.Instance.Restart();
			Assert.True(PlayerHost.WaitFor("What's your name?", 20));
			Assert.NotEqual(clide, App.Instance.Profile.ServerClide);
			Assert.Equal("Ann2", server.GetProfile(clide).Name);
			Assert.False(PlayerPrefs.HasKey("DEV_LOGIN"));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheRatingPhaseGivesItsRewardAndOpensTheStore()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartNamed(server, "Ann");
			// Three races played (the flow's condition).
			App.Instance.Profile.Stats.Add(StatType.GamesPlayed, 3);
			// Saved before quitting so the next start reads the three races back from disk.
			App.Instance.ProfileUtil.Save();
			EngineLoop.Quit();

			StartGame();
			// Three races also bring the upgrades tutorial's prompt, before the rating question.
			CloseTheTutorialPrompt(UpgradesTutorial);
			Assert.True(PlayerHost.WaitFor("Hey Ann, are you enjoying the game?", 5));
			int gems = Gems;
			PlayerHost.Tap("Yes");
			Assert.True(PlayerHost.WaitFor("You can tell others to join the party!", 5));
			PlayerHost.Tap("OK");
			// Tap returns false when no such button shows, so this proves one OK closed the
			// dialog.
			Assert.False(PlayerHost.Tap("OK"));
			Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("join the party"), 5));

			// The rating reward, for example 100 gems becoming 110.
			Assert.Equal(gems + 10, Gems);
			// The bar's own count got the reward too.
			Assert.Equal(Gems, App.Instance.ResourcesView.GetComponent<ResourcesPanel>().PremiumCurrencyAmount);
			Assert.Contains("OpenURL: " + GameConfigHandler.Instance.GlobalConfig.AndroidRatingURL, log.ToString());
			Assert.Contains("flow_rate_game", App.Instance.Profile.CompletedOnboardingFlows);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void AOnceOnlyTutorialPromptShowsOnTheFirstMenuItsStatHoldsOnAndNotAgain()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			// No race played yet: the first-race tutorial's prompt comes with the first main menu;
			// the player quits as it shows.
			StartGame();
			Assert.True(PlayerHost.WaitFor("What's your name?", 20));
			PlayerHost.Type("Name", "Ann");
			PlayerHost.Tap("OK");
			Assert.True(PlayerHost.WaitFor(FirstRaceTutorial, 20));
			// One more frame lets the prompt's showing be recorded before the quit.
			PlayerHost.RunFrames(1);
			EngineLoop.Quit();

			StartGame();
			// The second start waits for the resources bar, then gives a prompt thirty frames to
			// appear.
			Assert.True(PlayerHost.WaitFor("ResourcesMenu(Clone)", 20));
			PlayerHost.RunFrames(30);
			// Still no race played, so the prompt's condition holds and only its recorded showing
			// keeps it away.
			Assert.Equal(0, App.Instance.Profile.Stats.Get(StatType.GamesPlayed));
			Assert.DoesNotContain(FirstRaceTutorial, PlayerHost.Screen());
			EngineLoop.Quit();
		}
	}

	// ---- The rules the jobs rest on

	[Fact]
	public void DeepLinksWaitForTheProfileAndAreRedeemedOnce()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			StartNamed(server, "Ann");
			int gems = Gems;
			App.Instance.ProfileUtil.Save();
			EngineLoop.Quit();

			// Sent as the app opens, before the profile is loaded: held, then replayed.
			StartGame();
			// Sent before the main menu is up, so the profile is not ready when it arrives.
			AppsFlyerUtils.ReceiveDeepLink(LaunchGiftLink);
			Assert.True(PlayerHost.WaitFor("Main Menu", 20));
			// The replayed link grants its gems before its dialog is shown.
			Assert.True(RunUntil(() => Gems == gems + 25, 5));
			Assert.True(PlayerHost.WaitFor("Gems: 25", 5));
			PlayerHost.Tap("Collect");

			// The same link again: the profile's redeemed list stops a second grant.
			AppsFlyerUtils.ReceiveDeepLink(LaunchGiftLink);
			Assert.True(PlayerHost.WaitFor("This loot link has already been redeemed.", 5));
			PlayerHost.Tap("BasicDialog(Clone)/Close");

			// An af_dp value with no reward behind it.
			AppsFlyerUtils.ReceiveDeepLink("https://go.example/launch?af_dp=nosuchgift");
			Assert.True(PlayerHost.WaitFor("This loot link is not valid.", 5));
			Assert.Equal(gems + 25, Gems);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void ARecoveryThatCannotConnectLeavesTheNextAttemptFree()
	{
		// No server listens on this port.
		StartGame();
		Assert.True(PlayerHost.WaitFor("What's your name?", 20));
		PlayerHost.Type("Name", "Ann");
		PlayerHost.Tap("OK");
		Assert.True(PlayerHost.WaitFor("Main Menu", 10));
		CloseTheTutorialPrompt(FirstRaceTutorial);
		PlayerHost.Tap("Options");
		// Any code will do; the request fails before anything could check it.
		PlayerHost.Type("RecoveryCode", "ABCD2345");
		PlayerHost.Tap("Recover");
		Assert.True(PlayerHost.WaitFor("Cannot connect to server.", 10));
		PlayerHost.Tap("BasicDialog(Clone)/Close");
		Assert.True(RunUntil(() => !PlayerHost.Screen().Contains("Cannot connect to server."), 5));

		// The failed attempt must not leave the recovery marked as running, or this second tap
		// would send nothing and no dialog would show.
		PlayerHost.Tap("Recover");
		Assert.True(PlayerHost.WaitFor("Cannot connect to server.", 10));
		EngineLoop.Quit();
	}

	[Fact]
	public void AnUnsupportedDeviceModelMatchesWhateverItsCase()
	{
		// Mixed case on purpose: the notice is expected whatever the case of the model name.
		Environment.SetEnvironmentVariable("PANGOLIN_DEVICE_MODEL", "unsupportedPHONE1,1");
		try
		{
			StartGame();
			Assert.True(PlayerHost.WaitFor("What's your name?", 20));
			PlayerHost.Type("Name", "Ann");
			PlayerHost.Tap("OK");
			Assert.True(PlayerHost.WaitFor("does not support your device model", 10));
			EngineLoop.Quit();
		}
		finally
		{
			// Cleared in finally so a failed assert cannot leave the model set for later tests.
			Environment.SetEnvironmentVariable("PANGOLIN_DEVICE_MODEL", null);
		}
	}

	[Fact]
	public void TheBanMarkerShowsTheSuspensionAtOnceUntilTheServerLetsTheAccountIn()
	{
		using (GameServerHost server = GameServerHost.Start(port))
		{
			string clide = StartNamed(server, "Ann");
			EngineLoop.Quit();

			server.Ban(clide);
			StartGame();
			Assert.True(PlayerHost.WaitFor(Suspended, 20));
			EngineLoop.Quit();

			StartGame();
			// Only 5 seconds this time: the marker left by the first refusal lets the notice show
			// without waiting for the login answer.
			Assert.True(PlayerHost.WaitFor(Suspended, 5));
			// Shortens the wait between login attempts so several refused retries happen within
			// the sixty frames.
			App.Instance.Network.MininumConnectionAttemptWait = TimeSpan.FromSeconds(0.5);
			// Refused login retries while the ban lasts.
			PlayerHost.RunFrames(60);

			server.Unban(clide);
			Assert.True(RunUntil(() => App.Instance.Network.HaveDoneInitialSync, 10));
			PlayerHost.RunFrames(30);
			Assert.DoesNotContain(Suspended, PlayerHost.Screen());
			// The login the server finally accepts removes the marker.
			Assert.False(File.Exists(BannedMarker));
			EngineLoop.Quit();
		}
	}
}
