/*
 * Swaps a sibling Text's font and style to the replacements for the current font set.
 */
using UnityEngine;
using UnityEngine.UI;

namespace com.torvinex.pangolin.ui {
    public class FontSwitcher : MonoBehaviour {

        private Font originalFont;
        private FontStyle originalFontStyle;
        private Text text;

        /// <summary>
        /// The original font and style are kept, so every swap maps from the authored font rather
        /// than from a previous replacement.
        /// </summary>
        void Awake() {
            this.text = GetComponent<Text>();
            this.originalFont = text.font;
            this.originalFontStyle = text.fontStyle;

            FontSwitcherConfig.Instance.FontSetChanged += DoFontSwap;
        }

        void OnDestroy() {
            FontSwitcherConfig.Instance.FontSetChanged -= DoFontSwap;
        }

        /// <summary>
        /// Reapplies on enable, in case the set changed or the replacement was missing earlier.
        /// </summary>
        void OnEnable() {
            this.DoFontSwap();
        }

        private void DoFontSwap() {
            text.fontStyle = FontSwitcherConfig.Instance.GetActualFontStyle(originalFont, originalFontStyle);
            text.font = FontSwitcherConfig.Instance.GetActualFont(originalFont);
        }
    }
}
