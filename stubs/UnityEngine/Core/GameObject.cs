// Stand-in for the Unity engine: GameObject, Component, Behaviour and MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> comps = new List<Component>();
		internal bool self = true;
		// A placeholder for a missing prefab or scene object: Find makes missing children, GetComponent adds what is asked for.
		internal readonly bool lenient;
		// The scene of a root object; null for the objects of a prefab asset, which never run.
		internal SceneData sc;
		// The values a prefab stores for its root's components (shipped as <path>.prefab.json: type name -> fields).
		internal string stored;
		// The object this one was copied from by Instantiate.
		internal GameObject origin;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, SceneManager.Target, false, false) { }
		internal GameObject(string name, SceneData scene, bool rect, bool lenient)
		{
			this.name = name;
			this.lenient = lenient;
			Attach(rect ? new RectTransform() : new Transform());
			sc = scene;
			scene?.roots.Add(transform);
			Player.objects.Add(this);
		}

		/// <summary>
		/// Any string is taken; Unity throws when the tag is not defined in its tag list.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public Transform transform => (Transform)comps[0];
		public GameObject gameObject => this;
		public bool activeSelf => self;
		public bool activeInHierarchy => self && (transform.p is null || transform.p.go.activeInHierarchy);
		internal bool live => transform.root.go.sc != null;

		public void SetActive(bool value)
		{
			if (self == value) return;
			self = value;
			Player.RefreshTree(this);
		}

		internal void Attach(Component c)
		{
			c.go = this;
			comps.Add(c);
			if (c is MonoBehaviour mb) Player.behaviours.Add(mb);
		}

		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
		public Component AddComponent(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Attach(c);
			if (lenient) Prefabs.Fill(c);
			if (stored != null) Prefabs.Restore(c, stored);
			else if (lenient) Prefabs.RestorePart(c);
			// A part of a live prefab instance, switched on under a parent the code has switched off, woke when its instance was made.
			if (lenient && self && live && !activeInHierarchy && c is MonoBehaviour mb) Player.Wake(mb);
			Player.Refresh(c);
			return c;
		}

		// What a placeholder gives when asked for a component it lacks; of an abstract type, the kind its prefab values name.
		Component Lenient(Type type)
		{
			if (lenient && type.IsAbstract) type = Prefabs.Stored(this, type);
			return lenient && type != null && typeof(Component).IsAssignableFrom(type) && !type.IsAbstract ? AddComponent(type) : null;
		}

		Component Own(Type type)
		{
			foreach (Component c in comps) if (type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));
		/// <summary>
		/// A placeholder adds the missing component and returns it where Unity returns null; other
		/// objects give null as Unity does.
		/// </summary>
		public Component GetComponent(Type type) => Own(type) ?? Lenient(type);
		public bool TryGetComponent<T>(out T component)
		{
			component = (T)(object)Own(typeof(T));
			return component != null;
		}

		public T[] GetComponents<T>() => comps.FindAll(c => c is T).ConvertAll(c => (T)(object)c).ToArray();

		public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);
		public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			List<Component> found = new List<Component>();
			Collect(type, includeInactive, found, true);
			// On a placeholder, a miss in the search adds the component to this object itself, not
			// to a child, where Unity returns null.
			return found.Count > 0 ? found[0] : Lenient(type);
		}
		public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<Component> found = new List<Component>();
			Collect(typeof(T), includeInactive, found, false);
			return found.ConvertAll(c => (T)(object)c).ToArray();
		}
		bool Collect(Type type, bool includeInactive, List<Component> found, bool first)
		{
			if (!includeInactive && !activeInHierarchy) return false;
			foreach (Component c in comps)
				if (type.IsInstanceOfType(c)) { found.Add(c); if (first) return true; }
			foreach (Transform k in transform.kids)
				if (k.go.Collect(type, includeInactive, found, first) && first) return true;
			return false;
		}

		public T GetComponentInParent<T>() => GetComponentInParent<T>(false);
		public T GetComponentInParent<T>(bool includeInactive)
		{
			T[] found = GetComponentsInParent<T>(includeInactive);
			// Here too, a miss on a placeholder adds the component to this object instead of
			// giving null.
			return found.Length > 0 ? found[0] : (T)(object)Lenient(typeof(T));
		}
		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			for (Transform t = transform; t is not null; t = t.p)
				if (includeInactive || t.go.activeInHierarchy)
					foreach (Component c in t.go.comps) if (c is T v) found.Add(v);
			return found.ToArray();
		}

		public static GameObject Find(string name)
		{
			// Leading slashes are dropped, so "/Name" also matches a child named Name, where Unity
			// limits it to root objects.
			string path = name.TrimStart('/');
			int slash = path.IndexOf('/');
			string first = slash < 0 ? path : path.Substring(0, slash);
			foreach (GameObject g in Player.objects)
			{
				if (g.destroyed || g.name != first || !g.live || !g.activeInHierarchy) continue;
				if (slash < 0) return g;
				if (g.transform.p is not null) continue;
				Transform t = g.transform.Find(path.Substring(slash + 1), false);
				if (t is not null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject go;

		public GameObject gameObject => go;
		public Transform transform => go.transform;
		public override string name { get => go.name; set => go.name = value; }

		public T GetComponent<T>() => go.GetComponent<T>();
		public Component GetComponent(Type type) => go.GetComponent(type);
		public T[] GetComponents<T>() => go.GetComponents<T>();
		public bool TryGetComponent<T>(out T component) => go.TryGetComponent(out component);
		public T GetComponentInChildren<T>() => go.GetComponentInChildren<T>();
		public T GetComponentInChildren<T>(bool includeInactive) => go.GetComponentInChildren<T>(includeInactive);
		public T[] GetComponentsInChildren<T>() => go.GetComponentsInChildren<T>();
		public T[] GetComponentsInChildren<T>(bool includeInactive) => go.GetComponentsInChildren<T>(includeInactive);
		public T GetComponentInParent<T>() => go.GetComponentInParent<T>();
		public T[] GetComponentsInParent<T>(bool includeInactive) => go.GetComponentsInParent<T>(includeInactive);
	}

	public class Behaviour : Component
	{
		internal bool on = true;

		public bool enabled
		{
			get => on;
			set
			{
				if (on == value) return;
				on = value;
				Player.Refresh(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, running, started;

		public Coroutine StartCoroutine(IEnumerator routine) => Player.StartCoroutine(this, routine);
		public void StopCoroutine(Coroutine routine)
		{
			if (routine != null) routine.done = true;
		}

		public void Invoke(string methodName, float time) => Player.Invoke(this, methodName, time, 0f);
		public void InvokeRepeating(string methodName, float time, float repeatRate) => Player.Invoke(this, methodName, time, repeatRate);
		public void CancelInvoke(string methodName) => Player.CancelInvoke(this, methodName);
		public bool IsInvoking() => Player.IsInvoking(this);
	}
}
