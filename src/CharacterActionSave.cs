/*
 * Copies a CharacterAction into a serializable snapshot for saving. Object references become UID
 * strings, and the values, change range, stat, health, delay and flags are copied as they are. A
 * missing reference is stored as an empty string rather than null.
 */
using UnityEngine;

// Save / Load state of CharacterAction
[System.Serializable]
public class CharacterActionSave
{
	public string character;
	public int value;
	public ValueType type;
	public int minchange;
	public int maxchange;
	public CharacterStat stat;
	public Health health;
	public int afterdays;
	public bool remove;
	public bool reset;
	public bool hide;
	public bool random;
	public string selectCharacter;

	public CharacterActionSave(CharacterAction character)
	{
		// The reference is tested before GetUID is called, so an unset character saves as "".
		this.character = character.character ? character.character.GetUID() : "";
		this.value = character.value;
		this.type = character.type;
		this.minchange = character.minchange;
		this.maxchange = character.maxchange;
		this.stat = character.stat;
		this.health = character.health;
		this.afterdays = character.afterdays;
		this.remove = character.remove;
		this.reset = character.reset;
		this.hide = character.hide;
		this.random = character.random;

		// selectCharacter comes from GetCharacter() rather than the character field, so the two
		// saved UIDs can differ.
		selectCharacter = character.GetCharacter() ? character.GetCharacter().GetUID() : "";
	}
}
