// Stand-in for the Unity engine: scenes, built by the builders registered with Player under their names.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}

namespace UnityEngine.SceneManagement
{
	internal sealed class SceneData
	{
		internal readonly string name;
		internal readonly int buildIndex;
		internal readonly List<Transform> roots = new List<Transform>();
		internal bool loaded = true;
		internal SceneData(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
	}

	public enum LoadSceneMode { Single = 0, Additive = 1 }

	public struct Scene
	{
		internal readonly SceneData d;
		internal Scene(SceneData d) { this.d = d; }

		public string name => d?.name;
		public int buildIndex => d?.buildIndex ?? -1;
		public bool isLoaded => d != null && d.loaded;
		public bool IsValid() => d != null;
		/// <summary>
		/// On an invalid scene this throws NullReferenceException, where Unity throws
		/// ArgumentException.
		/// </summary>
		public GameObject[] GetRootGameObjects() => d.roots.ConvertAll(t => t.gameObject).ToArray();

		public static bool operator ==(Scene a, Scene b) => a.d == b.d;
		public static bool operator !=(Scene a, Scene b) => a.d != b.d;
		public override bool Equals(object other) => other is Scene s && s.d == d;
		public override int GetHashCode() => d?.GetHashCode() ?? 0;
	}

	public static class SceneManager
	{
		static readonly List<SceneData> loaded = new List<SceneData>();
		static readonly List<System.Action> pending = new List<System.Action>();
		static SceneData active, building, keep;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
		public static event UnityAction<Scene> sceneUnloaded;

		// Where a new object goes: the scene being built, else the active one (an empty one if none is loaded yet).
		internal static SceneData Target => building ?? active ?? (active = Add(""));

		public static Scene GetActiveScene() => new Scene(active);
		public static Scene GetSceneByName(string name) => new Scene(loaded.Find(s => s.name == name));
		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded || !loaded.Contains(scene.d)) return false;
			active = scene.d;
			return true;
		}

		public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
		/// <summary>
		/// Unlike Unity, which loads over later frames and refuses a scene missing from the build
		/// settings, the load here waits in pending until the next Process call and then runs
		/// whole; a name with no registered builder gives an empty scene.
		/// </summary>
		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			AsyncOperation op = new AsyncOperation();
			pending.Add(() => { Load(sceneName, mode); op.done = true; });
			return op;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName)
		{
			SceneData d = loaded.Find(s => s.name == sceneName);
			if (d == null) return null;
			AsyncOperation op = new AsyncOperation();
			pending.Add(() => { Unload(d); op.done = true; });
			return op;
		}

		// Loads and unloads asked for during a frame happen at the start of the next one.
		internal static void Process()
		{
			System.Action[] now = pending.ToArray();
			pending.Clear();
			foreach (System.Action a in now) a();
		}

		internal static void Load(string name, LoadSceneMode mode)
		{
			if (mode == LoadSceneMode.Single) foreach (SceneData s in loaded.ToArray()) Unload(s);
			SceneData d = Add(name);
			if (mode == LoadSceneMode.Single || active == null) active = d;
			if (Player.builders.TryGetValue(name, out System.Action build))
			{
				SceneData outer = building;
				building = d;
				Player.suspend++;
				try { build(); }
				finally
				{
					Player.suspend--;
					building = outer;
				}
				foreach (Transform t in d.roots.ToArray()) Player.RefreshTree(t.gameObject);
			}
			sceneLoaded?.Invoke(new Scene(d), mode);
		}

		static SceneData Add(string name)
		{
			SceneData d = new SceneData(name, Player.buildOrder.IndexOf(name));
			loaded.Add(d);
			return d;
		}

		static void Unload(SceneData d)
		{
			foreach (Transform t in d.roots.ToArray()) Player.DestroyNow(t.gameObject);
			d.loaded = false;
			loaded.Remove(d);
			if (active == d) active = loaded.Count > 0 ? loaded[0] : null;
			sceneUnloaded?.Invoke(new Scene(d));
		}

		internal static void KeepOnLoad(Transform root)
		{
			SceneData from = root.go.sc;
			if (from == null) return;
			if (keep == null) keep = new SceneData("DontDestroyOnLoad", -1);
			from.roots.Remove(root);
			root.go.sc = keep;
			if (!keep.roots.Contains(root)) keep.roots.Add(root);
		}

		internal static List<SceneData> All()
		{
			List<SceneData> all = new List<SceneData>(loaded);
			if (keep != null) all.Add(keep);
			return all;
		}

		internal static void Clear()
		{
			loaded.Clear();
			pending.Clear();
			active = building = keep = null;
			sceneLoaded = null;
			sceneUnloaded = null;
		}
	}
}
