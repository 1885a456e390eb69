using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using UnityEngine;
using Xunit;

// The engine and the game keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Gives each test a fresh, empty persistent data folder (saves, prefs, config cache) with the
/// baked configs loaded, and quits the game after it, even when an assertion ended it early.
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
