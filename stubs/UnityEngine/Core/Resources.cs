// Stand-in for the Unity engine: Resources, which gives the files shipped in the Resources folder beside the program, and blank placeholders for the art and prefabs that are not here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		readonly byte[] data;
		public TextAsset() : this("") { }
		public TextAsset(string text) { data = Encoding.UTF8.GetBytes(text); }
		internal TextAsset(byte[] bytes) { data = bytes; }

		public byte[] bytes => data;
		public string text => new StreamReader(new MemoryStream(data), Encoding.UTF8, true).ReadToEnd();
		public override string ToString() => text;
	}

	public static class Resources
	{
		static readonly string[] textKinds = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt" };
		// The asset kinds of the art folders, for a load that does not name a type.
		static readonly (string folder, Type type)[] folderKinds = { ("Fonts/", typeof(Font)), ("Music/", typeof(AudioClip)), ("Sound/", typeof(AudioClip)) };
		static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

		static string Folder => Path.Combine(AppContext.BaseDirectory, "Resources");

		public static Object Load(string path) => Load(path, typeof(Object));
		public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
		public static Object Load(string path, Type systemTypeInstance)
		{
			Type type = systemTypeInstance;
			if (type == typeof(Object)) type = Shipped(path) != null ? typeof(TextAsset) : Array.Find(folderKinds, k => path.Contains(k.folder)).type ?? typeof(GameObject);
			if (typeof(Component).IsAssignableFrom(type)) return ((GameObject)Load(path, typeof(GameObject))).GetComponent(type);
			string key = type.FullName + ":" + path;
			if (loaded.TryGetValue(key, out Object o) && o) return o;
			string file = type == typeof(TextAsset) ? Shipped(path) : null;
			string name = Path.GetFileName(path);
			if (file != null) o = new TextAsset(File.ReadAllBytes(file)) { name = name };
			else if (type == typeof(GameObject))
			{
				string stored = Shipped(path + ".prefab");
				GameObject prefab = new GameObject(name, null, true, true) { stored = stored != null ? File.ReadAllText(stored) : null };
				if (stored != null) Prefabs.Arrange(prefab);
				o = prefab;
			}
			else o = Blank(type, name);
			return loaded[key] = o;
		}

		public static Object[] LoadAll(string path, Type systemTypeInstance)
		{
			List<Object> found = new List<Object>();
			string dir = Path.Combine(Folder, path);
			if (systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(dir))
				foreach (string f in Directory.GetFiles(dir))
					if (Array.IndexOf(textKinds, Path.GetExtension(f)) >= 0) found.Add(Load(Path.Combine(path, Path.GetFileNameWithoutExtension(f)), typeof(TextAsset)));
			// A folder of art that is not here gives one blank asset of the type, as Load does.
			if (!systemTypeInstance.IsAssignableFrom(typeof(TextAsset)) && !Directory.Exists(dir)) found.Add(Load(path, systemTypeInstance));
			return found.ToArray();
		}

		static string Shipped(string path)
		{
			foreach (string ext in textKinds)
			{
				string f = Path.Combine(Folder, path + ext);
				if (File.Exists(f)) return f;
			}
			return null;
		}

		// A blank asset of the type: a sprite, texture, clip, font, material, mixer and the like, named after its path.
		internal static Object Blank(Type type, string name)
		{
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null) return null;
			Object o = (Object)Activator.CreateInstance(type);
			o.name = name;
			return o;
		}

		internal static void Clear() => loaded.Clear();
	}
}
