/*
 * Fills a label with the translated name of a subscription reward's config, and skips this if the
 * config, label or name is missing.
 */
using com.torvinex.pangolin.config;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Subscription
{
	public class SubscriptionInfo : MonoBehaviour
	{
		[SerializeField]
		private Text name;

		public void Setup(SubscriptionReward subscriptionReward)
		{
			var sub = subscriptionReward.subscriptionConfig;
			if (sub != null && name && sub.name != null)
			{
				name.text = Lang.Tran(sub.name);
			}
		}
	}
}
