using System;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.model;

/// <summary>
/// Persisted upload of the whole profile. A newer upload replaces one still queued, and one is
/// held back until the minimum time since the last upload has passed.
/// </summary>
public class UpdateProfileAuditCommand : AbstractPersistedGameServiceRpc<UpdateProfileAuditReq, UpdateProfileAuditResp, PersistedUpdateProfileAudit> {

	public static readonly TimeSpan MinimumTimeBetweenSends = TimeSpan.FromSeconds(30);

	/// <summary>Fired on the profile's bus once the server has the profile.</summary>
	public struct UserProfileSent {
		public UserProfileTO profileTo;
	}

	UserProfileTO profile;

	public UpdateProfileAuditCommand() {}

	public UpdateProfileAuditCommand(UserProfileTO profile) {
		this.profile = profile;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.UpdateProfileAudit; }
	}

	protected override void PopulateRequest(UpdateProfileAuditReq request) {
		request.userProfile = profile;
	}

	protected override void HandleResponse(UpdateProfileAuditResp response) {
		if (App.HasProfile) {
			App.Instance.Profile.EventBus.Fire(new UserProfileSent { profileTo = profile });
		}
	}

	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent) {
		return subsequent is UpdateProfileAuditCommand ? NetworkRequestSupercedability.Supercedes : NetworkRequestSupercedability.DoesNotSupercede;
	}

	public override bool ShouldWaitForDispatch() {
		return DateTime.UtcNow < App.Instance.Network.LastProfileSendTime + MinimumTimeBetweenSends;
	}

	public override bool IsValid() {
		return profile != null;
	}

	protected override void Load(PersistedUpdateProfileAudit item) {
		profile = item.userProfile;
	}

	public override PersistedUpdateProfileAudit SaveImpl() {
		return new PersistedUpdateProfileAudit() { userProfile = profile };
	}

	public override bool DoesSendProfile() {
		return true;
	}
}
