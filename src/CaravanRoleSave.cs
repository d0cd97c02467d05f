using System;

/// <summary>
/// A caravan role and the companion holding it, by UID.
/// </summary>
[Serializable]
public class CaravanRoleSave
{
	public string character;
	public RoleType type;

	public CaravanRoleSave(CaravanRole role)
	{
		character = role.character ? role.character.GetUID() : "";
		type = role.type;
	}
}
