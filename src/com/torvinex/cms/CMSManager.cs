using System;
using System.Collections;
using com.torvinex.pangolin.cms;

namespace com.torvinex.cms
{
	/// <summary>Asks the CMS for each config the app has, and hands on a loader for each newer one.</summary>
	public class CMSManager
	{
		private readonly CMSService service;

		public CMSManager(CMSService service)
		{
			this.service = service;
		}

		/// <summary>The player's registration time (Unix ms), which the CMS may pick a config by.</summary>
		public Func<long> GetPlayerRegistrationDate { get; set; }

		/// <summary>Ends when every config was asked for; a failed call leaves that config as it is.</summary>
		public IEnumerator Fetch(PangolinCoroutineRunner runner, ConfigHandleBase[] handlers, bool forceDownload, Action<ConfigLoader> onConfigLoaded)
		{
			foreach (ConfigHandleBase handler in handlers)
			{
				var cmd = new GetConfigCommand(new GetConfigReq
				{
					type = handler.Name,
					knownVersion = forceDownload ? "" : handler.Version,
					registrationTimestamp = GetPlayerRegistrationDate != null ? GetPlayerRegistrationDate() : 0
				});
				yield return service.ExecuteCoroutine(cmd);
				if (cmd.Response != null && cmd.Response.bytes.Length > 0)
				{
					onConfigLoaded(new ConfigLoader(handler, cmd.Response.version, cmd.Response.bytes));
				}
			}
		}
	}
}
