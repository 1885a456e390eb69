using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using com.torvinex.pangolin.config;
using GameServer;
using MelvaRa;
using UnityEngine;
using Xunit;

/// <summary>
/// The in-car stereo on the main menu (Android, the default platform setting) and the radio widget
/// on the iOS setting, played through the host as a player plays them.
/// </summary>
public class StereoTests : TestData
{
	private const string StereoTrack = "StereoUI(Clone)/SongDetails/Track";
	private const string StereoArtist = "StereoUI(Clone)/SongDetails/Artist";
	private const string RadioTrack = "RadioMenu(Clone)/Track";
	private const string RadioArtist = "RadioMenu(Clone)/Artist";

	private readonly int port = FreePort();
	private readonly Station[] stations = AppMusicScriptableObject.LoadAppMusic().Stations;

	public override void Dispose()
	{
		Application.platform = RuntimePlatform.Android;
		base.Dispose();
	}

	/// <summary>Starts a new player on the platform setting and names them; the music UI is showing.</summary>
	private void StartNewPlayer(RuntimePlatform platform, string shownMusic)
	{
		StartGame(platform);
		Assert.True(PlayerHost.WaitFor("What's your name?", 20));
		Assert.True(RunUntil(() => App.HasProfile && !string.IsNullOrEmpty(App.Instance.Profile.ServerClide), 10));
		PlayerHost.Type("Name", "Ann");
		PlayerHost.Tap("OK");
		Assert.True(PlayerHost.WaitFor(shownMusic + ": ", 10));
	}

	private void StartGame(RuntimePlatform platform)
	{
		Application.platform = platform;
		AppConfig.Selected().Login.port = port;
		PlayerHost.Boot();
	}

	/// <summary>The text the screen shows at the path's end; null when none is shown.</summary>
	private static string Shown(string path)
	{
		string line = PlayerHost.Screen().Split('\n').FirstOrDefault(l => l.Contains(path + ": "));
		return line == null ? null : line.Substring(line.IndexOf(path + ": ") + path.Length + 2).TrimEnd('\r');
	}

	/// <summary>The station whose track the screen shows, as an index into the station data.</summary>
	private int ShownStation(string trackPath, string artistPath)
	{
		string track = Shown(trackPath);
		string artist = Shown(artistPath);
		return Array.FindIndex(stations, s => s.Tracks.Any(t => t.Name == track && t.Artist == artist));
	}

	/// <summary>Every track of every station in order, the radio's running order.</summary>
	private Track[] AllTracks
	{
		get { return stations.SelectMany(s => s.Tracks).ToArray(); }
	}

	private int ShownRadioTrack()
	{
		return Array.FindIndex(AllTracks, t => t.Name == Shown(RadioTrack) && t.Artist == Shown(RadioArtist));
	}

	private static Sound.MusicStates Music
	{
		get { return App.Instance.Sound.MusicState; }
	}

	private static void TapAndShow(string button)
	{
		Assert.True(PlayerHost.Tap(button));
		PlayerHost.RunFrames(2);
	}

	/// <summary>Runs the frames of a placeholder track's length, and a few more, unpaced.</summary>
	private static void PlayOneTrackLength()
	{
		EngineLoop.RunFrames((int)(30f / EngineLoop.FrameSeconds) + 3);
	}

