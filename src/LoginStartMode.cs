/// <summary>
/// Chooses how login begins: normally online, or through developer login.
/// </summary>
public enum LoginStartMode
{
	Online,
	DevLogin
}
