using System.Collections.Generic;
using Vagrus.Data;

/// <summary>
/// One first name or surname that the name generator can pick for a race and gender; a Both name
/// serves either gender.
/// </summary>
public class GeneratedName : AirTableItem<GeneratedName>
{
	public string Name;
	public RaceType race;
	public NameGender gender = NameGender.Both;
	public bool surname;

	public override string GetName() => Name;

	public static List<RaceType> GetAllRacesWithNames()
	{
		List<RaceType> races = new List<RaceType>();
		foreach (GeneratedName name in pool.Values)
			if (!races.Contains(name.race)) races.Add(name.race);
		return races;
	}

	public static RaceNames GetAllNamesByRace(RaceType race)
	{
		RaceNames names = new RaceNames();
		foreach (GeneratedName name in pool.Values)
		{
			if (name.race != race) continue;
			if (name.gender != NameGender.Female) (name.surname ? names.MaleSecondNames : names.MaleFirstNames).Add(name);
			if (name.gender != NameGender.Male) (name.surname ? names.FemaleSecondNames : names.FemaleFirstNames).Add(name);
		}
		return names;
	}
}
