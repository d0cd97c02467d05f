/*
 * Plain serializable records describing game actions on passengers, achievements, nodes, regions,
 * text lines, factions, rumors and properties, most with a delay in days and remove, hide and
 * random flags. Most kinds have two constructors: one rebuilds the action from its matching save
 * record, turning stored UIDs back into objects through each type's FindByUID, and the other takes
 * the values directly. Format builds a short one-line text of the action's main references, with a
 * placeholder when a reference is missing.
 */
using UnityEngine;
using System; using System.Collections.Generic;

[System.Serializable]
public class PassengerAction
{
	public Passenger passenger;
	public int afterdays;
	public bool remove, hide, random;

	/// <summary>
	/// Rebuilds from a save record; passenger becomes whatever Passenger.FindByUID returns for the
	/// stored id.
	/// </summary>
	public PassengerAction(PassengerActionSave save)
	{
		passenger = Passenger.FindByUID(save.passenger);
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
	}
	public PassengerAction(Passenger passenger, int afterdays, bool remove, bool hide, bool random)
	{
		this.passenger = passenger; this.afterdays = afterdays; this.remove = remove; this.hide = hide; this.random = random;
	}
	public string Format()
	{
		// Relies on the type's implicit bool conversion, so a missing reference yields "null
		// passenger" instead of an exception from GetName.
		if(!passenger) return "null passenger";
		return "passenger="+passenger.GetName();
	}
}
[System.Serializable]
public class AchievementAction
{
	public Achievement achievement;

	public AchievementAction(Achievement achievement) { this.achievement = achievement; }
}
[System.Serializable]
public class NodeAction
{
	public string node;
	public int afterdays;
	public bool remove, hide, random;
	public int freshvalue;
	public int freshvalue2;
	/// <summary>
	/// Neither constructor sets rfreshvalue or rnode, so they keep their defaults of 0 and null.
	/// </summary>
	public int rfreshvalue;
	public Node rnode;
	public bool randomnews;
	public bool jumpto;
	public SettlementType settlementType;
	public POIType poiType;
	public NodeCondition condition;
	public BeastType beastType;
	public int conditionCmd;
	public int conditionExpire;
	public int conditionProtect;
	public int contraband;
	public int slavery;
	public int mansiolevel;
	public int unrest;

	/// <summary>
	/// Copies every save field one by one. A field added to NodeAction must also be copied here, or
	/// it will not come back through this constructor.
	/// </summary>
	public NodeAction(NodeActionSave save)
	{
		node = save.node;
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
		freshvalue = save.freshvalue;
		freshvalue2 = save.freshvalue2;
		randomnews = save.randomnews;
		jumpto = save.jumpto;
		settlementType = save.settlementType;
		poiType = save.poiType;
		condition = save.condition;
		conditionCmd = save.conditionCmd;
		conditionExpire = save.conditionExpire;
		conditionProtect = save.conditionProtect;
		contraband = save.contraband;
		slavery = save.slavery;
		mansiolevel = save.mansiolevel;
		unrest = save.unrest;
		beastType = save.beastType;
	}
	/// <summary>
	/// The parameter order differs from the field order, so positional callers must follow this
	/// list, for example jumpto before randomnews, then remove, hide and random.
	/// </summary>
	public NodeAction(string node, int afterdays, int freshvalue, int freshvalue2, SettlementType settlementType, POIType poiType, NodeCondition condition, BeastType beastType, int conditionCmd, int conditionExpire, int conditionProtect, int contraband, int slavery, int mansiolevel, int unrest, bool jumpto, bool randomnews, bool remove, bool hide, bool random)
	{
		this.node = node; this.afterdays = afterdays; this.remove = remove; this.hide = hide; this.random = random; this.freshvalue = freshvalue; this.freshvalue2 = freshvalue2;
		this.randomnews = randomnews; this.jumpto = jumpto; this.settlementType = settlementType; this.poiType = poiType; this.condition = condition; this.conditionCmd = conditionCmd; this.conditionExpire = conditionExpire; this.conditionProtect = conditionProtect;
		this.contraband = contraband; this.slavery = slavery; this.mansiolevel = mansiolevel; this.unrest = unrest; this.beastType = beastType;
	}
	public string Format()
	{
		// rnode is tested with its implicit bool, so an unset rnode prints "rnode=null".
		return "node="+node+" rnode="+(rnode?rnode.GetName():"null");
	}
}
[System.Serializable]
public class ConditionEntry
{
	public int startDaystamp, expireDaystamp, protectDaystamp;
	public NodeCondition condition;

	/// <summary>
	/// The three day stamps are stored as given, with no check that start comes before expire.
	/// </summary>
	public ConditionEntry(NodeCondition condition, int startDaystamp, int expireDaystamp, int protectDaystamp)
	{
		this.condition = condition; this.startDaystamp = startDaystamp; this.expireDaystamp = expireDaystamp; this.protectDaystamp = protectDaystamp;
	}
}
[System.Serializable]
public class RegionAction
{
	public string region;
	public int afterdays;
	public int unrest;
	public bool hide;

