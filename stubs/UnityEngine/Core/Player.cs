// Stand-in for the Unity engine: the player loop that runs frames (not a Unity name; the start and the tests drive the game through it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public static class Player
	{
		internal static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
		internal static readonly List<string> buildOrder = new List<string>();
		internal static readonly List<GameObject> objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<(Object obj, float at)> doomed = new List<(Object, float)>();
		static readonly List<Coroutine> coroutines = new List<Coroutine>();
		static readonly List<Invocation> invokes = new List<Invocation>();
		// While above zero (a scene being built, a prefab being copied), added components wait to be woken together.
		internal static int suspend;
		static bool quitDone;

		public static void RegisterScene(string name, Action build)
		{
			if (!builders.ContainsKey(name)) buildOrder.Add(name);
			builders[name] = build;
		}

		public static void LoadFirstScene(string name) => SceneManager.Load(name, LoadSceneMode.Single);

		public static bool Quit { get; internal set; }

		public static int Run(int frames)
		{
			int n = 0;
			while (n < frames && !Quit)
			{
				Step();
				n++;
			}
			return n;
		}

		public static void Step()
		{
			Time.Advance();
			List<Event> events = Input.NextFrame();
			SceneManager.Process();
			MonoBehaviour[] list = behaviours.ToArray();
			foreach (MonoBehaviour mb in list) Begin(mb);
			while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
			{
				Time.fixedTime += Time.fixedDeltaTime;
				foreach (MonoBehaviour mb in list) if (Begin(mb)) Call(mb, Msg.FixedUpdate);
			}
			foreach (MonoBehaviour mb in list) if (Begin(mb)) Call(mb, Msg.Update);
			Video.VideoPlayer.Advance();
			Animator.Advance();
			RunInvokes();
			foreach (Coroutine co in coroutines.ToArray())
				if (!co.done && Ready(co)) Advance(co);
			coroutines.RemoveAll(c => c.done);
			foreach (MonoBehaviour mb in list) if (Begin(mb)) Call(mb, Msg.LateUpdate);
			RunGUI(events);
			DestroyDue();
			if (Quit && !quitDone)
			{
				quitDone = true;
				foreach (MonoBehaviour mb in behaviours.ToArray()) if (mb.running) Call(mb, Msg.OnApplicationQuit);
			}
		}

		public static void Reset()
		{
			foreach (SceneData s in SceneManager.All()) foreach (Transform t in s.roots.ToArray()) DestroyNow(t.go);
			foreach (GameObject g in objects) g.destroyed = true;
			objects.Clear();
			behaviours.Clear();
			doomed.Clear();
			coroutines.Clear();
			invokes.Clear();
			suspend = 0;
			Quit = quitDone = false;
			SceneManager.Clear();
			Application.Clear();
			Resources.Clear();
			Time.Reset();
			Input.Reset();
			GUI.Clear();
			// Each reset seeds Random with zero, so values repeat from run to run, unlike a Unity
			// player, which starts from a varying seed.
			Random.InitState(0);
		}

		public static void PressKey(KeyCode key) => Input.Press(key, Input.Char(key));
		public static void TypeText(string text)
		{
			foreach (char c in text) Input.Press(Input.Key(c), c);
		}
		public static void HoldKey(KeyCode key, bool down) => Input.Hold(key, down);
		public static void SetMouse(Vector3 pos) => Input.SetMouse(pos);
		public static void ClickMouse(int button) => Input.Press(KeyCode.Mouse0 + button, '\0');
		public static void ScrollMouse(float dy) => Input.Scroll(dy);

		// Messages, found by name once per type, private ones and those of base classes too.
		internal enum Msg { Awake, OnEnable, Start, FixedUpdate, Update, LateUpdate, OnGUI, OnDisable, OnDestroy, OnApplicationQuit }
		static readonly Dictionary<Type, MethodInfo[]> messages = new Dictionary<Type, MethodInfo[]>();

		internal static MethodInfo FindMethod(Type t, string name)
		{
			for (; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				MethodInfo m = t.GetMethod(name, BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				if (m != null) return m;
			}
			return null;
		}

		static MethodInfo Message(MonoBehaviour mb, Msg msg)
		{
			Type t = mb.GetType();
			if (!messages.TryGetValue(t, out MethodInfo[] found))
			{
				string[] names = Enum.GetNames(typeof(Msg));
				found = new MethodInfo[names.Length];
				for (int i = 0; i < names.Length; i++) found[i] = FindMethod(t, names[i]);
				messages[t] = found;
			}
			return found[(int)msg];
		}

		static void Call(MonoBehaviour mb, Msg msg)
		{
			MethodInfo m = Message(mb, msg);
			if (m != null) Call(mb, m);
		}

		// As the engine does, an exception in a script is logged and the frame goes on; a message that is a coroutine is started as one.
		static void Call(MonoBehaviour mb, MethodInfo m)
		{
			try
			{
				// Any message that returns an IEnumerator is started as a coroutine here, Update,
				// LateUpdate and FixedUpdate included; Unity accepts a coroutine for Start but not
				// for those per-frame messages.
				if (m.Invoke(mb, null) is IEnumerator routine) StartCoroutine(mb, routine);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		// Start before a behaviour's first frame; true while it is enabled and active.
		static bool Begin(MonoBehaviour mb)
		{
			if (!mb.running) return false;
			if (!mb.started)
			{
				mb.started = true;
				Call(mb, Msg.Start);
			}
			return mb.running;
		}

		internal static void RefreshTree(GameObject g)
		{
			if (suspend > 0) return;
			foreach (Component c in g.comps.ToArray()) Refresh(c);
			foreach (Transform k in g.transform.kids.ToArray()) RefreshTree(k.go);
		}

		// Awake when the object first becomes active in a scene; OnEnable and OnDisable as it and the behaviour go on and off.
		internal static void Wake(MonoBehaviour mb)
		{
			if (suspend > 0 || mb.awoken) return;
			mb.awoken = true;
			Call(mb, Msg.Awake);
		}

		internal static void Refresh(Component c)
		{
			if (suspend > 0 || c is not MonoBehaviour mb) return;
			GameObject g = mb.go;
			bool active = !mb.destroyed && g.live && g.activeInHierarchy;
			if (active && !mb.awoken)
			{
				mb.awoken = true;
				Call(mb, Msg.Awake);
				active = !mb.destroyed && g.activeInHierarchy;
			}
			bool want = active && mb.enabled;
			if (want && !mb.running)
			{
				mb.running = true;
				Call(mb, Msg.OnEnable);
			}
			else if (!want && mb.running)
			{
				mb.running = false;
				Call(mb, Msg.OnDisable);
			}
			if (!active) StopCoroutines(mb);
		}

		// The live objects (in a loaded scene, active) that are of the type, or carry a component of it.
		internal static IEnumerable<Object> Live(Type type)
		{
			foreach (GameObject g in objects.ToArray())
			{
				if (g.destroyed || !g.live || !g.activeInHierarchy) continue;
				if (type.IsInstanceOfType(g)) yield return g;
				foreach (Component c in g.comps) if (type.IsInstanceOfType(c)) yield return c;
			}
		}

		static void DestroyDue()
		{
			for (int i = 0; i < doomed.Count; i++)
			{
				if (doomed[i].at > Time.time) continue;
				Object o = doomed[i].obj;
				doomed.RemoveAt(i--);
				DestroyNow(o);
			}
			objects.RemoveAll(g => g.destroyed);
			behaviours.RemoveAll(b => b.destroyed);
		}

		internal static void DestroyNow(Object o)
		{
			if (o is null || o.destroyed) return;
			if (o is Transform t)
			{
				Debug.LogError("Can't destroy Transform component of '" + t.name + "'. If you want to destroy the game object, please call 'Destroy' on the game object instead.");
				return;
			}
			if (o is GameObject g)
			{
				Kill(g);
				(g.transform.p?.kids ?? g.sc?.roots)?.Remove(g.transform);
			}
			else if (o is Component c)
			{
				Kill(c);
				c.go.comps.Remove(c);
			}
			else o.destroyed = true;
		}

		static void Kill(GameObject g)
		{
			foreach (Component c in g.comps.ToArray()) Kill(c);
			foreach (Transform k in g.transform.kids.ToArray()) Kill(k.go);
			g.destroyed = true;
		}

		static void Kill(Component c)
		{
			if (c.destroyed) return;
			if (c is MonoBehaviour mb)
			{
				if (mb.running)
				{
					mb.running = false;
					Call(mb, Msg.OnDisable);
				}
				if (mb.awoken) Call(mb, Msg.OnDestroy);
				StopCoroutines(mb);
				CancelInvoke(mb, null);
			}
			c.destroyed = true;
		}

		// Coroutines: each runs its routine, and the routines it yields, up to the next wait.
		internal static Coroutine StartCoroutine(MonoBehaviour mb, IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!mb.go.live || !mb.go.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + mb.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine(mb);
			co.stack.Push(routine);
			coroutines.Add(co);
			Advance(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour mb)
		{
			foreach (Coroutine co in coroutines) if (co.owner == mb) co.done = true;
		}

		static void Advance(Coroutine co)
		{
			while (!co.done)
			{
				if (co.stack.Count == 0)
				{
					co.done = true;
					break;
				}
				IEnumerator e = co.stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception ex)
				{
					Debug.LogException(ex);
					co.done = true;
					break;
				}
				if (co.done) break;
				if (!more)
				{
					co.stack.Pop();
					continue;
				}
				if (e.Current is IEnumerator inner)
				{
					co.stack.Push(inner);
					continue;
				}
				co.wait = e.Current;
				co.frame = Time.frameCount;
				if (co.wait is WaitForSeconds w) co.until = Time.time + w.seconds;
				break;
			}
		}

		static bool Ready(Coroutine co)
		{
			if (Time.frameCount <= co.frame) return false;
			switch (co.wait)
			{
				case WaitForSeconds _: return Time.time >= co.until;
				case Coroutine c: return c.done;
				case AsyncOperation op: return op.isDone;
				// Anything not matched above, null included, resumes at the next frame's coroutine
				// step, after Update. Unity gives some yield instructions their own timing, such
				// as WaitForEndOfFrame at the end of the same frame, and this switch does not tell
				// those apart.
				default: return true;
			}
		}

		// Invoke and InvokeRepeating: methods called by name on game time.
		sealed class Invocation
		{
			public MonoBehaviour mb;
			public MethodInfo method;
			public float at, rate;
			public bool cancelled;
		}

		internal static void Invoke(MonoBehaviour mb, string name, float time, float rate)
		{
			MethodInfo m = FindMethod(mb.GetType(), name);
			if (m == null) Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
			else invokes.Add(new Invocation { mb = mb, method = m, at = Time.time + time, rate = rate });
		}

		internal static void CancelInvoke(MonoBehaviour mb, string name)
		{
			foreach (Invocation i in invokes) if (i.mb == mb && (name == null || i.method.Name == name)) i.cancelled = true;
		}

		internal static bool IsInvoking(MonoBehaviour mb) => invokes.Exists(i => i.mb == mb && !i.cancelled);

		static void RunInvokes()
		{
			foreach (Invocation i in invokes.ToArray())
			{
				if (i.cancelled || i.at > Time.time) continue;
				if (i.rate > 0f) i.at += i.rate;
				else i.cancelled = true;
				Call(i.mb, i.method);
			}
			invokes.RemoveAll(i => i.cancelled);
		}

		// OnGUI once for each input event of the frame, then for the repaint.
		static void RunGUI(List<Event> events)
		{
			List<MonoBehaviour> gui = behaviours.FindAll(mb => mb.running && Message(mb, Msg.OnGUI) != null);
			GUI.drawn.Clear();
			GUI.drawnButtons.Clear();
			if (gui.Count == 0) return;
			// Only the frame's input events and one Repaint reach OnGUI. Unity also sends a Layout
			// event ahead of each of them, so code that acts on EventType.Layout never runs here.
			events.Add(new Event { type = EventType.Repaint });
			foreach (Event e in events)
			{
				Event.current = e;
				GUI.BeginPass();
				foreach (MonoBehaviour mb in gui)
				{
					if (!mb.running) continue;
					GUI.Reset();
					Call(mb, Msg.OnGUI);
				}
			}
			Event.current = null;
		}
	}
}
