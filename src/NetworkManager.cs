/*
 * Runs the client's connection life cycle as one endless coroutine that steps through
 * Disconnected, Connecting and Connected. Outgoing requests from profile saves, reward claims,
 * league and event calls enter NetworkRequests and are written to a transaction log so they
 * survive restarts. While connected, requests are sent in order and moved to AwaitingResponses,
 * then removed from the list and the log once they succeed or fail. Init must run before anything
 * else, because it creates the ConnectionProvider, starts the coroutine and reloads logged
 * requests. The sync reply, account recovery and CMS config fetches also pass through here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using com.torvinex.cms;
using com.torvinex.network;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using com.torvinex.rpc;
using DG.Tweening;
using UnityEngine;
using Network;

using ELeaderboardType = com.torvinex.pangolin.model.LeaderboardType;

public class NetworkManager {
	public enum NetworkState {
		Disconnected = 0,
		Connecting,
		Connected
	}
	
	/// <summary>
	/// The setter raises OnNetworkStateChanged only when the value changes. The Disconnected
	/// assignment in Init therefore fires nothing, since the field already defaults to
	/// Disconnected.
	/// </summary>
	public NetworkState State
	{
		get { return _state; }
		private set
		{
			if (_state != value) {
				_state = value;
				OnNetworkStateChanged(_state);
			}
		}
	}
	NetworkState _state;

	public ConnectionProvider ConnectionProvider { get; private set; }

	/// <summary>
	/// True while any dispatched request has not yet been cleared by ConnectedLoop.
	/// </summary>
	public bool IsAwaitingResponses { get { return AwaitingResponses.Any(); } }
	/// <summary>
	/// Set by ForceFlushAllPending and reset at the end of every ConnectedLoop pass.
	/// </summary>
	public bool IsForceFlushPending { get; private set; }
	
	public Action<NetworkState> OnNetworkStateChanged = delegate { };
	/// <summary>
	/// ConnectToNetwork won't start a new attempt until this time plus MininumConnectionAttemptWait
	/// has passed, unless TryConnectNow was called.
	/// </summary>
	public DateTime LastConnectionAttemptTime;
	public TimeSpan MininumConnectionAttemptWait;
	/// <summary>
	/// While true, the next ConnectedLoop pass runs one CMS fetch and then clears this flag.
	/// </summary>
	public bool CheckForNewCMS = true;

	/// <summary>
	/// Holds requests that were sent and are waiting on a final status.
	/// </summary>
	public readonly List<IPersistedNetworkRequest> AwaitingResponses = new List<IPersistedNetworkRequest>();
	/// <summary>
	/// Holds requests not yet sent, oldest first. The order matters for superseding and for
	/// dispatch.
	/// </summary>
	public readonly List<IPersistedNetworkRequest> NetworkRequests = new List<IPersistedNetworkRequest>();

	public LeagueRoomModel LeagueRoom = new LeagueRoomModel();

	public Action<string> OnRecoverLogin = delegate { };
	public Action<bool> OnBanInfo = delegate { };
	
	public DateTime LastProfileSendTime
	{
		get
		{
			return lastProfileSendTime;
		}
	}
	private const string LAST_PROFILE_SEND_TIME_PREF = "pangolin.LastProfileSendTime";

	public bool AccountRecoveryInProgress { get; set; }

	DateTime lastProfileSendTime;

	/// <summary>
	/// The time is kept in memory and also saved as Unix seconds, which the constructor reads back.
	/// </summary>
	public void MarkLastProfileSendTime()
	{
		lastProfileSendTime = DateTime.UtcNow;
		int unixSecs = DateUtils.DateTimeToUnixSecs(lastProfileSendTime);
		PlayerPrefs.SetString(LAST_PROFILE_SEND_TIME_PREF, unixSecs + "");
		PlayerPrefs.Save();
	}

	private IPangolinCoroutineRunner CoroutineRunner;
	NetworkTransactionLog transactionLog;


	public bool HaveDoneInitialSync = false;
	LoginStartMode StartMode;

	/// <summary>
	/// A missing preference reads as "0", which loads as the Unix epoch. The logger is set on both
	/// closed generic service types because each closed generic type has its own static field.
	/// </summary>
	public NetworkManager()
	{
		MininumConnectionAttemptWait = TimeSpan.FromSeconds(10);

		transactionLog = new NetworkTransactionLog();

		string persistedLastRequestTime = PlayerPrefs.GetString(LAST_PROFILE_SEND_TIME_PREF, "0");
		Int64 requestTimestamp = Convert.ToInt64(persistedLastRequestTime);
		lastProfileSendTime = DateUtils.UnixSecondsToDateTime(requestTimestamp);

		var bridge = new Network.NetworkLogger();
		AbstractRpcService<com.torvinex.cms.BatchRequestHeader, com.torvinex.cms.BatchResponseHeader, com.torvinex.cms.RequestHeader, com.torvinex.cms.ResponseHeader>.NetworkLogger = bridge;
		AbstractRpcService<com.torvinex.pangolin.commands.BatchRequestHeader, com.torvinex.pangolin.commands.BatchResponseHeader, com.torvinex.pangolin.commands.RequestHeader, com.torvinex.pangolin.commands.ResponseHeader>.NetworkLogger = bridge;
	}

	/// <summary>
	/// Listeners and the ConnectionProvider are set up before the coroutine starts. Reloaded log
	/// entries go in with isNew false, so they are neither re-stored nor restamped with the current
	/// config. Any entry the superseding rules reject is dropped from the log.
	/// </summary>
	public void Init(IPangolinCoroutineRunner coroutineRunner, PlayerProfileUtil profileUtil, LoginStartMode startMode)
	{
		CoroutineRunner = coroutineRunner;
		profileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.SaveEvent>(OnProfileSave);
		profileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.ServerRewardClaimStartEvent>(OnServerRewardClaimStart);

		ConnectionProvider = new ConnectionProvider();
		State = NetworkState.Disconnected;

		StartMode = startMode;

		string cinta = CintaProvider.PendingRestoreCinta;
		// A pending restore cinta means a recovery started by RecoverAccount before a restart.
		AccountRecoveryInProgress = !String.IsNullOrEmpty(cinta);

		CoroutineRunner.StartProfiledCoroutine("NetworkTask", NetworkTask());

		var reqs = transactionLog.LoadLog();
		foreach (var r in reqs)
		{
			if (!EnqueueRequest(r, false))
			{
				transactionLog.DiscardItem(r);
			}
		}
	}
	
	/// <summary>
	/// Causes the next ConnectedLoop pass to send every queued request, even ones that would
	/// otherwise wait for dispatch.
	/// </summary>
	public void ForceFlushAllPending()
	{
		IsForceFlushPending = true;
	}

	void OnProfileSave(PlayerProfileUtil.SaveEvent e)
	{
		var entity = e.profile;
		
		entity.CheckCounters("OnProfileSave");
		
		// Profiles without a name or server clide are never queued for upload.
		if (String.IsNullOrEmpty(entity.Name) || String.IsNullOrEmpty(entity.ServerClide))
		{
			return;
		}

		var to = entity.PopulateToTO();
		if (e.needsSending)
		{
			// Setting MinValue makes LastProfileSendTime look as old as possible to anything
			// comparing against it.
			lastProfileSendTime = DateTime.MinValue;
		}

		var req = new UpdateProfileAuditCommand(to);
		EnqueueRequest(req);
	}

	/// <summary>
	/// Returns false and adds nothing when an already queued request rules the new one out. Only
	/// new requests are stamped with the current config and stored in the transaction log.
	/// </summary>
	bool EnqueueRequest(IPersistedNetworkRequest cmd, bool isNew = true)
	{
		if(isNew)
		{
			cmd.SetCurrentConfig();
		}

		bool ok = ApplySuperceding(cmd);
		if(ok)
		{
			if(isNew)
			{
				transactionLog.StoreItem(cmd);
			}
			NetworkRequests.Add(cmd);
		}
		return ok;
	}

	/// <summary>
	/// Walks the queue from newest to oldest. The walk stops at the first request with a different
	/// GameConfigVersion. For example, with a queue of A(v1), B(v2), C(v2) and a new D(v2), it
	/// checks C, then B, then stops at A, so A is never compared. A superseded request is removed
	/// from the queue and the log, and removing at x leaves the indices still to be visited
	/// unchanged.
	/// </summary>
	bool ApplySuperceding(IPersistedNetworkRequest cmd)
	{
		for (var x = NetworkRequests.Count - 1; x >= 0; x--)
		{
			var other = NetworkRequests[x];
			if (other.GameConfigVersion != cmd.GameConfigVersion)
				return true;

			switch (other.IsSupercededBy(cmd))
			{
				case NetworkRequestSupercedability.CannotGoFurtherBack:
					return true;
				case NetworkRequestSupercedability.DoesNotSupercede:
					continue;
				case NetworkRequestSupercedability.Supercedes:
					NetworkRequests.RemoveAt(x);
					transactionLog.DiscardItem(other);
					continue;
				case NetworkRequestSupercedability.NewerShouldBeDiscarded:
					return false;
			}
		}
		return true;
	}

	void OnServerRewardClaimStart(PlayerProfileUtil.ServerRewardClaimStartEvent e)
	{
		var req = ConsumeRewardsCommand.Create(e.Rewards, e.UserInitiated);
		EnqueueRequest(req);
	}

	/// <summary>
	/// Handles the sync reply. The received profile replaces the local one when applyProfile is
	/// set, in dev login, or when restoring. ClearQueue then drops every queued and awaiting
	/// request, since they belong to the old profile.
	/// </summary>
	public void RecievedPlayerProfile(UserProfileTO userProfileTo, bool applyProfile, bool isDebug)
	{
		NetworkDebugLog("Recieved profile from sync");

		if (isDebug)
		{
			LogSetup.EnablePasswordProtectedAccess();
		}

		HaveDoneInitialSync = true;

		if (StartMode == LoginStartMode.DevLogin && userProfileTo == null)
		{
			//if we are in Dev mode and got no profile, create a fresh new profile on network
			App.Instance.ProfileUtil.CreateNewPlayerIfNeeded();
		}

		string cinta = CintaProvider.PendingRestoreCinta;
		bool restoring = !String.IsNullOrEmpty(cinta);



		if (userProfileTo != null)
		{
			if (applyProfile || StartMode == LoginStartMode.DevLogin || restoring)
			{

				App.Instance.ProfileUtil.LoadFromNetwork(userProfileTo);

				// New profile, clear the command queue
				ClearQueue();
				LeagueRoom.SetSeenLeagueScores(null);


				if (!restoring)
				{
					var cmd = new CompleteRestoreAuditCommand();
					cmd.SetCurrentConfig(); // Needed because EnqueueRequest is not being used
					// Goes straight to the game service, so it is neither superseded nor written
					// to the transaction log.
					ConnectionProvider.GameService.Queue(cmd);
				}
				else
				{
					// Can't possibly be applying a profile and restoring at the same time
					ConnectionProvider.LoginManager.Authenticator.CintaProvider.Cinta = cinta;
					// The recovered cinta moves into the authenticator, and the pending copy is
					// cleared so later launches don't restore again.
					CintaProvider.PendingRestoreCinta = null;
				}
			}

		}

		// Cleared on every sync reply, whether or not a profile was applied.
		AccountRecoveryInProgress = false;

		string newClide = ConnectionProvider.Services.Authentication.Clide;

		var profile = App.Instance.Profile;
		string recentlyUsedClide = profile.ServerClide;
		// The first clide received is stored. A later different clide on the configured login host
		// means the account moved to another device, and the dialog offers to delete the local
		// profile. On any other host it is only logged, and the stored clide stays as it is.
		if (String.IsNullOrEmpty(recentlyUsedClide))
		{
			Logger.InfoCh("Login", "We got a network clide for the first time", newClide);
			profile.ServerClide = newClide;
		}
		else if (newClide != recentlyUsedClide)
		{
			string expectedHost = AppConfig.Selected().Login.host;
			string actualHost = ConnectionProvider.Services.Config.NetConfig.host;
			if (actualHost == expectedHost)
			{
				Logger.InfoCh("Login", "We got a new network clide. Assuming this account was recovered to another device. was", recentlyUsedClide, "now", newClide);
				ConfirmDialog.AppendSequence(new ConfirmDialog.Parameters(
						Lang.Tran("help-recoverycodes-migrationconfirm",
							"You've moved this account to a new device with a recovery code. This means it is no longer available to play on this device.\n\nYou can start a New Game and begin playing from scratch on this device, or contact us if this is unexpected."),
						Lang.Tran("button-newgame", "New Game"), () => { NewPlayerUtil.DeleteProfile(true); }, null,
						"UIPrefabs/RecoveryCodeMigrationConfirm"
					));
			}
			else
			{
				Logger.InfoCh("Login", "We got a new network clide. Assuming we were redirected from " + expectedHost + " to " + actualHost);
			}
		}

		//Catch the root case. If you were mid promitping while the new league boss was triumphing, you'll get the promote lock, but not get the spine from the model. 
		//You would have thought you were supposed to promote at the login screen but not got a new spine. In the case, we'll just set you back to the login scren.
		if (profile.LeagueBossKilled)
		{
			// Requests promotion to one tier above the profile's current tier.
			RequestLeaguePromotion(profile.LeagueTier + 1);
		}
	}

	/// <summary>
	/// Because of the Conditional attribute, calls to this method and the evaluation of their
	/// arguments are removed unless NETWORK_SPAM is defined.
	/// </summary>
	[System.Diagnostics.Conditional("NETWORK_SPAM")]
	void DebugPrintLeagueRoom(LeagueRoomTO room)
	{
		var sb = leagueRoomStringBuilder;
		sb.Length = 0;
		if (room == null) {
			sb.Append("room == null");
		} else if (room.Entries == null) {
			sb.Append("room.Entries == null");
		} else {
			sb.Append("League Room Info\n");
			for (int i = 0; i < room.Entries.Length; ++i) {
				var entry = room.Entries[i];

				if (entry == null) {
					sb.Append(string.Format("Entry {0} - NULL!\n", i + 1));
					continue;
				}

				sb.Append("Entry ").Append(i + 1).Append(" - name=");
				if (entry.PlayerInfo == null) {
					sb.Append("NO PLAYER INFO");
				} else {
					sb.Append(entry.PlayerInfo.Name);
				}
				sb.Append(" - score=").Append(entry.Score);
			}
		}
		NetworkDebugLog(sb.ToString());
	}

	static StringBuilder leagueRoomStringBuilder = new StringBuilder();
	public void RecievedLeagueRoom(LeagueRoomTO room)
	{
		NetworkDebugLog("RecievedLeagueRoom");
		DebugPrintLeagueRoom(room);
		LeagueRoom.RecieveNewData(room);

	}

	//refresh to get the latest between session beaten minions. ie once per session/ after opening database
	public void CheckRequestLeagueRoom()
	{
		if (LeagueRoom.Entries.Count < GameConfigHandler.Instance.GlobalConfig.MaxPlayersPerRoom)
		{
			LeagueRoomTemplate leagueRoom = GameConfigHandler.Instance.GetLeagueRoom(App.Instance.Profile.LeagueTier);
			var cmd = new UpdateLeagueRoomRpcCommand(leagueRoom);
			EnqueueRequest(cmd);
		}
	}



	/// <summary>
	/// After the first sync in dev login, later logins start in Online mode. RecievedPlayerProfile
	/// then no longer loads a profile or creates a new player because of dev login.
	/// </summary>
	public void SyncCommandCompleted()
	{
		if (StartMode == LoginStartMode.DevLogin)
		{
			StartMode = LoginStartMode.Online;
		}
	}

	
	public void RefreshLeaderboardData()
	{
		LeagueRoom.StartRefresh();
	}

	/// <param name="to">Which tier to promote the player to</param>
	public void RequestLeaguePromotion(int to)
	{
		LeagueRoomTemplate leagueRoom = GameConfigHandler.Instance.GetLeagueRoom(to);
		if (leagueRoom != null)
		{
			App.Instance.Profile.CheckCounters("RequestLeaguePromotion");
			var cmd = new UpdateLeagueRoomRpcCommand(leagueRoom, ignoreClaimSchedule: true, lockedInProfile: App.Instance.Profile.PopulateToTO());
			EnqueueRequest(cmd);
		}
	}

	/// <summary>
	/// Ends without calling responseHandler when not connected. Otherwise the command runs
	/// directly, bypassing the queue and the log.
	/// </summary>
	public IEnumerator RequestEventStart(string eventId, Action<StartEventResp> responseHandler)
	{
		if (State != NetworkState.Connected)
			yield break ;
		var cmd = new StartEventCommand(eventId, responseHandler);
		yield return ConnectionProvider.GameService.ExecuteCoroutine(cmd);
	}

	public void NotifyEventMissionStart(string eventId, string missionId)
	{
		var cmd = new StartEventMissionRpcCommand(eventId, missionId);
		EnqueueRequest(cmd);
	}

	public void NotifyEventMissionCompleted(string eventId, string missionId)
	{
		// The completion carries a profile snapshot taken at call time.
		var cmd = new CompleteEventMissionRpcCommand(eventId, missionId, App.Instance.Profile.PopulateToTO());
		EnqueueRequest(cmd);
	}

	[System.Diagnostics.Conditional("NETWORK_SPAM")]
	void NetworkDebugLog(string msg) { Logger.DebugCh("net", msg); }

	/// <summary>
	/// Each pass runs every phase whose state matches at that moment. ConnectToNetwork sets
	/// Connecting, so WaitForConnection follows in the same pass, and ConnectedLoop follows too if
	/// it reaches Connected.
	/// </summary>
	IEnumerator NetworkTask()
	{
		NetworkDebugLog("StartCoroutine - ConnectToNetwork");
		yield return null;

		while (true)
		{
			yield return null; //don't hog the thread

			if (State == NetworkState.Disconnected)
			{
				yield return CoroutineRunner.StartProfiledCoroutine("ConnectToNetwork", ConnectToNetwork());
			}

			if (State == NetworkState.Connecting)
			{
				yield return CoroutineRunner.StartProfiledCoroutine("WaitForConnection", WaitForConnection());
			}

			if (State == NetworkState.Connected)
			{
				yield return CoroutineRunner.StartProfiledCoroutine("ConnectedLoop", ConnectedLoop());
			}
		}
	}

	//if we aren't connected, we will try to connect immediately (ignoring MininumConnectionAttemptWait)
	//if we are already in progress of connecting, we will process this as if it's our first sync
	//this is to prevent the player being blocked for a long time if they are mid connect attempt, but mid failure meaning we would have to wait MininumConnectionAttemptWait seconds untill next attempt
	bool tryConnectNow = false;
	/// <summary>
	/// Returns null when already connected, which waits one frame if yielded. For a timeout of 3
	/// seconds the check interval is 1 second, and it is never less than two frames' worth of
	/// unscaled time.
	/// </summary>
	public TryConnectYieldInstruction TryConnectNow(float timeoutSeconds)
	{
		if (State == NetworkState.Disconnected || State == NetworkState.Connecting)
		{
			if (State == NetworkState.Disconnected)
				tryConnectNow = true;

			float checkFrequency = Mathf.Max(timeoutSeconds/3.0f, 2.0f*Time.unscaledDeltaTime);

			return new TryConnectYieldInstruction(this, checkFrequency, timeoutSeconds);
		}
		return null;
	}

	/// <summary>
	/// Re-entry is blocked by the flag. On success the recovered cinta is saved as pending and the
	/// app restarts, and after the restart Init and RecievedPlayerProfile finish the restore.
	/// OnRecoverLogin gets null when the connection fails, and otherwise gets whatever cinta came
	/// back.
	/// </summary>
	public IEnumerator RecoverAccount(string recoveryCode)
	{
		if (AccountRecoveryInProgress)
			yield break ;
		AccountRecoveryInProgress = true;

		if (State == NetworkState.Disconnected)
		{
			yield return App.Instance.Network.TryConnectNow(3);
		}

		if (State != NetworkState.Connected || !ConnectionProvider.IsAuthenticated)
		{
			Logger.WarnCh("auth", "Could not connect to start account recovery");
			BasicDialog.AppendSequence(Lang.Tran("help-recoverynoconnect", "Cannot connect to server."), true);
			OnRecoverLogin(null);
			AccountRecoveryInProgress = false;
			yield break ;
		}

		Logger.InfoCh("auth", "Attempting account recovery with code");
		var cmd = new RecoverLoginCommand(recoveryCode, true);
		yield return ConnectionProvider.UserService.ExecuteCoroutine(cmd);
		OnRecoverLogin(cmd.RecoveredCinta);

		if (String.IsNullOrEmpty(cmd.RecoveredCinta))
		{
			Logger.WarnCh("auth", "Account recovery failed with code");
		}
		else
		{
			Logger.InfoCh("auth", "Cinta recovered successfully with code");
			CintaProvider.PendingRestoreCinta = cmd.RecoveredCinta;
			EnvironmentPrefs.Save();
			App.Instance.Restart();
		}

		AccountRecoveryInProgress = false;
	}

	IEnumerator ConnectToNetwork()
	{
		NetworkDebugLog("StartCoroutine - ConnectToNetwork");

		NetworkDebugLog("Want to connect, but waiting until " + (LastConnectionAttemptTime + MininumConnectionAttemptWait));
		// Waits frame by frame while a game is active or starting, or until
		// LastConnectionAttemptTime plus the wait has passed. A TryConnectNow call skips this
		// wait. For example, after an attempt at time T, no new attempt starts before T plus 10
		// seconds.
		while (!tryConnectNow)
		{
			if (App.Instance.IsGameActive || App.Instance.IsStartingGame || DateTime.UtcNow < LastConnectionAttemptTime + MininumConnectionAttemptWait)
				yield return null;
			else
				break ;
		}
		NetworkDebugLog("Want to connect, and we can!  Lets try.");
		yield return null; //pass a frame
		NetworkDebugLog("ConnectToNetwork");

		// Connecting is set and the bypass flag is reset before StartLogin, so WaitForConnection
		// runs next and a later TryConnectNow call is not lost.
		State = NetworkState.Connecting;
		tryConnectNow = false;
		LastConnectionAttemptTime = DateTime.UtcNow;
		NetworkDebugLog("About to StartLogin");
		ConnectionProvider.StartLogin(StartMode);

		NetworkDebugLog("EndCoroutine - ConnectToNetwork");
	}

	IEnumerator WaitForConnection()
	{
		NetworkDebugLog("StartCoroutine - WaitForConnection");
		while(ConnectionProvider.IsConnectInProgress)
			yield return null;
		NetworkDebugLog("IsConnectInProgress=false");

		if (ConnectionProvider.IsAuthenticated)
		{
			if (!HaveDoneInitialSync)
			{
				NetworkDebugLog("HaveDoneInitialSync=false, so attempting a sync");
				SyncRpcCommand cmd = new SyncRpcCommand();
				ConnectionProvider.GameService.Queue(cmd);
				// A null CallStatus counts as pending. Once the status leaves NotStarted and
				// InProgress, the state becomes Connected whatever the outcome.
				while (cmd.CallStatus == null || cmd.CallStatus.Status == NetworkCallStatus.NotStarted || cmd.CallStatus.Status == NetworkCallStatus.InProgress)
				{
					yield return null;
				}
			}
			else
			{
				NetworkDebugLog("HaveDoneInitialSync has already been done this session");
			}
			
			NetworkDebugLog("IsAuthenticated=true, we are CONNECTED!");
			State = NetworkState.Connected;
		}
		else
		{
			NetworkDebugLog("IsAuthenticated=false, disconnected from server, will retry later");
			if (AccountRecoveryInProgress)
			{
				Logger.WarnCh("Login", "Account recovery was in progress, but net auth failed.");
			}
			// Back to Disconnected, so NetworkTask retries after the minimum wait.
			State = NetworkState.Disconnected;
		}
		NetworkDebugLog("EndCoroutine - WaitForConnection");
	}

	IEnumerator ConnectedLoop()
	{
		NetworkDebugLog("StartCoroutine - ConnectedLoop");
		while (State == NetworkState.Connected)
		{
			yield return null; //don't hog the thread

			if (!ConnectionProvider.IsConnected)
			{
				State = NetworkState.Disconnected;
				NetworkDebugLog("ConnectionProvider is disconnected");
				break;
			}

			// Requests that finished with Success or Failed leave the list before their log entry
			// is discarded. The index is decremented after RemoveAt so the next item isn't
			// skipped.
			for (int i = 0; i < AwaitingResponses.Count; i++)
			{
				IPersistedNetworkRequest request = AwaitingResponses[i];
				if (request.CallStatus != null
				    && (request.CallStatus.Status == NetworkCallStatus.Success || request.CallStatus.Status == NetworkCallStatus.Failed))
				{
					//#5707 Server Data Loss - Moved this up a few lines so that we
					//Discard the request before trying to persist. This reduces
					//the odds of a timing issue where the persist kicks in and
					//saves some data, but the request hasn't yet been discarded.
					//Pulling it out of the list first *should* ensure that the
					//transaction is not there so that we don't persist without
					//deleting (and duplicating that request on the server end)
					AwaitingResponses.RemoveAt(i--);
					transactionLog.DiscardItem(request);
				}
			}

			// Handling network logs (Sending)
			if (NetworkRequests.Count > 0)
			{
				// A flush happens when forced or when at least one request doesn't want to wait.
				// Everything up to the last such request is sent, which keeps the order intact.
				// For example, with wait, now, wait, the first two are sent and one remains.
				bool flush = IsForceFlushPending || !NetworkRequests.All(r => r.ShouldWaitForDispatch());
				if(flush)
				{
					NetworkDebugLog("Have " + NetworkRequests.Count + " NetworkRequests logs to handle. Do them now!");
					var lastIndex = NetworkRequests.FindLastIndex(r => IsForceFlushPending || !r.ShouldWaitForDispatch());
					for(int x = 0; x <= lastIndex; x++)
					{
						var netwReq = NetworkRequests[x];
						ConnectionProvider.GameService.Queue(netwReq);
						AwaitingResponses.Add(netwReq);
						netwReq.MarkDispatched();
					}
					NetworkRequests.RemoveRange(0, lastIndex + 1);

					NetworkDebugLog("Sent NetworkRequests! " + NetworkRequests.Count + " Remaining.");
				}
			}
			// Reset on every pass, so a ForceFlushAllPending call made while the queue is empty
			// has no lasting effect.
			IsForceFlushPending = false;

			if (CheckForNewCMS)
			{
				// Fetches game and language config, and queues each resulting loader on
				// App.PendingConfigLoaders. In the editor, the server's versions are also recorded
				// as fake client versions.
				CMSManager cmsManager = new CMSManager(ConnectionProvider.CMSService);
				cmsManager.GetPlayerRegistrationDate = () => DeviceSettings.RegistrationTimestamp;

				Logger.DebugCh("comms", "Starting CMS fetch");
				IEnumerator cmsFetchEnumerator = cmsManager.Fetch((PangolinCoroutineRunner)CoroutineRunner, new ConfigHandleBase[] { GameConfigHandler.Instance, LangConfigHandler.Instance }, false, (configLoader) =>
				{
					//Fake the server version, to test against the server!
					if (UnityEngine.Application.isEditor)
					{
						if (configLoader.ClientInfo.type == GameConfigHandler.Instance.Name)
						{
							App.Instance.FakeGameConfigVersionForServer = configLoader.ServerInfo.version;
						}
						else if (configLoader.ClientInfo.type == LangConfigHandler.Instance.Name)
						{
							App.Instance.FakeLangConfigVersionForServer = configLoader.ServerInfo.version;
						}
					}

					App.Instance.PendingConfigLoaders.Enqueue(configLoader);
				});

				// Wait until finished
				while (cmsFetchEnumerator.MoveNext())
				{
					yield return cmsFetchEnumerator.Current;
				}
				CheckForNewCMS = false;
				Logger.DebugCh("comms", "Finished CMS fetch");
			}
		}

		NetworkDebugLog("EndCoroutine - ConnectedLoop");
	}

	/// <summary>
	/// A null predicate clears both lists completely. Each removed request is also discarded from
	/// the transaction log.
	/// </summary>
	public void ClearQueue(Predicate<IPersistedNetworkRequest> predicate = null)
	{
		NetworkRequests.RemoveAll(req => {
			var canRemove = predicate == null || predicate(req);
			if (canRemove)
			{
				transactionLog.DiscardItem(req);
			}
			return canRemove;
		});
		AwaitingResponses.RemoveAll(req => {
			var canRemove = predicate == null || predicate(req);
			if (canRemove)
			{
				transactionLog.DiscardItem(req);
			}
			return canRemove;
		});
	}
}
