namespace TorviNex.Logger
{
    /// <summary>
    /// Severity of a log line, lowest first. Logger drops lines below the level LogSetup chose.
    /// </summary>
    public enum LogLevel
    {
        Debug,
        Info,
        Warn,
        Error
    }
}
