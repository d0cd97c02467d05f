using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// Detail page for one faction: reputation, tier row and progress bar, locations, related factions
/// and a tasks button.
/// </summary>
public class FactionDetailsHolderUI
{
	string ui;
	GameObject instance;
	GameObject holder;
	Tooltip tooltip;
	Faction faction;
	TextMeshProUGUI locations;
	ButtonUI buttonTask;

	/// <summary>
	/// The sprite lists and layout positions are static so that they are shared by every page and
	/// captured only once.
	/// </summary>
	static List<Sprite> tierPlusIcons = new List<Sprite>();
	static List<Sprite> tierMinusIcons = new List<Sprite>();
	static List<Sprite> tierGrayIcons = new List<Sprite>();

	static bool initialPosition = false;
	static Vector3 barMinusInitialPos;
	static Vector3 barPlusInitialPos;
	static float barGap;
	static float lastGap = 54;
	static float levelInfoYPos = 0;

	Canvas canvas;
	Scroller scroller;
	List<GameObject> sectionInstances;

	// Callback to update itself
	Action<Faction> clickFactionMethod;

	public FactionDetailsHolderUI(string ui, Faction faction, GameObject instance, GameObject holder, Tooltip tooltip, Action onBackButton, Action<Faction> clickFactionMethod)
	{
		// Preload resources
		LoadResources();

		this.ui = ui;
		this.instance = instance;
		this.holder = holder;
		this.tooltip = tooltip;
		canvas = instance.GetComponent<Canvas>();
		this.faction = faction;
		this.clickFactionMethod = clickFactionMethod;

		// Update faction information
		int reputation = faction.GetReputation();
		
		// BACK Button
		Button btn2 = holder.transform.Find("ButtonClose").GetComponent<Button>();
		btn2.onClick.RemoveAllListeners();
        btn2.onClick.AddListener(() => onBackButton());

		// SCROLL MASK
		GameObject mask = holder.transform.Find("Mask").gameObject;
		GameObject content = holder.transform.Find("Mask/Content").gameObject;

		// SET ATTRIBUTE ON HOLDER
		content.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = faction.GetName(false);
		content.transform.Find("Reputation").GetComponent<TextMeshProUGUI>().text = reputation >= 0
			? "<color=" + VisualTweak.VagrusGold + ">" + String.Sign(reputation, true) + "</color>"
			: "<color=" + VisualTweak.VagrusGold + ">" + String.Sign(reputation, true)+ "</color>";
		content.transform.Find("Description").GetComponent<TextMeshProUGUI>().text = faction.GetDescription();

		// To adjust height of prefix by preferred height
		TextMeshProUGUI tierInfo = content.transform.Find("TierInfo").GetComponent<TextMeshProUGUI>();
		// The tier text is measured empty and filled, and everything below it is shifted down by
		// the difference in height.
		tierInfo.text = "";
		float preferredYp = tierInfo.preferredHeight;
		tierInfo.text = faction.GetTierDescription(faction.GetTier());
		float tierAddY = tierInfo.preferredHeight - preferredYp;

		// Add tooltip for Destinations
		
		locations = content.transform.Find("Locations").GetComponent<TextMeshProUGUI>();
		locations.text = FormatLocations();
		tooltip.AddSourceText(locations);

		// Update Tasks button
		buttonTask = content.transform.Find("ButtonTasks").GetComponent<ButtonUI>();
		buttonTask.SetClickMethod(ClickTasks);

		// Pick up sprites from derivatives
		Image imgFlag = content.transform.Find("Flag").GetComponent<Image>();
		Image imgTier = content.transform.Find("Tier").GetComponent<Image>();
		Game.UpdateSprite(imgFlag, faction.GetFlag());
		Game.UpdateSprite(imgTier, this.GetTierIcon(false));

		// Levels
		Transform transf = content.transform.Find("Levels");
		
		// Only readjust the first time
		if (Mathf.Approximately(levelInfoYPos, 0))
			levelInfoYPos = transf.localPosition.y;

		transf.localPosition = new Vector3(transf.localPosition.x, levelInfoYPos - tierAddY);

		content.transform.Find("Levels/LevelInfo").GetComponent<TextMeshProUGUI>().text = GetLevelInfo();

		// Adding UI for each level
		for (int i=-Faction.MaxTier; i<=Faction.MaxTier; i++)
		{
			string text = "Zero";
			if (i < 0) text = "Minus"+(-i).ToString();
			else if (i > 0) text = "Plus"+i.ToString();
			
			Image imgLevel = content.transform.Find("Levels/"+text).GetComponent<Image>();
			Game.UpdateSprite(imgLevel, GetReputationTierIcon(i));

			// Give the reached icon more size
			float sc = i == faction.GetTier() ? 1.0f : 0.65f;
			imgLevel.transform.localScale = new Vector3(sc,sc,sc);

			// Add tooltips for each level
			tooltip.AddLink(ui, "tier_"+text, GetTierTooltip(i), instance, imgLevel.gameObject);
		}

		// Adjust bar length using mask

		// Zero based bar, goes grey on improved next level
		GameObject maskMinus = content.transform.Find("Levels/MaskMinus").gameObject;
		GameObject maskPlus = content.transform.Find("Levels/MaskPlus").gameObject;

		// The yello Bar
		GameObject barMinus = content.transform.Find("Levels/MaskMinus/BarMinus").gameObject;
		GameObject barPlus = content.transform.Find("Levels/MaskPlus/BarPlus").gameObject;

		// Remember the this initial position, for later reuse
		if (!initialPosition)
		{
			initialPosition = true;
			barMinusInitialPos = barMinus.transform.localPosition;
			barPlusInitialPos = barPlus.transform.localPosition;

			// Remember the gap between the Zero and Plus1 position == one level
			barGap = content.transform.Find("Levels/Plus1").localPosition.x - content.transform.Find("Levels/Zero").localPosition.x;

		}

		// Lenth of the yello progress bar
		float barOffset = GetBarOffset(barGap, lastGap);

		// This was a litle tricky as moving the yellow bar means it dissapear behind mask
		if (reputation >= 0)
		{
			maskMinus.SetActive(false);
			// Tiny reputations hide the bar, because below the minimum the shift would leave it
			// almost hidden behind its mask.
			maskPlus.SetActive(reputation > VisualTweak.ShowReputatonBarMinimum);
			barPlus.transform.localPosition = new Vector3(barPlusInitialPos.x + barOffset, barPlusInitialPos.y, 0);
		}
		else
		{
			maskPlus.SetActive(false);
			maskMinus.SetActive(reputation < -VisualTweak.ShowReputatonBarMinimum);
			barMinus.transform.localPosition = new Vector3(barMinusInitialPos.x - barOffset, barMinusInitialPos.y, 0);
		}
		
		// Check each adjacent faction, but only add a section if it has content
		GameObject block = content.transform.Find("FactionBlock").gameObject;
		// Sections start below the tier text shift, and each one present adds 400 to the scroll
		// height.
		float yOffset = tierAddY;
		sectionInstances = new List<GameObject>();
		ShowFactionSection(block, ref yOffset, faction.GetAllies(), "Allies");
		ShowFactionSection(block, ref yOffset, faction.GetAssociates(), "Associates");
		ShowFactionSection(block, ref yOffset, faction.GetOpponents(), "Opponents");
		ShowFactionSection(block, ref yOffset, faction.GetAdversaries(), "Adversaries");

		// Setup the scroll behaviour
		scroller = new Scroller(canvas, mask, -1, 150f);
		scroller.Initialize();

		// Fixed size of desciption plus list of items
		float scrollHeigth = 1250 + yOffset;

		scroller.UpdateHeight(scrollHeigth);

		// Make sure content is at top from beginning
		scroller.ScrollToTop(true);
	}