	[Fact]
	public void TheMainMenuStereoPlaysATrackSkipsAndPauses()
	{
		using (GameServerHost.Start(port))
		{
			StartNewPlayer(RuntimePlatform.Android, StereoTrack);
			string track = Shown(StereoTrack);
			Assert.NotEqual(-1, ShownStation(StereoTrack, StereoArtist));
			Assert.Equal(Sound.MusicStates.Play, Music);

			TapAndShow("SkipNext");
			Assert.NotEqual(track, Shown(StereoTrack));
			Assert.Equal(Sound.MusicStates.Play, Music);

			TapAndShow("PauseMusic");
			Assert.Equal(Sound.MusicStates.Pause, Music);
			Assert.Contains("[PlayMusic]", PlayerHost.Screen());
			Assert.DoesNotContain("[PauseMusic]", PlayerHost.Screen());

			TapAndShow("PlayMusic");
			Assert.Equal(Sound.MusicStates.Play, Music);
			Assert.Contains("[PauseMusic]", PlayerHost.Screen());
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheStereoTurnedOffAndOnAgainPlaysAndSkipsAfterAPause()
	{
		using (GameServerHost.Start(port))
		{
			StartNewPlayer(RuntimePlatform.Android, StereoTrack);
			TapAndShow("PauseMusic");
			var stereo = SAStereo.Instance;
			stereo.SetOn(false);
			Assert.Equal(Sound.MusicStates.Stop, Music);

			// The input button pressed while off starts a delayed change; turning on meanwhile plays at once, and stays on.
			stereo.InputButtonPressed();
			stereo.SetOn(true);
			EngineLoop.RunFrames((int)(3f / EngineLoop.FrameSeconds));
			Assert.True(stereo.IsPlaying());
			Assert.Equal(Sound.MusicStates.Play, Music);
			string track = Shown(StereoTrack);
			TapAndShow("SkipNext");
			Assert.NotEqual(track, Shown(StereoTrack));
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void TheRadioWidgetOnIosPlaysNextPreviousAndPauses()
	{
		using (GameServerHost.Start(port))
		{
			StartNewPlayer(RuntimePlatform.IPhonePlayer, RadioTrack);
			var widget = App.Instance.RadioView.GetComponent<RadioWidget>();
			int start = ShownRadioTrack();
			Assert.NotEqual(-1, start);
			Assert.Equal(Sound.MusicStates.Play, Music);

			TapAndShow("Next");
			Assert.Equal((start + 1) % AllTracks.Length, ShownRadioTrack());
			Assert.Same(App.Instance.RadioManager.CurrentStation.Icon, widget.RadioStationIcon.sprite);
			TapAndShow("Prev");
			Assert.Equal(start, ShownRadioTrack());
			Assert.Same(App.Instance.RadioManager.CurrentStation.Icon, widget.RadioStationIcon.sprite);

			TapAndShow("PlayPause");
			Assert.Equal(Sound.MusicStates.Pause, Music);
			Assert.Same(widget.Play, widget.PlayPauseButton.sprite);
			TapAndShow("PlayPause");
			Assert.Equal(Sound.MusicStates.Play, Music);
			Assert.Same(widget.Pause, widget.PlayPauseButton.sprite);
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void SkippingWrapsAroundTheStationsAndTracksBothWays()
	{
		using (GameServerHost.Start(port))
		{
			// The stereo's skips change station, onto a track of that station.
			StartNewPlayer(RuntimePlatform.Android, StereoTrack);
			int station = ShownStation(StereoTrack, StereoArtist);
			for (int i = 1; i <= stations.Length; i++)
			{
				TapAndShow("SkipNext");
				Assert.Equal((station + i) % stations.Length, ShownStation(StereoTrack, StereoArtist));
			}
			for (int i = 1; i <= stations.Length; i++)
			{
				TapAndShow("SkipBack");
				Assert.Equal((station + stations.Length * 2 - i) % stations.Length, ShownStation(StereoTrack, StereoArtist));
			}
			EngineLoop.Quit();

			// The radio runs through each station's tracks and on into the next or previous station.
			StartGame(RuntimePlatform.IPhonePlayer);
			Assert.True(PlayerHost.WaitFor(RadioTrack + ": ", 20));
			int track = ShownRadioTrack();
			int count = AllTracks.Length;
			for (int i = 1; i <= count; i++)
			{
				TapAndShow("Next");
				Assert.Equal((track + i) % count, ShownRadioTrack());
			}
			for (int i = 1; i <= count; i++)
			{
				TapAndShow("Prev");
				Assert.Equal((track + count * 2 - i) % count, ShownRadioTrack());
			}
			EngineLoop.Quit();
		}
	}

	[Fact]
	public void AnEndedTrackMovesTheMusicOnUnlessPausedOrMusicIsOff()
	{
		using (GameServerHost.Start(port))
		{
			StartNewPlayer(RuntimePlatform.Android, StereoTrack);
			int station = ShownStation(StereoTrack, StereoArtist);
			PlayOneTrackLength();
			Assert.Equal((station + 1) % stations.Length, ShownStation(StereoTrack, StereoArtist));
			Assert.Equal(Sound.MusicStates.Play, Music);

			string track = Shown(StereoTrack);
			TapAndShow("PauseMusic");
			PlayOneTrackLength();
			Assert.Equal(track, Shown(StereoTrack));
			Assert.Equal(Sound.MusicStates.Pause, Music);

			// With music off the stereo plays nothing after a restart, and nothing moves on.
			PlayerPrefKeys.MusicEnabledValue = false;
			EngineLoop.Quit();
			StartGame(RuntimePlatform.Android);
			Assert.True(PlayerHost.WaitFor("StereoUI(Clone)/TextDetails/Label: Game Music", 20));
			PlayOneTrackLength();
			Assert.Equal(Sound.MusicStates.Stop, Music);
			Assert.Null(Shown(StereoTrack));
			EngineLoop.Quit();

			// The radio moves on to the next track.
			PlayerPrefKeys.MusicEnabledValue = true;
			StartGame(RuntimePlatform.IPhonePlayer);
			Assert.True(PlayerHost.WaitFor(RadioTrack + ": ", 20));
			int radioTrack = ShownRadioTrack();
			PlayOneTrackLength();
			Assert.Equal((radioTrack + 1) % AllTracks.Length, ShownRadioTrack());
			Assert.Equal(Sound.MusicStates.Play, Music);
			EngineLoop.Quit();
		}
	}
}
