using UnityEngine;
using Vagrus.Data;

/// <summary>
/// A named text of one kind (main menu, game log, campfire, tips of the day ...), read by name.
/// </summary>
public class TextTemplate : AirTableItem<TextTemplate>
{
	public string name = "";
	public TextTemplateType type;
	public string text = "";
	/// <summary>
	/// Set when a spoken recording "Narration/&lt;name&gt;" goes with the text.
	/// </summary>
	public bool narration;
	public float narrationVolume;
	public float narrationDelay;
	public float choiceDelay;

	public override string GetName() => name;

	public string GetText() => text;

	public static TextTemplate FindByName(TextTemplateType type, string name)
	{
		foreach (TextTemplate t in pool.Values) if (t.type == type && t.name == name) return t;
		return null;
	}

	/// <summary>
	/// The text of the template, formatted (bold, italics, codex links) when format is set; a
	/// missing template gives "" and a warning.
	/// </summary>
	public static string GetText(TextTemplateType type, string name, bool format = false)
	{
		TextTemplate t = FindByName(type, name);
		if (t == null)
		{
			Debug.LogWarning("Text template not found: " + type + " " + name);
			return "";
		}
		return format ? Game.FormatText(t.text) : t.text;
	}

	public AudioSource LoadNarrationSfx() => narration ? Game.game.sound.LoadSfx("Narration/" + name) : null;

	/// <summary>
	/// 0 in the data means full volume.
	/// </summary>
	public float GetNarrationVolume() => narrationVolume > 0 ? narrationVolume : 1f;

	public float GetNarrationDelay() => narrationDelay;

	public float GetChoiceDelay() => choiceDelay;
}
