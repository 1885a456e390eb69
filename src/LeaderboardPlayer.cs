/*
 * Serializable set of UI references for one leaderboard row, filled from a league entry and a
 * score.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

[Serializable]
public class LeaderboardPlayer
{
	public Image ProfilePicture;
	public Text Name;
	public Text Score;
	public Pop Popper;

	public void Set(LeagueRoomEntryModel playerTO, long score, bool updateName = true, bool updatePicture = true, bool updateScore = true)
	{
		// A null entry leaves the row's current contents untouched.
		if (playerTO == null)
		{
			return;
		}

		if (updatePicture)
		{
			ResourceCache.LoadSpriteIntoImage(playerTO.PortraitSprite,
											  this.ProfilePicture);
		}

		if (updateName)
		{
			Name.text = playerTO.Name;
		}

		if (updateScore)
		{
			Score.text = ScoreTracker.GetCommaShortenedScore(score, false);
		}

		// The pop animation plays only when the name or picture was updated and a Pop is assigned.
		if (updateName || updatePicture)
		{
			if (Popper != null)
			{
				Popper.PopBegin(true);
			}
		}
	}
}
