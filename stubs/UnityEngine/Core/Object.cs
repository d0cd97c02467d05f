// Stand-in for the Unity engine: Object, the base of every engine object (destroyed objects equal null), Destroy, Instantiate and the object searches.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int lastId;
		int id = ++lastId;
		internal bool destroyed;
		string objectName = "";

		public virtual string name { get => objectName; set => objectName = value; }
		public HideFlags hideFlags { get; set; }
		public int GetInstanceID() => id;
		public override int GetHashCode() => id;
		public override bool Equals(object other) => other is Object o ? this == o : other is null && destroyed;
		public override string ToString() => name + " (" + GetType().FullName + ")";

		static bool IsNull(Object o) => o is null || o.destroyed;
		public static bool operator ==(Object x, Object y) => IsNull(x) ? IsNull(y) : !IsNull(y) && ReferenceEquals(x, y);
		public static bool operator !=(Object x, Object y) => !(x == y);
		public static implicit operator bool(Object exists) => !IsNull(exists);

		// An asset's copy for Instantiate: the same values under a new id.
		internal Object Copy()
		{
			// This is a shallow copy, so arrays, lists and other reference fields stay shared with
			// the original; Unity's Instantiate copies serialized fields into new ones instead.
			Object o = (Object)MemberwiseClone();
			o.id = ++lastId;
			o.name = name + "(Clone)";
			return o;
		}

		public static void Destroy(Object obj) => Destroy(obj, 0f);
		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj)) Player.doomed.Add((obj, Time.time + t));
		}
		public static void DestroyImmediate(Object obj) => Player.DestroyNow(obj);

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go) SceneManagement.SceneManager.KeepOnLoad(go.transform.root);
		}

		public static T Instantiate<T>(T original) where T : Object => (T)Prefabs.Clone(original, null, false, null, null);
		public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);
		public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object => (T)Prefabs.Clone(original, parent, instantiateInWorldSpace, null, null);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Prefabs.Clone(original, null, true, position, rotation);
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Prefabs.Clone(original, parent, true, position, rotation);

		public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in Player.Live(type)) return o;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (Object o in Player.Live(typeof(T))) found.Add((T)o);
			return found.ToArray();
		}
	}

	[Flags]
	public enum HideFlags
	{
		/// <summary>
		/// Only some of Unity's flags are declared here; Unity also has others, such as DontSave
		/// and HideAndDontSave.
		/// </summary>
		None = 0, HideInHierarchy = 1, HideInInspector = 2, NotEditable = 8,
	}

	public class ScriptableObject : Object { }
}
