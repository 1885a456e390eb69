using System.Collections.Generic;
using com.torvinex.sharedlang;

/// <summary>
/// Texts from the language config in the device's language. A text missing in that language
/// falls back to English, then to the caller's fallback, then to its id. Replacements fill the
/// [Key] tokens of the text: Tran("rate-game-1", "PlayerName", name, "Hey [PlayerName]!").
/// A language change is announced by DeviceSettings.LanguageChanged.
/// </summary>
public static class Lang
{
	public const string DefaultLanguage = "en";

	/// <summary>The language code in use ("en" when the device setting is empty).</summary>
	public static string CurrentLanguage
	{
		get
		{
			string language = DeviceSettings.Language;
			return string.IsNullOrEmpty(language) ? DefaultLanguage : language;
		}
	}

	/// <summary>Whether the translation has a text in the current language.</summary>
	public static bool HasTran(Translation translation)
	{
		return translation != null && !string.IsNullOrEmpty(translation.GetText(CurrentLanguage));
	}

	/// <summary>The text of a translation; empty for none.</summary>
	public static string Tran(Translation translation)
	{
		if (translation == null)
		{
			return string.Empty;
		}
		return TextOf(translation) ?? translation.id;
	}

	public static string Tran(string id, string fallback = null)
	{
		return Tran(id, (Dictionary<string, string>)null, fallback);
	}

	public static string Tran(string id, string key, string value, string fallback = null)
	{
		return Tran(id, new Dictionary<string, string> { { key, value } }, fallback);
	}

	public static string Tran(string id, Dictionary<string, string> replacements, string fallback = null)
	{
		Translation translation = string.IsNullOrEmpty(id) ? null : LangConfigHandler.Instance.Data.GetTranslationById(id);
		string text = (translation != null ? TextOf(translation) : null) ?? fallback ?? id ?? string.Empty;
		if (replacements != null)
		{
			foreach (KeyValuePair<string, string> replacement in replacements)
			{
				text = text.Replace("[" + replacement.Key + "]", replacement.Value);
			}
		}
		return text;
	}

	private static string TextOf(Translation translation)
	{
		string text = translation.GetText(CurrentLanguage);
		if (string.IsNullOrEmpty(text))
		{
			text = translation.GetText(DefaultLanguage);
		}
		return string.IsNullOrEmpty(text) ? null : text;
	}
}
