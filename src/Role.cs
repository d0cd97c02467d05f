using System.Text.RegularExpressions;

/// <summary>
/// Helpers for caravan roles: each role is held through its caravan role perk, which gives the
/// role's name, effects and description.
/// </summary>
public static class Role
{
	public static Perk ToPerk(RoleType role)
	{
		if (role == RoleType.Unknown) return null;
		foreach (Perk perk in Perk.GetPool(false))
			if (perk.type == PerkType.CaravanRole && perk.ToRole() == role) return perk;
		return null;
	}

	// Without its perk the role is named from its type, e.g. GuardCaptain as "Guard Captain".
	public static string GetName(RoleType role)
	{
		if (role == RoleType.Unknown) return "";
		Perk perk = ToPerk(role);
		return perk ? perk.GetTitle() : Regex.Replace(role.ToString(), "(?<=[a-z])(?=[A-Z])", " ");
	}

	/// <summary>
	/// The role's perk tooltip at the level the character holds it (effects and description when
	/// showEffects), headed by the character's name when one is given.
	/// </summary>
	public static string GetTooltip(RoleType role, Character character = null, bool showEffects = true)
	{
		Perk perk = ToPerk(role);
		GameCharacter gchar = character ? character.GetGameCharacter() : null;
		int level = perk && gchar != null ? gchar.perks.GetLevel(perk) : 0;
		string s = character ? "<b>" + character.GameName() + "</b>\n" : "";
		if (!perk || !showEffects) return s + GetName(role);
		return s + perk.GetTooltip(level > 0 ? level : (int?)null);
	}

	public static string GetTooltip(Character character, bool showEffects = true)
	{
		return GetTooltip(Game.game.caravan.role.GetRole(character), character, showEffects);
	}
}
