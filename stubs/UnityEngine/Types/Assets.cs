// Stand-in for the Unity engine: assets (textures, sprites, materials, fonts, meshes, clips); blank ones are placeholders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;

		public Texture2D() : this(1, 1) { }
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}

		public void SetPixels(Color[] colors)
		{
			if (colors.Length < pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			Array.Copy(colors, pixels, pixels.Length);
		}

		// No graphics device here: the pixels stay in memory where SetPixels put them.
		public void Apply() { }
	}

	// A blank sprite: 100 x 100 pixels at 100 pixels per unit, pivot in the middle.
	public class Sprite : Object
	{
		public Rect rect { get; } = new Rect(0f, 0f, 100f, 100f);
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(rect.width / 100f, rect.height / 100f, 0f));
	}

	public class Material : Object
	{
		readonly Dictionary<string, object> properties;

		public Material() { properties = new Dictionary<string, object> { { "_Color", Color.white } }; }
		public Material(Material source) { properties = new Dictionary<string, object>(source.properties); name = source.name; }

		public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
		public bool HasProperty(string name) => properties.ContainsKey(name);
		public Color GetColor(string name) => properties.TryGetValue(name, out object v) && v is Color c ? c : new Color(0f, 0f, 0f, 0f);
		public void SetColor(string name, Color value) => properties[name] = value;
		public void SetFloat(string name, float value) => properties[name] = value;
	}

	public class Font : Object { }

	public class Mesh : Object
	{
		Vector3[] verts = new Vector3[0];
		public Vector3[] vertices { get => (Vector3[])verts.Clone(); set => verts = (Vector3[])value.Clone(); }
	}

	// Blank clips last one second.
	public class AudioClip : Object
	{
		public float length { get; set; } = 1f;
	}

	public class AnimationClip : Object
	{
		public float length { get; set; } = 1f;
	}
}
