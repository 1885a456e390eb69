using System.Collections.Generic;
using System.Linq;
using com.torvinex.pangolin.model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The league room's rows on the league screen (UIPrefabs/LeagueViewMenu): one LeaderboardElement
/// per entry of NetworkManager.LeagueRoom in its sorted order, and the player's position (from the
/// profile, zero-based there), each row with how much its score rose since the player last saw the
/// room. Refilled whenever the room refreshes while shown.
/// </summary>
public class LeagueRoomList : MonoBehaviour
{
    [SerializeField]
    private LeaderboardElement elementPrefab;

    [SerializeField]
    private Transform content;

    [SerializeField]
    private Text positionText;

    private readonly List<LeaderboardElement> rows = new List<LeaderboardElement>();

    private void OnEnable()
    {
        LeagueRoomModel room = App.Instance.Network.LeagueRoom;
        room.RefreshLeagueRoomEntries.AddListener(Show);
        // Refreshed as the race start does: the cache or the bots when no Sync brought a room, and
        // the player's row rebuilt from the live profile (score and name); its notice shows it.
        App.Instance.Network.RefreshLeaderboardData();
    }

    private void OnDisable()
    {
        App.Instance.Network.LeagueRoom.RefreshLeagueRoomEntries.RemoveListener(Show);
    }

    private void Show(List<LeagueRoomEntryModel> entries)
    {
        foreach (LeaderboardElement row in rows)
        {
            Destroy(row.gameObject);
        }
        rows.Clear();
        if (entries == null)
        {
            return;
        }
        LeagueRoomModel room = App.Instance.Network.LeagueRoom;
        Dictionary<string, long> seen = room.GetSeenLeagueScores();
        for (int i = 0; i < entries.Count; i++)
        {
            LeaderboardElement row = Instantiate(elementPrefab, content, false);
            row.Set(i + 1, new LeagueRoomEntryTO { Clide = entries[i].Clide, Score = entries[i].Score, PlayerInfo = entries[i].PlayerInfo });
            long seenScore;
            row.SetRise(seen.TryGetValue(entries[i].Clide, out seenScore) ? entries[i].Score - seenScore : 0);
            rows.Add(row);
        }
        // The scores shown are those the next showing counts its rises from.
        room.SetSeenLeagueScores(entries.ToDictionary(e => e.Clide, e => e.Score));
        if (positionText != null)
        {
            positionText.text = Lang.Tran("league-position", "Position", (App.Instance.Profile.LeaguePosition + 1).ToString(), "Your position: [Position]");
        }
    }
}