	void ShowFactionSection(GameObject parent, ref float voffset, List<Faction> sourceFactions, string title)
	{
		if (sourceFactions.Count == 0)
			return;

		GameObject prefab = Resources.Load("Leader/Prefab/FactionSection") as GameObject;
		GameObject instance = UnityEngine.Object.Instantiate(prefab as UnityEngine.Object) as GameObject;
		
		instance.transform.SetParent(parent.transform);
		instance.transform.localPosition = new Vector3(0, -voffset);
		instance.transform.localScale = Vector3.one;
		sectionInstances.Add(instance);

		// Keep track of height
		voffset = voffset + 400f;

		// The movable holder within the section itself
		GameObject holder = instance.transform.Find("Holder").gameObject;

		// Add title
		holder.transform.Find("Title").GetComponent<TextMeshProUGUI>().text = title;
		
		// Order
		List<Faction> factions = new List<Faction>();
		foreach (Faction f in sourceFactions)
			factions.Add(f);
		factions.Sort((a,b) => a.GetName(false).CompareTo(b.GetName(false)));

		// Loops over the prefab's Faction<n> slots until none is found, hiding slots left over
		// once the factions run out.
		for (int i=0; ; i++)
		{
			if (!holder.transform.Find("Faction" + i.ToString()))
				break;

			Faction faction = i < factions.Count ? factions[i] : null;

			// If no faction, hide to empty slot
			GameObject factionHolder = holder.transform.Find("Faction" + i.ToString()).gameObject;
			factionHolder.SetActive(faction != null);

			// If there is a faction, populate its thumb section
			if (faction)
				new FactionThumbUI(ui, faction, factionHolder, tooltip, ClickFaction);
		}
	}

