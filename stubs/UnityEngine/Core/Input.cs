// Stand-in for the Unity engine: Input, a per-frame keyboard and mouse state that the host sets through Player, and KeyCode.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static readonly HashSet<KeyCode> held = new HashSet<KeyCode>(), down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();

		/// <summary>
		/// This changes only when the host sets or queues a pointer position, not from the device
		/// each frame as in Unity.
		/// </summary>
		public static Vector3 mousePosition { get; private set; }
		public static Vector2 mouseScrollDelta { get; private set; }
		public static string inputString { get; private set; } = "";
		public static bool anyKey => held.Count > 0;
		public static bool anyKeyDown => down.Count > 0;

		public static bool GetKey(KeyCode key) => held.Contains(key);
		public static bool GetKeyDown(KeyCode key) => down.Contains(key);
		public static bool GetKeyUp(KeyCode key) => up.Contains(key);
		public static bool GetKeyDown(string name) => GetKeyDown(Named(name));
		public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
		public static bool GetMouseButtonUp(int button) => GetKeyUp(KeyCode.Mouse0 + button);

		static readonly Dictionary<string, KeyCode> names = new Dictionary<string, KeyCode>
		{
			{ "up", KeyCode.UpArrow }, { "down", KeyCode.DownArrow }, { "left", KeyCode.LeftArrow }, { "right", KeyCode.RightArrow },
			{ "left shift", KeyCode.LeftShift }, { "right shift", KeyCode.RightShift }, { "left ctrl", KeyCode.LeftControl }, { "right ctrl", KeyCode.RightControl },
			{ "left alt", KeyCode.LeftAlt }, { "right alt", KeyCode.RightAlt }, { "enter", KeyCode.KeypadEnter },
		};

		// Unity's key names: "a", "1", "space", "return", "f1", "up", "left shift", "[1]" and so on.
		static KeyCode Named(string name)
		{
			// Spaced names outside this table, such as "page up" or "mouse 0", throw here, though
			// Unity accepts them.
			if (names.TryGetValue(name, out KeyCode k)) return k;
			if (name.Length == 1 && Key(name[0]) != KeyCode.None) return Key(name[0]);
			if (name.Length == 3 && name[0] == '[' && name[2] == ']' && char.IsDigit(name[1])) return KeyCode.Keypad0 + (name[1] - '0');
			if (Enum.TryParse(name, true, out k) && !char.IsDigit(name[0])) return k;
			throw new ArgumentException("Input Key named: " + name + " is unknown");
		}

		// The key that types a character, and the character a key types.
		internal static KeyCode Key(char c)
		{
			c = char.ToLowerInvariant(c);
			if (c == '\n' || c == '\r') return KeyCode.Return;
			if (c == '\b') return KeyCode.Backspace;
			if (c == '\t') return KeyCode.Tab;
			return c >= ' ' && c < 127 && Enum.IsDefined(typeof(KeyCode), (int)c) ? (KeyCode)c : KeyCode.None;
		}

		internal static char Char(KeyCode k)
		{
			if (k >= KeyCode.Space && k <= KeyCode.Tilde) return (char)k;
			if (k >= KeyCode.Keypad0 && k <= KeyCode.Keypad9) return (char)('0' + (k - KeyCode.Keypad0));
			if (k == KeyCode.Return || k == KeyCode.KeypadEnter) return '\n';
			if (k == KeyCode.Backspace) return '\b';
			return k == KeyCode.Tab ? '\t' : '\0';
		}

		// The host's input, queued frame by frame: each press takes the next frame, and its key goes up the frame after.
		sealed class Frame
		{
			public readonly List<(KeyCode key, bool down)> keys = new List<(KeyCode, bool)>();
			public readonly List<Event> events = new List<Event>();
			public string text = "";
			public Vector3? mouse;
			public Vector2 scroll;
		}
		static readonly List<Frame> queue = new List<Frame>();
		static int slot;
		static Vector3 hostMouse;

		static Frame At(int i)
		{
			while (queue.Count <= i) queue.Add(new Frame());
			return queue[i];
		}

		static Event KeyEvent(KeyCode k, bool press, char c)
		{
			bool mouse = k >= KeyCode.Mouse0 && k <= KeyCode.Mouse6;
			EventType type = mouse ? (press ? EventType.MouseDown : EventType.MouseUp) : press ? EventType.KeyDown : EventType.KeyUp;
			return new Event { type = type, keyCode = mouse ? KeyCode.None : k, character = c, button = mouse ? k - KeyCode.Mouse0 : 0, mousePosition = new Vector2(hostMouse.x, Screen.height - hostMouse.y) };
		}

		internal static void Press(KeyCode k, char c)
		{
			Frame f = At(slot++);
			f.keys.Add((k, true));
			if (c != '\0') f.text += c;
			f.events.Add(KeyEvent(k, true, c));
			Frame g = At(slot);
			g.keys.Add((k, false));
			g.events.Add(KeyEvent(k, false, '\0'));
		}

		internal static void Hold(KeyCode k, bool press)
		{
			Frame f = At(slot);
			f.keys.Add((k, press));
			f.events.Add(KeyEvent(k, press, '\0'));
		}

		// The pointer moved there now (a UI click by the host).
		internal static void SetMousePosition(Vector3 pos) => mousePosition = hostMouse = pos;

		internal static void SetMouse(Vector3 pos)
		{
			hostMouse = pos;
			At(slot).mouse = pos;
		}

		// One turn of the mouse wheel, for the next frame (positive: up, away from the user).
		internal static void Scroll(float dy) => At(slot++).scroll = new Vector2(0f, dy);

		internal static List<Event> NextFrame()
		{
			down.Clear();
			up.Clear();
			inputString = "";
			mouseScrollDelta = Vector2.zero;
			if (queue.Count == 0) return new List<Event>();
			Frame f = queue[0];
			queue.RemoveAt(0);
			if (slot > 0) slot--;
			if (f.mouse.HasValue) mousePosition = f.mouse.Value;
			mouseScrollDelta = f.scroll;
			foreach ((KeyCode k, bool press) in f.keys)
			{
				if (press) { if (held.Add(k)) down.Add(k); }
				else if (held.Remove(k)) up.Add(k);
			}
			inputString = f.text;
			return f.events;
		}

		internal static void Reset()
		{
			held.Clear();
			down.Clear();
			up.Clear();
			queue.Clear();
			slot = 0;
			inputString = "";
			mousePosition = hostMouse = Vector3.zero;
			mouseScrollDelta = Vector2.zero;
		}
	}

	/// <summary>
	/// This is only part of Unity's KeyCode: joystick buttons and some other keys are absent, so
	/// their names throw in GetKeyDown(string).
	/// </summary>
	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32,
		Exclaim = 33, DoubleQuote = 34, Hash = 35, Dollar = 36, Percent = 37, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41,
		Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1 = 49, Alpha2 = 50, Alpha3 = 51, Alpha4 = 52, Alpha5 = 53, Alpha6 = 54, Alpha7 = 55, Alpha8 = 56, Alpha9 = 57,
		Colon = 58, Semicolon = 59, Less = 60, Equals = 61, Greater = 62, Question = 63, At = 64,
		LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B = 98, C = 99, D = 100, E = 101, F = 102, G = 103, H = 104, I = 105, J = 106, K = 107, L = 108, M = 109,
		N = 110, O = 111, P = 112, Q = 113, R = 114, S = 115, T = 116, U = 117, V = 118, W = 119, X = 120, Y = 121, Z = 122,
		LeftCurlyBracket = 123, Pipe = 124, RightCurlyBracket = 125, Tilde = 126, Delete = 127,
		Keypad0 = 256, Keypad1 = 257, Keypad2 = 258, Keypad3 = 259, Keypad4 = 260, Keypad5 = 261, Keypad6 = 262, Keypad7 = 263, Keypad8 = 264, Keypad9 = 265,
		KeypadPeriod = 266, KeypadDivide = 267, KeypadMultiply = 268, KeypadMinus = 269, KeypadPlus = 270, KeypadEnter = 271, KeypadEquals = 272,
		UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Insert = 277, Home = 278, End = 279, PageUp = 280, PageDown = 281,
		F1 = 282, F2 = 283, F3 = 284, F4 = 285, F5 = 286, F6 = 287, F7 = 288, F8 = 289, F9 = 290, F10 = 291, F11 = 292, F12 = 293, F13 = 294, F14 = 295, F15 = 296,
		Numlock = 300, CapsLock = 301, ScrollLock = 302, RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308,
		RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312, AltGr = 313,
		Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1 = 324, Mouse2 = 325, Mouse3 = 326, Mouse4 = 327, Mouse5 = 328, Mouse6 = 329,
	}
}
