// Stand-in for the game's server: the CMS service, which serves the baked game and language
// configs as raksha bytes under the server's version label.
using System.Collections.Generic;
using com.torvinex.cms;
using com.torvinex.pangolin.config;
using com.torvinex.rpc;
using com.torvinex.sharedlang;
using raksha;

namespace GameServer
{
	public partial class GameServerHost
	{
		private byte[] bakedGameBytes, bakedLangBytes;
		private string configVersion = "cms-1";

		/// <summary>The server's copy of the baked game config: chests, SKUs and room size come from it.</summary>
		private GameConfig game;

		/// <summary>The served bytes by config name, for the current version label.</summary>
		private readonly Dictionary<string, byte[]> served = new Dictionary<string, byte[]>();

		/// <summary>
		/// The version label both configs are served under (default "cms-1"). A client that knows
		/// this version gets empty bytes; any other version gets the config.
		/// </summary>
		public string ConfigVersion
		{
			get { lock (sync) { return configVersion; } }
			set
			{
				lock (sync)
				{
					configVersion = value;
					served.Clear();
				}
				Log("configs served as version " + value);
			}
		}

		/// <summary>
		/// Reads the baked configs the way the client does, on the starting thread: through the
		/// handlers, from Resources/Config beside the build (the console program points
		/// persistentDataPath at a temp folder first, so no cached CMS config is involved).
		/// </summary>
		private void LoadConfigs()
		{
			bakedGameBytes = GameConfigHandler.Instance.BakedConfig.ToBytes();
			bakedLangBytes = LangConfigHandler.Instance.BakedConfig.ToBytes();
			game = ProtoInput.FromBytes<GameConfig>(bakedGameBytes);
		}

		private CallHandler CmsCall(int rpcType)
		{
			return rpcType == GetConfigCommand.RpcType ? GetConfig : (CallHandler)null;
		}

		private ProtoItem GetConfig(Account account, Request request)
		{
			var query = Body<GetConfigReq>(request);
			byte[] bytes;
			if (!served.TryGetValue(query.type ?? "", out bytes))
			{
				switch (query.type)
				{
					case "GameConfig":
						var gameCopy = ProtoInput.FromBytes<GameConfig>(bakedGameBytes);
						gameCopy.version = configVersion;
						bytes = gameCopy.ToBytes();
						break;
					case "LangConfig":
						var langCopy = ProtoInput.FromBytes<LangConfig>(bakedLangBytes);
						langCopy.version = configVersion;
						bytes = langCopy.ToBytes();
						break;
					default:
						throw new RpcFault(404, "no config named " + query.type);
				}
				served[query.type] = bytes;
			}
			bool current = query.knownVersion == configVersion;
			Note(query.type + (current ? " is current" : " " + query.knownVersion + " -> " + configVersion));
			return new GetConfigResp { version = configVersion, bytes = current ? new byte[0] : bytes };
		}
	}
}
