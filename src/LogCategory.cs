/// <summary>
/// Channels named by enum rather than by string; Logger prints the member name as the channel.
/// </summary>
public enum LogCategory
{
    save,
    ads
}
