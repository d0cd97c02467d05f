using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Builds a two-column perk table, professions on the left and attributes on the right, with one
/// tooltip link per cell.
/// </summary>
public class PerkSummaryHolderUI
{
	GameObject root;
	GameObject holder;
	string ui;
	Tooltip tooltip;
	Canvas canvas;

	TextMeshProUGUI leftContent;
	TextMeshProUGUI rightContent;

	public PerkSummaryHolderUI(string ui, GameObject root, GameObject holder, Tooltip tooltip)
	{
		this.root = root;
		this.holder = holder;
		this.tooltip = tooltip;
		canvas = root.GetComponent<Canvas>();
		this.ui = ui;

		// HEADER
		TextMeshProUGUI leftHeader = holder.transform.Find("Left/Header").GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI rightHeader = holder.transform.Find("Right/Header").GetComponent<TextMeshProUGUI>();
		leftHeader.text = FormatHeader("left");
		rightHeader.text = FormatHeader("right");

		// ROWS
		leftContent = holder.transform.Find("Left/Content").GetComponent<TextMeshProUGUI>();
		rightContent = holder.transform.Find("Right/Content").GetComponent<TextMeshProUGUI>();

		// Registering the texts lets the tooltip find the hovered link in each of them; Destroy
		// clears this list again.
		tooltip.AddSourceText(leftContent);
		tooltip.AddSourceText(rightContent);
		tooltip.AddSourceText(leftHeader);
		tooltip.AddSourceText(rightHeader);

		// The first pass only registers the link ids with empty text, so tooltip bodies stay empty
		// until a refresh runs with initialize false.
		Refresh(true);
	}

	//---------------------------------------------------------------------------
	// FORMAT TABLE
	//---------------------------------------------------------------------------

	private string FormatHeader(string side)
	{
		// The side prefix keeps the two headers' link ids apart, since both columns get the same
		// three icons.
		string id1 = side + "vagrusheader";
		string id2 = side + "comitatusheader";
		string id3 = side + "companionheader";

		string result = "" +
			"<link="+id1+"><sprite=\"icon_collector\" index=44></link>" +
			"    <link="+id2+"><sprite=\"icon_collector\" index=43></link>" +
			"    <link="+id3+"><sprite=\"icon_collector\" index=42></link>"
		;

		tooltip.AddLink(ui, id1, Tooltip.GetDescription("LeaderPerkSummaryVagrus"));
		tooltip.AddLink(ui, id2, Tooltip.GetDescription("LeaderPerkSummaryComitatus"));
		tooltip.AddLink(ui, id3, Tooltip.GetDescription("LeaderPerkSummaryCompanions"));

		return result;
	}

	/// <summary>
	/// The padding lines numbers up in a fixed column: 5 gives four spaces then "5", 12 gives two
	/// spaces then "12", -3 gives two spaces then "-3".
	/// </summary>
	private string FormatLevel(int level)
	{
		string s = "";

		// Padding only for positive numbers
		if (level >= 0) s = s + "  ";
		
		// Single digit padding
		if (level < 10) s = s + "  ";

		// Normal representation
		s = s + level.ToString();

		return s;
	}

