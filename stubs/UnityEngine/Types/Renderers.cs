// Stand-in for the Unity engine: renderers and the sorting group; nothing is drawn, they hold what is set on them.
namespace UnityEngine
{
	public class Renderer : Component
	{
		Material mat;
		int matOwner;
		public bool enabled { get; set; } = true;

		// As in the engine, reading the material gives this renderer its own copy of the one it shares (a clone's too).
		public Material material
		{
			get
			{
				if (mat == null || matOwner != GetInstanceID()) { mat = mat == null ? new Material() : new Material(mat) { name = mat.name + " (Instance)" }; matOwner = GetInstanceID(); }
				return mat;
			}
			set { mat = value; matOwner = GetInstanceID(); }
		}
		public string sortingLayerName { get; set; } = "Default";
		public int sortingOrder { get; set; }
	}

	public class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}
}

namespace UnityEngine.Rendering
{
	public class SortingGroup : Behaviour
	{
		public int sortingOrder { get; set; }
	}
}