	public RegionAction(RegionActionSave save)
	{
		region = save.region;
		afterdays = save.afterdays;
		unrest = save.unrest;
		hide = save.hide;
	}
	public RegionAction(string region, int afterdays, int unrest, bool hide)
	{
		this.region = region; this.afterdays = afterdays; this.unrest = unrest; this.hide = hide;
	}
	public string Format()
	{
		return "region="+region;
	}
}
[System.Serializable]
public class LineAction
{
	public List<string> lines;
	public bool show;

	public LineAction(LineActionSave save)
	{
		// Assigns the save's list reference rather than copying it, so the action and the save
		// record share one list and a change to one shows in the other.
		lines = save.lines;
		show = save.show;
	}
	public LineAction(List<string> lines, bool show)
	{
		this.lines = lines; this.show = show;
	}
	public string Format()
	{
		// A null list reports 0 lines, the same as an empty one.
		return "lines="+(lines != null ? lines.Count : 0);
	}
}
[System.Serializable]
public class FactionAction
{
	public Faction faction;
	public int value;
	public int value2;
	public int rvalue;
	public int afterdays;
	public bool remove, hide, random;

	public FactionAction(FactionActionSave save)
	{
		faction = Faction.FindByUID(save.faction);
		value = save.value;
		value2 = save.value2;
		rvalue = save.rvalue;
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
	}
	/// <summary>
	/// rvalue is not set here and stays 0, so Format on a directly built action prints "value=0".
	/// </summary>
	public FactionAction(Faction faction, int value, int value2, int afterdays, bool remove, bool hide, bool random)
	{
		this.faction = faction;
		this.value = value;
		this.value2 = value2;
		this.afterdays = afterdays;
		this.remove = remove; this.hide = hide; this.random = random;
	}
	public string Format()
	{
		if(!faction) return "null faction";
		return "faction="+faction.GetName(false)+" value="+rvalue;
	}
}
[System.Serializable]
public class RumorAction
{
	public Rumor rumor;
	public int afterdays;
	public bool remove, hide, random;

	public RumorAction(RumorActionSave save)
	{
		rumor = Rumor.FindByUID(save.rumor);
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
	}
	public RumorAction(Rumor rumor, int afterdays, bool remove, bool hide, bool random)
	{
		this.rumor = rumor; this.afterdays = afterdays; this.remove = remove; this.hide = hide; this.random = random;
	}
	public string Format()
	{
		if(!rumor) return "null rumor";
		return "rumor="+rumor.GetName();
	}
}
[System.Serializable]
public class PropertyAction
{
	public Property property;
	public List<PropQty> rprop;
	public Character rcharacter;
	public Character character;
	public int value;
	public int value2;
	public int rvalue;
	public ValueType type;
	public int minchange, maxchange;
	public int afterdays;
	public bool remove, hide, random;
	public MarketBlock marketBlock;

	public PropertyAction(PropertyActionSave save)
	{
		property = Property.FindByUID(save.property);
		// Builds a new list with a new PropQty for each saved entry. A null saved list stays null
		// rather than becoming empty, and Format then adds no prop lines.
		if(save.rprop != null) { rprop = new List<PropQty>(); foreach(PropQtySave propqty in save.rprop) rprop.Add(new PropQty(propqty)); } else rprop = null;
		character = Character.FindByUID(save.character);
		rcharacter = Character.FindByUID(save.rcharacter);
		value = save.value;
		value2 = save.value2;
		rvalue = save.rvalue;
		type = save.type;
		minchange = save.minchange;
		maxchange = save.maxchange;
		afterdays = save.afterdays;
		remove = save.remove;
		hide = save.hide;
		random = save.random;
		marketBlock = save.marketBlock;
	}
	public PropertyAction(Property property, Character character, int value, int value2, ValueType type, int minchange, int maxchange, int afterdays, bool remove, bool hide, bool random, MarketBlock marketBlock)
	{
		this.property = property;
		// The direct constructor never carries source-quantity entries, and rcharacter and rvalue
		// stay at their defaults.
		rprop = null;
		this.character = character;
		this.value = value;
		this.value2 = value2;
		this.type = type;
		this.minchange = minchange;
		this.maxchange = maxchange;
		this.afterdays = afterdays;
		this.remove = remove; this.hide = hide; this.random = random;
		this.marketBlock = marketBlock;
	}
	public string Format()
	{
		if(!property) return "null property";
		string prefix = "";
		// The character note appears only for Companion-target properties. A directly built action
		// has no rcharacter, so it reads "on null".
		string below = (property.target == PropertyTarget.Companion) ? "on "+(rcharacter?rcharacter.GetName():"null") : "";
		// The market text is added only when a block exists and its mode is not None. For example,
		// a quantity of 5 at priceRate 80 gives "market=<mode> 5 for 80%".
		string market = (marketBlock != null && marketBlock.mode != PriceMode.None) ? "market="+marketBlock.mode+" "+marketBlock.qty+" for "+marketBlock.priceRate+"%" : "";
		// Each PropQty adds its own line. For example, two entries produce two "prop=...
		// value=..." lines before the property line.
		if(rprop != null) foreach(PropQty pq in rprop) prefix = prefix+"prop="+pq.prop+" value="+pq.qty+"\n";
		// Empty below or market parts still leave their separating spaces in the result.
		return prefix+"property="+property.GetName()+" "+below+" "+type+"("+rvalue+") "+market;
	}
}
