// Stand-in for the Unity engine's immediate-mode GUI: labels drawn from OnGUI go to the screen
// dump (EngineLoop.GuiLabels); boxes and styles draw nothing.
namespace UnityEngine
{
	public class GUIStyleState
	{
		public Texture2D background;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();

		public GUIStyle()
		{
		}

		public GUIStyle(GUIStyle other)
		{
			normal.background = other.normal.background;
		}
	}

	public class GUISkin
	{
		public GUIStyle box = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin { get; } = new GUISkin();

		public static void Label(Rect position, string text)
		{
			EngineLoop.GuiLabels.Add(text);
		}

		public static void Box(Rect position, string text, GUIStyle style)
		{
		}
	}
}
