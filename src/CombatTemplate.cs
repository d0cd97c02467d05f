using System;
using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// The line-up of one side of a hero combat: each slot picks one of its characters at random.
/// </summary>
public class CombatTemplate : AirTableItem<CombatTemplate>
{
	[Serializable]
	public class Slot
	{
		public List<string> characterIds = new List<string>();
		public string mods = "";
	}

	public string name = "";
	public CombatTplDeploy deploy;
	public int deployMin;
	public int deployMax;
	public bool deployDisabled;
	public int[] music = new int[0];
	public List<Slot> slots = new List<Slot>();

	public List<CharacterTemplate> characters = new List<CharacterTemplate>();

	public override void RunAfterSync(string jsonData)
	{
		characters = new List<CharacterTemplate>();
		foreach (Slot slot in slots) characters.Add(new CharacterTemplate(slot.characterIds, slot.mods));
	}

	public override string GetName() => name;

	/// <summary>
	/// The template of that name usable on the side; Unknown templates fit either side.
	/// </summary>
	public static CombatTemplate FindByName(string name, CombatTplDeploy side)
	{
		foreach (CombatTemplate template in pool.Values)
			if (template.name == name && (template.deploy == side || template.deploy == CombatTplDeploy.Unknown)) return template;
		return null;
	}

	/// <summary>
	/// One of the template's combat music tracks, 0 when it has none.
	/// </summary>
	public int GetRandomMusicIndex() => music.Length == 0 ? 0 : music[Game.GetRandom(0, music.Length)];
}
