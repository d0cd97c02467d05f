using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A hero combat background; its art is Combat/Backgrounds/&lt;asset&gt; and the "-blur" version.
/// </summary>
public class CombatBack : AirTableItem<CombatBack>
{
	public string name = "";
	public string asset = "";

	[System.NonSerialized] public Sprite sprite;
	[System.NonSerialized] public Sprite spriteBlur;
	[System.NonSerialized] public LocalCombatBack local;

	public override void RunAfterSync(string jsonData)
	{
		sprite = Game.LoadSprite("Combat/Backgrounds/", asset);
		spriteBlur = Game.LoadSprite("Combat/Backgrounds/", asset + "-blur");
		local = LocalCombatBack.FindByUID(ID);
	}

	public override string GetName() => name;
}
