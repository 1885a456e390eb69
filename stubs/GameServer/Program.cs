// Stand-in for the game's server: the console program. It listens on 127.0.0.1 until killed.
//   dotnet GameServer.dll [--port N] [--banned clide1,clide2] [--config-version X]
// The port defaults to the client settings beside the build (Resources/Config/AppConfig.json).
// Banned clides also come from banned.txt beside the program, re-read on each login; while
// maintenance.txt lies beside it, the server is in maintenance. Each new account gets a recovery
// code, printed to the console.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port = 0;
			string bannedList = null, configVersion = null;
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				switch (args[i])
				{
					case "--port": port = int.Parse(value); i++; break;
					case "--banned": bannedList = value; i++; break;
					case "--config-version": configVersion = value; i++; break;
					default:
						Console.Error.WriteLine("usage: GameServer [--port N] [--banned clide1,clide2] [--config-version X]");
						return 2;
				}
			}
			// No cached CMS config may stand in for the baked one.
			string dataPath = Path.Combine(Path.GetTempPath(), "GameServer-" + Environment.ProcessId);
			UnityEngine.Application.persistentDataPath = dataPath;

			GameServerHost server = GameServerHost.Start(port > 0 ? port : AppConfig.Selected().Login.port);
			server.PrintRecoveryCodes = true;
			server.ConfigVersion = configVersion ?? server.ConfigVersion;
			foreach (string clide in (bannedList ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
			{
				server.Ban(clide.Trim());
			}

			// Killed (SIGTERM) or Ctrl+C: stop listening, drop the temp folder, return.
			var stopped = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stopped.Set(); };
			using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; stopped.Set(); }))
			{
				stopped.WaitOne();
			}
			server.Stop();
			try
			{
				Directory.Delete(dataPath, true);
			}
			catch (IOException)
			{
			}
			return 0;
		}
	}
}
