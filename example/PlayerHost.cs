using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The host's part of a player build: the scenes, the frames (paced to the wall clock so that
/// network answers arrive in game time), touches on buttons and fields, deep links, pause and
/// resume, and a print of what the screen shows.
/// </summary>
public static class PlayerHost
{
	/// <summary>Registers the scenes and loads Startup, which creates the App object.</summary>
	public static void Boot()
	{
		EngineLoop.Scenes["Startup"] = () => new GameObject("App").AddComponent<App>();
		EngineLoop.Scenes["Blank"] = () => { };
		EngineLoop.LoadScene("Startup");
	}

	/// <summary>Runs frames, each lasting at least one frame of wall-clock time.</summary>
	public static void RunFrames(int count)
	{
		var clock = Stopwatch.StartNew();
		for (int i = 1; i <= count; i++)
		{
			EngineLoop.Step();
			int ahead = (int)(i * EngineLoop.FrameSeconds * 1000 - clock.ElapsedMilliseconds);
			if (ahead > 0)
			{
				Thread.Sleep(ahead);
			}
		}
	}

	/// <summary>Runs frames until the screen shows the text; false when it did not within the time.</summary>
	public static bool WaitFor(string text, float seconds)
	{
		for (int frames = 0; frames < seconds / EngineLoop.FrameSeconds; frames++)
		{
			if (Screen().Contains(text))
			{
				return true;
			}
			RunFrames(1);
		}
		return Screen().Contains(text);
	}

	/// <summary>Taps the active button found by its object path (or the end of it) or its label.</summary>
	public static bool Tap(string query)
	{
		Button button = Find<Button>(query).LastOrDefault(b => b.IsInteractable());
		if (button == null)
		{
			return false;
		}
		button.Press();
		return true;
	}

	/// <summary>Types into the active input field found by its path or its placeholder label.</summary>
	public static bool Type(string query, string text)
	{
		InputField field = Find<InputField>(query).LastOrDefault();
		if (field == null)
		{
			return false;
		}
		field.text = text;
		return true;
	}

	/// <summary>
	/// Drags the active scroll view found by its path up by distance units (negative drags down):
	/// its content moves, and its velocity is that movement over one frame, then rests at zero.
	/// </summary>
	public static bool Scroll(string query, float distance)
	{
		ScrollRect scrollRect = Find<ScrollRect>(query).LastOrDefault();
		if (scrollRect == null || scrollRect.content == null)
		{
			return false;
		}
		scrollRect.content.anchoredPosition += new Vector2(0f, distance);
		scrollRect.velocity = new Vector2(0f, distance / EngineLoop.FrameSeconds);
		RunFrames(1);
		scrollRect.velocity = new Vector2(0f, 0f);
		return true;
	}

	/// <summary>What the screen shows: the active texts, the buttons and the labels drawn from OnGUI.</summary>
	public static string Screen()
	{
		var screen = new StringBuilder();
		foreach (GameObject root in EngineLoop.Roots)
		{
			Describe(root.transform, root.name, false, screen);
		}
		foreach (string label in EngineLoop.GuiLabels)
		{
			screen.AppendLine("(gui) " + label);
		}
		return screen.ToString();
	}

	/// <summary>A button's own texts are its label, shown with it.</summary>
	private static void Describe(Transform transform, string path, bool inButton, StringBuilder screen)
	{
		// Placeholders stand for what a prefab leaves unset: they are not on the screen.
		if (!transform.gameObject.activeSelf || transform.name.EndsWith("(placeholder)"))
		{
			return;
		}
		var button = transform.GetComponent<Button>();
		var text = transform.GetComponent<Text>();
		if (text != null && text.enabled && text.text.Length > 0 && !inButton && button == null)
		{
			screen.AppendLine(path + ": " + text.text);
		}
		if (button != null)
		{
			screen.AppendLine("[" + Label(button) + "] " + path + (button.IsInteractable() ? "" : " (disabled)"));
		}
		var field = transform.GetComponent<InputField>();
		if (field != null)
		{
			screen.AppendLine("<" + field.text + "> " + path);
		}
		foreach (Transform child in transform)
		{
			Describe(child, path + "/" + child.name, inButton || button != null, screen);
		}
	}

	private static string Label(Component component)
	{
		Text label = component.GetComponentInChildren<Text>();
		return label != null ? label.text : component.name;
	}

	/// <summary>
	/// What a touch can reach: a dialog's full-screen blocker takes the touches meant for what lies
	/// under it, so of the dialog layer only the topmost (last drawn) active dialog is reached; the
	/// layers drawn above it are.
	/// </summary>
	private static IEnumerable<T> Find<T>(string query) where T : Component
	{
		var found = new List<T>();
		Transform dialogLayer = App.Instance != null && App.Instance.RootUI != null ? App.Instance.RootUI.DialogLayer : null;
		foreach (GameObject root in EngineLoop.Roots)
		{
			Collect(root.transform, root.name, query, found, dialogLayer);
		}
		return found;
	}

	private static void Collect<T>(Transform transform, string path, string query, List<T> found, Transform dialogLayer) where T : Component
	{
		if (!transform.gameObject.activeSelf)
		{
			return;
		}
		T component = transform.GetComponent<T>();
		if (component != null && (path == query || path.EndsWith("/" + query) || string.Equals(Label(component), query, StringComparison.OrdinalIgnoreCase)))
		{
			found.Add(component);
		}
		Transform topmost = transform == dialogLayer ? transform.Cast<Transform>().LastOrDefault(c => c.gameObject.activeSelf) : null;
		foreach (Transform child in transform)
		{
			if (topmost == null || child == topmost)
			{
				Collect(child, path + "/" + child.name, query, found, dialogLayer);
			}
		}
	}

	/// <summary>Starts the server stand-in as a process of its own unless one is listening already.</summary>
	public static void EnsureServer()
	{
		var login = AppConfig.Selected().Login;
		if (IsListening(login.host, login.port))
		{
			return;
		}
		string server = Path.Combine(AppContext.BaseDirectory, "GameServer.dll");
		string log = Path.Combine(Path.GetTempPath(), "pangolin-gameserver.log");
		// Detached, so that it outlives this player; what it prints goes to its log.
		Process.Start(new ProcessStartInfo("/bin/sh", "-c \"nohup dotnet '" + server + "' --port " + login.port + " > '" + log + "' 2>&1 &\"")
		{
			UseShellExecute = false,
			WorkingDirectory = AppContext.BaseDirectory
		}).WaitForExit();
		for (int i = 0; i < 100 && !IsListening(login.host, login.port); i++)
		{
			Thread.Sleep(100);
		}
	}

	private static bool IsListening(string host, int port)
	{
		try
		{
			using (var client = new TcpClient())
			{
				return client.ConnectAsync(host, port).Wait(200) && client.Connected;
			}
		}
		catch (Exception)
		{
			return false;
		}
	}
}
