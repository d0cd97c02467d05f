using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Colour correction of a combat background; shares its id with the background.
/// </summary>
public class LocalCombatBack : AirTableItem<LocalCombatBack>
{
	public Color colorCorrection = Color.white;
	public List<CharacterColorCorrection> characterColors = new List<CharacterColorCorrection>();
}
