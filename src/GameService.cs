/*
 * RPC client for the service named gameservice, which stamps batch and request headers. Each batch
 * gets the current client time. Each request header gets config versions, time and analytics data.
 * These come from the command itself when it is persisted, and from current state otherwise. In
 * the Unity editor the config versions are then replaced. Batch and response headers are accepted
 * without any checks.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using raksha;
using com.torvinex.rpc;
using com.torvinex.network;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;

public class GameService : AbstractRpcService<BatchRequestHeader, BatchResponseHeader, RequestHeader, ResponseHeader> {

	public GameService() {}

	public override string ServiceName {
		get { return "gameservice"; }
	}

	protected override void PopulateBatchRequestHeader(BatchRequestHeader header) {
		header.clientUtcTimeMs = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
	}

	protected override bool ReceivedBatchResponseHeader (BatchResponseHeader header) {
		return true;
	}

	protected override void PopulatePreRequestHeader(RequestHeader header, IAuditCommand cmd) {}

	protected override void PopulatePostRequestHeader(RequestHeader header, IAuditCommand cmd) {
		// Version info is used by the server to upgrade messages in transaction logs.
		// If we're persisting it, we want the original version stamp at the time the message was created.
		IPersistedNetworkRequest persisted = cmd as IPersistedNetworkRequest;

		if (persisted != null) {
			persisted.PopulateHeader(header);
		} else {
			header.gameConfigVersion = GameConfigHandler.Instance.Data.GetVersion();
			header.langConfigVersion = LangConfigHandler.Instance.Data.GetVersion();
			header.clientUtcTimeMs = DateUtils.DateTimeToUnixMs(DateTime.UtcNow);
			header.analyticsData = CreateAnalyticsData();
		}

		// This runs after either branch, so persisted commands get the editor override too; an
		// empty or null fake value falls back to the UNITY_DEVELOPMENT marker.
		if (Application.isEditor) {
			if (!String.IsNullOrEmpty(App.Instance.FakeGameConfigVersionForServer)) {
				header.gameConfigVersion = App.Instance.FakeGameConfigVersionForServer;
			} else {
				header.gameConfigVersion = "UNITY_DEVELOPMENT";
			}
			if (!String.IsNullOrEmpty(App.Instance.FakeLangConfigVersionForServer)) {
				header.langConfigVersion = App.Instance.FakeLangConfigVersionForServer;
			} else {
				header.langConfigVersion = "UNITY_DEVELOPMENT";
			}
		}
	}

	protected override bool ReceivedResponseHeader(ResponseHeader header) {
		return true;
	}

	public override void Queue(IAuditCommand cmd) {
		base.Queue(cmd);
	}

	/// <summary>
	/// Logs each executed command on the comms channel before handing it to the base service.
	/// </summary>
	public override void Execute(IRpcCommand cmd) {
		Logger.InfoCh("comms", "Executing command ", cmd);
		base.Execute(cmd);
	}

	/// <summary>
	/// Builds app, session and client analytics; when no profile is loaded, the player local id is
	/// an empty string.
	/// </summary>
	public static AnalyticsDataTO CreateAnalyticsData() {
		return new AnalyticsDataTO() {
			app = new AnalyticsAppDataTO {
				id = PangolinAnalytics.GetAppId(),
				version = BuildConfig.Version
			},
			session = new AnalyticsSessionDataTO {
				id = PangolinAnalytics.GetSessionId().ToString(),
				startTime = DateUtils.DateTimeToUnixMs(PangolinAnalytics.SessionStartTime) },
			client = new AnalyticsClientDataTO {
				playerLocalId = App.HasProfile ? App.Instance.Profile.LocalClide : string.Empty
			}
		};
	}
}
