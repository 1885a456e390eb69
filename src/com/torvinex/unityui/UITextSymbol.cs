using UnityEngine;

namespace com.torvinex.unityui
{
    /// <summary>The label of a symbol: Text sets the first Text on this GameObject or under it.</summary>
    public class UITextSymbol : MonoBehaviour
    {
        public string Text
        {
            get
            {
                UnityEngine.UI.Text label = Label;
                return label != null ? label.text : "";
            }
            set
            {
                UnityEngine.UI.Text label = Label;
                if (label != null)
                {
                    label.text = value;
                }
            }
        }

        private UnityEngine.UI.Text Label
        {
            get { return GetComponentInChildren<UnityEngine.UI.Text>(true); }
        }
    }
}
