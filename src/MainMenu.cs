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
}
