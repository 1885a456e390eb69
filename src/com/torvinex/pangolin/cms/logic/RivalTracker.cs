using System.Collections.Generic;

namespace com.torvinex.pangolin.cms.logic
{
	/// <summary>
	/// Follows the player's race score against the league room. The rival is the entry with the
	/// lowest score still above the player's (the player's own entry means the personal best);
	/// when nobody is above, the rival is the player's own entry and RivalScore is not above
	/// PlayerScore. The entries' scores are fixed, so the rival is worked out when asked for and
	/// setting the score each race frame costs nothing.
	/// </summary>
	public class RivalTracker
	{
		private readonly List<LeagueRoomEntryModel> _entries;

		public LeagueRoomEntryModel PlayerLeagueEntry { get; private set; }
		public long PlayerScore { get; private set; }

		public LeagueRoomEntryModel CurrentRival
		{
			get
			{
				LeagueRoomEntryModel rival = null;
				foreach (LeagueRoomEntryModel entry in _entries)
				{
					if (entry.Score > PlayerScore && (rival == null || entry.Score < rival.Score))
					{
						rival = entry;
					}
				}
				return rival ?? PlayerLeagueEntry;
			}
		}

		public long RivalScore
		{
			get
			{
				LeagueRoomEntryModel rival = CurrentRival;
				return rival != null ? rival.Score : 0;
			}
		}

		/// <param name="entries">The league room, with or without the player's entry.</param>
		public RivalTracker(IEnumerable<LeagueRoomEntryModel> entries, LeagueRoomEntryModel playerLeagueEntry)
		{
			_entries = new List<LeagueRoomEntryModel>(entries);
			PlayerLeagueEntry = playerLeagueEntry;
			if (playerLeagueEntry != null && !_entries.Contains(playerLeagueEntry))
			{
				_entries.Add(playerLeagueEntry);
			}
		}

		public void SetPlayerScore(long score)
		{
			PlayerScore = score;
		}
	}
}
