// Stand-in for Unity's immediate-mode GUI, used only by debug overlays: nothing is drawn and no button is ever pressed.
namespace UnityEngine
{
	public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }

	public class GUIStyleState
	{
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public int fontSize;
		public FontStyle fontStyle;
		public GUIStyleState normal = new GUIStyleState();
	}

	public class GUISkin : Object { }

	public static class GUI
	{
		public static void Label(Rect position, string text, GUIStyle style) { }

		public static bool Button(Rect position, string text) => false;
	}
}
