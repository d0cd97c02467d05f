// Stand-in for Unity UI's renderer and input module (not a Unity name): prints what the canvases
// show, finds a UI object by its path and clicks it, sending the pointer events a mouse click sends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public static class UIHost
	{
		static List<GameObject> hovered = new List<GameObject>();

		internal static IEnumerable<T> All<T>(GameObject go) where T : class => go.comps.OfType<T>();
		internal static T Get<T>(GameObject go) where T : class => All<T>(go).FirstOrDefault();

		// A part of a component's standard prefab, found (or, on a placeholder, made) by its path.
		internal static T Part<T>(Component owner, string path) where T : Component
		{
			Transform t = owner.transform.Find(path);
			return t != null ? t.GetComponent<T>() : null;
		}

		// The active objects from t down, parents before children, in sibling order.
		internal static void Walk(Transform t, Action<Transform> visit)
		{
			if (!t.gameObject.activeSelf) return;
			visit(t);
			for (int i = 0; i < t.childCount; i++) Walk(t.GetChild(i), visit);
		}

		static bool Receives(Component c) => !(c is Behaviour b) || (b.enabled && b.gameObject.activeInHierarchy);

		// Sends an event to every handler on the object, as ExecuteEvents.Execute does.
		internal static bool Execute<T>(GameObject go, Action<T> send) where T : class
		{
			if (go == null) return false;
			var handlers = go.comps.Where(c => c is T && Receives(c)).ToList();
			// As ExecuteEvents does, a handler's exception is logged and the others still run.
			foreach (Component c in handlers)
				try { send(c as T); }
				catch (Exception e) { Debug.LogException(e); }
			return handlers.Count > 0;
		}

		// The object or its nearest parent that handles the event.
		static GameObject Handler<T>(GameObject go) where T : class
		{
			for (Transform t = go.transform; t != null; t = t.parent)
				if (t.gameObject.comps.Any(c => c is T && Receives(c))) return t.gameObject;
			return null;
		}

		static bool UnderCanvas(Transform t)
		{
			for (t = t.parent; t != null; t = t.parent) if (Get<Canvas>(t.gameObject) != null) return true;
			return false;
		}

		static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

		static IEnumerable<Transform> Roots()
		{
			return Canvas.Fit().Select(c => { Transform t = c.transform; while (t.parent != null) t = t.parent; return t; }).Concat(PlaceholderRoots()).Distinct();
		}

		// A blank prefab has no Canvas of its own: a placeholder root without one draws as one (its canvases draw apart).
		static List<Transform> PlaceholderRoots() => Object.FindObjectsOfType<Transform>()
			.Where(t => t.parent == null && t.gameObject.lenient && t.gameObject.activeSelf && Get<Canvas>(t.gameObject) == null).ToList();

		// Hidden: under a disabled canvas or a canvas group faded out.
		static bool Hidden(Transform t)
		{
			Canvas canvas = Get<Canvas>(t.gameObject);
			CanvasGroup group = Get<CanvasGroup>(t.gameObject);
			return (canvas != null && !canvas.enabled) || (group != null && group.enabled && group.alpha <= 0f);
		}

		public static GameObject Find(string path)
		{
			path = path.Trim().Trim('/');
			Match nth = Regex.Match(path, @"^(.+)#(\d{1,9})$");
			if (nth.Success) return Nth(nth.Groups[1].Value.Trim().Trim('/'), int.Parse(nth.Groups[2].Value));
			GameObject found = null;
			int best = 0;
			foreach (Transform root in Roots())
			{
				var all = new List<Transform>();
				Collect(root, all);
				foreach (Transform t in all)
				{
					string full = PathOf(t);
					int score = full == path ? 2 : full.EndsWith("/" + path) ? 1 : 0;
					if (score > 0 && t.gameObject.activeInHierarchy) score += 2;
					if (score > best) { best = score; found = t.gameObject; }
				}
			}
			// Else a visible button or toggle by the label the screen prints for it.
			if (found == null)
				foreach (Transform root in Roots())
					foreach (Selectable s in root.GetComponentsInChildren<Selectable>())
						if ((s is Button || s is Toggle) && s.gameObject.activeInHierarchy && Label(s.transform) == path.Trim('"')) return s.gameObject;
			return found;
		}

		// "PATH#N": the N-th active object at the path, in the order the screen prints them.
		static GameObject Nth(string path, int n)
		{
			var matches = Roots().SelectMany(root => { var all = new List<Transform>(); Collect(root, all); return all; })
				.Where(t => t.gameObject.activeInHierarchy && (PathOf(t) == path || PathOf(t).EndsWith("/" + path)))
				.OrderBy(PrintOrder).ToList();
			return n >= 1 && n <= matches.Count ? matches[n - 1].gameObject : null;
		}

		// The sorting order of the canvas that prints the object; placeholder roots print first.
		static int PrintOrder(Transform t)
		{
			for (; t != null; t = t.parent)
				if (Get<Canvas>(t.gameObject) is Canvas c && (c.overrideSorting || !UnderCanvas(t))) return c.sortingOrder;
			return int.MinValue;
		}

		static void Collect(Transform t, List<Transform> all)
		{
			all.Add(t);
			for (int i = 0; i < t.childCount; i++) Collect(t.GetChild(i), all);
		}

		static Vector2 ScreenPoint(GameObject go)
		{
			// An object of the world (a map node, a board field: under no canvas, with a 2D collider in it) is seen through the camera.
			if (!(go.transform is RectTransform rt) || !UnderCanvas(go.transform) && go.GetComponentsInChildren<Collider2D>().Length > 0) return Camera.main != null ? Camera.main.WorldToScreenPoint(go.transform.position) : go.transform.position;
			var c = new Vector3[4];
			rt.GetWorldCorners(c);
			return (c[0] + c[2]) / 2f;
		}

		public static bool Click(string path)
		{
			GameObject go = Find(path);
			if (go == null && GUI.drawnButtons.TryGetValue(path, out Rect r))
			{
				// An immediate-mode button, by its label: the mouse goes there and clicks.
				Input.SetMousePosition(new Vector3(r.x + r.width / 2, Screen.height - r.y - r.height / 2, 0));
				Player.ClickMouse(0);
				return true;
			}
			if (go == null && ClickLink(path)) return true;
			if (go == null) go = Labelled(path);
			if (go == null || !go.activeInHierarchy) return false;
			EventSystem es = EventSystem.current;
			var e = new PointerEventData(es) { position = ScreenPoint(go) };
			Input.SetMouse(e.position);
			Hover(go, e);

			GameObject selectable = Handler<ISelectHandler>(go);
			if (es != null && selectable != es.currentSelectedGameObject) es.SetSelectedGameObject(null, e);
			GameObject press = Handler<IPointerDownHandler>(go);
			GameObject click = Handler<IPointerClickHandler>(go);
			// Whether the click lands is read before it runs: a click may hide what was clicked.
			Selectable s = (click ?? press) != null ? Get<Selectable>(click ?? press) : null;
			bool lands = s == null || (s.IsActive() && s.IsInteractable());
			Execute<IPointerDownHandler>(press, h => h.OnPointerDown(e));
			if (press == null) press = click;
			Execute<IPointerUpHandler>(press, h => h.OnPointerUp(e));
			if (click != null && !go.activeInHierarchy) click = null;
			Execute<IPointerClickHandler>(click, h => h.OnPointerClick(e));

			GameObject target = click ?? press;
			// An object of the world (a map node) or a graphic that takes no pointer events (a slider's bar): the mouse button goes to
			// the game, once the pointer has rested on it a frame, as a hand's does (the game looks each frame at what lies under the pointer).
			if (target == null)
			{
				Player.Run(1);
				Player.ClickMouse(0);
				return !UnderCanvas(go.transform) || Get<Graphic>(go) is Graphic g && g.raycastTarget;
			}
			return lands;
		}

		// The pointer moves onto the object: exits from what it leaves, enters into what it reaches.
		static void Hover(GameObject go, PointerEventData e)
		{
			var chain = new List<GameObject>();
			for (Transform t = go.transform; t != null; t = t.parent) chain.Add(t.gameObject);
			foreach (GameObject old in hovered.Where(h => h != null && !chain.Contains(h)).ToList()) Execute<IPointerExitHandler>(old, h => h.OnPointerExit(e));
			foreach (GameObject now in chain.Where(c => !hovered.Contains(c)).ToList()) Execute<IPointerEnterHandler>(now, h => h.OnPointerEnter(e));
			hovered = chain;
		}

		// A drag with the left button: pressed on one object (a UI object or one of the world), held while the
		// pointer moves onto the other over a few frames, and let go there. The frames run as it goes.
		public static bool Drag(string from, string to)
		{
			GameObject a = Find(from), b = Find(to);
			if (a == null) a = Shown(from);
			if (b == null) b = Shown(to);
			if (a == null || b == null || !a.activeInHierarchy || !b.activeInHierarchy) return false;
			Vector2 start = ScreenPoint(a), end = ScreenPoint(b);
			var e = new PointerEventData(EventSystem.current) { position = start };
			Input.SetMousePosition(start);
			Hover(a, e);
			GameObject press = Handler<IPointerDownHandler>(a), drag = Handler<IDragHandler>(a);
			Execute<IPointerDownHandler>(press, h => h.OnPointerDown(e));
			Input.Hold(KeyCode.Mouse0, true);
			Player.Run(1);
			const int steps = 6;
			for (int i = 1; i <= steps; i++)
			{
				Vector2 at = Vector3.Lerp(start, end, (float)i / steps);
				e.delta = at - e.position;
				e.position = at;
				Input.SetMouse(at);
				if (i == 1) Execute<IBeginDragHandler>(drag, h => h.OnBeginDrag(e));
				Execute<IDragHandler>(drag, h => h.OnDrag(e));
				Player.Run(1);
			}
			Hover(b, e);
			Input.Hold(KeyCode.Mouse0, false);
			Execute<IPointerUpHandler>(press, h => h.OnPointerUp(e));
			Execute<IEndDragHandler>(drag, h => h.OnEndDrag(e));
			Player.Run(1);
			return true;
		}

		// A shown text that reads words: the control it labels, on it or over it in its holder.
		static GameObject Labelled(string words)
		{
			foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>().Where(t => t.gameObject.activeInHierarchy && TextOf(t.gameObject) == words))
				for (Transform t = text.transform; t != null; t = t.parent)
				{
					Selectable s = t.GetComponentsInChildren<Selectable>().FirstOrDefault(c => c.gameObject.activeInHierarchy);
					if (s != null) return s.gameObject;
				}
			return null;
		}

		// A shown text that reads words: the object that shows it.
		static GameObject Shown(string words) => Object.FindObjectsOfType<TMP_Text>().Where(t => t.gameObject.activeInHierarchy && TextOf(t.gameObject) == words).Select(t => t.gameObject).FirstOrDefault();

		// A link in a shown text, by its words or its id: the mouse goes onto its first letter and clicks.
		static bool ClickLink(string words)
		{
			foreach (TMP_Text text in Object.FindObjectsOfType<TMP_Text>().Where(t => t.gameObject.activeInHierarchy && t.enabled))
			{
				TMP_TextInfo info = text.textInfo;
				foreach (TMP_LinkInfo link in info.linkInfo.Take(info.linkCount))
				{
					var chars = info.characterInfo.Skip(link.linkTextfirstCharacterIndex).Take(link.linkTextLength).Where(c => c.character != '\u25A1').ToList();
					if (link.GetLinkID() != words && Plain(new string(chars.Select(c => c.character).ToArray())) != words) continue;
					TMP_CharacterInfo first = chars.FirstOrDefault(c => c.isVisible);
					Input.SetMousePosition(text.transform.TransformPoint((first.bottomLeft + first.topRight) / 2f));
					Player.ClickMouse(0);
					return true;
				}
			}
			return false;
		}

		public static string Print()
		{
			var canvases = Canvas.Fit()
				.Where(c => c.enabled && c.gameObject.activeInHierarchy)
				.Where(c => c.overrideSorting || !UnderCanvas(c.transform))
				.ToList();
			var sb = new StringBuilder();
			var consumed = new HashSet<Transform>();
			foreach (Transform root in PlaceholderRoots())
			{
				var part = new StringBuilder();
				for (int i = 0; i < root.childCount; i++) PrintNode(root.GetChild(i), 1, "", part, consumed, canvases);
				if (part.Length > 0) sb.Append(root.name).Append('\n').Append(part);
			}
			foreach (Canvas c in canvases.OrderBy(c => c.sortingOrder))
			{
				bool hidden = false;
				for (Transform t = c.transform; t != null; t = t.parent) hidden |= Hidden(t);
				if (hidden) continue;
				sb.Append(PathOf(c.transform)).Append(" (canvas ").Append(c.sortingOrder).Append(")\n");
				for (int i = 0; i < c.transform.childCount; i++) PrintNode(c.transform.GetChild(i), 1, "", sb, consumed, canvases);
			}
			// The immediate-mode GUI (console, report form) is drawn over the canvases.
			if (GUI.drawn.Count > 0) sb.Append("(immediate GUI)\n");
			foreach (string line in GUI.drawn) sb.Append("  ").Append(line.Replace("\n", "\n  ")).Append('\n');
			return sb.ToString();
		}

		static void PrintNode(Transform t, int depth, string prefix, StringBuilder sb, HashSet<Transform> consumed, List<Canvas> canvases)
		{
			if (!t.gameObject.activeSelf || Hidden(t)) return;
			Canvas canvas = Get<Canvas>(t.gameObject);
			if (canvas != null && canvases.Contains(canvas)) return;
			string name = prefix + t.name, shows = Shows(t, consumed);
			if (shows != null)
			{
				sb.Append(' ', 2 * depth).Append(name).Append(shows).Append('\n');
				depth++;
				name = null;
			}
			for (int i = 0; i < t.childCount; i++) PrintNode(t.GetChild(i), depth, name == null ? "" : name + "/", sb, consumed, canvases);
		}

		static string Shows(Transform t, HashSet<Transform> consumed)
		{
			var sb = new StringBuilder();
			foreach (Selectable s in All<Selectable>(t.gameObject))
			{
				string what = null;
				switch (s)
				{
					case Button _: what = "Button"; break;
					case Toggle toggle: what = "Toggle " + (toggle.isOn ? "on" : "off"); break;
					case Slider slider: what = "Slider " + slider.value.ToString("0.##", CultureInfo.InvariantCulture); break;
					case TMP_InputField field: what = "InputField \"" + field.text + "\""; break;
					case TMP_Dropdown dropdown: what = "Dropdown \"" + (dropdown.captionText != null ? Plain(dropdown.captionText.text) : "") + "\""; break;
				}
				if (what == null) continue;
				sb.Append(" [").Append(what).Append(s.enabled && s.IsInteractable() ? "]" : " (disabled)]");
				// A button or toggle shows its label inline; a field or dropdown already shows its text.
				Fold(t, s is Button || s is Toggle ? sb : null, consumed);
			}
			string text = consumed.Contains(t) ? null : TextOf(t.gameObject);
			if (text != null) sb.Append(" \"").Append(text).Append('"');
			return sb.Length > 0 ? sb.ToString() : null;
		}

		static string Label(Transform t)
		{
			var sb = new StringBuilder();
			Fold(t, sb, new HashSet<Transform>());
			return sb.ToString().Trim().Trim('"');
		}

		static void Fold(Transform t, StringBuilder sb, HashSet<Transform> consumed)
		{
			for (int i = 0; i < t.childCount; i++)
			{
				Transform c = t.GetChild(i);
				if (!c.gameObject.activeSelf || Hidden(c) || Get<Selectable>(c.gameObject) != null) continue;
				string text = TextOf(c.gameObject);
				if (text != null)
				{
					sb?.Append(" \"").Append(text).Append('"');
					consumed.Add(c);
				}
				Fold(c, sb, consumed);
			}
		}

		static string TextOf(GameObject go)
		{
			foreach (Graphic g in All<Graphic>(go))
			{
				string text = g is TMP_Text tmp ? tmp.text : g is Text txt ? txt.text : null;
				if (text == null || !g.enabled || g.color.a <= 0f) continue;
				CanvasRenderer r = Get<CanvasRenderer>(go);
				if (r != null && r.GetAlpha() <= 0f) continue;
				text = Plain(text);
				if (text.Length > 0) return text;
			}
			return null;
		}

		// The text as it reads: tags dropped, line breaks shown as " / ".
		static string Plain(string text)
		{
			text = Regex.Replace(text ?? "", @"<br>|\r?\n", " / ");
			text = Regex.Replace(text, "<[^<>]*>", "");
			return Regex.Replace(text, @"\s+", " ").Trim();
		}
	}
}
