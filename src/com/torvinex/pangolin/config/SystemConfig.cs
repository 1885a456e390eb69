using raksha;

namespace com.torvinex.pangolin.config
{
	/// <summary>
	/// Device and support settings.
	/// </summary>
	public class SystemConfig : RakshaItem
	{
		/// <summary>
		/// Device models (SystemInfo.deviceModel) the game refuses to run on.
		/// </summary>
		public string[] UnsupportedDeviceModels = new string[0];

		/// <summary>
		/// Customer support address for feedback mails.
		/// </summary>
		public string CCSEmailAddress = string.Empty;

		public SystemConfig() {}
		public SystemConfig(RakshaRoot root) : base(root) {}
	}
}
