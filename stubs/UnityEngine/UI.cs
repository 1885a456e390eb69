// Stand-in for the Unity engine's UI (UnityEngine.UI and CanvasGroup): components that hold what
// the screen shows, for the host to print and tap. Nothing is drawn.
using System;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
	public enum FontStyle
	{
		Normal = 0,
		Bold = 1,
		Italic = 2,
		BoldAndItalic = 3
	}

	public sealed class CanvasGroup : Behaviour
	{
		public bool interactable = true;
	}
}

namespace UnityEngine.UI
{
	public class Graphic : MonoBehaviour
	{
		[SerializeField]
		private Color m_Color = Color.white;

		[SerializeField]
		private Material m_Material;

		public Color color
		{
			get { return m_Color; }
			set { m_Color = value; }
		}

		private static readonly Material defaultMaterial = new Material { name = "Default UI Material" };

		public Material material
		{
			get { return m_Material ?? defaultMaterial; }
			set { m_Material = value; }
		}
	}

	public class Text : Graphic
	{
		[SerializeField]
		private string m_Text = "";

		[SerializeField]
		private Font m_Font;

		[SerializeField]
		private FontStyle m_FontStyle;

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}

		public Font font
		{
			get { return m_Font; }
			set { m_Font = value; }
		}

		public FontStyle fontStyle
		{
			get { return m_FontStyle; }
			set { m_FontStyle = value; }
		}
	}

	public class Image : Graphic
	{
		[SerializeField]
		private Sprite m_Sprite;

		[SerializeField]
		private float m_FillAmount = 1f;

		public Sprite sprite
		{
			get { return m_Sprite; }
			set { m_Sprite = value; }
		}

		public float fillAmount
		{
			get { return m_FillAmount; }
			set { m_FillAmount = Mathf.Clamp01(value); }
		}
	}

	public class Selectable : MonoBehaviour
	{
		[SerializeField]
		private bool m_Interactable = true;

		public bool interactable
		{
			get { return m_Interactable; }
			set { m_Interactable = value; }
		}

		/// <summary>Interactable itself and under no CanvasGroup that blocks interaction, as in Unity.</summary>
		public bool IsInteractable()
		{
			return m_Interactable && GetComponentsInParentGroups().All(g => g.interactable);
		}

		private CanvasGroup[] GetComponentsInParentGroups()
		{
			return gameObject.transform.AncestorsAndSelf().Select(t => t.GetComponent<CanvasGroup>())
				.Where(g => g != null && g.enabled).ToArray();
		}
	}

	public class Button : Selectable
	{
		[Serializable]
		public class ButtonClickedEvent : UnityEvent
		{
		}

		[SerializeField]
		private ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick
		{
			get { return m_OnClick; }
			set { m_OnClick = value; }
		}

		/// <summary>A tap: invokes onClick when the button is active and interactable, as Unity's pointer click does.</summary>
		public void Press()
		{
			if (isActiveAndEnabled && IsInteractable())
			{
				m_OnClick.Invoke();
			}
		}
	}

	/// <summary>A text field; the host types into it.</summary>
	public class InputField : Selectable
	{
		[SerializeField]
		private string m_Text = "";

		public string text
		{
			get { return m_Text; }
			set { m_Text = value ?? ""; }
		}
	}

	/// <summary>The content moves as the player drags it (the host's scroll); velocity is that movement per second.</summary>
	public class ScrollRect : MonoBehaviour
	{
		public RectTransform content;

		public Vector2 velocity { get; set; }
	}
}