	private string FormatSummary(bool initialize, PerkType perkType)
	{
		string s = "";
		Game game = Game.game;

		List<Perk> perks = Perk.ListByPerkType(perkType);
		// Sorting by name keeps the row order stable, which the index-based link ids rely on
		// between refreshes.
		perks.Sort((a,b) => a.GetName().CompareTo(b.GetName()));
		
		int ix = 0;
		foreach (Perk perk in perks)
		{
			int leaderLevel;
			int comitatusLevel;
			int companionLevel;
			int highestCompanion;
			int totalLevel;
			
			// Check level for companions and highest Companion
			highestCompanion = game.leader.GetPerkLevelCompanions(perk);
			Dictionary<Character,int> companions = game.leader.FindCharactersByGrantedPerks(perk, out companionLevel);

			// Gear has its own holder
			Dictionary<Equipment,int> comitatusEquipments = game.caravan.equipmentHolder.FindEquipmentsByGrantedPerk(perk, out comitatusLevel);
			// The out value of these three calls is thrown away, because comitatusLevel is
			// overwritten from the comitatus perks further down.
			Dictionary<Property,int> vagrusStatuses = game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget>{ PropertyTarget.Leader }, out comitatusLevel);
			Dictionary<Property,int> comitatusStatuses = game.caravan.FindStatusesByGrantedPerk(perk, new List<PropertyTarget>{ PropertyTarget.Crew, PropertyTarget.Comitatus }, out comitatusLevel);

			// Check if Leader has this perk, and its level
			leaderLevel = game.leader.perks.GetLevel(perk, false);
			// The status and equipment lookups are used only for the tooltip breakdown; the level
			// shown comes from here.
			comitatusLevel = game.comitatus.perks.GetLevel(perk, false);
			
			// COMPANION LEVEL TEST
			int testCompanionLevel = game.leader.GetPerkLevelCompanions(perk, false, false, false, false);
			// This check only logs a warning; the displayed companion level stays the one from
			// FindCharactersByGrantedPerk.
			if (testCompanionLevel != companionLevel)
				Debug.LogWarning(""+ perk.GetName() +" companionLevel mismatch " +companionLevel.ToString() + " != " + testCompanionLevel.ToString());

			// Total level is the sum of all sources, leftmost column
			totalLevel = leaderLevel + comitatusLevel + companionLevel;

			// We need an ID for each row

			string id0 = "P"+ix.ToString()+perkType.ToString();
			// Ids join the row index and the perk type, so the same index in the profession and
			// attribute columns gives different links.
			string id1 = "TOT"+ix.ToString()+perkType.ToString();
			string id2 = "VAGR"+ix.ToString()+perkType.ToString();
			string id3 = "COMI"+ix.ToString()+perkType.ToString();
			string id4 = "COMP"+ix.ToString()+perkType.ToString();

			// Column positions are percentages of the line width: 49.3 for the total, then 59.9,
			// 70.5 and 81.1 for leader, comitatus and companions.
			float xpos = 49.3f;

			s = s + "<color="+VisualTweak.VagrusGold+">";
			s = s + "<link="+id0+">"+ perk.GetName() +"</link>";
			s = s + "<indent="+ xpos.ToString(System.Globalization.CultureInfo.InvariantCulture) +"%>";
			s = s + "<link="+id1+">"+ FormatLevel(totalLevel) +"</link></indent>";
			s = s + "</color>";

			xpos = xpos + 10.6f;
			s = s + "<color="+VisualTweak.VagrusGray+">";
			
			s = s + "<indent="+ xpos.ToString(System.Globalization.CultureInfo.InvariantCulture) +"%>";
			s = s + "<link="+id2+">"+ FormatLevel(leaderLevel) +"</link></indent>";
			
			xpos = xpos + 10.6f;
			s = s + "<indent="+ xpos.ToString(System.Globalization.CultureInfo.InvariantCulture) +"%>";
			s = s + "<link="+id3+">"+ FormatLevel(comitatusLevel) +"</link></indent>";
			
			xpos = xpos + 10.6f;
			s = s + "<indent="+ xpos.ToString(System.Globalization.CultureInfo.InvariantCulture) +"%>";
			s = s + "<link="+id4+">"+ FormatLevel(companionLevel) +"</link></indent>";
			
			xpos = xpos + 10.6f;
			s = s + "</color>\n";

			// TOOLTIPS CREATION
			if (initialize)
			{
				// WIDE RECT TOOLTIP
				tooltip.AddLink(ui, id0, "", null, null, false);

				// THE TOTAL COLUM
				tooltip.AddLink(ui, id1, "", null, null, false);

				// VAGRUS ICON COLUMN
				tooltip.AddLink(ui, id2, "", null, null, false);

				// COMITATUS ICON COLUMN
				tooltip.AddLink(ui, id3, "", null, null, false);
				
				// COMPANIONS ICON COLUMN
				tooltip.AddLink(ui, id4, "", null, null, false);
			}
			// UPDATE THE CONTENT
			else
			{
				// UpdateLink only changes text for ids that were already added, so the rows must
				// keep the same index and perk type as at initialization.
				tooltip.UpdateLink(id0, perk.GetTooltip(totalLevel));
				tooltip.UpdateLink(id1, GetTotalTooltip(perk, totalLevel, highestCompanion));
				tooltip.UpdateLink(id2, GetVagrusTooltip(perk, leaderLevel, vagrusStatuses));
				tooltip.UpdateLink(id3, GetComitatusTooltip(perk, comitatusLevel, comitatusStatuses, comitatusEquipments));
				tooltip.UpdateLink(id4, GetCompanionTooltip(perk, companions, highestCompanion));
			}
			ix = ix + 1;
		}
		
