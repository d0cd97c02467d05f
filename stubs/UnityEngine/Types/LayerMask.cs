// Stand-in for the Unity engine: LayerMask, with the project's layer table (Unity's built-in layers and the game's own).
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static readonly Dictionary<string, int> layers = new Dictionary<string, int>
		{
			{ "Default", 0 }, { "TransparentFX", 1 }, { "Ignore Raycast", 2 }, { "Water", 4 }, { "UI", 5 }, { "RaycastSpecial", 8 },
		};

		public static int NameToLayer(string layerName) => layerName != null && layers.TryGetValue(layerName, out int layer) ? layer : -1;
	}
}
