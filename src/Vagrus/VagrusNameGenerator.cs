/*
 * Produces a random full name for the set race and gender from that race's lists in GeneratedName.
 * The last first-name and surname indices are kept between calls so that RandomIndex can step away
 * from the previous pick. SetRace and SetGender reset both indices to -1, so the next pick is
 * uniform. With Race Unknown the result is an empty string.
 */
using Vagrus;
using System;
using System.Collections.Generic;

namespace Vagrus
{
public class VagrusNameGenerator
{
    public RaceType Race { get; private set; }
    public NameGender Gender { get; private set; } = NameGender.Both;
    public Random random;

    /// <summary>
    /// Last picked positions in the first-name and surname lists, where -1 means there was no
    /// previous pick. Race can change only through SetRace, which resets both.
    /// </summary>
    private int firstIndex;
    private int secondIndex;

    public VagrusNameGenerator()
    {
		random = new Random();
    }

    public string GenerateName()
    {
        if (Race == RaceType.Unknown) return "";

        RaceNames names = GeneratedName.GetAllNamesByRace(Race);

        string name = "";
        string surname = "";

        switch (Gender)
        {
            case NameGender.Male:
                if (names.MaleFirstNames.Count > 0)
                {
                    RandomIndex(ref firstIndex, names.MaleFirstNames.Count);
                    name = names.MaleFirstNames[firstIndex].Name;
                }

                if (names.MaleSecondNames.Count > 0)
                {
                    bool generateSurname = true;
                    // For half-elves and dark elves the surname is left to Game.Test(50). Other
                    // races always get one when the list is non-empty.
                    if (Race == RaceType.HalfElf || Race == RaceType.DarkElf)
                        generateSurname = Game.Test(50);

                    if (generateSurname)
                    {
                        RandomIndex(ref secondIndex, names.MaleSecondNames.Count);
                        // Orc surnames are attached with an apostrophe and other races' with a
                        // space. If no first name was found, the result starts with that
                        // separator.
                        surname = (Race == RaceType.Orc ? "'" : " ") + names.MaleSecondNames[secondIndex].Name;
                    }
                }

                break;

            case NameGender.Female:
                if (names.FemaleFirstNames.Count > 0)
                {
                    RandomIndex(ref firstIndex, names.FemaleFirstNames.Count);
                    name = names.FemaleFirstNames[firstIndex].Name;
                }

                if (names.FemaleSecondNames.Count > 0)
                {
                    bool generateSurname = true;
                    if (Race == RaceType.HalfElf || Race == RaceType.DarkElf)
                        generateSurname = Game.Test(50);

                    if (generateSurname)
                    {
                        RandomIndex(ref secondIndex, names.FemaleSecondNames.Count);
                        surname = (Race == RaceType.Orc ? "'" : " ") + names.FemaleSecondNames[secondIndex].Name;
                    }
                }

                break;

            // Any gender other than Male or Female, including the default Both, draws from the
            // male and female lists merged together, whatever the variable names say.
            default:
                List<GeneratedName> allMaleFirstNames = new List<GeneratedName>(names.MaleFirstNames);
                allMaleFirstNames.AddRange(names.FemaleFirstNames);

                List<GeneratedName> allMaleSecondNames = new List<GeneratedName>(names.MaleSecondNames);
                allMaleSecondNames.AddRange(names.FemaleSecondNames);

                if (allMaleFirstNames.Count > 0)
                {
                    RandomIndex(ref firstIndex, allMaleFirstNames.Count);
                    name = allMaleFirstNames[firstIndex].Name;
                }

                if (allMaleSecondNames.Count > 0)
                {
                    bool generateSurname = true;
                    if (Race == RaceType.HalfElf || Race == RaceType.DarkElf)
                        generateSurname = Game.Test(50);

                    if (generateSurname)
                    {
                        RandomIndex(ref secondIndex, allMaleSecondNames.Count);
                        surname = (Race == RaceType.Orc ? "'" : " ") + allMaleSecondNames[secondIndex].Name;
                    }
                }

                break;
        }

        return name + surname;
    }

    /// <summary>
    /// With no previous pick it chooses uniformly. Otherwise it adds a random 1 to listLength-1 and
    /// wraps, so the last index never repeats unless the list has one entry. Example: with 5 names
    /// and last index 3, an offset of 4 gives (3+4)%5 = 2. With one entry, Next(1,1) returns 1 and
    /// (0+1)%1 keeps 0.
    /// </summary>
    private void RandomIndex(ref int index, int listLength)
    {
        if (listLength == 0) return;

        if (index == -1)
        {
            index = random.Next(0, listLength);
            return;
        }

        index = (index + random.Next(1, listLength)) % listLength;
    }

    public void SetRace(RaceType race)
    {
        Race = race;
        firstIndex = -1;
        secondIndex = -1;
    }

    public void SetGender(NameGender gender)
    {
        Gender = gender;
        firstIndex = -1;
        secondIndex = -1;
    }
}
}
