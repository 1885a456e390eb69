/*
 * Keeps the local league leaderboard: an ordered list of entries that is read from and written to
 * a JSON cache file, rebuilt from server room data, and padded with generated bots when no cache
 * exists. RecieveNewData and StartRefresh both end in FinalizeDataAndNotify, which swaps in a
 * fresh local-player entry, sorts by score, records the player's rank in the profile, saves the
 * cache and fires RefreshLeagueRoomEntries. A separate PlayerPrefs record of seen scores per entry
 * is always trimmed to entries present in the current list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.torvinex.pangolin.config;
using com.torvinex.pangolin.model;
using JsonFx.Json;
using UnityEngine;

/// <summary>
/// One leaderboard row; the setters are private, so after construction only PlayerInfo can change,
/// through SetPlayerInfo.
/// </summary>
public class LeagueRoomEntryModel
{
	public LeagueRoomEntryModel()
	{
		// For Deserializer
	}

	public LeagueRoomEntryModel(LeagueRoomEntryTO roomEntryTO)
	{
		Clide = roomEntryTO.Clide;
		Score = roomEntryTO.Score;
		PlayerInfo = roomEntryTO.PlayerInfo;
	}

	public string Clide { get; private set; }
	public long Score { get; private set; }
	public LeagueRoomPlayerInfoTO PlayerInfo { get; private set; }

	/// <summary>
	/// Display values fall back when PlayerInfo is absent: the name becomes the Clide, the portrait
	/// a placeholder path and the level 1.
	/// </summary>
	public string Name { get { return PlayerInfo != null ? PlayerInfo.Name : Clide; } }
	public string PortraitSprite { get { return PlayerInfo != null ? PlayerInfo.ProfileImage : "ProfileImages/missing"; } }
	public int Level { get { return PlayerInfo != null ? PlayerInfo.Level : 1; } }
	public void SetPlayerInfo(LeagueRoomPlayerInfoTO playerInfo)
	{
		PlayerInfo = playerInfo;
	}
}

public class LeagueRoomModel
{
	public const string LeagueCacheFilename = "/LeagueCache.json";
	private const string SEEN_LEAGUE_PLAYER_SCORES_PREF = "SeenRankPositions";

	public readonly Command<List<LeagueRoomEntryModel>> RefreshLeagueRoomEntries = new Command<List<LeagueRoomEntryModel>>();
	public List<LeagueRoomEntryModel> Entries;

	public LeagueRoomModel()
	{

	}

	/// <summary>
	/// Builds the local player's row from the live profile (global high score, name, image, level),
	/// so the row reflects current stats rather than cached or server values.
	/// </summary>
	private void AddLocalPlayer()
	{
		PlayerProfile player = App.Instance.Profile;
		var currentLocalPlayerInfoTO = new LeagueRoomEntryTO()
		{
			Clide = player.GetServerOrLocalClide(),
			Score = player.Stats.Get(StatType.HighScore, StatScopeType.Global),
			PlayerInfo = new LeagueRoomPlayerInfoTO()
			{
				Name = player.Name,
				ProfileImage = player.ProfileImage,
				Level = player.Resources.Level
			}
		};

		LeagueRoomEntryModel currentLocalPlayerModel = new LeagueRoomEntryModel(currentLocalPlayerInfoTO);
		Entries.Add(currentLocalPlayerModel);
	}

	/// <summary>
	/// Stores the player's zero-based index in the sorted list, so 0 is the top of the board; if
	/// the player's Clide is absent, LeaguePosition keeps its old value.
	/// </summary>
	private void UpdateLocalPlayerPositionInProfile()
	{
		string playerClide = App.Instance.Profile.GetServerOrLocalClide();

		for (int i = 0; i < Entries.Count; i++)
		{
			if (Entries[i].Clide == playerClide)
			{
				App.Instance.Profile.LeaguePosition = i;
			}
		}
	}

	/// <summary>
	/// Removing before adding leaves exactly one local-player row, whatever the cache or server
	/// sent; the order matters because the rank is read after sorting and the cache is saved with
	/// that order.
	/// </summary>
	private void FinalizeDataAndNotify()
	{
		// Find and remove the currentLocalPlayerEntry
		string playerClide = App.Instance.Profile.GetServerOrLocalClide();
		Entries.RemoveAll(e => e.Clide == playerClide);

		AddLocalPlayer();

		// Sort descending ( highest to lowest )
		Entries.Sort((entry1, entry2) => (entry1.Score == entry2.Score) ? entry2.Clide.CompareTo(entry1.Clide) : entry2.Score.CompareTo(entry1.Score));

		UpdateLocalPlayerPositionInProfile();

		SaveCache();

		RefreshLeagueRoomEntries.Fire(Entries);
	}

	/// <summary>
	/// LoadCache replaces Entries with the file contents (or bots), so the player info reused below
	/// comes from the saved cache, not from the list held before this call.
	/// </summary>
	public void RecieveNewData(LeagueRoomTO room)
	{
		Dictionary<string, LeagueRoomPlayerInfoTO> playerInfoCache = new Dictionary<string, LeagueRoomPlayerInfoTO>();

		LoadCache();

		if (Entries != null)
		{
			foreach (LeagueRoomEntryModel e in Entries)
			{
				playerInfoCache[e.Clide] = e.PlayerInfo;
			}
		}

		Entries = new List<LeagueRoomEntryModel>();

		// Build a list of missing player info clides.
		List<string> missingPlayerInfoClides = new List<string>();

		// Step through the entries and assign player info from the old ones.
		foreach (LeagueRoomEntryTO e in room.Entries)
		{
			// TryGetValue writes into the incoming entry's PlayerInfo field, so known rows get
			// their cached info; when the Clide is unknown it stays null and the Clide is logged
			// as missing.
			if (e.PlayerInfo == null && !playerInfoCache.TryGetValue(e.Clide, out e.PlayerInfo))
			{
				missingPlayerInfoClides.Add(e.Clide);
			}

			LeagueRoomEntryModel entry = new LeagueRoomEntryModel(e);
			Entries.Add(entry);
		}

		// Log any warnings
		if (missingPlayerInfoClides.Count > 0)
		{
			Logger.WarnCh("Leagues", "Missing player info for league ", missingPlayerInfoClides);
		}

		FinalizeDataAndNotify();
	}

	/// <summary>
	/// Reloads the cache only when nothing is held in memory, then re-ranks and re-notifies with
	/// whatever list is current.
	/// </summary>
	public void StartRefresh()
	{
		// if The Entries are empty then we should load the cache
		if (Entries == null || Entries.Count == 0)
		{
			LoadCache();
		}

		FinalizeDataAndNotify();
	}

	private void GenerateBotsForOfflineLeaderboard()
	{
		LeagueRoomTemplate leagueRoomTemplate = GameConfigHandler.Instance.GetLeagueRoom(1);

		// Bots are spread evenly: with a boss score of 1500, mediumScore is 100 and the 14 bots
		// get 100, 200 … 1400.
		long mediumScore = leagueRoomTemplate.BossScoreToBeat / 15;

		long score = mediumScore;

		var defaultBotNames = new List<BotTemplate>();
		if (GameConfigHandler.Instance.GlobalConfig.DefaultBots != null && GameConfigHandler.Instance.GlobalConfig.DefaultBots.Length > 0)
		{
			defaultBotNames.AddRange(GameConfigHandler.Instance.GlobalConfig.DefaultBots);
		}

		// 14 generic bot entries
		for (int i = 0; i < 14; i++)
		{
			// Grab the details for this config
			BotTemplate botDefaults = null;
			if (defaultBotNames != null && defaultBotNames.Count > 0)
			{
				// Picking a random bot template and removing it means no template is used twice;
				// once the list runs out, the remaining bots use the translated "Rival [number]"
				// name and the placeholder image.
				int randIndex = UnityEngine.Random.Range(0, defaultBotNames.Count);
				botDefaults = defaultBotNames[randIndex];
				defaultBotNames.RemoveAt(randIndex);
			}

			LeagueRoomEntryTO newEntry = new LeagueRoomEntryTO();
			newEntry.PlayerInfo = new LeagueRoomPlayerInfoTO();

			// Bot Clides run from "bot0" to "bot13", while the displayed number is one-based.
			newEntry.Clide = "bot" + i;
			newEntry.PlayerInfo.Name = botDefaults != null && !String.IsNullOrEmpty(botDefaults.name) ? botDefaults.name : Lang.Tran("bot-name-template", "number", (i + 1).ToString(), "Rival [number]");
			newEntry.PlayerInfo.ProfileImage = botDefaults != null && !String.IsNullOrEmpty(botDefaults.picture) ? botDefaults.picture : "ProfileImages/missing";
			newEntry.PlayerInfo.Level = 1;
			newEntry.Score = score;

			LeagueRoomEntryModel newEntryModel = new LeagueRoomEntryModel(newEntry);
			Entries.Add(newEntryModel);

			score += mediumScore;
		}
	}

	private void LoadCache()
	{
		Entries = new List<LeagueRoomEntryModel>();
		string filename = Application.persistentDataPath + LeagueCacheFilename;

		// With no cache file or an empty file, the board is seeded with bots so an offline player
		// still sees rivals.
		if (!File.Exists(filename))
		{
			GenerateBotsForOfflineLeaderboard();
			return;
		}
		string json = File.ReadAllText(filename);
		if (string.IsNullOrEmpty(json))
		{
			GenerateBotsForOfflineLeaderboard();
			return;
		}

		var entries = JsonReader.Deserialize<LeagueRoomEntryModel[]>(json);
		Entries.AddRange(entries);
	}

	private void SaveCache()
	{
		// Skipping an empty list keeps an existing cache file from being overwritten with nothing.
		if (Entries == null || Entries.Count == 0)
		{
			return;
		}

		string json = JsonWriter.Serialize(Entries);
		var filename = Application.persistentDataPath + LeagueCacheFilename;
		File.WriteAllText(filename, json);
	}

	/// <summary>
	/// Passing null clears the stored record; otherwise only scores whose Clide is in Entries are
	/// kept, so Entries must already be loaded.
	/// </summary>
	public void SetSeenLeagueScores(Dictionary<string, long> seenLeagueScores)
	{
		if (seenLeagueScores == null)
		{
			PlayerPrefs.DeleteKey(SEEN_LEAGUE_PLAYER_SCORES_PREF);
		}
		else
		{
			seenLeagueScores = FilterSeenLeagueScores(seenLeagueScores);
			PlayerPrefs.SetString(SEEN_LEAGUE_PLAYER_SCORES_PREF, JsonWriter.Serialize(seenLeagueScores));
		}
	}

	private Dictionary<string, long> FilterSeenLeagueScores(Dictionary<string, long> seenRankPositions)
	{
		return seenRankPositions
			.Where(v => Entries.Exists(e => e.Clide == v.Key))
			.ToDictionary(v => v.Key, v => v.Value);
	}

	public Dictionary<string, long> GetSeenLeagueScores()
	{
		Dictionary<string, long> seenLeagueScores = null;
		// Always returns a dictionary, empty when nothing is stored or the stored JSON gives null.
		string jsonResult = PlayerPrefs.GetString(SEEN_LEAGUE_PLAYER_SCORES_PREF, null);
		if (!string.IsNullOrEmpty(jsonResult))
		{
			seenLeagueScores = JsonReader.Deserialize<Dictionary<string, long>>(jsonResult);
			if (seenLeagueScores != null)
			{
				seenLeagueScores = FilterSeenLeagueScores(seenLeagueScores);
			}
		}
		return seenLeagueScores ?? new Dictionary<string, long>();
	}
}
