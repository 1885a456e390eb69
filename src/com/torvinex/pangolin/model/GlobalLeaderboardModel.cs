using System;
using System.Collections;
using System.Collections.Generic;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.network;
using com.torvinex.rpc;
using UnityEngine;

namespace com.torvinex.pangolin.model {
    /*
     * This handles all displayers of the global leaderboard.
     *
     * It's general function is to be part of the data layer. All displayers should be able
     *  to request-on-demand a range of leaderboard entries, and the global leaderboard model
     *  should fetch additional entries until it has a contiguous range of entries.
     *
     * It additionally has a special extension (here kept separate from data management at the moment
     *  for clarity), which is to compute the local player's entry within the context of all of the displayed data.
     *    1) The global leaderboard is fetched in increments (e.g., in chunks of 50), and my entry is merely shown wherever
     *        it exists when those 50 entries are in the array.
     *    2) If the player exists, but local score is greater than the player's entry in the database (probably because the
     *        game session finished very recently, and the server score is based on complex, delayed backend logic), 
     *        the player entry is inserted into the list sorted, and then bubbled upwards.
     *    3) If the player falls out of the known array without the insertion, we assume his score never crept up in the ranks
     *        to #50 or beyond, and is thus irrelevant to the calculation.
     *
     * We now fire events rather than lazy evaluate included in the data retrieval.
     */
    public class GlobalLeaderboardModel : IDisposable {
        /// <summary>
        /// 1-based ranks; the inserted position, when set, overrides the server one in
        /// GetMyPosition.
        /// </summary>
        private int? myPositionFromServer;
        private int? myPositionInserted;

        /// <summary>
        /// Time the current cache first got entries; ShouldExpireCache counts MinTimeBetweenFetches
        /// seconds from here.
        /// </summary>
        private DateTime oldestEntry = DateTime.MaxValue;

        private GetLeaderboardCommand currentCommand;
        private readonly List<LeagueRoomEntryTO> globalEntries = new List<LeagueRoomEntryTO>();
        /// <summary>
        /// Absolute leaderboard index of globalEntries[0]; the cache always holds a contiguous run
        /// from here to bottomIndex (exclusive).
        /// </summary>
        private int topIndex;
        private IPangolinCoroutineRunner coroutineRunner;

        public event Action<int?> MyPositionChanged;
        public event Action<int, LeagueRoomEntryTO> OnEntryUpdated;
        public RpcError LastError { get; private set; }

        private int bottomIndex {
            get { return topIndex + globalEntries.Count; }
        }

        public GlobalLeaderboardModel(IPangolinCoroutineRunner coroutineRunner) {
            this.coroutineRunner = coroutineRunner;
        }

        public void SetupProfileUtilListeners() {
            // Pair with Dispose, which removes this same listener.
            App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerStats.StatUpdate>(HandleCurrentPlayerStatUpdate);
        }

        public void Dispose() {
            App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerStats.StatUpdate>(HandleCurrentPlayerStatUpdate);
        }

        private void HandleCurrentPlayerStatUpdate(PlayerStats.StatUpdate update) {
            if (update.StatType == StatType.HighScore) {
                // A new local high score can change where my entry bubbles to, so the cached ranks
                // are dropped.
                ClearCache();
            }
        }

        /// <summary>
        /// Resets both positions without firing MyPositionChanged; AmIABlackWidow then falls back
        /// to the PlayerPrefs value.
        /// </summary>
        public void ClearCache() {
            globalEntries.Clear();
            myPositionFromServer = null;
            myPositionInserted = null;
            topIndex = 0;
            LastError = null;
        }

        public bool ShouldExpireCache() {
            return globalEntries.Count > 0 && (DateTime.Now >= oldestEntry.AddSeconds(GameConfigHandler.Instance.Data.GlobalConfig.TopLeaderboardConstants.MinTimeBetweenFetches));
        }

