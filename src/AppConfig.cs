using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.sharedlang;
using Newtonsoft.Json;
using Pangolin.Utility;
using UnityEngine;

/// <summary>
/// The client settings, read once from Resources/Config/AppConfig (JSON):
/// <code>{ "Login": { "host": "127.0.0.1", "port": 47800 } }</code>
/// </summary>
public class AppConfig
{
	private const string ResourcePath = "Config/AppConfig";

	private static AppConfig selected;

	/// <summary>Where the client logs in and talks to the game and CMS services.</summary>
	public class LoginConfig
	{
		public string host;
		public int port;
	}

	public LoginConfig Login;

	public static AppConfig Selected()
	{
		if (selected == null)
		{
			TextAsset asset = Resources.Load<TextAsset>(ResourcePath);
			if (asset == null)
			{
				throw new System.IO.FileNotFoundException("No client settings at Resources/" + ResourcePath);
			}
			selected = JsonConvert.DeserializeObject<AppConfig>(asset.text);
		}
		return selected;
	}

	public static bool IsConfigCompatibleWithApp(GameConfig config)
	{
		return IsVersionInRange(BuildConfig.Version, config.minimumClientVersion, config.maximumClientVersion);
	}

	public static bool IsConfigCompatibleWithApp(LangConfig config)
	{
		return IsVersionInRange(BuildConfig.Version, config.minimumClientVersion, config.maximumClientVersion);
	}

	/// <summary>An empty bound does not limit; both bounds are inclusive.</summary>
	private static bool IsVersionInRange(string version, string minimum, string maximum)
	{
		if (!string.IsNullOrEmpty(minimum) && CompareVersions(version, minimum) < 0)
		{
			return false;
		}
		if (!string.IsNullOrEmpty(maximum) && CompareVersions(version, maximum) > 0)
		{
			return false;
		}
		return true;
	}

	/// <summary>Compares part by part; a missing part counts as 0, so 1.14 equals 1.14.0.0.</summary>
	private static int CompareVersions(string a, string b)
	{
		List<int> left = VersionCompare.ParseVersion(a).ToList();
		List<int> right = VersionCompare.ParseVersion(b).ToList();
		for (int i = 0; i < System.Math.Max(left.Count, right.Count); i++)
		{
			int l = i < left.Count ? left[i] : 0;
			int r = i < right.Count ? right[i] : 0;
			if (l != r)
			{
				return l < r ? -1 : 1;
			}
		}
		return 0;
	}
}
