/*
 * Holds per-language font replacement sets, loaded lazily from Resources under RESOURCE_NAME. When
 * loaded, it selects the set for the current language. SetSet rebuilds the lookup maps and raises
 * FontSetChanged, which FontSwitcher components use to re-apply their fonts. Lookups fall back to
 * the original font and style when no replacement exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace com.torvinex.pangolin.ui {

	public class FontSwitcherConfig : ScriptableObject {
		private const string RESOURCE_NAME = "FontSwitcherConfig";

		[SerializeField] private FontReplacementSet[] sets;

		private static FontSwitcherConfig instance;
		public static FontSwitcherConfig Instance {
			get {
				if (instance == null) {
					instance = Resources.Load<FontSwitcherConfig>(RESOURCE_NAME);
					instance.SetSet(Lang.CurrentLanguage);
				}
				return instance;
			}
		}

		private Dictionary<Font, Font> replacementsByOriginal = new Dictionary<Font, Font>();
		private Dictionary<Font, Dictionary<FontStyle, FontStyle>> replacementFontStyle = new Dictionary<Font, Dictionary<FontStyle, FontStyle>>();

		/// <summary>
		/// An unknown key clears both maps, so every lookup returns the original until another set
		/// is chosen.
		/// </summary>
		public void SetSet(string key) {
			var set = ArrayUtils.Find(sets, s => s.key == key);
			if (set != null) {
				// ToDictionary throws if two replacements in one set share the same original font.
				this.replacementsByOriginal = set.replacements.ToDictionary(r => r.original, r => r.replacement);
				// Only replacements with at least one style entry get a style map.
				this.replacementFontStyle = set.replacements.Where(r => r.styleReplacements != null && r.styleReplacements.Length > 0).ToDictionary(r => r.original, r => r.styleReplacements.ToDictionary(sr => sr.originalStyle, sr => sr.replacementStyle));
			} else {
				this.replacementsByOriginal = null;
				this.replacementFontStyle = null;
			}

			if (this.FontSetChanged != null) {
				this.FontSetChanged();
			}
		}

		public Font GetActualFont(Font original) {
			Font subFont;
			if (this.replacementsByOriginal == null || !this.replacementsByOriginal.TryGetValue(original, out subFont)) {
				subFont = original;
			}

			return subFont;
		}

		/// <summary>
		/// For example, a font mapping Bold to Normal turns Bold into Normal, while Italic, being
		/// unmapped, stays Italic.
		/// </summary>
		public FontStyle GetActualFontStyle(Font originalFont, FontStyle originalFontStyle) {
			FontStyle subFontStyle = originalFontStyle;

			Dictionary<FontStyle, FontStyle> styleDict;
			if (this.replacementFontStyle != null && this.replacementFontStyle.TryGetValue(originalFont, out styleDict) && styleDict != null) {
				if (!styleDict.TryGetValue(originalFontStyle, out subFontStyle)) {
					subFontStyle = originalFontStyle;
				}
			}

			return subFontStyle;
		}

		public event Action FontSetChanged;

		[Serializable]
		internal class FontReplacementSet {
			[SerializeField] internal string key;
			[SerializeField] internal FontReplacement[] replacements = new FontReplacement[0];
		}

		[Serializable]
		internal class FontReplacement {
			[SerializeField] internal Font original, replacement;
			[SerializeField] internal FontStyleReplacement[] styleReplacements;
		}

		[Serializable]
		internal class FontStyleReplacement {
			[SerializeField] internal FontStyle originalStyle;
			[SerializeField] internal FontStyle replacementStyle;
		}
	}

}
