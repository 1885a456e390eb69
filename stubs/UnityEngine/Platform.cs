// Stand-in for the Unity engine's platform services: Time (advanced by the host's frames), Debug
// (written to EngineLoop.Log), Application, Screen and SystemInfo (settings from the environment:
// PANGOLIN_DATA_PATH, PANGOLIN_PLATFORM, PANGOLIN_DEVICE_MODEL), PlayerPrefs (a real key/value
// store in a file under the persistent data folder), Input (no keyboard) and WWW.EscapeURL.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class Time
	{
		public static int frameCount { get; private set; }
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledDeltaTime { get; private set; }

		internal static void Advance(float seconds)
		{
			frameCount++;
			unscaledDeltaTime = seconds;
			// deltaTime always equals the unscaled value: this stub has no timeScale, unlike
			// Unity.
			deltaTime = seconds;
			time += deltaTime;
		}

		internal static void Reset()
		{
			frameCount = 0;
			time = deltaTime = unscaledDeltaTime = 0f;
		}
	}

	public static class Debug
	{
		private static void Write(string level, object message)
		{
			EngineLoop.Log.WriteLine(level + message);
		}

		public static void Log(object message)
		{
			Write("", message);
		}

		public static void LogFormat(string format, params object[] args)
		{
			Write("", string.Format(format, args));
		}

		public static void LogError(object message)
		{
			Write("Error: ", message);
		}

		public static void LogException(Exception exception)
		{
			Write("Exception: ", exception);
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		Android = 11,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static class Application
	{
		private static string persistentPath;
		private static RuntimePlatform? runtimePlatform;

		/// <summary>The folder for saved data: PANGOLIN_DATA_PATH, else ./PersistentData.</summary>
		public static string persistentDataPath
		{
			get
			{
				if (persistentPath == null)
				{
					persistentPath = Environment.GetEnvironmentVariable("PANGOLIN_DATA_PATH") ??
						Path.Combine(Environment.CurrentDirectory, "PersistentData");
					Directory.CreateDirectory(persistentPath);
				}
				return persistentPath;
			}
			// Unity's persistentDataPath has no setter. This one moves the save folder and drops
			// the cached PlayerPrefs, so the next read loads that folder's file.
			set
			{
				persistentPath = value;
				Directory.CreateDirectory(value);
				PlayerPrefs.Forget();
			}
		}

		/// <summary>PANGOLIN_PLATFORM (a RuntimePlatform name), else Android.</summary>
		public static RuntimePlatform platform
		{
			get
			{
				if (runtimePlatform == null)
				{
					string setting = Environment.GetEnvironmentVariable("PANGOLIN_PLATFORM");
					runtimePlatform = string.IsNullOrEmpty(setting) ? RuntimePlatform.Android :
						(RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), setting, true);
				}
				return runtimePlatform.Value;
			}
			set { runtimePlatform = value; }
		}

		public static string dataPath
		{
			get { return AppContext.BaseDirectory; }
		}

		public static bool isEditor
		{
			get { return false; }
		}

		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>The OS stand-in: the URL (a web page or a mail link) is printed.</summary>
		public static void OpenURL(string url)
		{
			EngineLoop.Log.WriteLine("OpenURL: " + url);
		}
	}

	public enum ScreenOrientation
	{
		Unknown = 0,
		Portrait = 1,
		PortraitUpsideDown = 2,
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1080;
		public static int height { get; private set; } = 1920;
		public static float dpi { get; set; } = 420f;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.Portrait;

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
		}
	}

	public static class SystemInfo
	{
		/// <summary>PANGOLIN_DEVICE_MODEL, else a generic phone.</summary>
		public static string deviceModel
		{
			get { return Environment.GetEnvironmentVariable("PANGOLIN_DEVICE_MODEL") ?? "Generic Android Phone"; }
		}
	}

	public static class PlayerPrefs
	{
		private static Dictionary<string, object> values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); }
		}

		private static Dictionary<string, object> Values
		{
			get
			{
				if (values == null)
				{
					values = File.Exists(FilePath) ?
						JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) :
						new Dictionary<string, object>();
				}
				return values;
			}
		}

		internal static void Forget()
		{
			values = null;
		}

		public static bool HasKey(string key)
		{
			return Values.ContainsKey(key);
		}

		public static string GetString(string key, string defaultValue = "")
		{
			object value;
			return Values.TryGetValue(key, out value) && value is string ? (string)value : defaultValue;
		}

		public static int GetInt(string key, int defaultValue = 0)
		{
			object value;
			return Values.TryGetValue(key, out value) && value is long ? (int)(long)value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			Values[key] = value;
			// Every set is written to the file at once. Unity keeps changes in memory until Save
			// or quit.
			Save();
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = (long)value;
			Save();
		}

		public static void DeleteKey(string key)
		{
			Values.Remove(key);
			Save();
		}

		public static void Save()
		{
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
		}
	}

	public enum KeyCode
	{
		None = 0,
		Escape = 27
	}

	/// <summary>There is no keyboard: no key is ever down.</summary>
	public static class Input
	{
		public static bool multiTouchEnabled { get; set; } = true;

		public static bool GetKey(KeyCode key)
		{
			return false;
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return false;
		}
	}

	public static class QualitySettings
	{
		public static int vSyncCount { get; set; }
	}

	/// <summary>Gizmos are drawn in the editor only; the player draws nothing.</summary>
	public static class Gizmos
	{
		public static Color color { get; set; } = Color.white;

		public static void DrawLine(Vector3 from, Vector3 to)
		{
		}
	}

	/// <summary>Fetches a file: URL at once; there is no package to read jar: URLs from, so they give no bytes.</summary>
	public class WWW
	{
		public WWW(string url)
		{
			Uri uri;
			if (Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
			{
				bytes = File.ReadAllBytes(uri.LocalPath);
			}
			else
			{
				bytes = new byte[0];
			}
		}

		public bool isDone
		{
			get { return true; }
		}

		public byte[] bytes { get; private set; }

		public static string EscapeURL(string s)
		{
			return Uri.EscapeDataString(s).Replace("%20", "+");
		}
	}
}
