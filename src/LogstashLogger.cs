/// <summary>
/// Ships log lines to a Logstash server, one batch per Service call. This build is given no
/// Logstash server, so no instance is ever created: Instance stays null and App's per-frame
/// Service call is skipped.
/// </summary>
public class LogstashLogger
{
    public static LogstashLogger Instance { get; private set; }

    private LogstashLogger()
    {
    }

    public void Service()
    {
    }
}
