/*
 * Builds one server connection from the selected app config, shares it with the game, user and CMS
 * services, and runs logins as coroutines on a GameObject kept across scenes. StartLogin picks the
 * cinta and starts Login. On success, Login stores the returned clide and cinta, marks the
 * connection authenticated and flushes the game and CMS services; on failure it clears
 * IsConnected. IsConnectInProgress stays true from StartLogin until Login ends.
 */
using System.Collections;
using com.torvinex.rpc;
using com.torvinex.rpc.userservice;
using UnityEngine;

namespace com.torvinex.network
{
	/// <summary>
	/// Owns the connection to the server (from the client settings) and its services, and logs in:
	/// with the device cinta, the pending recovered one, or none (a dev login, or a first start)
	/// for a new account.
	/// </summary>
	public class ConnectionProvider
	{
		public class Authentication
		{
			public string Clide;
			public string Cinta;
		}

		public class NetConfig
		{
			public string host;
			public int port;
		}

		public class ConfigInfo
		{
			public NetConfig NetConfig = new NetConfig();
		}

		public class ServiceInfo
		{
			public Authentication Authentication = new Authentication();
			public ConfigInfo Config = new ConfigInfo();
		}

		public class AuthenticatorInfo
		{
			public CintaProvider CintaProvider = new CintaProvider();
		}

		public class LoginInfo
		{
			public AuthenticatorInfo Authenticator = new AuthenticatorInfo();
		}

		/// <summary>Runs the connection's coroutines; lives as long as the app.</summary>
		private class Runner : MonoBehaviour
		{
		}

		private readonly Connection connection;
		private readonly Runner runner;

		public ConnectionProvider()
		{
			var go = new GameObject("ConnectionProvider");
			// Unity stops a GameObject's coroutines when it is destroyed, so this keeps a login
			// running across scene loads.
			Object.DontDestroyOnLoad(go);
			runner = go.AddComponent<Runner>();
			var login = AppConfig.Selected().Login;
			connection = new Connection(runner, login.host, login.port);
			Services.Config.NetConfig.host = login.host;
			Services.Config.NetConfig.port = login.port;
			GameService = new GameService { Connection = connection };
			UserService = new UserService { Connection = connection };
			CMSService = new PangolinCmsService { Connection = connection };
		}

		public readonly ServiceInfo Services = new ServiceInfo();
		public readonly LoginInfo LoginManager = new LoginInfo();

		public GameService GameService { get; private set; }
		public UserService UserService { get; private set; }
		public com.torvinex.cms.CMSService CMSService { get; private set; }

		public bool IsConnectInProgress { get; private set; }

		public bool IsAuthenticated
		{
			get { return connection.IsAuthenticated; }
		}

		public bool IsConnected
		{
			// StartLogin sets IsConnected true at once, so this stays false until Login succeeds.
			get { return connection.IsConnected && connection.IsAuthenticated; }
		}

		public void StartLogin(LoginStartMode mode)
		{
			IsConnectInProgress = true;
			connection.IsAuthenticated = false;
			connection.IsConnected = true;
			string cinta = CintaProvider.PendingRestoreCinta;
			bool restoring = !string.IsNullOrEmpty(cinta);
			if (!restoring)
			{
				// Reached only with no pending restore cinta: DevLogin sends an empty cinta, any
				// other mode the device's stored one.
				cinta = mode == LoginStartMode.DevLogin ? "" : LoginManager.Authenticator.CintaProvider.Cinta;
			}
			runner.StartCoroutine(Login(cinta, restoring));
		}

		/// <summary>A restoring login keeps the device's cinta: the sync adopts the recovered one.</summary>
		private IEnumerator Login(string cinta, bool restoring)
		{
			var cmd = new LoginCommand(cinta);
			yield return UserService.ExecuteCoroutine(cmd);
			LoginResp response = cmd.Response;
			// Both the call and the server must succeed; response.status is read only once the
			// call has succeeded.
			if (cmd.CallStatus.Status == NetworkCallStatus.Success && response.status == ReqRepStatus.OK)
			{
				Services.Authentication.Clide = connection.Clide = response.clide;
				Services.Authentication.Cinta = connection.Cinta = response.cinta;
				if (!restoring)
				{
					// A restoring login leaves the device's cinta as it was.
					LoginManager.Authenticator.CintaProvider.Cinta = response.cinta;
				}
				// Set before the flushes, so the flushed services see an authenticated connection.
				connection.IsAuthenticated = true;
				GameService.Flush();
				CMSService.Flush();
			}
			else
			{
				connection.IsConnected = false;
				// LoginCommand sets Response only in HandleResponse, so it is null when no reply
				// was handled.
				if (response != null && response.status == ReqRepStatus.FORBIDDEN)
				{
					Logger.WarnCh("Login", "The server refused this account's login");
					App.Instance.Network.OnBanInfo(true);
				}
			}
			// Cleared on both outcomes, after the flags above are settled.
			IsConnectInProgress = false;
		}
	}
}
