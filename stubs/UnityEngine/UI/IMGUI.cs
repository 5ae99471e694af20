// Stand-in for Unity's immediate-mode GUI (UnityEngine: GUI, GUILayout, GUISkin, GUIStyle, GUIContent):
// OnGUI is never called by the stand-in's loop, so these keep plain state and draw nothing.
namespace UnityEngine
{
	public class GUIContent
	{
		public string text;
		public string tooltip;

		public GUIContent(string text) { this.text = text; }
		public GUIContent(string text, string tooltip) { this.text = text; this.tooltip = tooltip; }
	}

	public class GUIStyleState
	{
		public Texture2D background;
		public Color textColor = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyleState normal = new GUIStyleState();
		public int fontSize;
		public bool wordWrap;
		public float fixedWidth;

		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			normal = new GUIStyleState { background = other.normal.background, textColor = other.normal.textColor };
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			fixedWidth = other.fixedWidth;
		}

		// One line of the font's height per line of the text (no wrapping is measured).
		public float CalcHeight(GUIContent content, float width)
		{
			// With fontSize 0, a text of two lines counts as two lines of 13, so 2 × 13 × 1.2 =
			// 31.2, whatever the width.
			return content.text.Split('\n').Length * (fontSize > 0 ? fontSize : 13) * 1.2f;
		}
	}

	public class GUISkin
	{
		public GUIStyle button = new GUIStyle(), textField = new GUIStyle(), label = new GUIStyle(), toggle = new GUIStyle(),
			window = new GUIStyle(), verticalScrollbar = new GUIStyle(), horizontalScrollbar = new GUIStyle(),
			verticalScrollbarThumb = new GUIStyle();
	}

	public sealed class GUILayoutOption
	{
		internal readonly float width, height;
		internal GUILayoutOption(float width, float height) { this.width = width; this.height = height; }
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();
		public static Color contentColor = Color.white;

		public static void DragWindow() { }
	}

	public static class GUILayout
	{
		public static GUILayoutOption Width(float width) { return new GUILayoutOption(width, 0f); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(0f, height); }

		/// <summary>
		/// Always false because no click ever comes here, whereas Unity returns true on the frame
		/// the button is clicked, and RepeatButton while it is held.
		/// </summary>
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool RepeatButton(string text, GUIStyle style, params GUILayoutOption[] options) { return false; }
		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options) { return value; }
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options) { return text; }
		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options) { }

		public static void BeginVertical(params GUILayoutOption[] options) { }
		public static void EndVertical() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void EndHorizontal() { }
		public static Vector2 BeginScrollView(Vector2 scrollPosition, GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options) { return scrollPosition; }
		public static void EndScrollView() { }
	}
}
