namespace com.torvinex.pangolin.model
{
	public partial class PlayerSubscriptions
	{
		/// <summary>Fired on the profile's bus when a subscription is added.</summary>
		public struct SubscriptionAddedEvent
		{
		}

		/// <summary>Fired on the profile's bus when a subscription is removed.</summary>
		public struct SubscriptionRemovedEvent
		{
		}

		/// <summary>Fired on the profile's bus when a subscription's periodic reward was claimed.</summary>
		public struct RewardClaimedEvent
		{
		}
	}
}
