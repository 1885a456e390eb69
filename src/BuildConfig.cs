/// <summary>
/// Facts about this build of the client. Version is sent to the servers and decides which
/// configs the app accepts (see AppConfig.IsConfigCompatibleWithApp).
/// </summary>
public static class BuildConfig
{
	public const string Version = "1.14.0.3540";
}
