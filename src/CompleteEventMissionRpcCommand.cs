/*
 * Persisted command that reports a finished event mission by sending the event id, mission id and
 * a user profile, and ignores the response body. All three values round-trip through
 * PersistedCompleteEventMission, so a command reloaded from the transaction log sends the same
 * request.
 */
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class CompleteEventMissionRpcCommand : AbstractPersistedGameServiceRpc<CompleteEventMissionReq, CompleteEventMissionResp, PersistedCompleteEventMission> {

	string eventId;
	string missionId;
	UserProfileTO profile;


	/// <summary>
	/// The transaction log needs this parameterless constructor: it creates instances through
	/// Activator.CreateInstance and then fills them through Load.
	/// </summary>
	public CompleteEventMissionRpcCommand() {}

	public CompleteEventMissionRpcCommand(string eventId, string missionId, UserProfileTO profile) {
		this.eventId = eventId;
		this.missionId = missionId;
		// Stores the result of DeepCopy, cast back to UserProfileTO, not the caller's reference.
		this.profile = (UserProfileTO)profile.DeepCopy();
	}

	public override RpcType RpcEnumType {
		get { return RpcType.CompleteEventMission; }
	}
	
	protected override void PopulateRequest(CompleteEventMissionReq request) {
		request.eventId = eventId;
		request.missionId = missionId;
		request.userProfile = profile;
	}

	protected override void HandleResponse(CompleteEventMissionResp response) {}

	/// <summary>
	/// Ignores the later request and returns the same answer for every one.
	/// </summary>
	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent)
	{
		return NetworkRequestSupercedability.DoesNotSupercede;
	}

	protected override void Load(PersistedCompleteEventMission item) {
		eventId = item.eventId;
		missionId = item.missionId;
		profile = item.userProfile;
	}

	public override PersistedCompleteEventMission SaveImpl() {
		return new PersistedCompleteEventMission() {
			eventId = eventId,
			missionId = missionId,
			userProfile = profile
		};
	}

	/// <summary>
	/// Returning true makes MarkDispatched update the last profile send time.
	/// </summary>
	public override bool DoesSendProfile() {
		return true;
	}

	public override string ToString()
	{
		return this.GetType().Name + " eventId: " + eventId + " missionId: " + missionId;
	}
}
