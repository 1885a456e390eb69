/*
 * In the editor, Awake saves the typed label text as the fallback; in play mode it translates
 * right away. Every instance follows language changes. In random-prefix mode it picks a random
 * translation whose id starts with TranslationId. The Tran overloads let code set the id,
 * replacements and fallback at runtime.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Sets text to a translation of the given id
[RequireComponent(typeof(Text))]
[ExecuteInEditMode]
public class Translate : MonoBehaviour
{
	[SerializeField]
	private string TranslationId = string.Empty;

	[SerializeField]
	private string TranslationFallback = string.Empty;

	[SerializeField]
	private Text Text;
	[SerializeField]
	private bool translationIdIsRandomPrefix;
	/// <summary>
	/// This cache is shared by all instances and filled once per prefix. The filtered list is never
	/// rebuilt, even after a language change.
	/// </summary>
	static Dictionary<string, com.torvinex.sharedlang.Translation[]> translationsByPrefixes = new Dictionary<string, com.torvinex.sharedlang.Translation[]>();
	private string lastTranslation;

	private Dictionary<string, string> replacements;

	private void Awake()
	{
		if (Text == null)
		{
			Text = GetComponent<Text>();
		}

		// Runs only in edit mode, and only when the fallback is empty, so a fallback set by hand
		// is kept.
		if (!Application.isPlaying && string.IsNullOrEmpty(TranslationFallback))
		{
			TranslationFallback = Text.text;
		}

		if (Application.isPlaying)
		{
			DoTranslation();
		}

		DeviceSettings.LanguageChanged += HandleLanguageChanged;
	}

	private void OnDestroy()
	{
		DeviceSettings.LanguageChanged -= HandleLanguageChanged;
	}

	private void HandleLanguageChanged(string newLanguage)
	{
		// The text is translated again only if it still shows this component's last result; text
		// that other code has overwritten is left alone.
		if (Text.text == lastTranslation)
		{
			DoTranslation();
		}
	}

	private void DoTranslation()
	{
		if (translationIdIsRandomPrefix)
		{
			com.torvinex.sharedlang.Translation[] translations;
			if (!translationsByPrefixes.TryGetValue(TranslationId, out translations))
			{
				translationsByPrefixes[TranslationId] = translations = System.Array.FindAll(LangConfigHandler.Instance.Data.translations, (t) => t.id.StartsWith(TranslationId, System.StringComparison.InvariantCulture) && Lang.HasTran(t));
			}
			// If no id matches the prefix, the text is left unchanged.
			if (translations != null && translations.Length > 0)
			{
				int index = UnityEngine.Random.Range(0, translations.Length);
				SetTranslation(Lang.Tran(translations[index].id, replacements));
			}
		}
		else
		{
			SetTranslation(Lang.Tran(TranslationId, replacements, TranslationFallback));
		}
	}

	private void SetTranslation(string translation)
	{
		lastTranslation = translation;
		if (!Text)
		{
			Text = GetComponent<Text>();
		}

		Text.text = translation;
	}

	public void Tran(string id, string key, string value, string fallback = null)
	{
		Tran(id, new Dictionary<string, string> {{key, value}}, fallback);
	}

	public void Tran(string id, Dictionary<string, string> replacements, string fallback = null)
	{
		TranslationId = id;
		this.replacements = replacements;
		// The fallback is replaced even when it is null, so a later retranslation uses the new
		// value.
		TranslationFallback = fallback;
		SetTranslation(Lang.Tran(id, replacements, fallback));
	}
}