	void ClickFaction(Faction faction)
	{
		// Pass to FactionSectionUI
		if (clickFactionMethod != null)
			clickFactionMethod(faction);
	}

	/// <summary>
	/// Offset equals levelgap times (completed tiers plus progress), e.g. tier 2 and one third
	/// through it with gap 100 gives about 233; the last tier's segment is scaled by lastgap over
	/// levelgap.
	/// </summary>
	float GetBarOffset(float levelgap, float lastgap)
	{
		// Gap from Zero to current level bounds
		int minRep, maxRep;
		int tier = faction.GetTier(out minRep, out maxRep);
		int levelIndex = Mathf.Abs(tier);

		int reputation = faction.GetReputation();
		
		// Percent progress through current tier
		float percentRep = maxRep != minRep
			? (float)(maxRep - reputation) / (maxRep - minRep)
			: 0;

		// Base level of the bar, the last gap is smaller than others
		float barBaseLevel = levelIndex == Faction.MaxTier ? lastgap/levelgap : 1;

		// Progress in current tier
		float barIncompleteLevel = (1 - percentRep) * barBaseLevel;

		// Completed levels
		float addLevel = Mathf.Abs(tier);

		// So we scale the final level, by the level below
		return levelgap * (addLevel + barIncompleteLevel);
	}

	// This only needs to happen once because of static variable
	void LoadResources()
	{
		// Each list holds index 0 to MaxTier, matching Mathf.Abs of a tier.
		if (tierPlusIcons.Count == 0)
		{
			for (int i=0; i <= Faction.MaxTier; i++)
				tierPlusIcons.Add(Game.LoadSprite("Leader/Faction/plus/", "plus-"+i.ToString(), true));
		}

		if (tierMinusIcons.Count == 0)
		{
			for (int i=0; i <= Faction.MaxTier; i++)
				tierMinusIcons.Add(Game.LoadSprite("Leader/Faction/minus/", "minus-"+i.ToString(), true));
		}

		if (tierGrayIcons.Count == 0)
		{
			for (int i=0; i <= Faction.MaxTier; i++)
				tierGrayIcons.Add(Game.LoadSprite("Leader/Faction/inactive/", "inactive-"+i.ToString(), true));
		}
	}

	string GetLevelInfo()
	{
		// Apply positions of next and previous level
		int minDelta, maxDelta;
		int tier = faction.GetTier(out minDelta, out maxDelta, true);
		bool maxTier = tier == Faction.MaxTier;
		bool minTier = tier == -Faction.MaxTier;
		
		// Adjust for current
		int reputation = faction.GetReputation();
		// deltaMin is how many points must be lost to drop below the current tier's lower bound.
		int deltaMin = minDelta - 1 - reputation;
		int deltaMax = maxDelta - reputation;

		string color = reputation >= 0 ? VisualTweak.VagrusGold : VisualTweak.VagrusRed;

		// At the lowest or highest tier a dash replaces the distance.
		return "To the previous level: <b>" + (minTier ? "-" : deltaMin.ToString()) + "</b>         |         "+
			"<b>Reputation points: <color="+color+">" + reputation.ToString() + "</color></b>         |         "+
			"To the next level: <b>" + (maxTier ? "-" : deltaMax.ToString()) + "</b>";
	}

	string GetTierTooltip(int tier)
	{
		// Heading for level
		if (tier < 0) return "<size="+VisualTweak.TooltipHeaderSize+"%><color="+VisualTweak.VagrusGold+"><b>Reputation Tier "+ tier.ToString() +" Penalties</color></b></size>\n" + faction.GetTierDescription(tier);
		return "<size="+VisualTweak.TooltipHeaderSize+"%><color="+VisualTweak.VagrusGold+"><b>Reputation Tier "+ tier.ToString() +" Perks</color></b></size>\n" + faction.GetTierDescription(tier);
	}

