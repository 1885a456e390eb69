/*
 * Scrolling view of the global leaderboard that keeps only the rows near the viewport alive.
 * entries holds a contiguous run of rows starting at global index topIndex. On frames with no
 * fetch in progress, Update starts FillBelow or FillAbove to fetch pages from the model and place
 * new rows, and sends at most one far-off row per side back to the pool. Model events refresh rows
 * in place and update the player's own row. Two pinned copies of that row appear above or below
 * the list when the player's real row is out of sight.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.model;
using com.torvinex.utils;
using UnityEngine;
using UnityEngine.UI;

namespace com.torvinex.pangolin.ui
{
	public class GlobalLeaderboardWidget : MonoBehaviour
	{
		[SerializeField] private LeaderboardElement LeaderboardBossElement;
		[SerializeField] private Image LeagueImage;
		[SerializeField] private ScrollRect scrollRect = null;
		[SerializeField] private RectTransform leaderboardContent = null;
		[SerializeField] private LeaderboardElement elementPrefab = null;
		[SerializeField] private SpecialElementPrefab[] specialElementPrefabs = null;
		[SerializeField] private LeaderboardElement myElementTop = null;
		[SerializeField] private LeaderboardElement myElementBottom = null;
		[SerializeField] private GameObject loadingIndicator = null;
		[SerializeField] private GameObject offlineIndicator = null;
		/// <summary>
		/// Both thresholds are measured in scroll rect heights from the scroll rect's local origin;
		/// with the defaults, rows load within 2 heights and unload beyond 3.
		/// </summary>
		[SerializeField] private float pagesAheadLoadThreshold = 2.0f;
		[SerializeField] private float pagesBehindUnloadThreshold = 3.0f;

		[SerializeField] private List<LeaderboardElement> entries = null;

		/// <summary>
		/// Lets one rank use its own prefab instead of a pooled default row.
		/// </summary>
		[Serializable]
		class SpecialElementPrefab
		{
			[SerializeField] internal LeaderboardElement elementPrefab;
			[SerializeField] internal int rank = 1;
		}

		/// <summary>
		/// Zero-based global index of entries[0]; bottomIndex is one past the last row, so topIndex
		/// 25 with 10 rows gives 35.
		/// </summary>
		private int topIndex = 0;
		private int bottomIndex { get { return topIndex + entries.Count; } }

		private int fetchPageSize = 25;
		/// <summary>
		/// True while a fill or refresh coroutine runs; during that time Update neither starts
		/// fills nor prunes.
		/// </summary>
		private bool isFetching = false;

		private GameObjectPool pool = null;

		// An element with our clide
		private LeaderboardElement myElementInLeaderboard = null;

		private GlobalLeaderboardModel model;
		
		private void Awake()
		{
			App.Instance.ProfileUtil.CurrentProfileBus.AddListener<PlayerProfileUtil.PlayerDetailsChangedEvent>(OnProfileDetailsChanged);

			// The pool is built once and pre-filled with one page's worth of default rows.
			if (!pool)
			{
				pool = new GameObject("GlobalLeaderboardPool", typeof(GameObjectPool)).GetComponent<GameObjectPool>();
				pool.PrePool(elementPrefab.gameObject, fetchPageSize);
			}
			GameObjectUtils.SetActiveIfExists(myElementTop, false);
			GameObjectUtils.SetActiveIfExists(myElementBottom, false);

			model = App.Instance.GlobalLeaderboard;
			model.OnEntryUpdated += HandleEntryUpdated;
			model.MyPositionChanged += HandleMyPositionChanged;

			UpdateNetworkStatusDisplay();
		}
		
		private void OnDestroy()
		{
			App.Instance.ProfileUtil.CurrentProfileBus.RemoveListener<PlayerProfileUtil.PlayerDetailsChangedEvent>(OnProfileDetailsChanged);
			model.OnEntryUpdated -= HandleEntryUpdated;
			model.MyPositionChanged -= HandleMyPositionChanged;
		}

		private void OnEnable()
		{
			UpdateNetworkStatusDisplay();
			App.Instance.Network.OnNetworkStateChanged += HandleNetworkStateChange;

			var leaderboardModel = App.Instance.GlobalLeaderboard;
			// A refresh happens only when the cache has expired and rows are already shown; an
			// empty list is filled by Update instead.
			if (leaderboardModel.ShouldExpireCache() && entries.Count > 0)
			{
				leaderboardModel.ClearCache();
				StartCoroutine(RefreshAll());
			}
		}

		private void OnDisable()
		{
			App.Instance.Network.OnNetworkStateChanged -= HandleNetworkStateChange;
			// Cleared so that Update can start fills again after re-enable, even if a fill
			// coroutine did not finish.
			isFetching = false;
		}

		private void HandleNetworkStateChange(NetworkManager.NetworkState newState)
		{
			UpdateNetworkStatusDisplay();
		}

		private IEnumerator RefreshAll()
		{
			isFetching = true;
			NetworkManager network = App.Instance.Network;
			var timeout = 1.0f;
			// Up to three connection attempts with timeouts 1, 2 and 3, stopping early once
			// connected.
			while (network.State != NetworkManager.NetworkState.Connected && timeout <= 3.0f)
			{
				Logger.DebugCh("globLB", "GetLeaderboardCommand trying to connect with timeout", timeout);
				yield return network.TryConnectNow(timeout);
				timeout++;
			}
			
			if (network.State == NetworkManager.NetworkState.Connected)
			{
				// Re-fetches the range currently shown: entries.Count rows starting at topIndex.
				yield return App.Instance.CoroutineRunner.StartProfiledCoroutine("GlobalLeaderboard OnEnable refresh", model.FetchRange(topIndex, entries.Count));
			}

			isFetching = false;
		}

		private void UpdateNetworkStatusDisplay()
		{
			// The indicators appear only while no rows exist: offline when disconnected, loading
			// otherwise.
			bool haveEntries = entries.Any();
			bool isDisconnected = App.Instance.Network.State == NetworkManager.NetworkState.Disconnected;
			GameObjectUtils.SetActiveIfExists(offlineIndicator, !haveEntries && isDisconnected);
			GameObjectUtils.SetActiveIfExists(loadingIndicator, !haveEntries && !isDisconnected);
		}

		private void HandleEntryUpdated(int globalIndex, LeagueRoomEntryTO entry)
		{
			// Maps a global index to a row. With topIndex 40, globalIndex 42 updates entries[2]
			// and shows rank 43; indices outside the loaded run are ignored.
			int localIndex = globalIndex - this.topIndex;
			if (localIndex >= 0 && localIndex < this.entries.Count)
			{
				var element = this.entries[localIndex];
				element.Set(globalIndex + 1, entry);
			}
		}

		private void OnProfileDetailsChanged(PlayerProfileUtil.PlayerDetailsChangedEvent profile)
		{
			SetupMyElements(App.Instance.GlobalLeaderboard);
		}

		private void HandleMyPositionChanged(int? myPosition)
		{
			SetupMyElements(App.Instance.GlobalLeaderboard);
		}

		private void RefreshLeaderUI(LeagueRoomEntryTO leader)
		{
			LeaderboardBossElement.SetForTopPlayer(leader.Score, leader.PlayerInfo.Name, leader.PlayerInfo.ProfileImage);
		}

		/// <summary>
		/// Fills the leaderboards until it reaches the bottom of the list.
		/// </summary>
		private IEnumerator FillBelow()
		{
			isFetching = true;
			while (ShouldFillBelow())
			{
				if (fetchPageSize <= 0)
					break;
				yield return App.Instance.CoroutineRunner.StartProfiledCoroutine("GlobalLeaderboard FillBelow", model.FetchRange(bottomIndex, fetchPageSize));
				var myClide = App.Instance.Profile.GetServerOrLocalClide();
				var newEntries = this.model.GetRange(bottomIndex, fetchPageSize);
				if (newEntries != null && newEntries.Count > 0)
				{
					foreach (var newEntry in newEntries)
					{
						// bottomIndex grows with each added row, so the rank passed here advances
						// through the page.
						var item = SpawnLeaderboardElement(bottomIndex + 1);

						var itemTransform = (RectTransform)item.transform;
						itemTransform.SetParent(leaderboardContent.transform, false);
						itemTransform.sizeDelta = new Vector2(0, itemTransform.sizeDelta.y);

						var previousLastItem = entries.LastOrDefault();
						if (previousLastItem != null)
						{
							var previousTransform = (RectTransform)previousLastItem.transform;
							// Each row sits directly under the previous one, offset by that row's
							// height, and the content height is stretched to reach the new row's
							// bottom edge; the very first row goes at y 0.
							itemTransform.anchoredPosition = previousTransform.anchoredPosition - new Vector2(0, previousTransform.rect.height);
							leaderboardContent.sizeDelta = new Vector2(leaderboardContent.sizeDelta.x, -itemTransform.anchoredPosition.y + itemTransform.rect.height);
						}
						else
						{
							itemTransform.anchoredPosition = new Vector2(itemTransform.anchoredPosition.x, 0);
						}

						this.entries.Add(item);
						UpdateNetworkStatusDisplay();

						// The row is added before Set, so bottomIndex already counts it and equals
						// its one-based rank: with an empty list and topIndex 0, the first row
						// gets rank 1.
						item.Set(bottomIndex, newEntry);
						if (newEntry.Clide == myClide)
						{
							myElementInLeaderboard = item;
						}

						if (item.RankNumber == 1)
						{
							RefreshLeaderUI(newEntry);
						}

						// Stops mid-page once the rows reach the load distance or the size limit;
						// a later fill starts again from bottomIndex.
						if (!ShouldFillBelow())
							break;
					}
					GameObjectUtils.SetActiveIfExists(loadingIndicator, false);
				}
				else
				{
					break;
				}
			}
			// The player's own rows are refreshed after each fill, because this fill may have
			// placed the player's real row.
			SetupMyElements(model);
			isFetching = false;
		}

		/// <summary>
		/// Fills the leaderboards until it reaches the top of the list.
		/// </summary>
		private IEnumerator FillAbove()
		{
			isFetching = true;
			var myClide = App.Instance.Profile.GetServerOrLocalClide();
			while (ShouldFillAbove())
			{
				// Never fetches below index 0: with topIndex 10 and a page size of 25, only 10
				// entries are requested.
				int fetchCount = Mathf.Min(topIndex, fetchPageSize);
				if (fetchCount <= 0)
				{
					break;
				}

				var newTopIndex = this.topIndex - fetchCount;
				yield return App.Instance.CoroutineRunner.StartProfiledCoroutine("GlobalLeaderboard FillAbove", model.FetchRange(newTopIndex, fetchCount));

				var newEntries = this.model.GetRange(newTopIndex, fetchCount);
				if (newEntries != null && newEntries.Count > 0)
				{
					// Walked from last to first because each row is inserted at the front, just
					// above the current first row.
					for (var entryIndex = newEntries.Count - 1; entryIndex >= 0; entryIndex--)
					{
						LeagueRoomEntryTO newEntry = newEntries[entryIndex];
						var item = SpawnLeaderboardElement(topIndex);

						var itemTransform = (RectTransform)item.transform;
						itemTransform.SetParent(leaderboardContent.transform, false);
						itemTransform.sizeDelta = new Vector2(0, itemTransform.sizeDelta.y);

						var previousFirstItem = entries.FirstOrDefault();
						if (previousFirstItem != null)
						{
							var previousTransform = (RectTransform)previousFirstItem.transform;
							// Placed above the current first row, offset by the new row's own
							// height.
							itemTransform.anchoredPosition = previousTransform.anchoredPosition + new Vector2(0, itemTransform.rect.height);
						}

						// Set runs before topIndex is decremented, so the rank equals the entry's
						// global index plus one: at topIndex 25, the page's last entry, global
						// index 24, gets rank 25.
						item.Set(this.topIndex, newEntry);
						UpdateNetworkStatusDisplay();
						this.topIndex--;
						entries.Insert(0, item);

						if (newEntry.Clide == myClide)
						{
							myElementInLeaderboard = item;
						}

						if (!ShouldFillAbove())
							break;
					}
				}
				else
				{
					break;
				}
			}
			isFetching = false;
		}

		private LeaderboardElement SpawnLeaderboardElement(int rank)
		{
			LeaderboardElement item = null;

			// The first special prefab with a matching rank and an assigned prefab is instantiated
			// fresh; any other rank takes a row from the pool.
			foreach (var specialPrefab in this.specialElementPrefabs)
			{
				if (specialPrefab.rank == rank && specialPrefab.elementPrefab)
				{
					item = Instantiate(specialPrefab.elementPrefab);
					break;
				}
			}

			if (item == null)
			{
				item = pool.TryGetC(elementPrefab);
			}

			return item;
		}

		private void SetupMyElements(GlobalLeaderboardModel model)
		{
			// All three views of the player's row get the same entry and position; with no known
			// position they keep their contents and only visibility is recalculated.
			var myPosition = model.GetMyPosition();
			if (myPosition != null)
			{
				LeagueRoomEntryTO my = App.Instance.GlobalLeaderboard.GetOrCreateMyEntry();
				if (myElementBottom)
					myElementBottom.Set(myPosition.Value, my);
				if (myElementTop)
					myElementTop.Set(myPosition.Value, my);
				if (myElementInLeaderboard)
					myElementInLeaderboard.Set(myPosition.Value, my);
			}
			UpdateMyElementVisibility();
		}

		private void UpdateMyElementVisibility()
		{
			if (myElementBottom && myElementTop)
			{
				var model = App.Instance.GlobalLeaderboard;

				var myPosition = model.GetMyPosition();

				bool amIABlackWidow = myPosition != null && model.AmIABlackWidow();
				// The tracked row is forgotten once its clide differs from the profile's server
				// clide.
				if (myElementInLeaderboard && myElementInLeaderboard.Clide != App.Instance.Profile.ServerClide)
				{
					myElementInLeaderboard = null;
				}

				// The bottom copy shows when the real row lies below it on screen, or, when there
				// is no real row, when the player's rank is past the last loaded row. The top copy
				// does the same above the list and before topIndex + 1. Both also need a known
				// position and AmIABlackWidow to return true.
				myElementBottom.gameObject.SetActive(amIABlackWidow && (myElementInLeaderboard ? myElementInLeaderboard.transform.position.y < myElementBottom.transform.position.y : myElementBottom.RankNumber >= bottomIndex + 1));
				myElementTop.gameObject.SetActive(amIABlackWidow && (myElementInLeaderboard ? myElementInLeaderboard.transform.position.y > myElementTop.transform.position.y : myElementTop.RankNumber < topIndex + 1));
			}
		}

		private bool ShouldFillAbove()
		{
			// Filling upward needs existing rows and a negative vertical velocity, and it stops at
			// rank 1.
			bool result = entries.Count > 0 && scrollRect.velocity.y < 0;
			if (result)
			{
				var firstEntry = entries.First();
				if (firstEntry.RankNumber <= 1)
				{
					return false;
				}

				var firstElementPosition = GetTopElementPosition();
				var height = GetScrollRectHeight();
				var topY = height * pagesAheadLoadThreshold;
				// Positions are in the scroll rect's local space: with height 800 and threshold 2,
				// rows are fetched while the top row is below y 1600.
				result = firstElementPosition.y < topY;
			}

			return result;
		}

		private bool ShouldFillBelow()
		{
			if (entries.Count == 0)
				return true;

			// Zero velocity counts here, so a list at rest keeps filling downward, while filling
			// upward requires movement.
			bool result = scrollRect.velocity.y >= 0;
			if (result)
			{
				var lastEntry = entries.Last();
				// Rows stop at the configured top-leaderboard size.
				if (lastEntry.RankNumber >= GameConfigHandler.Instance.Data.GlobalConfig.TopLeaderboardConstants.Size)
				{
					return false;
				}

				var lastElementPosition = GetBottomElementPosition();
				var height = GetScrollRectHeight();
				var bottomY = -height * pagesAheadLoadThreshold;
				result = lastElementPosition.y > bottomY;
			}

			return result;
		}

		private bool ShouldPruneAbove()
		{
			if (entries.Count == 0)
				return false;

			bool result = scrollRect.velocity.y > 0;
			if (result)
			{
				var height = GetScrollRectHeight();
				var firstElementPosition = GetTopElementPosition();
				// Pruning uses the wider unload band: with height 800 and threshold 3, the top row
				// is removed once it is above y 2400.
				var topY = height * pagesBehindUnloadThreshold;
				result = entries.Count > 0 && firstElementPosition.y > topY;
			}

			return result;
		}

		private bool ShouldPruneBelow()
		{
			if (entries.Count == 0)
				return false;

			// Mirrors ShouldPruneAbove for the bottom row, while the list moves the other way.
			bool result = scrollRect.velocity.y < 0;
			if (result)
			{
				var lastElementPosition = GetBottomElementPosition();
				var height = GetScrollRectHeight();
				var bottomY = -height * pagesBehindUnloadThreshold;
				result = entries.Count > 0 && lastElementPosition.y < bottomY;
			}

			return result;
		}

		private float GetScrollRectHeight()
		{
			var scrollRectTransform = (RectTransform)scrollRect.transform;
			return scrollRectTransform.rect.height;
		}

		private Vector3 GetTopElementPosition()
		{
			return scrollRect.transform.InverseTransformPoint(entries.First().transform.position);
		}

		private Vector3 GetBottomElementPosition()
		{
			return scrollRect.transform.InverseTransformPoint(entries.Last().transform.position);
		}

		private Rect GetScrollRect()
		{
			var scrollRectTransform = (RectTransform)scrollRect.transform;
			var rect = scrollRectTransform.rect;
			rect.center += scrollRectTransform.anchoredPosition;
			return rect;
		}

		private void Update()
		{
			if (!isFetching)
			{
				// Fetching needs a connection, but pruning also runs offline.
				bool online = (App.Instance.Network.State == NetworkManager.NetworkState.Connected);
				if (online)
				{
					if (ShouldFillBelow())
						StartCoroutine(FillBelow());

					if (ShouldFillAbove())
						StartCoroutine(FillAbove());
				}

				if (ShouldPruneAbove())
				{
					var firstItem = entries[0];
					// Forgetting the tracked own row here keeps the pinned copies from following a
					// row that has gone back to the pool.
					if (firstItem.Clide == App.Instance.Profile.GetServerOrLocalClide() || firstItem == myElementInLeaderboard)
						myElementInLeaderboard = null;

					entries.RemoveAt(0);
					// topIndex advances so that entries[0] still matches its global index.
					++topIndex;
					PooledGameObject.Release(firstItem.gameObject);
				}

				if (ShouldPruneBelow())
				{
					var lastItem = entries[entries.Count - 1];
					if (lastItem.Clide == App.Instance.Profile.GetServerOrLocalClide() || lastItem == myElementInLeaderboard)
						myElementInLeaderboard = null;

					entries.RemoveAt(entries.Count - 1);
					PooledGameObject.Release(lastItem.gameObject);
				}
			}

			// Visibility of the pinned rows is rechecked every frame, because it depends on
			// on-screen positions that change while scrolling.
			UpdateMyElementVisibility();
		}

		private void OnDrawGizmos()
		{
			// Draws the first and last rows' positions in magenta, the unload thresholds in cyan
			// and the load thresholds in yellow, with the lower line of each pair darker.
			var scrollRect = GetScrollRect();
			if (entries.Count > 0)
			{
				var firstElementPosition = GetTopElementPosition();
				var lastElementPosition = GetBottomElementPosition();

				Gizmos.color = Color.magenta;
				DrawLine(new Vector3(-scrollRect.width, firstElementPosition.y, 0), new Vector3(scrollRect.width, firstElementPosition.y, 0));
				DarkenGizmosColor();
				DrawLine(new Vector3(-scrollRect.width, lastElementPosition.y, 0), new Vector3(scrollRect.width, lastElementPosition.y, 0));
			}

			Gizmos.color = Color.cyan;
			DrawLine(new Vector3(-scrollRect.width, GetScrollRectHeight() * pagesBehindUnloadThreshold, 0), new Vector3(scrollRect.width, GetScrollRectHeight() * pagesBehindUnloadThreshold, 0));
			DarkenGizmosColor();
			DrawLine(new Vector3(-scrollRect.width, -GetScrollRectHeight() * pagesBehindUnloadThreshold, 0), new Vector3(scrollRect.width, -GetScrollRectHeight() * pagesBehindUnloadThreshold, 0));

			Gizmos.color = Color.yellow;
			DrawLine(new Vector3(-scrollRect.width, GetScrollRectHeight() * pagesAheadLoadThreshold, 0), new Vector3(scrollRect.width, GetScrollRectHeight() * pagesAheadLoadThreshold, 0));
			DarkenGizmosColor();
			DrawLine(new Vector3(-scrollRect.width, -GetScrollRectHeight() * pagesAheadLoadThreshold, 0), new Vector3(scrollRect.width, -GetScrollRectHeight() * pagesAheadLoadThreshold, 0));
		}

		private static void DarkenGizmosColor()
		{
			var color = Gizmos.color;
			// Halves red, green and blue; alpha is left unchanged.
			color.r *= 0.5f;
			color.g *= 0.5f;
			color.b *= 0.5f;
			Gizmos.color = color;
		}

		private void DrawLine(Vector3 p0, Vector3 p1)
		{
			p0 = transform.localToWorldMatrix.MultiplyPoint(p0);
			p1 = transform.localToWorldMatrix.MultiplyPoint(p1);
			Gizmos.DrawLine(p0, p1);
		}
	}
}
