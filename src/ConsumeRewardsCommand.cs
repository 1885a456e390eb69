/*
 * Persisted command that claims server rewards. Create builds the profile the player will have
 * once the rewards are applied, and the request sends that profile together with the reward ids.
 * The live profile gets the rewards only when the response arrives, and a claim-complete event is
 * fired at that point. The rewards and the post-reward profile round-trip through
 * PersistedConsumeRewards.
 */
using System;
using UnityEngine;
using com.torvinex.rpc;
using com.torvinex.pangolin.commands;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JetBrains.Annotations;
using raksha;

public class ConsumeRewardsCommand : AbstractPersistedGameServiceRpc<ConsumeRewardsReq, ConsumeRewardsResp, PersistedConsumeRewards> {

	Reward[] rewards;
	UserProfileTO postProfile;
	bool userInitiated;

	public ConsumeRewardsCommand() {}

	/// <summary>
	/// Private so that callers go through Create, which computes the post-reward profile.
	/// </summary>
	private ConsumeRewardsCommand(Reward[] rewards, UserProfileTO postProfile) {
		this.rewards = rewards;
		this.postProfile = postProfile;
	}

	public override RpcType RpcEnumType {
		get { return RpcType.ConsumeRewards; }
	}

	public static ConsumeRewardsCommand Create(Reward[] rewards, bool userInitiated) {
		var fromProfile = App.Instance.Profile.PopulateToTO();

		// Clone the profile, as we continue to edit the original.
		fromProfile = ProtoItem.FromBytes<UserProfileTO>(fromProfile.ToBytes());

		// Apply the rewards to the profile, to create the command.
		UserProfileTO toProfile;
		// The using block disposes the temporary editing profile after its result has been read
		// into toProfile.
		using (PlayerProfile profileEdit = new PlayerProfile()) {
			profileEdit.PopulateFromTO(fromProfile);
			profileEdit.ApplyServerRewards(rewards);
			toProfile = profileEdit.PopulateToTO();
		}

		return new ConsumeRewardsCommand(rewards, toProfile) {
			userInitiated = userInitiated
		};
	}
	
	protected override void PopulateRequest(ConsumeRewardsReq request) {
		request.userProfile = postProfile;
		// The ids come out in array order, one for each reward.
		request.rewardIds = Array.ConvertAll(
			rewards,
			(Reward r) => r.Id
		);
	}

	/// <summary>
	/// Rewards reach the live profile only here, after the server has answered the claim.
	/// </summary>
	protected override void HandleResponse(ConsumeRewardsResp response) {
		App.Instance.Profile.ApplyServerRewards(rewards);

		// Notify the system.
		App.Instance.Profile.EventBus.Fire(new PlayerProfileUtil.ServerRewardClaimCompleteEvent() {
			Rewards = rewards,
			UserInitiated = userInitiated
		});
	}

	public override bool ReceivedError(RpcError error) {
		return base.ReceivedError(error);
	}

	public override NetworkRequestSupercedability IsSupercededBy(IPersistedNetworkRequest subsequent)
	{
		return NetworkRequestSupercedability.CannotGoFurtherBack;
	}


	protected override void Load(PersistedConsumeRewards item) {
		rewards = item.rewards;
		postProfile = item.profile;
	}

	public override PersistedConsumeRewards SaveImpl() {
		return new PersistedConsumeRewards() {
			rewards = rewards,
			profile = postProfile
		};
	}

	public override bool DoesSendProfile() {
		return true;
	}
}
