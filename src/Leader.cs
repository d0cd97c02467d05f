/*
 * Keeps one leader's identity and answers perk-level questions about the leader and the caravan's
 * characters. Awake builds the leader's PerkManager and clears the identity through Reset, and
 * SetDefault fills in a ready-made identity. Changing any of the four types through its setter
 * first calls Property.ClampAll. Perk queries read the leader's own perks and, through the static
 * game reference, the caravan's roles and characters, so that reference must be set before they
 * run. Title getters turn the stored types into display text through Initial lookups.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class Leader : MonoBehaviour
{
	private void Awake()
	{
		this.perks = new PerkManager(PerkGroup.Vagrus);
		this.Reset();
	}

	public void Initialize()
	{
	}

	public void Reset()
	{
		this.leaderName = "";
		this.raceType = RaceType.Unknown;
		this.callingType = CallingType.Unknown;
		this.ambitionType = AmbitionType.Unknown;
		this.backgroundType = BackgroundType.Unknown;
		this.faceId = 0;
	}

	/// <summary>
	/// Writes the fields directly instead of going through the setters, so filling in the defaults
	/// never triggers Property.ClampAll.
	/// </summary>
	public void SetDefault()
	{
		this.leaderName = "Tiberius Aburo";
		this.raceType = this.GetDefaultRaceType();
		this.callingType = this.GetDefaultCallingType();
		this.ambitionType = this.GetDefaultAmbitionType();
		this.backgroundType = this.GetDefaultBackgroundType();
		this.faceId = this.GetDefaultFaceId();
	}

	public int GetDefaultFaceId()
	{
		return 1;
	}

	public RaceType GetDefaultRaceType()
	{
		return RaceType.HumanImperial;
	}

	public CallingType GetDefaultCallingType()
	{
		return CallingType.Trader;
	}

	public AmbitionType GetDefaultAmbitionType()
	{
		return AmbitionType.Wealth;
	}

	public BackgroundType GetDefaultBackgroundType()
	{
		return BackgroundType.Veteran;
	}

	public string GetName()
	{
		return this.leaderName;
	}

	public CallingType GetCallingType()
	{
		return this.callingType;
	}

	public RaceType GetRaceType()
	{
		return this.raceType;
	}

	public int GetFaceId()
	{
		return this.faceId;
	}

	public BackgroundType GetBackgroundType()
	{
		return this.backgroundType;
	}

	public AmbitionType GetAmbitionType()
	{
		return this.ambitionType;
	}

	public bool SetName(string leaderName)
	{
		this.leaderName = leaderName;
		return true;
	}

	public bool SetFaceId(int faceId)
	{
		this.faceId = faceId;
		return true;
	}

	/// <summary>
	/// Property.ClampAll runs only when the value really changes, and it runs before the field is
	/// assigned, so anything it reads from this leader still sees the old calling. The method
	/// always returns true.
	/// </summary>
	public bool SetCallingType(CallingType callingType)
	{
		if (this.callingType != callingType)
		{
			Property.ClampAll();
		}
		this.callingType = callingType;
		return true;
	}

	/// <summary>
	/// Parses with Unknown as the fallback, so an unrecognised string sets Unknown, and clamps if
	/// that is a change. The inner result is ignored and true is returned.
	/// </summary>
	public bool SetCallingType(string callingType)
	{
		this.SetCallingType(global::String.ParseEnum<CallingType>(callingType, CallingType.Unknown));
		return true;
	}

	/// <summary>
	/// Uses the same order as SetCallingType: it clamps on a change before storing, then returns
	/// true.
	/// </summary>
	public bool SetRaceType(RaceType raceType)
	{
		if (this.raceType != raceType)
		{
			Property.ClampAll();
		}
		this.raceType = raceType;
		return true;
	}

	public bool SetRaceType(string raceType)
	{
		this.SetRaceType(global::String.ParseEnum<RaceType>(raceType, RaceType.Unknown));
		return true;
	}

	public bool SetBackgroundType(BackgroundType backgroundType)
	{
		if (this.backgroundType != backgroundType)
		{
			Property.ClampAll();
		}
		this.backgroundType = backgroundType;
		return true;
	}

	public bool SetBackgroundType(string backgroundType)
	{
		this.SetBackgroundType(global::String.ParseEnum<BackgroundType>(backgroundType, BackgroundType.Unknown));
		return true;
	}

	public bool SetAmbitionType(AmbitionType ambitionType)
	{
		if (this.ambitionType != ambitionType)
		{
			Property.ClampAll();
		}
		this.ambitionType = ambitionType;
		return true;
	}

	public bool SetAmbitionType(string ambitionType)
	{
		this.SetAmbitionType(global::String.ParseEnum<AmbitionType>(ambitionType, AmbitionType.Unknown));
		return true;
	}

	/// <summary>
	/// An argument of Unknown means "use this leader's own calling", so the title of Unknown itself
	/// cannot be asked for. Callings are looked up under InitialType.Goal, and a failed lookup
	/// gives "?".
	/// </summary>
	public string GetCallingTitle(CallingType _callingType = CallingType.Unknown)
	{
		CallingType type = (_callingType == CallingType.Unknown) ? this.callingType : _callingType;
		Initial initial = Initial.FindByNameAndType(type.ToString(), InitialType.Goal);
		if (initial)
		{
			return initial.GetTitle();
		}
		return "?";
	}

	public string GetRaceTitle(RaceType _raceType = RaceType.Unknown)
	{
		RaceType type = (_raceType == RaceType.Unknown) ? this.raceType : _raceType;
		Initial initial = Initial.FindByNameAndType(type.ToString(), InitialType.Race);
		if (initial)
		{
			return initial.GetTitle();
		}
		return "?";
	}

	public string GetAmbitionTitle(AmbitionType _ambitionType = AmbitionType.Unknown)
	{
		AmbitionType value = (_ambitionType == AmbitionType.Unknown) ? this.ambitionType : _ambitionType;
		Initial initial = Initial.FindByNameAndType(value.ToString(), InitialType.Ambition);
		if (initial)
		{
			return initial.GetTitle();
		}
		return "?";
	}

	public string GetBackgroundTitle(BackgroundType _backgroundType = BackgroundType.Unknown)
	{
		BackgroundType type = (_backgroundType == BackgroundType.Unknown) ? this.backgroundType : _backgroundType;
		Initial initial = Initial.FindByNameAndType(type.ToString(), InitialType.Background);
		if (initial)
		{
			return initial.GetTitle();
		}
		return "?";
	}

	/// <summary>
	/// Returns 0 for a null perk. An assigned caravan-role perk is answered only from the role
	/// table and never adds perk levels. Any other perk is the leader's level plus the companions'
	/// level unless onlyLeader is set, and highest affects only the companion part. Example: the
	/// leader has 1 and companions have 2 and 3; the result is 6, or 4 with highest.
	/// </summary>
	public int GetPerkLevel(Perk perk, bool highest = false, bool onlyLeader = false, bool onlyHeroSelect = false, bool onlyAssigned = true, bool clamped = true, bool baseOnly = false)
	{
		if (perk == null)
		{
			return 0;
		}
		int level = 0;
		// A held role counts as 1. With onlyHeroSelect it counts only if the role holder's
		// airtableUID matches a character in heroselects. Otherwise, or when the role is not held,
		// the result is 0.
		if (onlyAssigned && perk.type == PerkType.CaravanRole)
		{
			if (Leader.game.caravan.role.HasRole(perk))
			{
				if (!onlyHeroSelect)
				{
					return 1;
				}
				bool holderSelected = false;
				foreach (GameCharacter gameCharacter in Leader.game.caravan.heroselects)
				{
					if (Leader.game.caravan.role.GetCharacter(perk.ToRole()).airtableUID == gameCharacter.character.airtableUID)
					{
						holderSelected = true;
						break;
					}
				}
				if (holderSelected)
				{
					level++;
				}
			}
			return level;
		}
		else
		{
			level += this.perks.CountLevelSummary(perk, clamped, baseOnly);
		}
		if (!onlyLeader)
		{
			level += this.GetPerkLevelCompanions(perk, highest, onlyHeroSelect, clamped, baseOnly);
		}
		return level;
	}

	/// <summary>
	/// Sums the companions' levels, or keeps the largest with highest. Example: levels 2, 0 and 3
	/// give 5, or 3 with highest. The maximum starts at 0, so under highest a negative level never
	/// wins.
	/// </summary>
	public int GetPerkLevelCompanions(Perk perk, bool highest = false, bool onlyHeroSelect = false, bool clamped = true, bool baseOnly = false)
	{
		int level = 0;
		foreach (GameCharacter gameCharacter in Leader.game.caravan.GetCharacters(onlyHeroSelect, false))
		{
			int characterLevel = gameCharacter.perks.CountLevelSummary(perk, clamped, baseOnly);
			if (!highest)
			{
				level += characterLevel;
			}
			else if (characterLevel > level)
			{
				level = characterLevel;
			}
		}
		return level;
	}

	public int GetPerkLevelCompanion(Perk perk, Character character, bool highest = false, bool clamped = true, bool baseOnly = false)
	{
		// A character not found in the caravan counts as level 0.
		GameCharacter gameCharacter = Leader.game.caravan.GetGameCharacter(character);
		if (gameCharacter == null)
		{
			return 0;
		}
		return gameCharacter.perks.CountLevelSummary(perk, clamped, baseOnly);
	}

	/// <summary>
	/// Maps each character with a nonzero level to that level, and count receives their total.
	/// Example: levels 2, 0 and 3 give two entries and a count of 5. The characters yielded must be
	/// distinct, because Dictionary.Add throws on a repeated key.
	/// </summary>
	public Dictionary<Character, int> FindCharactersByGrantedPerks(Perk perk, out int count, bool highest = false, bool onlyHeroSelect = false, bool clamped = true, bool baseOnly = false)
	{
		Dictionary<Character, int> levels = new Dictionary<Character, int>();
		count = 0;
		foreach (GameCharacter gameCharacter in Leader.game.caravan.GetCharacters(onlyHeroSelect, false))
		{
			// level starts at zero for each character, so both branches of highest store that
			// character's own level.
			int level = 0;
			int characterLevel = gameCharacter.perks.CountLevelSummary(perk, clamped, baseOnly);
			if (!highest)
			{
				level += characterLevel;
			}
			else if (characterLevel > level)
			{
				level = characterLevel;
			}
			if (level != 0)
			{
				levels.Add(gameCharacter.character, level);
				count += level;
			}
		}
		return levels;
	}

	/// <summary>
	/// Uses the combined, clamped, summed level of the leader and the companions, including caravan
	/// roles.
	/// </summary>
	public bool HasPerkSummary(Perk perk, int minlevel = 1, bool onlyHeroSelect = false, bool onlyAssigned = true)
	{
		return this.GetPerkLevel(perk, false, false, onlyHeroSelect, onlyAssigned, true, false) >= minlevel;
	}

	/// <summary>
	/// Looks only at the leader's own perks, unlike HasPerkSummary.
	/// </summary>
	public bool HasPerk(Perk perk, int minlevel = 1)
	{
		return perk != null && this.perks.Find(perk, minlevel, false);
	}

	/// <summary>
	/// Shared by every Leader and dereferenced by the perk queries without a null check.
	/// </summary>
	public static Game game;

	private string leaderName;

	private CallingType callingType;

	private AmbitionType ambitionType;

	private BackgroundType backgroundType;

	private RaceType raceType;

	private int faceId;

	public PerkManager perks;
}