		return s;
	}

	//---------------------------------------------------------------------------
	// TOOLTIPS
	//---------------------------------------------------------------------------

	private string GetPerkHeader(Perk perk)
	{
		string tooltip = "";

		tooltip = tooltip + "<size=130%>";
		tooltip = tooltip + perk.GetName();
		tooltip = tooltip + "</size>\n\n";

		return tooltip;
	}

	// Yellow summary tooltip
	private string GetTotalTooltip(Perk perk, int totalLevel, int highest)
	{
		string tooltip = "";
		tooltip = tooltip + GetPerkHeader(perk);
		
		// Final value now, also shown in left wide column
		tooltip = tooltip + "Total Level " + totalLevel + "\n";

		// Highest single companion
		if (highest > 0)
			tooltip = tooltip + "Highest single: " + highest + "\n";

		return tooltip;
	}

	/// <summary>
	/// Base is the leader level minus every status contribution, e.g. a total of 3 with one status
	/// of +1 shows +2 Base.
	/// </summary>
	private string GetVagrusTooltip(Perk perk, int vagrusLevel, Dictionary<Property,int> statuses)
	{
		string str = "";
		string line = "";
		// Base level is what remains after all contributions
		int baseLevel = vagrusLevel;
		
		str = str + GetPerkHeader(perk);

		// Final value shown, first line
		str = str + "Vagrus Total " + String.Sign(vagrusLevel, true) + "\n";

		// Go through all properties
		foreach (KeyValuePair<Property,int> pair in statuses)
		{
			// Get value from property
			baseLevel = baseLevel - pair.Value;
				
			// Contribution from this property
			line = line + "      " + String.Sign(pair.Value, true) + " " + pair.Key.GetName() + "\n";
		}

		// Base column - only draw if it has content
		if (vagrusLevel != 0 || statuses.Count != 0)
			str = str + "      " + String.Sign(baseLevel, true) + " Base\n";
		
		// Add all contributions last
		str = str + line;

		return str;
	}

	private string GetComitatusTooltip(Perk perk, int comitatusLevel, Dictionary<Property,int> statuses, Dictionary<Equipment,int> equipments)
	{
		string str = "";

		str = str + GetPerkHeader(perk);

		// Final Value
		str = str + "Comitatus Total " + String.Sign(comitatusLevel, true) + "\n";

		// Contributions from equipment
		foreach (KeyValuePair<Equipment,int> pair in equipments)
		{
			string key = pair.Key.GetName();
			int val = pair.Value;
			str = str + "      " + String.Sign(val, true) + " " + key + "\n";				
		}

		// Contributions from caravan statuses
		foreach (KeyValuePair<Property,int> pair in statuses)
		{
			string key = pair.Key.GetName();
			int val = pair.Value;
			str = str + "      " + String.Sign(val, true) + " " + key + "\n";
		}

		return str;
	}

	private string GetCompanionTooltip(Perk perk, Dictionary<Character,int> companions, int highest)
	{
		string str = "";
		str = str + GetPerkHeader(perk);

		// No companions found with this perk?
		if (companions.Count == 0)
		{
			// Final count
			str = str + "Companions Total 0\n";

			return str;
			
		}

		int companionLevel = 0;
		string line = "";
		foreach (KeyValuePair<Character,int> pair in companions)
		{
			Character character = pair.Key;
			// Entries without a game character are skipped and count toward neither the total nor
			// the listed lines.
			GameCharacter gc = character.GetGameCharacter();
			// Null means is a prefab
			if (gc == null) continue;	

			// Count total
			companionLevel = companionLevel + pair.Value;

			// Whatever the gear and statuses don't account for is shown as that companion's Base,
			// and it can come out negative.
			int baseLevel = pair.Value;
			string branch = "";

			// Total contribution from this companion
			line = line + character.GameName(false) + " " + String.Sign(pair.Value, true) + "\n";
			

			int level;
			
			// Equipment from the comitatus but owned by this character
			Dictionary<Gear, int> gearList = Game.game.caravan.gearHolder.FindGearsByGrantedPerk(perk, character, out level);
			
			// Status from this companion
			Dictionary<Property, int> statusList = gc.FindStatusesByGrantedPerk(perk, out level);
			
			// There can be many contributions but remainder will be in base level
			foreach (KeyValuePair<Gear,int> keyval in gearList)
			{
				// Get value from gear
				baseLevel = baseLevel - keyval.Value;
					
				// Contribution from this gear
				branch = branch + "      " + String.Sign(keyval.Value, true) + " " + keyval.Key.GetName() + "\n";
			}

			// Status from the companion itself
			foreach (KeyValuePair<Property, int> keyval in statusList)
			{
				// Get value from property
				baseLevel = baseLevel - keyval.Value;
					
				// Contribution from this property
				branch = branch + "      " + String.Sign(keyval.Value, true) + " " + keyval.Key.GetName() + "\n";
			}

			// Base column
			line = line + "      " + String.Sign(baseLevel, true) + " Base\n";
			
			// Append contributions from the character last
			line = line + branch;

			// A blank line separates a companion block only when it has a breakdown under its Base
			// line.
			if (gearList.Count > 0 || statusList.Count > 0)
				line = line + "\n";
		}

		// Companion counter
		str = str + "Companions Total " + String.Sign(companionLevel, true) + "\n\n";

		// Per companion contributions
		str = str + line;

		// Optional shown last and only if highest is above 0
		if (highest > 0)
			str = str + "\nHighest single: " + highest + "\n";

		return str;
	}

	//---------------------------------------------------------------------------
	// PAGINATION
	//---------------------------------------------------------------------------

    void Refresh(bool initialize = false)
    {
		leftContent.text = FormatSummary(initialize, PerkType.Profession);
		rightContent.text = FormatSummary(initialize, PerkType.Attribute);
    }

	/// <summary>
	/// Refreshes only when the caravan reports a change, so the table isn't rebuilt every frame.
	/// </summary>
	public void Update()
    {
        if (!Game.game.caravan.IsNeedRefresh())
            return;

		// We don't add new links, we just update text from here
        Refresh(false);
	}

	public void Destroy()
    {
		tooltip.ClearSourceTextList();
	}
}
