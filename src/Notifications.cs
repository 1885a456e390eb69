/// <summary>
/// Registration with the OS for local notifications. There is no OS notification service in this
/// build, so registering only records that it was asked for.
/// </summary>
public static class Notifications
{
    public const string LogCh = "Notifications";

    private static bool registered;

    public static void Register()
    {
        if (registered)
        {
            return;
        }
        registered = true;
        Logger.LogCh(LogCh, "Registered for local notifications (no OS notification service; none will be shown)");
    }
}
