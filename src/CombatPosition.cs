/*
 * Holds the state of one combat slot: the board field it sits on, selection, evasion and accuracy
 * flags, a pending overwatch, and the effects and decals attached to it. Callers add and remove
 * effects directly, and Kill destroys and forgets the tube decals.
 */
using System.Collections.Generic;
using UnityEngine;

public class CombatPosition
{
	public BoardField							field;
	public CombatPosition.Overwatch				overwatch;
	public bool									reserved;
	public bool									active;
	public bool									avail;						// basic availability
	public bool									availByType;				// class constraints
	public bool									select;						// selected position
	public bool									selectEmpty;
	public bool									evadeChar;
	public bool									availEvade;
	public bool									usedEvade;
	public bool									offTarget;

	public bool									accuracySuccess;
	public int									accuracyRandom;
	public int									accuracySum;

	public bool									swap;
	public bool									immovable;
	public int									position;
	public bool									player;
	public List<ActiveEffect>					activeEffects;
	public List<GameObject>						decales;
	public List<Decale>							tubeDecales;

	public CombatPosition(BoardField field, int position, bool player)
	{
		this.field = field;
		this.reserved = false;
		this.active = false;
		this.avail = false;
		this.select = false;
		this.evadeChar = false;
		this.availEvade = false;
		this.usedEvade = false;
		this.offTarget = false;
		this.immovable = false;
		this.availByType = false;
		this.position = position;
		this.player = player;
		this.activeEffects = new List<ActiveEffect>();
		// Overwatch is a struct, so its fields can be set in place without creating it first.
		this.overwatch.cchar = null;
		this.overwatch.execute = false;
		this.overwatch.skill = null;
		this.accuracySuccess = false;
		this.accuracyRandom = 0;
		this.accuracySum = 0;
		this.decales = new List<GameObject>();
		this.tubeDecales = new List<Decale>();
	}

	public void Kill()
	{
		// Walking backwards keeps RemoveAt from shifting entries not yet visited; only tubeDecales
		// is emptied, decales is left as is.
		for (int i = tubeDecales.Count - 1; i >= 0; i--)
		{
			tubeDecales[i].Kill();
			tubeDecales.RemoveAt(i);
		}
	}

	public int GetFullPosition()
	{
		// Player slots keep their index and enemy slots are shifted by 6: enemy position 3 gives
		// 9, player position 3 gives 3.
		return ( player ? 0 : 6 ) + position;
	}

	public string GetSide()
	{
		int pos = GetFullPosition();
		return ( pos < 7 ? "Player side" : "Enemy side" );
	}

	public void AddEffect(ActiveEffect acteffect)
	{
		activeEffects.Add(acteffect);
	}

	/// <summary>
	/// Matching is on the EffectProp, so every entry sharing that effect is removed, not only the
	/// instance passed in.
	/// </summary>
	public void RemoveEffect(ActiveEffect acteffect)
	{
		EffectProp effect = acteffect.effect;

		for (int i = activeEffects.Count - 1; i >= 0; i--)
			if (activeEffects[i].effect == effect)
				activeEffects.RemoveAt(i);
	}

	/// <summary>
	/// Perk entries have a null skill, so passing null removes those.
	/// </summary>
	public void RemoveEffect(Skill skill)
	{
		for (int i = activeEffects.Count - 1; i >= 0; i--)
			if (activeEffects[i].skill == skill)
				activeEffects.RemoveAt(i);
	}

	public Vector3 GetObjectPosition()
	{
		return field.cposO.GetPositionCenter();
	}

	public override string ToString()
	{
		return "CombatPosition " + ((player) ? ("Left ") : ("Right ")) + position;
	}

	public struct Overwatch
	{
		public CombatCharacter		cchar;
		public bool					execute;
		public Skill				skill;
	}
}
