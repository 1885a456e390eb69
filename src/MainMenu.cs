/// <summary>
/// The main menu screen (UIPrefabs/MainMenu); its buttons are wired in the prefab. App services
/// notifications while it is the current dialog.
/// </summary>
public class MainMenu : BaseDialog
{
    public void Play()
    {
        App.Instance.StartNewGame();
    }

    /// <summary>The Options button: opens the options screen over the menu.</summary>
    public void OpenOptions()
    {
        RootUI.AddDialogPrefab<OptionsDialog>(UnityEngine.Resources.Load<OptionsDialog>("UIPrefabs/OptionsDialog"));
    }

    /// <summary>The Leaderboard button: opens the global leaderboard over the menu.</summary>
    public void OpenGlobalLeaderboard()
    {
        RootUI.AddDialogPrefab<BaseDialog>(UnityEngine.Resources.Load<BaseDialog>("UIPrefabs/GlobalLeaderboardMenu"));
    }

    /// <summary>The League button: opens the league screen over the menu.</summary>
    public void OpenLeague()
    {
        RootUI.AddDialogPrefab<LeagueViewDialog>(UnityEngine.Resources.Load<LeagueViewDialog>("UIPrefabs/LeagueViewMenu"));
    }

    /// <summary>The debug button: shows or hides the network diagnostics overlay.</summary>
    public void ToggleNetworkDiagnostics()
    {
        NetworkDiagnostics.ToggleUI();
    }
}