        public IEnumerator FetchRange(int offset, int countToRequest) {
            // Fetches run one at a time; a later call waits, then re-checks the cache in case the
            // earlier fetch already covered its range.
            while (currentCommand != null && !NetworkUtil.IsFinished(currentCommand)) {
                yield return null;
            }

            // Make sure the request is worthwhile by checking the last request..
            if (HaveRangeCached(offset, countToRequest)) {
                // Abandon the request since the first command resolved the entry we needed.
                yield break;
            }

            // Fetch in configured chunks, by rounding to the chunk size.
            int fetchChunkSize = GameConfigHandler.Instance.Data.GlobalConfig.TopLeaderboardConstants.FetchChunkSize;
            // Example with chunk size 50: offset 30, count 40 gives end 70, rounded to 100, offset
            // 0, so 100 entries are requested.
            int end = offset + countToRequest;

            // Bump the fetch size so the whole range is a multiple of the chunk size
            end = ((end + fetchChunkSize - 1)/fetchChunkSize)*fetchChunkSize;
            // Decrease the offset so it starts at a multiple of the chunk size
            offset = (offset/fetchChunkSize)*fetchChunkSize;
            // Fortunately, now we have a contiguous range because we increased the fetch size.
            countToRequest = end - offset;

            currentCommand = new GetLeaderboardCommand(offset, countToRequest, true);

            yield return coroutineRunner.StartProfiledCoroutine("GlobalLeaderboardFetch", currentCommand.Fetch());
            LastError = currentCommand.Error;
            // Runs even when no players came back; a null MyPosition clears the server position.
            SetMyServerPosition(currentCommand.MyPosition);

            // Compute the player's position
            if (currentCommand.Players != null && currentCommand.Players.Length > 0) {
                // Completely replace it.
                int countFetched = currentCommand.Players.Length;
                // Replace everything when the fetch covers the whole cache or leaves a gap on
                // either side, since the cache must stay contiguous. A fetch ending exactly at
                // topIndex is not a gap and is prepended below.
                if ((offset <= topIndex && offset + countFetched >= bottomIndex) || (offset + countFetched < topIndex) || (offset > bottomIndex)) {
                    topIndex = offset;
                    globalEntries.Clear();
                    oldestEntry = DateTime.Now;
                    globalEntries.AddRange(currentCommand.Players);
                    FireEntriesUpdated(0, globalEntries.Count);
                }
                    // Insert at the beginning
                else if (offset < topIndex) {
                    // wantCount entries lie above the cache; the rest overlap its head and are
                    // removed from the old entries so the fresh copies win. topIndex ends equal to
                    // offset.
                    int wantCount = topIndex - offset;
                    int extraCount = countFetched - wantCount;
                    topIndex -= wantCount;
                    if (extraCount > 0) {
                        globalEntries.RemoveRange(0, extraCount);
                    }
                    if (globalEntries.Count == 0) {
                        oldestEntry = DateTime.Now;
                    }
                    globalEntries.InsertRange(0, currentCommand.Players);
                    FireEntriesUpdated(0, currentCommand.Players.Length);
                }
                    // Insert at the end
                else {
                    // Everything cached from offset down is replaced by the fetched entries, even
                    // when the fetch is shorter than that tail.
                    int bottomOverlapCount = bottomIndex - offset;
                    if(bottomOverlapCount > 0) {
                        globalEntries.RemoveRange(globalEntries.Count - bottomOverlapCount, bottomOverlapCount);
                    }
                    if (globalEntries.Count == 0) {
                        oldestEntry = DateTime.Now;
                    }
                    int prevOffset = globalEntries.Count;
                    globalEntries.AddRange(currentCommand.Players);
                    FireEntriesUpdated(prevOffset, currentCommand.Players.Length);
                }
            }

            // Determine position from server by iterating the list.
            int myEntryIndex = globalEntries.FindIndex(ge => ge.Clide == App.Instance.Profile.ServerClide);
            if (myEntryIndex != -1) {
                // Don't trust that the server has updated yet..
                globalEntries[myEntryIndex] = CreateMyEntry();
                BubbleMyEntryUpwards(globalEntries, topIndex, myEntryIndex);
            } else {
                // Temporarily append my entry and bubble it. If it climbs, it stays and the former
                // last cached entry is what gets removed, so the count is unchanged. If it does
                // not climb, it is removed again.
                globalEntries.Add(CreateMyEntry());
                BubbleMyEntryUpwards(globalEntries, topIndex, globalEntries.Count - 1);
                globalEntries.RemoveAt(globalEntries.Count - 1);
            }
            currentCommand = null;
        }

