using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// The scenes' root objects, as the game's code looks them up. Scene files are not part of the
/// repository: each builder creates the few objects that the code finds by name or type, as
/// placeholders (so that their serialized fields are filled) where the scene would hold a
/// prefab instance.
/// </summary>
public static class Scenes
{
	public const string First = "Loading";

	public static void Register()
	{
		Player.RegisterScene(First, () => AddTo<LoadingScreen>(Placeholder("LoadingScreen")));
		Player.RegisterScene("MainScene", () =>
		{
			Placeholder("MapHolder");
			GameObject camera = Placeholder("Main Camera");
			camera.tag = "MainCamera";
			AddTo<Camera>(camera);
			AddTo<MainCamera>(camera);
			AddTo<Map>(Placeholder("Map"));
			AddTo<EventSystem>(new GameObject("EventSystem"));
			AddTo<GameManager>(new GameObject("GameManager"));
		});
		Player.RegisterScene("HeroCombat", () =>
		{
			AddTo<CombatBoard>(Placeholder("CombatBoard"));
			// What the board's field prefab holds: a glow layout for each of the six slots of a side.
			GameObject field = Resources.Load<GameObject>("Combat/Board/Prefab/Field");
			CombatPositionObject cpos = field.GetComponent<CombatPositionObject>();
			JsonUtility.FromJsonOverwrite("{\"glowPositions\":[{},{},{},{},{},{}],\"glowPositions_DOUBLE\":[{},{},{},{},{},{}]}", cpos);
			// and the renderers of its health and power bar, in the order the field lists them.
			foreach (string bar in new[] { "new_Bar_Base", "new_HealthBar_EMPTY", "new_HealthBar", "new_HealthBar_Mask", "new_HealthBar_Fantom", "new_HealthBar_Mask_Fantom", "new_PowerBar_EMPTY", "new_PowerBar", "new_PowerBar_Mask" })
				cpos.new_Health_Power_Bar_SortingLayerElements.Add(field.transform.Find(bar).GetComponent<SpriteRenderer>());
			CombatBoard.OverridePrefabs(field, null);
		});
	}

	private static GameObject Placeholder(string name)
	{
		GameObject go = Object.Instantiate(Resources.Load<GameObject>(name));
		go.name = name;
		return go;
	}

	private static void AddTo<T>(GameObject go) where T : Component
	{
		// A placeholder adds the component when asked for it; a plain object is given it.
		if (!go.GetComponent<T>()) go.AddComponent<T>();
	}
}
