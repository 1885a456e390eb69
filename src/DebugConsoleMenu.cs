/// <summary>
/// The log channel names that the debug console filters on.
/// </summary>
public static class DebugConsoleMenu
{
    public const string VideoCh = "Video";
}
