using System.Collections.Generic;

/// <summary>
/// The names the generator can pick for one race, by gender and by first name or surname.
/// </summary>
public class RaceNames
{
	public List<GeneratedName> MaleFirstNames = new List<GeneratedName>();
	public List<GeneratedName> MaleSecondNames = new List<GeneratedName>();
	public List<GeneratedName> FemaleFirstNames = new List<GeneratedName>();
	public List<GeneratedName> FemaleSecondNames = new List<GeneratedName>();
}
