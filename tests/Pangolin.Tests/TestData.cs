using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine and the game keep their state in statics, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Gives each test a fresh, empty persistent data folder (saves, prefs, config cache).</summary>
public abstract class TestData : IDisposable
{
	protected readonly string DataPath = Path.Combine(Path.GetTempPath(), "pangolin-tests", Guid.NewGuid().ToString("N"));

	protected TestData()
	{
		Application.persistentDataPath = DataPath;
	}

	public virtual void Dispose()
	{
		EngineLoop.Reset();
		Directory.Delete(DataPath, true);
	}
}
