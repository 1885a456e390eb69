using System;
using System.IO;
using UnityEngine;

/// <summary>
/// Starts the game as a player would: the server stand-in if none is listening, the Startup scene,
/// then frames and the typed commands that stand for touch and screen (see "help").
/// Options: --data DIR (the device's data folder; a second one plays a second device),
/// --platform Android|IPhonePlayer, --device MODEL, --server-port N (instead of the client
/// settings' port), --no-server (no server stand-in is started, so the game starts offline).
/// The same settings can come from the environment (PANGOLIN_DATA_PATH, PANGOLIN_PLATFORM,
/// PANGOLIN_DEVICE_MODEL, PANGOLIN_SEED).
/// </summary>
public static class Program
{
	private const string Help =
		"commands: run [N] (frames, 30 a second) | wait TEXT (run until the screen shows it) | screen |\n" +
		"  tap LABEL-or-PATH | type FIELD TEXT | scroll PATH DISTANCE | link URL | pause | resume | quit";

	public static int Main(string[] args)
	{
		bool server = Array.IndexOf(args, "--no-server") < 0;
		args = Array.FindAll(args, a => a != "--no-server");
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			switch (args[i])
			{
				case "--data":
					Application.persistentDataPath = Path.GetFullPath(args[i + 1]);
					break;
				case "--platform":
					Application.platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true);
					break;
				case "--device":
					Environment.SetEnvironmentVariable("PANGOLIN_DEVICE_MODEL", args[i + 1]);
					break;
				case "--server-port":
					AppConfig.Selected().Login.port = int.Parse(args[i + 1]);
					break;
				default:
					Console.Error.WriteLine("unknown option " + args[i]);
					return 2;
			}
		}

		if (server)
		{
			PlayerHost.EnsureServer();
		}
		PlayerHost.Boot();
		PlayerHost.RunFrames(30);
		Console.WriteLine(Help);

		string line;
		while ((line = Console.ReadLine()) != null)
		{
			string[] words = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			string argument = words.Length > 1 ? words[1] : "";
			switch (words.Length > 0 ? words[0] : "")
			{
				case "":
					break;
				case "run":
					PlayerHost.RunFrames(argument.Length > 0 ? int.Parse(argument) : 30);
					break;
				case "wait":
					Console.WriteLine(PlayerHost.WaitFor(argument, 30f) ? "shown: " + argument : "not shown: " + argument);
					break;
				case "screen":
					Console.Write(PlayerHost.Screen());
					break;
				case "tap":
					Console.WriteLine(PlayerHost.Tap(argument) ? "tapped " + argument : "no button " + argument);
					PlayerHost.RunFrames(1);
					break;
				case "type":
					string[] field = argument.Split(new[] { ' ' }, 2);
					Console.WriteLine(PlayerHost.Type(field[0], field.Length > 1 ? field[1] : "") ? "typed" : "no field " + field[0]);
					break;
				case "scroll":
					string[] drag = argument.Split(new[] { ' ' }, 2);
					Console.WriteLine(drag.Length > 1 && PlayerHost.Scroll(drag[0], float.Parse(drag[1], System.Globalization.CultureInfo.InvariantCulture)) ? "scrolled " + argument : "no scroll view " + drag[0]);
					break;
				case "link":
					AppsFlyerUtils.ReceiveDeepLink(argument);
					PlayerHost.RunFrames(1);
					break;
				case "pause":
				case "resume":
					EngineLoop.Pause(words[0] == "pause");
					PlayerHost.RunFrames(1);
					break;
				case "quit":
					EngineLoop.Quit();
					return 0;
				default:
					Console.WriteLine(Help);
					break;
			}
		}
		EngineLoop.Quit();
		return 0;
	}
}
