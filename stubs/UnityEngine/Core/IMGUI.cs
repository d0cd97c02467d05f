// Stand-in for the Unity engine: the immediate-mode GUI (OnGUI). Nothing is drawn; buttons take the host's clicks and text fields its keys.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Used = 12 }

	public class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public int button { get; set; }
		public Vector2 mousePosition { get; set; }
		public void Use() => type = EventType.Used;
	}

	public enum TextAnchor { UpperLeft = 0, UpperCenter = 1, MiddleLeft = 3, MiddleCenter = 4, LowerLeft = 6 }

	public class RectOffset
	{
		public RectOffset() { }
		public RectOffset(int left, int right, int top, int bottom) { this.left = left; this.right = right; this.top = top; this.bottom = bottom; }
		public int left { get; set; }
		public int right { get; set; }
		public int top { get; set; }
		public int bottom { get; set; }
	}

	public class GUIStyleState
	{
		public Color textColor { get; set; } = Color.black;
	}

	public class GUIStyle
	{
		public GUIStyle() { }
		public GUIStyle(GUIStyle other)
		{
			alignment = other.alignment;
			font = other.font;
			fontSize = other.fontSize;
			wordWrap = other.wordWrap;
			normal = new GUIStyleState { textColor = other.normal.textColor };
			padding = new RectOffset(other.padding.left, other.padding.right, other.padding.top, other.padding.bottom);
		}

		public static GUIStyle none { get; } = new GUIStyle();
		public TextAnchor alignment { get; set; }
		public Font font { get; set; }
		public int fontSize { get; set; }
		public bool wordWrap { get; set; }
		public GUIStyleState normal { get; set; } = new GUIStyleState();
		public RectOffset padding { get; set; } = new RectOffset();
	}

	public class GUISkin : ScriptableObject
	{
		public GUIStyle box { get; set; } = new GUIStyle { alignment = TextAnchor.UpperCenter, wordWrap = true };
		public GUIStyle button { get; set; } = new GUIStyle { alignment = TextAnchor.MiddleCenter };
		public GUIStyle label { get; set; } = new GUIStyle { wordWrap = true };
	}

	public static class GUI
	{
		static int lastId, focus;
		static string nextName;
		static readonly Dictionary<int, string> names = new Dictionary<int, string>();

		public static bool enabled { get; set; } = true;
		public static Color color { get; set; } = Color.white;
		public static GUISkin skin { get; set; } = new GUISkin();

		// Controls are numbered in the order OnGUI makes them, the same in every pass of a frame.
		internal static void BeginPass()
		{
			lastId = 0;
			if (Event.current?.type == EventType.Repaint) { drawn.Clear(); drawnButtons.Clear(); }
		}

		// What the repaint pass drew, one line a control, for the host's screen print.
		internal static readonly List<string> drawn = new List<string>();
		internal static readonly Dictionary<string, Rect> drawnButtons = new Dictionary<string, Rect>();
		static void Draw(string kind, string text)
		{
			if (Event.current?.type == EventType.Repaint && !string.IsNullOrEmpty(text)) drawn.Add(kind + text);
		}
		internal static void Reset()
		{
			enabled = true;
			color = Color.white;
		}

		internal static void Clear()
		{
			focus = 0;
			names.Clear();
			nextName = null;
		}

		static int NextControl()
		{
			lastId++;
			if (nextName != null) names[lastId] = nextName;
			else names.Remove(lastId);
			nextName = null;
			return lastId;
		}

		static bool Hit(Rect r, EventType type)
		{
			Event e = Event.current;
			if (!enabled || e == null || e.type != type || e.button != 0) return false;
			Vector2 m = e.mousePosition;
			return m.x >= r.x && m.x < r.x + r.width && m.y >= r.y && m.y < r.y + r.height;
		}

		public static void SetNextControlName(string name) => nextName = name;
		public static string GetNameOfFocusedControl() => names.TryGetValue(focus, out string n) ? n : "";
		public static void FocusControl(string name)
		{
			focus = 0;
			foreach (KeyValuePair<int, string> kv in names)
				if (kv.Value == name) focus = kv.Key;
		}

		/// <summary>
		/// Position and style are ignored: Unity lays out and draws the text, while here it is only
		/// listed for the host's screen print.
		/// </summary>
		public static void Label(Rect position, string text) => Draw("", text);
		public static void Label(Rect position, string text, GUIStyle style) => Draw("", text);
		public static void Box(Rect position, string text) => Draw("", text);
		public static void Box(Rect position, string text, GUIStyle style) => Draw("", text);

		public static bool Button(Rect position, string text) => Button(position, text, skin.button);
		/// <summary>
		/// The image is ignored and the button gets an empty label, so it is never listed in drawn
		/// or drawnButtons.
		/// </summary>
		public static bool Button(Rect position, Texture image) => Button(position, "", skin.button);
		public static bool Button(Rect position, string text, GUIStyle style)
		{
			NextControl();
			Draw("[Button] ", text);
			if (Event.current?.type == EventType.Repaint && !string.IsNullOrEmpty(text)) drawnButtons[text] = position;
			// A left-button release anywhere inside the rect counts as a click; Unity also needs
			// the press to have started on this button.
			if (!Hit(position, EventType.MouseUp)) return false;
			Event.current.Use();
			return true;
		}

		public static string TextField(Rect position, string text, int maxLength) => Edit(position, text, maxLength, false);
		public static string TextArea(Rect position, string text, int maxLength) => Edit(position, text, maxLength, true);

		// A click gives the field the keyboard; while it has it, typed characters are added and Backspace takes the last one off.
		static string Edit(Rect r, string text, int maxLength, bool multiline)
		{
			// Unlike Unity's text fields, there is no cursor or selection: characters go on the
			// end, and arrow keys do nothing.
			int id = NextControl();
			if (text == null) text = "";
			Draw("[TextField] ", "\"" + text + "\"");
			Event e = Event.current;
			if (Hit(r, EventType.MouseDown))
			{
				focus = id;
				e.Use();
			}
			else if (enabled && focus == id && e != null && e.type == EventType.KeyDown)
			{
				char c = e.character;
				if (e.keyCode == KeyCode.Backspace)
				{
					if (text.Length > 0) text = text.Substring(0, text.Length - 1);
					e.Use();
				}
				else if (c >= ' ' || c == '\n' && multiline)
				{
					if (text.Length < maxLength) text += c;
					e.Use();
				}
			}
			return text;
		}
	}

	public sealed class GUILayoutOption
	{
		internal readonly string kind;
		internal readonly object value;
		internal GUILayoutOption(string kind, object value) { this.kind = kind; this.value = value; }
	}

	// Layout groups place nothing, as nothing is drawn; a scroll view keeps its position.
	public static class GUILayout
	{
		public static GUILayoutOption MaxHeight(float maxHeight) => new GUILayoutOption("MaxHeight", maxHeight);
		public static GUILayoutOption ExpandHeight(bool expand) => new GUILayoutOption("ExpandHeight", expand);
		public static void BeginArea(Rect screenRect) { }
		public static void EndArea() { }
		/// <summary>
		/// This returns the position it is given, so, unlike Unity, wheel and drag input never move
		/// the view.
		/// </summary>
		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options) => scrollPosition;
		public static void EndScrollView() { }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) => GUI.Label(default, text, style);
	}
}
