using System.Collections.Generic;

namespace com.torvinex.pangolin.cms.logic
{
	/// <summary>
	/// Follows the player's race score against the league room. The rival is the entry with the
	/// lowest score still above the player's (the player's own entry means the personal best);
	/// when nobody is above, the rival is the player's own entry and RivalScore is not above
	/// PlayerScore.
	/// </summary>
	public class RivalTracker
	{
		private readonly List<LeagueRoomEntryModel> _entries;

		public LeagueRoomEntryModel PlayerLeagueEntry { get; private set; }
		public LeagueRoomEntryModel CurrentRival { get; private set; }
		public long PlayerScore { get; private set; }
		public long RivalScore { get; private set; }

		/// <param name="entries">The league room, with or without the player's entry.</param>
		public RivalTracker(IEnumerable<LeagueRoomEntryModel> entries, LeagueRoomEntryModel playerLeagueEntry)
		{
			_entries = new List<LeagueRoomEntryModel>(entries);
			PlayerLeagueEntry = playerLeagueEntry;
			if (playerLeagueEntry != null && !_entries.Contains(playerLeagueEntry))
			{
				_entries.Add(playerLeagueEntry);
			}

			SetPlayerScore(0);
		}

		public void SetPlayerScore(long score)
		{
			PlayerScore = score;

			LeagueRoomEntryModel rival = null;
			foreach (LeagueRoomEntryModel entry in _entries)
			{
				if (entry.Score > score && (rival == null || entry.Score < rival.Score))
				{
					rival = entry;
				}
			}

			CurrentRival = rival ?? PlayerLeagueEntry;
			RivalScore = CurrentRival != null ? CurrentRival.Score : 0;
		}
	}
}
