using System;
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;

/// <summary>
/// Plain RPC command outside the game service base, so it sets its type code directly.
/// </summary>
public class SyncRpcCommand : AbstractRpcCommand<SyncReq, SyncResp> {

	public SyncRpcCommand() {}
	private const string CINTA_KEY = "CINTA";

	public override int RpcTypeCode {
		get { return (int)RpcType.Sync; }
	}

	protected override void PopulateRequest(SyncReq request) {
		var cinta = App.Instance.Network.ConnectionProvider.Services.Authentication.Cinta;
		request.deviceCinta = cinta;
		request.clientVersion = BuildConfig.Version;
		request.language = DeviceSettings.Language;
	}

	/// <summary>
	/// Passes false to OnBanInfo first, then applies the profile, its maintenance flag and the league
	/// room before SyncCommandCompleted runs.
	/// </summary>
	protected override void HandleResponse(SyncResp response) {
		App.Instance.Network.OnBanInfo(false);
		App.Instance.Network.RecievedPlayerProfile(response.userProfile, response.restorePending, response.isDebug);
		// The server switches maintenance on and off through the flag of the profile it sends.
		if (response.userProfile != null) {
			if (response.userProfile.IsInMaintenanceMode) {
				App.Instance.Profile.StartMaintenanceMode();
			} else {
				App.Instance.Profile.StopMaintenanceMode();
			}
		}
		App.Instance.Network.RecievedLeagueRoom(response.leagueRoom);
		App.Instance.Network.SyncCommandCompleted();
		App.Instance.Network.CheckRequestLeagueRoom();

		// The reward start event fires only when the response holds at least one reward.
		if (response.rewards != null && response.rewards.Length > 0) {
			App.Instance.Profile.EventBus.Fire(new PlayerProfileUtil.ServerRewardClaimStartEvent() {
				Rewards = response.rewards,
				UserInitiated = false
			});
		}
	}
}
