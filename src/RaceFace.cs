using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The portrait faces of one race: the base faces first, then those of owned DLCs, so a face id
/// counts through both.
/// </summary>
public class RaceFace
{
	public RaceType race;
	public List<Sprite> faces = new List<Sprite>();

	public RaceFace(RaceType race, List<Sprite> openfaces, List<Sprite> dlcfaces)
	{
		this.race = race;
		faces.AddRange(openfaces);
		faces.AddRange(dlcfaces);
	}
}
