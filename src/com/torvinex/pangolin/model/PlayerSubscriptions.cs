/*
 * Holds the player's active subscriptions, loaded from and saved to the profile transfer object,
 * and turns them into periodic chest awards and a tagged player buff. AddSubscription validates a
 * reward, stores it, applies the buff and claims any due chests. Claiming counts fixed-length
 * periods from the subscription start, clamped at expiry, and records each award on the
 * subscription. Expired subscriptions are pruned after a save is built, on game end, and once a
 * sent profile includes them, and the buff is removed when the last subscription of its config
 * goes; the constructor subscribes to the profile event bus and Dispose unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.config;

namespace com.torvinex.pangolin.model
{
	public partial class PlayerSubscriptions :  IDisposable, IProfileComponent
	{
		private readonly PlayerProfile profile;
		private readonly List<CurrentSubscription> currentSubscriptions = new List<CurrentSubscription>();

		public PlayerSubscriptions(PlayerProfile playerProfile)
		{
			profile = playerProfile;

			profile.EventBus.AddListener<UpdateProfileAuditCommand.UserProfileSent>(HandleUserProfileSent);
			profile.EventBus.AddListener<App.GameEndedEvent>(HandleGameEnded);
		}

		public void Dispose()
		{
			profile.EventBus.RemoveListener<App.GameEndedEvent>(HandleGameEnded);
			profile.EventBus.RemoveListener<UpdateProfileAuditCommand.UserProfileSent>(HandleUserProfileSent);
		}

		public void PopulateFromTO(UserProfileTO userProfile)
		{
			currentSubscriptions.Clear();
			currentSubscriptions.AddRange(userProfile.CurrentSubscriptions);
		}

		/// <summary>
		/// The array is copied before pruning, so subscriptions that have just expired are still
		/// written into this save and only dropped from memory afterwards.
		/// </summary>
		public void PopulateToTO(UserProfileTO userProfile)
		{
			userProfile.CurrentSubscriptions = currentSubscriptions.ToArray();

			PruneSubscriptions();
		}

        /// <summary>
        /// Matches by order id, which AddSubscription uses as the duplicate key.
        /// </summary>
        public bool DoesSubscriptionExist(string orderId)
		{
			return currentSubscriptions.Exists(sub => sub.orderId == orderId);
		}

		private void PruneSubscriptions()
		{
			var now = ServerTime.Instance.GetCurrentTimeLongMs();
			// A subscription counts as expired from its expiry millisecond onwards.
			RemoveSubscriptions(sub => now >= sub.subscriptionExpiryTimestamp);
		}

		public void RemoveSubscriptions(Predicate<CurrentSubscription> shouldRemove)
		{
			// Walks backwards so RemoveAt does not shift entries still to be visited.
			for (var i = currentSubscriptions.Count - 1; i >= 0; i--)
			{
				var cur = currentSubscriptions[i];
				if (shouldRemove(cur))
				{
					currentSubscriptions.RemoveAt(i);
					profile.MarkDirty(false);

					// If there are no more subscriptions with the same config, remove the buff
					if (!IsSubscriptionConfigActive(cur.subscriptionConfigId))
					{
						// The check runs after removal, so the buff goes only when no remaining
						// subscription shares the config; a config id the game data does not
						// resolve leaves buffs in place.
						var config = GameConfigHandler.Instance.Data.GetSubscriptionConfigById(cur.subscriptionConfigId);
						if (config != null)
						{
							SubscriptionRemoved(config);
						}
					}
				}
			}
		}

		private void SubscriptionRemoved(SubscriptionConfig config)
		{
			// Remove buff with the tag
			if (config.playerBuff != null && config.playerBuff.Tag != null)
			{
				// Snapshotted with ToArray so buffs are not removed while the tag query is being
				// enumerated.
				foreach (var pb in profile.Buffs.FindByTag(config.playerBuff.Tag).ToArray())
				{
					profile.Buffs.RemoveBuff(pb);
				}
			}

			profile.EventBus.Fire(new SubscriptionRemovedEvent());
		}

		/// <summary>
		/// Rejects rewards with a non-positive start or expiry, an empty order id, an order id
		/// already held, or no config; every exit path, accepted or not, still calls
		/// TryClaimAnyReward so chests due on existing subscriptions are awarded.
		/// </summary>
		public void AddSubscription(SubscriptionReward subscriptionReward)
		{
			if (subscriptionReward.subscriptionStartTimestamp <= 0 || subscriptionReward.subscriptionExpiryTimestamp <= 0)
			{
				Logger.WarnCh("subscription", "Not adding subscription", subscriptionReward.subscriptionConfig_id, DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionStartTimestamp), "to", DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionExpiryTimestamp), "because times invalid");
				TryClaimAnyReward();
				return;
			}

			if (string.IsNullOrEmpty(subscriptionReward.orderId))
			{
				Logger.WarnCh("subscription", "Not adding subscription", subscriptionReward.subscriptionConfig_id, DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionStartTimestamp), "to", DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionExpiryTimestamp), "because null order id");
				TryClaimAnyReward();
				return;
			}

			// Duplicate; return;
			if (DoesSubscriptionExist(subscriptionReward.orderId))
			{
				Logger.WarnCh("subscription", "Not adding subscription", subscriptionReward.orderId, subscriptionReward.subscriptionConfig_id, DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionStartTimestamp), "to", DateUtils.UnixMsToDateTime(subscriptionReward.subscriptionExpiryTimestamp), "because it already exists");
				TryClaimAnyReward();
				return;
			}

			if (subscriptionReward.subscriptionConfig == null)
			{
				Logger.WarnCh("subscription", "Not adding subscription", subscriptionReward.orderId, subscriptionReward.subscriptionConfig_id, "Config id not valid");
				TryClaimAnyReward();
				return;
			}

			currentSubscriptions.Add(new CurrentSubscription
			{
				subscriptionConfigId = subscriptionReward.subscriptionConfig_id,
				subscriptionStartTimestamp = subscriptionReward.subscriptionStartTimestamp,
				subscriptionExpiryTimestamp = subscriptionReward.subscriptionExpiryTimestamp,
				orderId = subscriptionReward.orderId,
			});

            // The buff is applied before SubscriptionAddedEvent fires.
            TryApplyPlayerBuff(subscriptionReward);

			profile.EventBus.Fire(new SubscriptionAddedEvent());
            profile.MarkDirty(false);
            TryClaimAnyReward();
            
        }

        /// <summary>
        /// Buff length is the time left until expiry, passed to AddBuff in whole seconds, e.g.
        /// expiry 90,500 ms away gives 90. Same-tag buffs ending earlier than the new end are
        /// removed; one ending at or after it sets canAdd false so no second buff is added.
        /// </summary>
        private void TryApplyPlayerBuff(SubscriptionReward subscriptionReward)
        {
            PlayerBuffTemplate template = subscriptionReward.subscriptionConfig.playerBuff;
            if (template == null || template.Tag == null)
            {
                return;
            }

            IEnumerable<PlayerBuff> existing = profile.Buffs.FindByTag(template.Tag);

            long buffDuration = subscriptionReward.subscriptionExpiryTimestamp - ServerTime.Instance.GetCurrentTimeLongMs();
            DateTime newEndTime = ServerTime.Instance.GetCurrentTime().AddMilliseconds(buffDuration);

            bool canAdd = true;
            if (existing != null)
            {
                foreach (PlayerBuff playerBuff in existing.ToArray())
                {
                    bool replace = playerBuff.EndTime < newEndTime;
                    if (replace)
                    {
                        profile.Buffs.RemoveBuff(playerBuff);
                    }
                    else
                    {
                        canAdd = false;

                        Logger.InfoCh("subscription", "There was already a subscription buff with the id ", subscriptionReward.subscriptionConfig_id,
                            "ending at", existing.First().EndTime, "so not adding a new one ending at ", newEndTime);
                    }
                }
            }

            if (canAdd)
            {
                profile.Buffs.AddBuff(template, (int)(buffDuration / 1000));
            }
        }

		/// <summary>
		/// Pruning runs first, so a subscription that has expired by now is removed before any of
		/// its remaining periods are claimed.
		/// </summary>
		private void HandleGameEnded(App.GameEndedEvent obj)
		{
			PruneSubscriptions();
			TryClaimAnyReward();
		}

		/// <summary>
		/// Fires a single RewardClaimedEvent however many subscriptions awarded chests.
		/// </summary>
		public void TryClaimAnyReward()
		{
			var rewardClaimed = false;
			foreach (var sub in currentSubscriptions)
			{
				if (DoTryClaimAward(sub))
				{
					rewardClaimed = true;
				}
			}

            if (rewardClaimed)
            {
                profile.EventBus.Fire(new RewardClaimedEvent());
            }
        }

        /// <summary>
        /// Same as TryClaimAnyReward but limited to subscriptions of one config id.
        /// </summary>
        public void TryClaimReward(string subscriptionConfigId)
        {
			var rewardClaimed = false;
			foreach (var sub in currentSubscriptions)
			{
			    if (sub.subscriptionConfigId != subscriptionConfigId)
			    {
			        continue;
			    }

                if (DoTryClaimAward(sub))
                {
                    rewardClaimed = true;
                }
			}

            if (rewardClaimed)
            {
                profile.EventBus.Fire(new RewardClaimedEvent());
            }
        }

        /// <summary>
        /// A period index is a millisecond timestamp divided by redeemPeriod seconds in ms.
        /// Claiming starts after the latest consumed chest's period, or at the start's period when
        /// none exist, and each period up to now (clamped at expiry) awards periodRedeemLimit
        /// chests; e.g. start in period 100, nothing consumed, now in period 102 gives 3 ×
        /// periodRedeemLimit chests.
        /// </summary>
        private bool DoTryClaimAward(CurrentSubscription sub)
		{
			var claimed = false;

			var subscriptionConfig = GameConfigHandler.Instance.Data.GetSubscriptionConfigById(sub.subscriptionConfigId);

			var periodLength = subscriptionConfig.redeemPeriod * 1000;
			var now = ServerTime.Instance.GetCurrentTimeLongMs();
			var consumedChests = sub.consumedChests;

			if (now < sub.subscriptionStartTimestamp)
			{
				return false;
			}

			var clampedPeriodNow = Math.Min(now, sub.subscriptionExpiryTimestamp) / periodLength;
			long periodConsumed;
			if (consumedChests.Length > 0)
			{
				// All chests from one call share the timestamp now, so the next call resumes from
				// the period after now.
				periodConsumed = consumedChests.Max(cc => cc.consumeTimestamp) / periodLength + 1;
			}
			else
			{
				periodConsumed = sub.subscriptionStartTimestamp / periodLength;
			}


			if (periodConsumed <= clampedPeriodNow)
			{
				// Records each ChestAwardingEvent raised on the profile bus during the loop as a
				// consumed chest with its rewards, which is what advances periodConsumed on the
				// next call.
				Action<PlayerProfile.ChestAwardingEvent> consumedChestBuilder = @event => 
				{ 
					ArrayUtils.AddToArray(ref sub.consumedChests, new ConsumedChest
					{
						consumeTimestamp = now,
						rewards = @event.Rewards
					});
				};
				profile.EventBus.AddListener(consumedChestBuilder);


				try
				{
					for (; periodConsumed <= clampedPeriodNow; periodConsumed++)
					{
						for (var i = 0; i < subscriptionConfig.periodRedeemLimit; i++)
						{
							Logger.InfoCh("subscription", "Awarding ", sub.orderId, subscriptionConfig.id, "chest", subscriptionConfig.periodChest_id, " consumePeriod", periodConsumed, "/", clampedPeriodNow, "(remaining", (clampedPeriodNow-periodConsumed),") number", i);
							profile.AwardChest(subscriptionConfig.periodChest, true);
							claimed = true;
						}
					}
				}
				finally
				{
					// Detached in finally so a failing award cannot leave the recorder attached to
					// later chest events.
					profile.EventBus.RemoveListener(consumedChestBuilder);
				}
			}

			return claimed;
		}

		/// <summary>
		/// Drops only subscriptions that are both expired and present by order id in the profile
		/// just sent, and marks the profile dirty only when something was removed.
		/// </summary>
		private void HandleUserProfileSent(UpdateProfileAuditCommand.UserProfileSent @event)
		{
			var sentSubscriptions = @event.profileTo.CurrentSubscriptions;
			var now = ServerTime.Instance.GetCurrentTimeLongMs();
			var removed = currentSubscriptions.RemoveAll(
				current => now >= current.subscriptionExpiryTimestamp && ArrayUtils.Exists(sentSubscriptions, sent => sent.orderId == current.orderId)
			);
		    if (removed > 0)
		    {
		        profile.MarkDirty(false);
		    }
		}

		/// <summary>
		/// Skips expired subscriptions and compares the current period directly with the last
		/// consumed chest's period; a subscription with no consumed chests counts as ready.
		/// </summary>
		public bool IsReadyToClaim(string subscriptionConfigId)
		{
			var now = ServerTime.Instance.GetCurrentTimeLongMs();
			foreach (var sub in currentSubscriptions)
			{
			    if (sub.subscriptionConfigId != subscriptionConfigId) continue;
                if (now >= sub.subscriptionExpiryTimestamp) continue;

                var subscriptionConfig = GameConfigHandler.Instance.Data.GetSubscriptionConfigById(sub.subscriptionConfigId);
				var periodLength = subscriptionConfig.redeemPeriod * 1000;
				var nowPeriod = now / periodLength;

				if (sub.consumedChests.Length == 0)
				{
					return true;
				}

				var lastPeriod = sub.consumedChests.Max(cc => cc.consumeTimestamp / periodLength);

				if (lastPeriod < nowPeriod)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True while any stored subscription, expired or not, uses the config id.
		/// </summary>
		public bool IsSubscriptionConfigActive(string subscriptionId)
		{
			return currentSubscriptions.Exists(cs => cs.subscriptionConfigId == subscriptionId);
		}
	}
}
