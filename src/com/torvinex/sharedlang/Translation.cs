using System;
using raksha;

namespace com.torvinex.sharedlang
{
	/// <summary>
	/// One text in every language it is translated to.
	/// </summary>
	public class Translation : RakshaItem
	{
		public string id = string.Empty;

		public TranslationText[] texts = new TranslationText[0];

		public Translation() {}
		public Translation(RakshaRoot root) : base(root) {}

		/// <summary>
		/// The text in a language (a code such as "en"); null when it has none.
		/// </summary>
		public string GetText(string language)
		{
			if (texts == null)
			{
				return null;
			}
			TranslationText text = Array.Find(texts, t => t != null && t.language == language);
			return text != null ? text.text : null;
		}
	}

	/// <summary>
	/// The text of a translation in one language.
	/// </summary>
	public class TranslationText : RakshaItem
	{
		public string language = string.Empty;

		public string text = string.Empty;

		public TranslationText() {}
		public TranslationText(RakshaRoot root) : base(root) {}
	}
}
