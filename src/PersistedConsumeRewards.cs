using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;

public class PersistedConsumeRewards : BaseCommsPersistence
{
	public Reward[] rewards = new Reward[0];
	/// <summary>The profile as it is after the rewards are applied.</summary>
	public UserProfileTO profile;
}