	string FormatLocations()
	{
		string result = "";

		// Sort by name
		List<Node> nodes = faction.GetNodes(false);
		nodes.Sort((a,b) => a.GetName().CompareTo(b.GetName()));

		// Sprite icons for hidden and visible locations
		string chHide = "<sprite=\"icon_collector\" index=32>";
		string chShow = "<sprite=\"icon_collector\" index=33>";

		// Strategic locations only, look at the level for this faction
		int lineBreak = 0;
		foreach (Node node in nodes)
		{
			int level = node.GetFactionLevel(faction);

			// We must be a local indigenous to show here
			if (level < 1)
				continue;

			// Split in two per line
			bool isSecondLine = (lineBreak & 1) == 1;

			// Some extra spacing for right side
			int xpos = isSecondLine ? 50 : 0;

			// Visible on Chart
			bool visibleOnChart = node.IsVisibleOnChart();

			// 32 hidden square, 33 visible star
			string id = (visibleOnChart ? "_show" : "_hide") + node.GetUID();
			string color = visibleOnChart ? VisualTweak.VagrusGold : VisualTweak.VagrusWhite;
			string levelStr = "- " + String.ToRoman(level);

			result = result + "<indent="+xpos+"%><link="+id+"><color="+color+">" + (visibleOnChart ? chShow : chHide) + " " + node.GetName() + " " + (visibleOnChart ? levelStr : "") + "</color></link>";
			
			string tip = Tooltip.GetDescription(visibleOnChart ? "FactionVisibleLocation" : "FactionHiddenLocation");
			tooltip.AddLink(ui, id, tip);

			if (isSecondLine)
				result = result + "\n";

			lineBreak = lineBreak + 1;
		}

		return result;
	}

	Sprite GetReputationTierIcon(int level)
	{
		int reputation = faction.GetReputation();
		int tier = faction.GetTier();

		int index = Mathf.Abs(level);
		
		// For negative indexes
		if (level < 0)
		{
			// Bullet icon where we have not reached
			if (level >= tier || index == 0) return tierMinusIcons[index];
			return tierGrayIcons[index];
		}

		// For positive indexes
		if (level > 0)
		{
			// Bullet icon where we have not reached
			if (level <= tier || index == 0) return tierPlusIcons[index];
			return tierGrayIcons[index];
		}

		// No failed or completed at this level, a good or bad sign?
		if (reputation < 0) return tierMinusIcons[0];
		return tierPlusIcons[0];
	}

	Sprite GetTierIcon(bool gray = false)
	{
		// Left side progress icon
		int level = faction.GetReputation();
		int tierUnsigned = Mathf.Abs(faction.GetTier());
		int index = level >= 0 ? 1 : -1;

		// Grey icon
		if (gray)
		{
			// Index is clamped to the last loaded icon in case the tier exceeds MaxTier.
			if (tierUnsigned >= tierGrayIcons.Count) tierUnsigned = tierGrayIcons.Count-1;
			return tierGrayIcons[tierUnsigned];
		}
		
		// Good Tier
		if (index == 1)
		{
			if (tierUnsigned >= tierPlusIcons.Count) tierUnsigned = tierPlusIcons.Count-1;
			return tierPlusIcons[tierUnsigned];
		}

		// Bad Tier
		if (tierUnsigned >= tierMinusIcons.Count) tierUnsigned = tierMinusIcons.Count-1;
		return tierMinusIcons[tierUnsigned];
	}

	void ClickTasks()
    {
		Console.ClickLog("leader.ClickTasks for " + faction.GetName(false));

		// Open book then search for faction
		Game.game.caravan.OpenBookUI(BookType.Task);
		// The book may not open; only then is the search by faction name run.
		if (Game.game.caravan.bookUI)
			Game.game.caravan.bookUI.ExtSearch(faction.GetName(false));
    }

	void CheckDestinationClick()
	{
		// Faction has multiple destinations
		string link = RichText.GetHoverLink(this.locations);
		if (link.Length == 0) return;

		// Only visible destinations can be opened
		if (String.Sub(link,0,5) == "_show")
		{
			// Destination by UID
			string text = String.Sub(link, 5, 0);

			// The wanted identity
			Console.ClickLog("leader.OpenChart " + text);
			Game.game.sound.ClickSfx();
			Game.game.caravan.OpenChartNode(text);
		}
	}

	public void Update()
    {
		// Adapt to resizing
		scroller.Update();
		
		// Main click
		if (Input.GetMouseButtonDown(0) && Game.game.IsMouseOverUI(instance))
		{
			// Ignore when holding page down
			if (!(Game.IsAnyTutorial() && Tutorial.IsWaitForHoldAnyKey()))
			{
				// Locations, (Hidden is only visible)
				CheckDestinationClick();
			}
		}
		// The return value is thrown away; only whatever the call itself does matters here.
		Game.game.caravan.IsNeedRefresh();
	}

	public void Destroy()
    {
		// Remove the internal instances
		foreach (GameObject instance in sectionInstances)
			UnityEngine.Object.Destroy(instance);

		scroller.Destroy();
		tooltip.ClearSourceTextList();
	}
}
