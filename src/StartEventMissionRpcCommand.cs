/*
 * Persisted command that sends an event id and mission id to start a mission and ignores the
 * response body. Both ids round-trip through PersistedStartEventMission, so a reloaded command
 * sends the same pair.
 */
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class StartEventMissionRpcCommand : AbstractPersistedGameServiceRpc<StartEventMissionReq, StartEventMissionResp, PersistedStartEventMission> {

	string eventId;
	string missionId;

	/// <summary>
	/// The transaction log needs this constructor: it creates instances by reflection and then
	/// fills them through Load.
	/// </summary>
	public StartEventMissionRpcCommand() {}

	public StartEventMissionRpcCommand(string eventId, string missionId) {
		this.eventId = eventId;
		this.missionId = missionId;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.StartEventMission; }
	}
	
	protected override void PopulateRequest(StartEventMissionReq request) {
		request.eventId = eventId;
		request.missionId = missionId;
	}

	protected override void HandleResponse(StartEventMissionResp response) {}

	/// <summary>
	/// Ignores the later request and gives the same answer for every one.
	/// </summary>
	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent)
	{
		return NetworkRequestSupercedability.DoesNotSupercede;
	}

	protected override void Load(PersistedStartEventMission item) {
		eventId = item.eventId;
		missionId = item.missionId;
	}

	public override PersistedStartEventMission SaveImpl() {
		return new PersistedStartEventMission() {
			eventId = eventId,
			missionId = missionId
		};
	}

	/// <summary>
	/// Returning false means dispatch leaves the last profile send time alone.
	/// </summary>
	public override bool DoesSendProfile() {
		return false;
	}

	public override string ToString()
	{
		return this.GetType().Name + " eventId: " + eventId + " missionId: " + missionId;
	}
}
