/*
 * Tutorial step that asks whether the player enjoys the game, with the player's name put into the
 * bubble text. Either answer closes this step and opens the rate dialog from its prefab, activated
 * with true for yes and false for no.
 */
using UnityEngine;
using com.torvinex.pangolin.config;
using UnityEngine.UI;

public class RateGameTutorialPhase : TutorialPhaseDialog {

    public Text Bubble;

    public override void Init(OnboardingFlowTemplate flow, TutorialPhaseTemplate phase, bool save)
    {
        base.Init(flow, phase, save);
        Bubble.text = Lang.Tran("rate-game-1", "PlayerName", App.Instance.Profile.Name, "Hey [PlayerName], are you enjoying playing Fastlane?");
    }

    public void OnYes()
    {
        Close();
        RateGameDialog dialog = RootUI.AddDialogPrefab<RateGameDialog>(Resources.Load<RateGameDialog>("UIPrefabs/RateGameDialog"));
        dialog.Activate(true);
    }

    public void OnNo()
    {
        Close();
        RateGameDialog dialog = RootUI.AddDialogPrefab<RateGameDialog>(Resources.Load<RateGameDialog>("UIPrefabs/RateGameDialog"));
        dialog.Activate(false);
    }
}
