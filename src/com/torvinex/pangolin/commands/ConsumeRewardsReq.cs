using com.torvinex.pangolin.model;
using raksha;

namespace com.torvinex.pangolin.commands
{
	public class ConsumeRewardsReq : ProtoItem
	{
		/// <summary>The profile as it is after the rewards are applied.</summary>
		public UserProfileTO userProfile;
		public string[] rewardIds = new string[0];
	}
}
