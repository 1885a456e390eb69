/// <summary>
/// Fired on the profile's event bus when a race is requested, before the fuel key is spent.
/// </summary>
public struct GameStartingEvent
{
}
