using com.torvinex.pangolin.model;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One row of a leaderboard: rank, name, picture, level and score of an entry. Rows are reused
/// through a pool, so Set writes every field.
/// </summary>
public class LeaderboardElement : MonoBehaviour
{
    [SerializeField]
    private Text rankText;

    [SerializeField]
    private Text nameText;

    [SerializeField]
    private Text scoreText;

    [SerializeField]
    private Text levelText;

    [SerializeField]
    private Image profilePicture;

    [SerializeField]
    private Text riseText;

    public int RankNumber { get; private set; }

    /// <summary>The clide of the entry shown; null for a row set with SetForTopPlayer.</summary>
    public string Clide { get; private set; }

    /// <summary>An entry without PlayerInfo shows an empty name and no level.</summary>
    public void Set(int rank, LeagueRoomEntryTO entry)
    {
        RankNumber = rank;
        Clide = entry != null ? entry.Clide : null;
        if (rankText != null)
        {
            rankText.text = rank.ToString();
        }

        LeagueRoomPlayerInfoTO info = entry != null ? entry.PlayerInfo : null;
        ShowPlayer(entry != null ? entry.Score : 0, info != null ? info.Name : "", info != null ? info.ProfileImage : null);
        if (levelText != null)
        {
            levelText.text = info != null ? info.Level.ToString() : "";
        }
    }

    /// <summary>How much the entry's score rose since the player last saw it; hidden when it did not rise.</summary>
    public void SetRise(long rise)
    {
        if (riseText != null)
        {
            riseText.text = "+" + ScoreTracker.GetCommaShortenedScore(rise, false);
            riseText.gameObject.SetActive(rise > 0);
        }
    }

    /// <summary>The leader's row: rank 1, with only score, name and picture known.</summary>
    public void SetForTopPlayer(long score, string playerName, string profileImage)
    {
        RankNumber = 1;
        Clide = null;
        if (rankText != null)
        {
            rankText.text = "1";
        }
        ShowPlayer(score, playerName, profileImage);
    }

    private void ShowPlayer(long score, string playerName, string profileImage)
    {
        if (nameText != null)
        {
            nameText.text = playerName ?? "";
        }
        if (scoreText != null)
        {
            scoreText.text = ScoreTracker.GetCommaShortenedScore(score, false);
        }
        if (!string.IsNullOrEmpty(profileImage))
        {
            ResourceCache.LoadSpriteIntoImage(profileImage, profilePicture);
        }
    }
}
