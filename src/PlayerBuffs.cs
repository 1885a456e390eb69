/*
 * Keeps a player's active buffs in a list plus a tag-to-set index, loads and saves them through
 * profile transfer objects, and answers queries about them. Buffs enter through PopulateFromTO or
 * AddBuff and leave through RemoveBuff, the two prune methods or ClearBuffs, and each of these
 * paths updates the tag index along with the list so tag lookups match the list. AddBuff,
 * RemoveBuff and ClearBuffs mark the owning profile dirty, while loading and pruning do not. Rate
 * multipliers, bonus resources and next-event times are computed on demand by scanning the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using UnityEngine;

public class PlayerBuffs : IDisposable, IProfileComponent
{
    private readonly List<PlayerBuff> buffs = new List<PlayerBuff>();
    /// <summary>
    /// Maps a tag to the buffs carrying it; sets emptied by UntrackTaggedBuff stay in the
    /// dictionary, so HasActiveBuff(Tag) checks Count and not only whether the key exists.
    /// </summary>
    private readonly Dictionary<Tag, HashSet<PlayerBuff>> taggedBuffs = new Dictionary<Tag, HashSet<PlayerBuff>>();
    private PlayerProfile playerProfile;

    public PlayerBuffs(PlayerProfile playerProfile)
    {
        this.playerProfile = playerProfile;
    }

    public void Dispose()
    {

    }

    /// <summary>
    /// Replaces every buff with one built from the transfer object, then rebuilds the tag index
    /// from scratch so no entry from an earlier load remains.
    /// </summary>
    public void PopulateFromTO(UserProfileTO userProfile)
    {
        buffs.Clear();
        buffs.AddRange(
            userProfile.ActiveBuffs.Select(
                buffTo =>
                    {
                        PlayerBuff buff = new PlayerBuff();
                        buff.PopulateFromTO(buffTo);
                        return buff;
                    }));
        taggedBuffs.Clear();
        foreach (PlayerBuff buff in buffs)
        {
            TrackTaggedBuff(buff);
        }
    }

    /// <summary>
    /// Prunes expired buffs first, so the saved array holds only buffs inside the 20-second grace
    /// window plus any end-of-race buffs.
    /// </summary>
    public void PopulateToTO(UserProfileTO userProfile)
    {
        PruneBuffsByTime();
        userProfile.ActiveBuffs =
            buffs.Select(
                buff =>
                    {
                        ActiveBuffTO buffTo = new ActiveBuffTO();
                        buff.PopulateToTO(buffTo);
                        return buffTo;
                    }).ToArray();
    }

    /// <summary>
    /// A new buff is created when the template does not stack, or when no buff shares its template
    /// Id or its tag; otherwise the existing buff is looked up by Id first, then by tag, and
    /// updated in place. Example: stacking template A with tag T while a buff from template B with
    /// tag T is active gives HasActiveBuff(A) false but HasActiveBuff(T) true, so B's buff is
    /// updated with A.
    /// </summary>
    public void AddBuff(PlayerBuffTemplate template, int? overrideSecondsRemaining = null)
    {
        PlayerBuff buff = null;
        if (!template.AddToExistingBuff || ((!HasActiveBuff(template)) && (!HasActiveBuff(template.Tag))))
        {
            buff = new PlayerBuff();
            buff.Setup(template, overrideSecondsRemaining);

            buffs.Add(buff);
            TrackTaggedBuff(buff);
            playerProfile.MarkDirty();
        }
        else
        {
            buff = GetActiveBuff(template);
            if (buff == null)
            {
                buff = GetActiveBuff(template.Tag);
            }

            if (buff != null)
            {
                buff.Update(template, overrideSecondsRemaining);
                playerProfile.MarkDirty();
            }
        }
    }

    /// <summary>
    /// Untracks and marks dirty only when the buff was actually found in the list.
    /// </summary>
    public void RemoveBuff(PlayerBuff buff)
    {
        if (buffs.Remove(buff))
        {
            UntrackTaggedBuff(buff);
            playerProfile.MarkDirty();
        }
    }

    public void PruneBuffsByTime()
    {
        DateTime now = ServerTime.Instance.GetCurrentTime();
        PruneBuffs(
            buff =>
            {
                // End-of-race buffs are never pruned here and leave only through
                // PruneRaceRewardsBuffs; others go once now is more than 20 seconds past EndTime
                // or more than 20 seconds before StartTime, so a buff ending at t is still kept at
                // t+20s.
                return !buff.IsEndOfRaceBuff() && (now > buff.EndTime.AddSeconds(20) || now < buff.StartTime.AddSeconds(-20));
            });
    }

    public void PruneRaceRewardsBuffs()
    {
        PruneBuffs(buff => buff.IsEndOfRaceBuff());
    }

    /// <summary>
    /// Compacts in place: kept buffs shift down to writeIndex in their original order, pruned ones
    /// are untracked, and the tail is cut once. Example: [a, X, b, Y] with X and Y pruned ends with
    /// writeIndex 2 and the list [a, b]. The count is read once, so the predicate must not change
    /// the list.
    /// </summary>
    private void PruneBuffs(Predicate<PlayerBuff> shouldPruneBuff)
    {
        int writeIndex = 0;

        for (int readIndex = 0, length = buffs.Count; readIndex < length; ++readIndex)
        {
            PlayerBuff currentBuff = buffs[readIndex];
            if (shouldPruneBuff(currentBuff))
            {
                // get rid of buffs matching the prune condition
                UntrackTaggedBuff(currentBuff);
                continue;
            }
            
            if (readIndex != writeIndex)
            {
                buffs[writeIndex] = currentBuff;
            }
            ++writeIndex;
        }
        if (writeIndex < buffs.Count)
        {
            // we found pruned buffs, remove them by resizing
            buffs.RemoveRange(writeIndex, buffs.Count - writeIndex);
        }
    }

    public void ClearBuffs()
    {
        buffs.Clear();
        taggedBuffs.Clear();
        playerProfile.MarkDirty();
    }

    /// <summary>
    /// Returns the earliest StartTime or EndTime strictly after startTime over all buffs, which is
    /// when the multiplier results can next change, or DateTime.MaxValue if there is none.
    /// </summary>
    internal DateTime GetNextBuffEvent(DateTime startTime)
    {
        DateTime nextBuffEvent = DateTime.MaxValue;
        for (int readIndex = 0, length = buffs.Count; readIndex < length; ++readIndex)
        {
            PlayerBuff currentBuff = buffs[readIndex];
            DateTime buffTime = currentBuff.StartTime;
            if (buffTime > startTime && buffTime < nextBuffEvent)
            {
                nextBuffEvent = buffTime;
            }
            buffTime = currentBuff.EndTime;
            if (buffTime > startTime && buffTime < nextBuffEvent)
            {
                nextBuffEvent = buffTime;
            }
        }
        return nextBuffEvent;
    }

    /// <summary>
    /// Sums the bonus percents of buffs active at atTime, with start inclusive and end exclusive.
    /// Example: bonuses 25 and 50 give (100 + 75) / 100 = 1.75, and no active buffs give 1.0.
    /// </summary>
    internal float GetKeyRechargeRateMultiplier(DateTime atTime)
    {
        int percentBonus = 0;
        for (int buffIterator = 0, length = buffs.Count; buffIterator < length; ++buffIterator)
        {
            PlayerBuff buff = buffs[buffIterator];
            if (atTime >= buff.StartTime && atTime < buff.EndTime)
            {
                percentBonus += buff.BuffTemplate.KeyRechargeRateBonusPercent;
            }
        }

        return (100 + (float)percentBonus) / 100f;
    }

    /// <summary>
    /// Asks the session resources for bonuses from every buff, whatever its time window, and skips
    /// null entries when building the result.
    /// </summary>
    public ResourcesCollection GetBonusResources( ResourcesCollection gameSessionResources )
    {
        ResourcesCollection result = new ResourcesCollection();
        List< Resource > bonusResource = new List< Resource >();

        for( int buffIterator = 0, length = buffs.Count; buffIterator < length; ++buffIterator )
        {
            PlayerBuff buff = buffs[ buffIterator ];
            PlayerBuffTemplate buffTemplate = buff.BuffTemplate;

            bonusResource.AddRange( gameSessionResources.ComputeBonusResources( buffTemplate ) );
        }

        for( int i = 0; i < bonusResource.Count; i++ )
        {
            Resource resource = bonusResource[ i ];

            if( resource == null )
            {
                continue;
            }

            result.Add( resource );
        }

        return result;
    }

    /// <summary>
    /// Uses the same window and formula as GetKeyRechargeRateMultiplier, with the job bonus
    /// percent.
    /// </summary>
    internal float GetJobRechargeRateMultiplier(DateTime atTime)
    {
        int percentBonus = 0;
        for (int buffIterator = 0, length = buffs.Count; buffIterator < length; ++buffIterator)
        {
            PlayerBuff buff = buffs[buffIterator];

            if (atTime >= buff.StartTime && atTime < buff.EndTime)
            {
                percentBonus += buff.BuffTemplate.JobRechargeRateBonusPercent;
            }
        }

        return (100 + (float)percentBonus) / 100f;
    }

    /// <summary>
    /// Matches by template Id, so two buffs built from equal templates both count.
    /// </summary>
    internal bool HasActiveBuff(PlayerBuffTemplate buffTemplate)
    {
        return buffs.Count(s => s.BuffTemplate.Id == buffTemplate.Id) > 0;
    }

    /// <summary>
    /// Returns the live indexed set, which reflects later changes; an unknown tag gets a new empty
    /// set that is not stored.
    /// </summary>
    public IEnumerable<PlayerBuff> FindByTag(Tag tag)
    {
        HashSet<PlayerBuff> buffsWithTag;
        if (!taggedBuffs.TryGetValue(tag, out buffsWithTag))
        {
            buffsWithTag = new HashSet<PlayerBuff>();
        }
        return buffsWithTag;
    }

    public IEnumerable<PlayerBuff> FindAll(Predicate<PlayerBuff> predicate)
    {
        return buffs.FindAll(predicate);
    }

    internal bool HasActiveBuff(Tag activePlayerBuffTag)
    {
        if (activePlayerBuffTag == null)
        {
            return false;
        }

        HashSet<PlayerBuff> foundBuffsWithTag;
        if (taggedBuffs.TryGetValue(activePlayerBuffTag, out foundBuffsWithTag))
        {
            return foundBuffsWithTag.Count > 0;
        }

        return false;
    }

    internal PlayerBuff GetActiveBuff(PlayerBuffTemplate buffTemplate)
    {
        return buffs.Find(s => s.BuffTemplate.Id == buffTemplate.Id);
    }

    /// <summary>
    /// Compares tag ids and returns the first match in list order, or null.
    /// </summary>
    internal PlayerBuff GetActiveBuff(Tag buffTemplateTag)
    {
        if (buffTemplateTag == null)
        {
            return null;
        }
        return buffs.Find(s => s.BuffTemplate.Tag != null && s.BuffTemplate.Tag.id == buffTemplateTag.id);
    }

    /// <summary>
    /// Measures against server time the buff of this template that ends first, which sorts to index
    /// 0; the result is negative if that buff has ended but not yet been pruned, and zero when none
    /// is found.
    /// </summary>
    internal TimeSpan GetRemainingTime(PlayerBuffTemplate buffTemplate)
    {
        if (!HasActiveBuff(buffTemplate))
        {
            return new TimeSpan();
        }

        List <PlayerBuff> foundBuffs = buffs.FindAll(s => s.BuffTemplate.Id == buffTemplate.Id);
        
        if (foundBuffs.Count == 0)
        {
            return new TimeSpan();
        }

        if (foundBuffs.Count > 1)
        {
            foundBuffs.Sort((a, b) => a.EndTime.CompareTo(b.EndTime));
        }        

        return foundBuffs [0].EndTime - ServerTime.Instance.GetCurrentTime();
    }

    /// <summary>
    /// Same as the template overload but matches by tag id, and a null tag gives zero.
    /// </summary>
    internal TimeSpan GetRemainingTime(Tag buffTemplateTag)
    {
        if (buffTemplateTag == null)
        {
            return new TimeSpan();
        }

        if (!HasActiveBuff(buffTemplateTag))
        {
            return new TimeSpan();
        }

        List <PlayerBuff> foundBuffs = buffs.FindAll(s => s.BuffTemplate.Tag != null && s.BuffTemplate.Tag.id == buffTemplateTag.id);
        
        if (foundBuffs.Count == 0)
        {
            return new TimeSpan();
        }

        if (foundBuffs.Count > 1)
        {
            foundBuffs.Sort((a, b) => a.EndTime.CompareTo(b.EndTime));
        }        

        return foundBuffs [0].EndTime - ServerTime.Instance.GetCurrentTime();
    }

    /// <summary>
    /// Buffs without a tag are not indexed, and a tag's set is created on first use.
    /// </summary>
    private void TrackTaggedBuff(PlayerBuff buff)
    {
        if (buff.BuffTemplate.Tag != null)
        {
            HashSet<PlayerBuff> buffsWithTag;
            if (!taggedBuffs.TryGetValue(buff.BuffTemplate.Tag, out buffsWithTag))
            {
                taggedBuffs[buff.BuffTemplate.Tag] = buffsWithTag = new HashSet<PlayerBuff>();
            }

            buffsWithTag.Add(buff);
        }
    }

    /// <summary>
    /// Leaves a set in place even after its last buff is removed.
    /// </summary>
    private void UntrackTaggedBuff(PlayerBuff buff)
    {
        HashSet<PlayerBuff> buffsWithTag;
        if (buff.BuffTemplate.Tag != null && taggedBuffs.TryGetValue(buff.BuffTemplate.Tag, out buffsWithTag))
        {
            buffsWithTag.Remove(buff);
        }
    }
}
