using com.torvinex.pangolin.commands;
using raksha;

/// <summary>
/// A request as stored in the network transaction log: the header values captured when the
/// request was created, plus the fields of the concrete subclass. Every subclass needs a public
/// parameterless constructor so the log can read it back as its own type.
/// </summary>
public class BaseCommsPersistence : ProtoItem
{
	/// <summary>The log id (file name) of the stored request.</summary>
	public long id;
	public string gameConfigVersion;
	public string langConfigVersion;
	public AnalyticsDataTO analyticsData;
	/// <summary>Unix milliseconds (UTC) when the request was created.</summary>
	public long clientUtcTimeMs;
}
