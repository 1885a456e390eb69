using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The promotion alert. Set takes the league's index (tier - 1): it shows that league's badge,
/// if the prefab has one for it, and the tier number. Closes on OK.
/// </summary>
public class LeaguePromotionDialog : BaseDialog
{
    [SerializeField]
    private Text leagueText;

    [SerializeField]
    private GameObject[] leagueBadges;

    [SerializeField]
    private ButtonSymbol okButton;

    public void Set(int leagueIndex)
    {
        if (leagueText != null)
        {
            leagueText.text = Lang.Tran("league-promoted", "League", (leagueIndex + 1).ToString(), "League [League]");
        }
        if (leagueBadges != null)
        {
            for (int i = 0; i < leagueBadges.Length; i++)
            {
                GameObjectUtils.SetActiveIfExists(leagueBadges[i], i == leagueIndex);
            }
        }
        if (okButton != null)
        {
            okButton.SetOnClick(Close);
        }
    }
}
