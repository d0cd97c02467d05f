using System;
using System.Collections.Generic;

/// <summary>
/// A companion or enemy: its character by UID, health, perks, properties and statuses, and the
/// level reached in each skill chain (each chain by its first skill).
/// </summary>
[Serializable]
public class GameCharacterSave
{
	public string character;
	public Health health;
	public List<PerkEntrySave> perks = new List<PerkEntrySave>();
	public List<PropInstanceSave> properties = new List<PropInstanceSave>();
	public List<PropertyStatusSave> propertyStatusList = new List<PropertyStatusSave>();
	public List<string> skills = new List<string>();
	public List<int> skillLevels = new List<int>();

	public GameCharacterSave(GameCharacter gchar)
	{
		character = gchar.character ? gchar.character.GetUID() : "";
		health = gchar.GetHealth();
		foreach (PerkEntry entry in gchar.perks.GetEntries()) perks.Add(new PerkEntrySave(entry));
		foreach (PropInstance instance in gchar.properties.Values) properties.Add(new PropInstanceSave(instance));
		foreach (PropertyStatus status in gchar.propertyStatusList) propertyStatusList.Add(new PropertyStatusSave(status));
		foreach (LevelsOfSkill levels in gchar.levelsOfSkills)
		{
			if (levels.skills.Count == 0) continue;
			skills.Add(levels.skills[0].GetUID());
			skillLevels.Add(levels.level);
		}
	}
}
