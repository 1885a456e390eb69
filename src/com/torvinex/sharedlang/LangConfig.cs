using System;
using raksha;

namespace com.torvinex.sharedlang
{
	/// <summary>
	/// The language config database: every translated text, by id.
	/// </summary>
	public class LangConfig : RakshaRoot
	{
		public string version = string.Empty;

		/// <summary>
		/// The client versions ("1.14.0") this config works with; empty for no bound.
		/// </summary>
		public string minimumClientVersion = string.Empty;

		public string maximumClientVersion = string.Empty;

		public Translation[] translations = new Translation[0];

		public string GetVersion()
		{
			return version;
		}

		/// <summary>
		/// The translation with this id; null for an empty id or no match.
		/// </summary>
		public Translation GetTranslationById(string id)
		{
			if (translations == null || string.IsNullOrEmpty(id))
			{
				return null;
			}
			return Array.Find(translations, t => t != null && t.id == id);
		}
	}
}
