using System.IO;

namespace com.torvinex.pangolin.cms
{
	/// <summary>A newer config from the CMS, waiting to be applied.</summary>
	public class ConfigLoader
	{
		public class Info
		{
			public string type;
			public string version;
		}

		private readonly ConfigHandleBase handler;
		private readonly byte[] bytes;

		public ConfigLoader(ConfigHandleBase handler, string serverVersion, byte[] bytes)
		{
			this.handler = handler;
			this.bytes = bytes;
			ClientInfo = new Info { type = handler.Name, version = handler.Version };
			ServerInfo = new Info { type = handler.Name, version = serverVersion };
		}

		public Info ClientInfo { get; private set; }
		public Info ServerInfo { get; private set; }

		/// <summary>Caches the bytes and reloads the config from them.</summary>
		public void Apply()
		{
			File.WriteAllBytes(handler.GetCachePath(), bytes);
			handler.Reload();
		}
	}
}
