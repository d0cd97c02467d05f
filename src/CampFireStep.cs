/*
 * Builds one campfire dialogue step from a text id, loading its text and narration timing, and
 * renders its choices as linked rich text. A step either names an action or shows text. Narration
 * is controlled through the game's sound system, and StopNarrationSfx drops the reference so later
 * pause, continue and length calls do nothing.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;


public class CampFireStep
{
	public string choiceid = null;
	public string textid = null;
	public List<string> choiceids = null;
	public List<string> dependencies = null;
	public string action = null;
	public TextTemplate textTemplate = null;
	public string text = null;
	public AudioSource narrationSfx = null;
	public float narrationVolume;
	public float narrationDelay = 0;
	public float choiceDelay = 0;

	public CampFireStep(string choiceid, string textid, List<string> choiceids = null, List<string> dependencies = null)
	{
		this.choiceid = choiceid;
		// textid must be non-empty. An id starting with ':' becomes an action through String.Sub,
		// and the step then has no text, choices or narration.
		if (textid[0] == ':')
		{
			action = String.Sub(textid, 1, 0);
			return;
		}
		action = "ShowStep";
		this.textid = textid;
		this.choiceids = choiceids;
		this.dependencies = dependencies;
		textTemplate = TextTemplate.FindByName(textid);
		// If no template matches, text and narration stay null and both delays stay 0.
		if (textTemplate != null)
		{
			text = Game.FormatText(textTemplate.GetText());
			narrationSfx = textTemplate.LoadNarrationSfx();
			narrationVolume = textTemplate.GetNarrationVolume();
			narrationDelay = textTemplate.GetNarrationDelay();
			choiceDelay = textTemplate.GetChoiceDelay();
		}
	}

	public void StopNarrationSfx()
	{
		if (narrationSfx != null)
		{
			Game.game.sound.StopSfx(narrationSfx);
			narrationSfx = null;
		}
	}
	
	public void PauseNarrationSfx()
	{
		if (narrationSfx != null)
			Game.game.sound.PauseSfx(narrationSfx, AudioGroup.Sound);
	}

	public void ContinueNarrationSfx()
	{
		if (narrationSfx != null)
			Game.game.sound.ContinueSfx(narrationSfx, AudioGroup.Sound);
	}

	public float GetNarrationSfxLength()
	{
		if (narrationSfx != null)
			return Game.game.sound.GetSfxLength(narrationSfx);
		return 0f;
	}
	
	/// <summary>
	/// choiceids and dependencies are parallel lists, and missing or mismatched lists make every
	/// choice selectable. Only the first matching index counts: with choiceids [a, b] and
	/// dependencies [true, x], a is selectable and b is not, since an unknown dependency gives
	/// false.
	/// </summary>
	public bool IsChoiceSelectable(string choiceid)
	{
		if (choiceids == null) return true;
		if (dependencies == null) return true;
		if (choiceids.Count != dependencies.Count) return true;
		for (var i = 0; i < choiceids.Count; i++)
		{
			if (choiceids[i] != choiceid) continue;
			switch (dependencies[i])
			{
				case "IsVanilla":
					return Game.build.IsVanilla();
				case "true":
					return true;
				default:
					return false;
			}
		}
		return true;
	}
	
	public string FormatChoicesText()
	{
		string text = "";
		foreach (string choiceid in choiceids)
		{
			TextTemplate tt = TextTemplate.FindByName(TextTemplateType.CampFire, choiceid);
			if (tt == null)
				Debug.LogWarning("cannot found choice: " + choiceid);
			else
			{
				bool selectable = IsChoiceSelectable(choiceid);
				// The alpha is appended to #ffffff, so an unselectable choice renders white at
				// 0x6f/0xff, about 44% opacity, with a gray icon.
				string alpha = selectable ? "ff" : "6f";
				string icon = selectable ? "icon_campfire" : "icon_campfire_gray";
				// Each choice starts with two newlines and is wrapped in a link tag named by its
				// id, so a click on the text maps back to the choice.
				text += "\n\n<link=" + choiceid + ">" + "<color=#ffffff" + alpha + ">" + "<sprite=\"" + icon + "\" index=0>" + Game.FormatText(tt.GetText(), true) + "</color></link>";
			}
		}
		return text;
	}
}
