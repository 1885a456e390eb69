using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

/// <summary>
/// Persisted request for the player's league room of a tier. With a locked-in profile it asks to
/// be promoted to that tier; the answer's room then belongs to it and the profile is promoted.
/// </summary>
public class UpdateLeagueRoomRpcCommand : AbstractPersistedGameServiceRpc<UpdateLeagueRoomReq, UpdateLeagueRoomResp, PersistedUpdateLeagueRoom> {

	int leagueTier;
	bool ignoreClaimSchedule;
	UserProfileTO lockedInProfile;

	public UpdateLeagueRoomRpcCommand() {}

	public UpdateLeagueRoomRpcCommand(LeagueRoomTemplate leagueRoom, bool ignoreClaimSchedule = false, UserProfileTO lockedInProfile = null) {
		leagueTier = leagueRoom.Tier;
		this.ignoreClaimSchedule = ignoreClaimSchedule;
		this.lockedInProfile = lockedInProfile;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.UpdateLeagueRoom; }
	}

	protected override void PopulateRequest(UpdateLeagueRoomReq request) {
		request.leagueTier = leagueTier;
		request.ignoreClaimSchedule = ignoreClaimSchedule;
		request.userProfile = lockedInProfile;
	}

	protected override void HandleResponse(UpdateLeagueRoomResp response) {
		if (lockedInProfile != null && App.Instance.Profile.LeagueTier < leagueTier) {
			App.Instance.Profile.LeaguePromotion(leagueTier);
		}
		// A refresh asked for before a promotion answered brings a tier the player has left.
		if (leagueTier >= App.Instance.Profile.LeagueTier) {
			App.Instance.Network.RecievedLeagueRoom(response.leagueRoom);
		}
	}

	/// <summary>A newer request replaces a plain refresh still queued; a promotion is never replaced.</summary>
	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent) {
		return subsequent is UpdateLeagueRoomRpcCommand && lockedInProfile == null
			? NetworkRequestSupercedability.Supercedes
			: NetworkRequestSupercedability.DoesNotSupercede;
	}

	protected override void Load(PersistedUpdateLeagueRoom item) {
		leagueTier = item.leagueTier;
		ignoreClaimSchedule = item.ignoreClaimSchedule;
		lockedInProfile = item.userProfile;
	}

	public override PersistedUpdateLeagueRoom SaveImpl() {
		return new PersistedUpdateLeagueRoom() {
			leagueTier = leagueTier,
			ignoreClaimSchedule = ignoreClaimSchedule,
			userProfile = lockedInProfile
		};
	}

	public override bool DoesSendProfile() {
		return lockedInProfile != null;
	}
}
