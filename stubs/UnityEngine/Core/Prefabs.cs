// Stand-in for the Unity engine: the serializer's part. It fills a placeholder's serialized fields as a prefab would leave them, and copies objects for Instantiate.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	static class Prefabs
	{
		const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		const int MaxNesting = 4;
		static readonly Assembly engine = typeof(Object).Assembly;
		static readonly object skip = new object();
		static readonly HashSet<Type> filling = new HashSet<Type>();

		internal static bool Serialized(FieldInfo f) => !f.IsStatic && !f.IsInitOnly && !f.IsLiteral && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), true));

		// The types Unity's serializer writes: plain values, engine objects (when refs), one-dimensional arrays and List<T> of those, serializable classes and structs.
		internal static bool Serializable(Type t, bool refs)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
			if (t.IsArray) return t.GetArrayRank() == 1 && !t.GetElementType().IsArray && Serializable(t.GetElementType(), refs);
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Serializable(t.GetGenericArguments()[0], refs);
			if (typeof(Object).IsAssignableFrom(t)) return refs;
			if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.Namespace != null && t.Namespace.StartsWith("System")) return false;
			return t.IsSerializable || t.Assembly == engine;
		}

		internal static object New(Type t) => t.IsValueType || t.GetConstructor(Declared & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);

		// A component on a placeholder: its script's serialized fields that are null get blank values, children and assets.
		internal static void Fill(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == engine || filling.Count >= MaxNesting || !filling.Add(type)) return;
			try
			{
				for (Type t = type; t.Assembly != engine; t = t.BaseType) FillFields(c, t, c.transform, 0);
			}
			finally { filling.Remove(type); }
		}

		static void FillFields(object o, Type t, Transform owner, int depth)
		{
			foreach (FieldInfo f in t.GetFields(Declared))
			{
				if (!Serialized(f) || f.GetValue(o) != null || Copies(owner, f)) continue;
				object v = Blank(f.FieldType, f.Name, owner, depth);
				if (v != null) f.SetValue(o, v);
				if (v is GameObject part) madeFor.AddOrUpdate(part, f);
			}
		}

		// The blank part made for a script's GameObject field. A part (or a copy of it) that the code makes into that script again is a blank one of the same kind,
		// and holds no further one in that field, as a component field of the script being filled stays empty.
		static readonly ConditionalWeakTable<GameObject, FieldInfo> madeFor = new ConditionalWeakTable<GameObject, FieldInfo>();
		static bool Copies(Transform owner, FieldInfo f)
		{
			if (owner is null || f.FieldType != typeof(GameObject)) return false;
			for (GameObject g = owner.go; g is not null; g = g.origin)
				if (madeFor.TryGetValue(g, out FieldInfo made) && made == f) return true;
			return false;
		}

		static object Blank(Type t, string name, Transform owner, int depth)
		{
			if (t == typeof(string)) return "";
			if (!Serializable(t, true) || t.IsValueType) return null;
			if (t.IsArray) return Parts(t.GetElementType(), name, owner, depth);
			if (t.IsGenericType) return Activator.CreateInstance(t);
			if (typeof(Object).IsAssignableFrom(t))
			{
				if (owner is null) return null;
				if (t == typeof(GameObject)) return owner.Find(name).gameObject;
				if (typeof(Component).IsAssignableFrom(t) && filling.Contains(t)) return null;
				if (typeof(MonoBehaviour).IsAssignableFrom(t) && t.Assembly != engine)
				{
					// The game's own script: a prefab part that is there but runs nothing until the code activates it.
					bool made = owner.Find(name, false) is null;
					GameObject part = owner.Find(name).gameObject;
					if (made) part.SetActive(false);
					return part.GetComponent(t);
				}
				if (typeof(Component).IsAssignableFrom(t)) return owner.Find(name).GetComponent(t);
				return Resources.Blank(t, name);
			}
			object o = New(t);
			if (t.Assembly != engine && depth < 10)
				for (Type b = t; b != typeof(object); b = b.BaseType) FillFields(o, b, null, depth + 1);
			return o;
		}

		// A placeholder's list of its own parts (children, their components) holds a few blank parts, as a prefab's would; other arrays are empty.
		const int BlankParts = 8;
		static Array Parts(Type e, string name, Transform owner, int depth)
		{
			bool parts = owner is not null && (e == typeof(GameObject) || typeof(Component).IsAssignableFrom(e));
			Array a = Array.CreateInstance(e, parts ? BlankParts : 0);
			for (int i = 0; i < a.Length; i++) a.SetValue(Blank(e, name + " " + i, owner, depth), i);
			return a;
		}

		// The prefab's stored values of the component, over the blank ones; their parts' sizes ("size": path: [w, h]).
		internal static void Restore(Component c, string stored)
		{
			var values = Newtonsoft.Json.Linq.JObject.Parse(stored);
			foreach (var size in (values["size"] as Newtonsoft.Json.Linq.JObject)?.Properties() ?? new List<Newtonsoft.Json.Linq.JProperty>())
				if (c.transform.Find(size.Name) is RectTransform rt) rt.sizeDelta = new Vector2((float)size.Value[0], (float)size.Value[1]);
			var token = values[c.GetType().Name];
			if (token == null) return;
			JsonUtility.FromJsonOverwrite(token.ToString(), c);
			References(c, token, c.transform);
		}

		// A reference to a part of the prefab is stored as the part's path from the prefab's root (to a script still being filled: the one on that part), to an asset as its name; also in the entries of a list.
		static void References(object c, Newtonsoft.Json.Linq.JToken token, Transform root)
		{
			foreach (var field in ((Newtonsoft.Json.Linq.JObject)token).Properties())
				for (Type t = c.GetType(); t != null && t.Assembly != engine; t = t.BaseType)
					if (field.Value.Type == Newtonsoft.Json.Linq.JTokenType.String && t.GetField(field.Name, Declared) is FieldInfo f && typeof(Object).IsAssignableFrom(f.FieldType))
						f.SetValue(c, Blank(f.FieldType, (string)field.Value, root, 0) ?? root.Find((string)field.Value).GetComponent(f.FieldType));
					else if (field.Value is Newtonsoft.Json.Linq.JArray items && t.GetField(field.Name, Declared) is FieldInfo l && l.GetValue(c) is Array a)
						for (int i = 0; i < a.Length && i < items.Count; i++)
							if (items[i] is Newtonsoft.Json.Linq.JObject && a.GetValue(i) is object e && e is not Object)
							{
								References(e, items[i], root);
								a.SetValue(e, i);
							}
		}

		// The prefab's parts stored inactive ("inactive": paths), on a layer ("layer": path: layer name) and those anchored at a point of their parent ("anchor": path: [x, y]), as loaded.
		internal static void Arrange(GameObject prefab)
		{
			var values = Newtonsoft.Json.Linq.JObject.Parse(prefab.stored);
			foreach (var path in values["inactive"] ?? new Newtonsoft.Json.Linq.JArray()) prefab.transform.Find((string)path).gameObject.SetActive(false);
			foreach (var layer in (values["layer"] as Newtonsoft.Json.Linq.JObject)?.Properties() ?? new List<Newtonsoft.Json.Linq.JProperty>())
				prefab.transform.Find(layer.Name).gameObject.layer = LayerMask.NameToLayer((string)layer.Value);
			foreach (var anchor in (values["anchor"] as Newtonsoft.Json.Linq.JObject)?.Properties() ?? new List<Newtonsoft.Json.Linq.JProperty>())
				if (prefab.transform.Find(anchor.Name) is RectTransform rt)
				{
					rt.anchorMin = rt.anchorMax = rt.pivot = new Vector2((float)anchor.Value[0], (float)anchor.Value[1]);
					rt.anchoredPosition = Vector2.zero;
				}
			// A part's engine components that its values name ("a/b": {"Image": {}}, an image that takes the pointer) are there as loaded; the game's scripts come as the code asks for them.
			foreach (var part in values.Properties())
				if (part.Value is Newtonsoft.Json.Linq.JObject kinds && Kind(engine, part.Name, typeof(Component)) == null)
					foreach (var kind in kinds.Properties())
						if (Kind(engine, kind.Name, typeof(Component)) is Type t && prefab.transform.Find(part.Name).GetComponent(t) == null) prefab.transform.Find(part.Name).gameObject.AddComponent(t);
		}

		static Type Kind(Assembly assembly, string name, Type of) => Array.Find(assembly.GetTypes(), t => t.Name == name && !t.IsAbstract && of.IsAssignableFrom(t));

		// The kind of an abstract component that a placeholder part holds: the one its prefab values name (a cell view of the concrete type its list casts it to).
		internal static Type Stored(GameObject part, Type type)
		{
			if (StoredPart(part, out _) is Newtonsoft.Json.Linq.JObject kinds)
				foreach (var kind in kinds.Properties())
					if (Kind(type.Assembly, kind.Name, type) is Type k) return k;
			return null;
		}

		// The values the prefab root above a part stores for the part's path; a copy of a part (a list's row) has those of the part it was copied from; the root of a part of a whole copy is that copy's root.
		static Newtonsoft.Json.Linq.JToken StoredPart(GameObject part, out Transform root)
		{
			string path = part.name;
			for (root = part.transform.parent; root is not null; path = root.go.name + "/" + path, root = root.parent)
			{
				if (root.go.stored != null) return Newtonsoft.Json.Linq.JObject.Parse(root.go.stored)[path];
				if (root.go.origin is not null && root.go.origin.transform.parent is not null && (root.parent is null || root.parent.go.origin != root.go.origin.transform.parent.go)) root = root.go.origin.transform;
			}
			return null;
		}

		// A part of a prefab: the values its root stores for the part's path ("a/b": type name -> fields, references as paths), and a button's persistent click listener ("onClick": "Script.Method", a script of the part or its parents).
		internal static void RestorePart(Component c)
		{
			var part = StoredPart(c.gameObject, out Transform root);
			var token = part?[c.GetType().Name];
			if (token != null)
			{
				JsonUtility.FromJsonOverwrite(token.ToString(), c);
				References(c, token, root);
			}
			if (c is UI.Button b) Listen(b, part);
		}

		static void Listen(UI.Button b, Newtonsoft.Json.Linq.JToken part)
		{
			if (part?["onClick"] == null) return;
			string[] call = ((string)part["onClick"]).Split('.');
			b.onClick.AddListener(() => Persistent(b.transform, call[0], call[1]));
		}

		static void Persistent(Transform from, string script, string method)
		{
			for (Transform t = from; t is not null; t = t.parent)
				foreach (Component k in t.go.comps)
					if (k is MonoBehaviour mb && k.GetType().Name == script)
					{
						Player.FindMethod(k.GetType(), method)?.Invoke(mb, null);
						return;
					}
		}

		// Instantiate: a GameObject or component is copied with its whole object, children and components; references into the copied hierarchy point at the copies.
		internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
		{
			if (original is null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject src = original as GameObject ?? (original as Component)?.gameObject;
			if (src is null) return original.Copy();
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject root;
			Player.suspend++;
			try
			{
				root = Tree(src, map, SceneManagement.SceneManager.Target);
				root.name = src.name + "(Clone)";
				foreach (KeyValuePair<Object, Object> pair in map)
					if (pair.Key is Component c && c is not Transform) CopyFields(c, (Component)pair.Value, map);
				if (parent is not null) root.transform.SetParent(parent, worldStays);
				// A copy keeps the persistent click listeners of a part's button (the code's own listeners stay behind).
				foreach (Object o in map.Values)
					if (o is UI.Button b && b.gameObject.lenient) Listen(b, StoredPart(b.gameObject, out _));
				if (position.HasValue)
				{
					root.transform.position = position.Value;
					root.transform.rotation = rotation.Value;
				}
			}
			finally { Player.suspend--; }
			Player.RefreshTree(root);
			return map[original];
		}

		static GameObject Tree(GameObject src, Dictionary<Object, Object> map, SceneManagement.SceneData scene)
		{
			GameObject g = new GameObject(src.name, scene, src.transform is RectTransform, src.lenient) { tag = src.tag, layer = src.layer, hideFlags = src.hideFlags };
			g.self = src.self;
			g.stored = src.stored;
			g.origin = src;
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.CopyFrom(src.transform);
			foreach (Component c in src.comps)
			{
				if (c is Transform) continue;
				Component d = (Component)New(c.GetType());
				g.Attach(d);
				map[c] = d;
				if (c is Behaviour b) ((Behaviour)d).on = b.on;
			}
			foreach (Transform k in src.transform.kids) Tree(k.go, map, null).transform.SetParent(g.transform, false);
			return g;
		}

		// A script's serialized fields; all fields of the engine's own components.
		static void CopyFields(object from, object to, Dictionary<Object, Object> map, int depth = 0)
		{
			for (Type t = from.GetType(); t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
			{
				bool all = t.Assembly == engine;
				foreach (FieldInfo f in t.GetFields(Declared))
				{
					if (f.IsNotSerialized || (!all && !Serialized(f))) continue;
					object v = Copy(f.GetValue(from), map, depth);
					if (v != skip) f.SetValue(to, v);
				}
			}
		}

		static object Copy(object v, Dictionary<Object, Object> map, int depth)
		{
			if (v is null) return null;
			if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
			Type t = v.GetType();
			if (t.IsValueType || v is string) return v;
			if (depth >= 10 || !Serializable(t, true)) return skip;
			if (v is Array a)
			{
				Array b = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) b.SetValue(Item(a.GetValue(i), map, depth), i);
				return b;
			}
			if (v is IList list)
			{
				IList l = (IList)Activator.CreateInstance(t);
				foreach (object e in list) l.Add(Item(e, map, depth));
				return l;
			}
			object n = New(t);
			CopyFields(v, n, map, depth + 1);
			return n;
		}

		static object Item(object v, Dictionary<Object, Object> map, int depth)
		{
			object c = Copy(v, map, depth + 1);
			return c == skip ? null : c;
		}
	}
}
