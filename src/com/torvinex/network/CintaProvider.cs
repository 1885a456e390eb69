using UnityEngine;

namespace com.torvinex.network
{
	/// <summary>The device's login token (cinta), kept on the device, and a recovered one waiting to be used.</summary>
	public class CintaProvider
	{
		private const string CintaKey = "CINTA";
		private const string PendingRestoreCintaKey = "PENDING_RESTORE_CINTA";

		public string Cinta
		{
			get { return PlayerPrefs.GetString(CintaKey, ""); }
			set { PlayerPrefs.SetString(CintaKey, value ?? ""); }
		}

		/// <summary>A cinta recovered with a code: the next start logs in with it and restores its account.</summary>
		public static string PendingRestoreCinta
		{
			get { return PlayerPrefs.GetString(PendingRestoreCintaKey, ""); }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					PlayerPrefs.DeleteKey(PendingRestoreCintaKey);
				}
				else
				{
					PlayerPrefs.SetString(PendingRestoreCintaKey, value);
				}
			}
		}
	}
}