        private void FireEntriesUpdated(int arrayOffset, int count) {
            if (OnEntryUpdated != null) {
                // Callbacks receive absolute ranks (topIndex-based), not list indices, so topIndex
                // must already be updated.
                var range = GetRange(topIndex + arrayOffset, count);
                for (int i = 0; i < count; i++) {
                    OnEntryUpdated(topIndex + arrayOffset + i, range[i]);
                }
            }
        }

        public bool HaveRangeCached(int offset, int count) {
            // True only when [offset, offset + count) lies inside [topIndex, bottomIndex). A zero
            // count at bottomIndex counts as cached.
            bool haveOffset = offset >= topIndex;
            // No <= support..
            bool outOfBottomRange = offset + count > bottomIndex;
            return haveOffset && !outOfBottomRange;
        }

        public List<LeagueRoomEntryTO> GetRange(int offset, int count) {
            // Returns null for offsets above topIndex and clamps the count to what is cached. An
            // offset past bottomIndex gives List.GetRange a negative count, which it rejects.
            int convertedOffset = offset - topIndex;
            List<LeagueRoomEntryTO> val = null;
            if (convertedOffset >= 0) {
                val = globalEntries.GetRange(convertedOffset, Mathf.Min(count, globalEntries.Count - convertedOffset));
            }
            return val;
        }

        private static LeagueRoomEntryTO CreateMyEntry() {
            PlayerProfile profile = App.Instance.Profile;
            return new LeagueRoomEntryTO {
                Clide = profile.ServerClide,
                Score = profile.Stats.Get(StatType.HighScore, StatScopeType.Global),
                PlayerInfo = new LeagueRoomPlayerInfoTO {
                    Level = profile.Resources.Level,
                    Name = profile.Name,
                    ProfileImage = profile.ProfileImage
                }
            };
        }

        public LeagueRoomEntryTO GetOrCreateMyEntry() {
            return globalEntries.Find(e => e.Clide == App.Instance.Profile.ServerClide) ?? CreateMyEntry();
        }

        private void BubbleMyEntryUpwards(List<LeagueRoomEntryTO> entries, int offset, int myStartIndex) {
            // Iterate up until we reach our score.
            int i = myStartIndex - 1;
            // Swap upwards only while the entry below has a strictly higher score, so ties never
            // move my entry above an existing player.
            for (; i >= 0; i--) {
                LeagueRoomEntryTO currentEntry = entries[i];
                LeagueRoomEntryTO prevEntry = entries[i + 1];

                if (prevEntry.Score > currentEntry.Score) {
                    entries[i] = prevEntry;
                    entries[i + 1] = currentEntry;
                } else {
                    // Correct, so bail
                    break;
                }
            }
            int bubbled = i + 1;

            if (bubbled == myStartIndex) {
                SetMyInsertedPosition(null);
            } else {
                // Converts the list index to a 1-based rank, e.g. topIndex 50 and bubbled 2 give
                // rank 53. If the entry never moved, null lets the server position apply.
                SetMyInsertedPosition(offset + bubbled + 1);
            }
        }

        private void SetMyServerPosition(int? i) {
            myPositionFromServer = i;
            TriggerMyPositionChanged();
            
        }

        private void SetMyInsertedPosition(int? i) {
            myPositionInserted = i;
            TriggerMyPositionChanged();
        }

        private void TriggerMyPositionChanged() {
            // Persisted on every change so AmIABlackWidow can answer from the last known result
            // while no position is known.
            PlayerPrefs.SetInt("AmIABlackWidow", AmIABlackWidowFromData() ? 1 : 0);
            if (MyPositionChanged != null) {
                MyPositionChanged(GetMyPosition());
            }
        }

        public int? GetMyPosition() {
            int? pos = myPositionFromServer;
            if (myPositionInserted != null) {
                pos = myPositionInserted;
            }
            return pos;
        }

        public bool AmIABlackWidow() {
            return GetMyPosition() != null ? AmIABlackWidowFromData() 
                : PlayerPrefs.GetInt("AmIABlackWidow", 0) != 0;
        }

        private bool AmIABlackWidowFromData() {
            int? position = GetMyPosition();
            // Top group means a 1-based rank from 1 to Size inclusive.
            return position.HasValue && position.Value >= 1 && position.Value <= GameConfigHandler.Instance.Data.GlobalConfig.TopLeaderboardConstants.Size;
        }
    }
}
