/*
 * Implements the developer console's behaviour: completing command words and their arguments, the
 * hotkeys that open the panel and switch between the console and debug views, the row buffers, and
 * the path that turns marked debug rows into crash or warning reports. Rows enter through the
 * static log helpers and reach AddDebugRow. AddDebugRow sorts them by a leading "!" marker, may
 * raise the debug view through ErrorPopup, and writes them to the log file. For errors and
 * warnings it builds a report from GetCrashLog and GetAdditionalInfo and passes it to
 * PostDataToServer. Update, ErrorPopup and OpenDebug all share the open, debug and justOpen flags,
 * which decide whether the panel shows and which view it shows.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.IO;

public partial class Console : MonoBehaviour
{
	/// <summary>
	/// Returns a completed version of the input row, or the row unchanged when nothing matches. A
	/// lone first word is completed against cmdlist; once an argument of three or more characters
	/// follows, the argument is completed against the pool or enum tied to that command word. Each
	/// lookup makes two passes over the candidates in order, a prefix match first and then a match
	/// anywhere in the name, and the first hit wins. For example, argument "sil" against "Amber
	/// Silk" and "Silver" returns "Silver", because the prefix pass runs before the substring pass.
	/// </summary>
	string AutoComplete(string row)
	{
		// command
		string param1;
		string param2;
		// param1 is used as the command word and param2 as its argument; every completed argument
		// result is rebuilt as param1, one space, then the matched name.
		GetCmdParam(row, out param1, out param2);
		// Command-word completion runs only while there is no argument yet. The input is
		// lowercased but cmdlist entries are compared as stored. The returned command carries a
		// trailing space so the argument can be typed straight after it.
		if (param2.Length == 0 && param1.Length > 0) {
			param1 = param1.ToLower();
			// cmdlist is copied before sorting, so its own order is left untouched.
			List<string> cmds = new List<string>();
			foreach (string rr in cmdlist)
				cmds.Add(rr);
			// string.CompareTo is culture-sensitive, so this sorted order can differ from a plain
			// ordinal ordering; the same comparison sorts every pool below.
			cmds.Sort(delegate(string p1, string p2) {return p1.CompareTo(p2);});
			foreach (string rr in cmds)
				if (rr.IndexOf(param1) == 0)
					return rr+" ";
			foreach (string rr in cmds)
				if (rr.IndexOf(param1) != -1)
					return rr+" ";
		} else if (param2.Length >= 3) {
			// Arguments shorter than three characters fall through to the final return and are
			// never completed. Candidate names are lowercased at each comparison, so matching
			// ignores case, while the returned text keeps the name's own casing.
			param2 = param2.ToLower();
			// Command words are compared against lowercase literals as given, and several commands
			// share one candidate source; for instance event, testevent and sendscout all complete
			// from GameEvent.GetAll().
			if (param1 == "event" || param1 == "eventfilter" || param1 == "testevent" || param1 == "testccevent" || param1 == "testtaskevent" || param1 == "geteventcount" || param1 == "sendscout") {
				List<GameEvent> events = new List<GameEvent>();
				foreach (GameEvent rr in GameEvent.GetAll())
					events.Add(rr);
				events.Sort(delegate(GameEvent p1, GameEvent p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (GameEvent rr in events)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (GameEvent rr in events)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "node" || param1 == "listevent" || param1 == "pathfinding" || param1 == "news" || param1 == "getnodecondition" || param1 == "setnodecondition" || param1 == "addnodecondition" || param1 == "removenodecondition" || param1 == "setnodemansiolevel" || param1 == "setnodecontraband" || param1 == "setnodeslavery" || param1 == "setnodeunrest" || param1 == "getnode" || param1 == "setsettlement") {
				List<Node> nodes = new List<Node>();
				foreach (Node rr in Node.GetPool())
					nodes.Add(rr);
				nodes.Sort(delegate(Node p1, Node p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Node rr in nodes)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Node rr in nodes)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "settlement") {
				List<Node> nodes = new List<Node>();
				foreach (Node rr in Node.GetPool())
					nodes.Add(rr);
				nodes.Sort(delegate(Node p1, Node p2) {return p1.GetName().CompareTo(p2.GetName());});
				// For settlement only nodes whose IsPOI() is true can be returned, while the node
				// branch above offers every node in the pool.
				foreach (Node rr in nodes)
					if (rr.IsPOI() && rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Node rr in nodes)
					if (rr.IsPOI() && rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "applyimpact") {
				List<Impact> impacts = new List<Impact>();
				foreach (Impact rr in Impact.GetPool())
					impacts.Add(rr);
				impacts.Sort(delegate(Impact p1, Impact p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Impact rr in impacts)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Impact rr in impacts)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "region" || param1 == "setregionunrest") {
				List<Region> regions = new List<Region>();
				foreach (Region rr in Region.GetPool())
					regions.Add(rr);
				regions.Sort(delegate(Region p1, Region p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Region rr in regions)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Region rr in regions)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "codex" || param1 == "readcodex" || param1 == "removecodex") {
				List<CodexEntry> entries = new List<CodexEntry>();
				foreach (CodexEntry rr in CodexEntry.GetAll())
					entries.Add(rr);
				entries.Sort(delegate(CodexEntry p1, CodexEntry p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (CodexEntry rr in entries)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (CodexEntry rr in entries)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "journal" || param1 == "removejournal") {
				List<Journal> jorns = new List<Journal>();
				foreach (Journal rr in Journal.GetAll())
					jorns.Add(rr);
				jorns.Sort(delegate(Journal p1, Journal p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Journal rr in jorns)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Journal rr in jorns)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "addaction" || param1 == "removeaction" || param1 == "testaction") {
				List<CrewCombatAction> actions = new List<CrewCombatAction>();
				foreach (CrewCombatAction act in CrewCombatAction.GetPool())
					actions.Add(act);
				actions.Sort(delegate(CrewCombatAction p1, CrewCombatAction p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (CrewCombatAction act in actions)
					if (act.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+act.GetName();
				foreach (CrewCombatAction act in actions)
					if (act.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+act.GetName();
			} else if (param1 == "get" || param1 == "set" || param1 == "add") {
				List<Property> properties = new List<Property>();
				foreach (Property prop in Property.GetAvailablePool())
					properties.Add(prop);
				properties.Sort(delegate(Property p1, Property p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Property prop in properties)
					if (prop.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+prop.GetName();
				foreach (Property prop in properties)
					if (prop.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+prop.GetName();
			} else if (param1 == "morality") {
				// Enum candidates come straight from Enum.GetNames and are not sorted here, so
				// when several names match, the first in that array is returned.
				string[] enums = Enum.GetNames(typeof(ChoiceAttribute));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "addstatus" || param1 == "removestatus") {
				List<Property> properties = new List<Property>();
				foreach (Property prop in Property.GetAvailablePool())
					properties.Add(prop);
				properties.Sort(delegate(Property p1, Property p2) {return p1.GetName().CompareTo(p2.GetName());});
				// The Status type check sits inside each pass rather than before the sort, so
				// non-status properties are sorted too but can never be returned.
				foreach (Property prop in properties)
					if (prop.GetName().ToLower().IndexOf(param2) == 0 && prop.type == PropertyType.Status)
						return param1+" "+prop.GetName();
				foreach (Property prop in properties)
					if (prop.GetName().ToLower().IndexOf(param2) != -1 && prop.type == PropertyType.Status)
						return param1+" "+prop.GetName();
			} else if (param1 == "initial") {
				List<Initial> intls = new List<Initial>();
				foreach (Initial rr in Initial.GetPool())
					intls.Add(rr);
				intls.Sort(delegate(Initial p1, Initial p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Initial rr in intls)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Initial rr in intls)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "perk" || param1 == "removeperk" || param1 == "getperk") {
				List<Perk> perks = new List<Perk>();
				foreach (Perk rr in Perk.GetPool())
					perks.Add(rr);
				perks.Sort(delegate(Perk p1, Perk p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Perk rr in perks)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Perk rr in perks)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "goods" || param1 == "removegoods") {
				List<Goods> goods = new List<Goods>();
				foreach (Goods rr in Goods.GetPool())
					goods.Add(rr);
				goods.Sort(delegate(Goods p1, Goods p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Goods rr in goods)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Goods rr in goods)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "achievement" || param1 == "clearachievement") {
				List<Achievement> achievements = new List<Achievement>();
				foreach (Achievement rr in Achievement.GetPool())
					achievements.Add(rr);
				achievements.Sort(delegate(Achievement p1, Achievement p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Achievement rr in achievements)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Achievement rr in achievements)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "getware") {
				// getware searches four pools in turn: goods, equipment, items, then gear, each
				// with both passes. A substring match in an earlier pool therefore beats a prefix
				// match in a later one. For example, "axe" returns any goods name containing "axe"
				// before an equipment name starting with "Axe" is considered.
				List<Goods> goods = new List<Goods>();
				foreach (Goods rr in Goods.GetPool())
					goods.Add(rr);
				goods.Sort(delegate(Goods p1, Goods p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Goods rr in goods)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Goods rr in goods)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
				List<Equipment> equips = new List<Equipment>();
				foreach (Equipment rr in Equipment.GetPool())
					equips.Add(rr);
				equips.Sort(delegate(Equipment p1, Equipment p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Equipment rr in equips)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Equipment rr in equips)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
				List<Item> items = new List<Item>();
				foreach (Item rr in Item.GetPool())
					items.Add(rr);
				items.Sort(delegate(Item p1, Item p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Item rr in items)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Item rr in items)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
				List<Gear> gears = new List<Gear>();
				foreach (Gear rr in Gear.GetPool())
					gears.Add(rr);
				gears.Sort(delegate(Gear p1, Gear p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Gear rr in gears)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Gear rr in gears)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "gear" || param1 == "removegear") {
				List<Gear> gears = new List<Gear>();
				foreach (Gear rr in Gear.GetPool())
					gears.Add(rr);
				gears.Sort(delegate(Gear p1, Gear p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Gear rr in gears)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Gear rr in gears)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "passenger" || param1 == "removepassenger" || param1 == "getpassenger") {
				List<Passenger> passengers = new List<Passenger>();
				foreach (Passenger rr in Passenger.GetPool())
					passengers.Add(rr);
				passengers.Sort(delegate(Passenger p1, Passenger p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Passenger rr in passengers)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Passenger rr in passengers)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "task" || param1 == "removetask") {
				// Each task pool is sorted on its own and then searched in the order trade,
				// mercenary, exploration, so results are not merged alphabetically across the
				// three pools.
				List<TradeTask> tradetasks = new List<TradeTask>();
				foreach (TradeTask rr in TradeTask.GetPool())
					tradetasks.Add(rr);
				tradetasks.Sort(delegate(TradeTask p1, TradeTask p2) {return p1.GetName().CompareTo(p2.GetName());});
				List<MercenaryTask> merctasks = new List<MercenaryTask>();
				foreach (MercenaryTask rr in MercenaryTask.GetPool())
					merctasks.Add(rr);
				merctasks.Sort(delegate(MercenaryTask p1, MercenaryTask p2) {return p1.GetName().CompareTo(p2.GetName());});
				List<ExplorationTask> exptasks = new List<ExplorationTask>();
				foreach (ExplorationTask rr in ExplorationTask.GetPool())
					exptasks.Add(rr);
				exptasks.Sort(delegate(ExplorationTask p1, ExplorationTask p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (TradeTask rr in tradetasks)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (TradeTask rr in tradetasks)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
				foreach (MercenaryTask rr in merctasks)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (MercenaryTask rr in merctasks)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
				foreach (ExplorationTask rr in exptasks)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (ExplorationTask rr in exptasks)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "rumor" || param1 == "removerumor") {
				List<Rumor> rumors = new List<Rumor>();
				foreach (Rumor rr in Rumor.GetPool())
					rumors.Add(rr);
				rumors.Sort(delegate(Rumor p1, Rumor p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Rumor rr in rumors)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Rumor rr in rumors)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "item" || param1 == "removeitem") {
				List<Item> items = new List<Item>();
				foreach (Item rr in Item.GetPool())
					items.Add(rr);
				items.Sort(delegate(Item p1, Item p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Item rr in items)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Item rr in items)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "equipment" || param1 == "removeequipment") {
				List<Equipment> equips = new List<Equipment>();
				foreach (Equipment rr in Equipment.GetPool())
					equips.Add(rr);
				equips.Sort(delegate(Equipment p1, Equipment p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (Equipment rr in equips)
					if (rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Equipment rr in equips)
					if (rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "faction" || param1 == "addreputation" || param1 == "setreputation" || param1 == "adddebt") {
				List<Faction> factions = new List<Faction>();
				foreach (Faction rr in Faction.GetPool())
					factions.Add(rr);
				// Factions use GetName(false) throughout: for sorting, for matching and for the
				// returned text.
				factions.Sort(delegate(Faction p1, Faction p2) {return p1.GetName(false).CompareTo(p2.GetName(false));});
				foreach (Faction rr in factions)
					if (rr.GetName(false).ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName(false);
				foreach (Faction rr in factions)
					if (rr.GetName(false).ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName(false);
			} else if (param1 == "character" || param1 == "removecharacter" || param1 == "characterperk" || param1 == "getcharacterperks" || param1 == "role" || param1 == "removerole" || param1 == "addheroselect" || param1 == "removeheroselect" || param1 == "getstatus") {
				List<Character> chars = new List<Character>();
				foreach (Character rr in Character.GetPool())
					chars.Add(rr);
				chars.Sort(delegate(Character p1, Character p2) {return p1.GetName().CompareTo(p2.GetName());});
				// Characters flagged enemy are skipped in both passes.
				foreach (Character rr in chars)
					if (!rr.enemy && rr.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+rr.GetName();
				foreach (Character rr in chars)
					if (!rr.enemy && rr.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+rr.GetName();
			} else if (param1 == "combat") {
				List<CombatTemplate> props = new List<CombatTemplate>();
				foreach (CombatTemplate rr in CombatTemplate.GetPool())
					props.Add(rr);
				props.Sort(delegate(CombatTemplate p1, CombatTemplate p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (CombatTemplate prop in props)
					if (prop.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+prop.GetName();
				foreach (CombatTemplate prop in props)
					if (prop.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+prop.GetName();
			} else if (param1 == "combatback") {
				List<CombatBack> cbacks = new List<CombatBack>();
				foreach (CombatBack prop in CombatBack.GetPool())
					cbacks.Add(prop);
				cbacks.Sort(delegate(CombatBack p1, CombatBack p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (CombatBack prop in cbacks)
					if (prop.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+prop.GetName();
				foreach (CombatBack prop in cbacks)
					if (prop.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+prop.GetName();
			} else if (param1 == "crewcombat") {
				List<CrewCombatTemp> props = new List<CrewCombatTemp>();
				foreach (CrewCombatTemp prop in CrewCombatTemp.GetPool())
					props.Add(prop);
				props.Sort(delegate(CrewCombatTemp p1, CrewCombatTemp p2) {return p1.GetName().CompareTo(p2.GetName());});
				foreach (CrewCombatTemp prop in props)
					if (prop.GetName().ToLower().IndexOf(param2) == 0)
						return param1+" "+prop.GetName();
				foreach (CrewCombatTemp prop in props)
					if (prop.GetName().ToLower().IndexOf(param2) != -1)
						return param1+" "+prop.GetName();
			} else if (param1 == "beast") {
				string[] enums = Enum.GetNames(typeof(BeastType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "calling") {
				string[] enums = Enum.GetNames(typeof(CallingType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "race") {
				string[] enums = Enum.GetNames(typeof(RaceType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "background") {
				string[] enums = Enum.GetNames(typeof(BackgroundType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "ambition") {
				string[] enums = Enum.GetNames(typeof(AmbitionType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			} else if (param1 == "ui") {
				string[] enums = Enum.GetNames(typeof(MenuType));
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) == 0)
						return param1+" "+prop;
				foreach (string prop in enums)
					if (prop.ToLower().IndexOf(param2) != -1)
						return param1+" "+prop;
			}
		}
		// Reached when nothing matched, when the row is neither a lone command word nor a command
		// with an argument of three or more characters, or when the command word has no candidate
		// list here.
		return row;
	}

	/// <summary>
	/// Checks run in order: a public build always refuses, and a public test build allows it only
	/// when game.cheatVagrus is set. An IsTrustedTest build always allows it, and any other build
	/// refuses.
	/// </summary>
	bool IsOpenConsoleEnabled()
	{
		if (Game.build.IsPublic()) return false;
		if (Game.build.IsPublicTest()) return game.cheatVagrus;
		if (Game.build.IsTrustedTest()) return true;
		return false;
	}

	/// <summary>
	/// Opens the debug view when an error row arrives. It does nothing if the panel is already
	/// open, so an open console view is not switched. It also does nothing if error popups are
	/// disabled, if the build is public, or if the build is neither IsTrustedTest nor has
	/// game.cheatVagrus set.
	/// </summary>
	void ErrorPopup()
	{
		if (open) return;
		if (Game.IsErrorPopupDisabled()) return;
		if (Game.build.IsPublic()) return;
		if (!Game.build.IsTrustedTest() && !game.cheatVagrus) return;
		open = true;
		debug = true;
		justOpen = true;
	}

	/// <summary>
	/// Polls the hotkeys once per frame.
	/// </summary>
	void Update()
	{
		// The console key always lands on the console view. From the debug view the panel stays
		// open and switches to the console; otherwise the key toggles the panel. justOpen copies
		// open, so it is raised only when this press leaves the panel open.
		if (Input.GetKeyUp(game.hotKeys.DevConsole) && IsOpenConsoleEnabled()) {
			if (debug) {open = true; debug = false; justOpen = open;}
			else {open = !open; debug = false; justOpen = open;}
		}
		// The debug key toggles the panel and selects the debug view only when opening. Closing
		// leaves debug set, so a later console-key press takes the debug branch above and opens
		// straight to the console view.
		if (Input.GetKeyUp(game.hotKeys.DevDebug) && IsOpenConsoleEnabled()) {
			open = !open;
			if (open) debug = true;
		}
		// The close key only hides the panel and leaves debug and justOpen as they are; the game
		// UIs are then invalidated.
		if (open && Game.GetKeyDownSafe(KeyType.CloseUI, true)) {
			open = false;
			InvalidateUI();
		}
	}

	/// <summary>
	/// The caravan UI is always invalidated. The combat UI is invalidated only while hero combat is
	/// active and combatUI passes Unity's object check, which also fails for destroyed objects.
	/// </summary>
	void InvalidateUI() {
		game.caravan.InvalidateUI();
		if (game.IsActiveHeroCombat() && game.herocombat.combatUI)
			game.herocombat.combatUI.InvalidateUI();
	}

	/// <summary>
	/// Static entry that shows the debug view; if the debug view is already showing it returns
	/// early, so justOpen is not raised again. Unlike ErrorPopup, it switches an open console view
	/// to debug and skips every build check.
	/// </summary>
	public static void OpenDebug()
	{
		if (open && debug) return;
		open = true;
		debug = true;
		justOpen = true;
	}

	/// <summary>
	/// Drops the oldest rows until the count is within maxConsoleRows, then points consoleRowIdx at
	/// the newest row; an empty list leaves it at -1. Example: with 101 rows and a maximum of 100,
	/// one row is removed and the index becomes 99.
	/// </summary>
	private void TruncateConsoleRows()
	{
		while (consoleRows.Count > maxConsoleRows)
			consoleRows.RemoveAt(0);
		consoleRowIdx = consoleRows.Count-1;
	}

	/// <summary>
	/// Trims debugRows oldest-first in the same way, but has no index to reset.
	/// </summary>
	private void TruncateDebugRows()
	{
		while (debugRows.Count > maxDebugRows)
			debugRows.RemoveAt(0);
	}

	/// <summary>
	/// The command is skipped when it equals the very last row. Output rows start with four spaces,
	/// so a repeat is caught only when the previous command printed nothing. lastcmd is cleared
	/// only when the command is actually added. Trimming after each added row means a long output
	/// can push its own command out of the buffer.
	/// </summary>
	private void AddConsoleRow(string cmd, List<string> output)
	{
		var lastCmdFromConsoleRows = consoleRows.Count > 0 ? consoleRows[consoleRows.Count-1] : "";
		if (lastCmdFromConsoleRows != cmd)
		{
			consoleRows.Add(cmd);
			lastcmd = "";
			TruncateConsoleRows();
		}
		foreach (string r in output)
		{
			consoleRows.Add("    "+r);
			TruncateConsoleRows();
		}
		ScrollToBottomConsole();
	}
	/// <summary>
	/// Each helper tags the row and forwards it to AddDebugRow; while game.console is not set the
	/// row is dropped.
	/// </summary>
	public static void ClickLog(string row = "") {if (game.console) game.console.AddDebugRow("[CLK] "+row);}
	public static void KeyLog(string row = "") {if (game.console) game.console.AddDebugRow("[KEY] "+row);}
	public static void ActionLog(string row = "") {if (game.console) game.console.AddDebugRow("[ACT] "+row);}
	/// <summary>
	/// Builds the row as the String.Sign(qty,true) text, a "%" only when percent is true, a space
	/// and the prop, then " @" and the character name only when gchar is given.
	/// </summary>
	public static void PropActionLog(int qty, Prop prop, GameCharacter gchar = null, bool percent = false) {ActionLog(String.Sign(qty,true)+(percent?"%":"")+" "+prop.ToString()+(gchar != null ? " @"+gchar.GetName() : ""));}
	/// <summary>
	/// emptyrows is passed through AddDebugRow to WriteLogFile.
	/// </summary>
	public static void Debug(string row = "", int emptyrows = 0) {if (game.console) game.console.AddDebugRow(row, emptyrows);}

	private void OnApplicationQuit() {
	}
	/// <summary>
	/// Sorts each row by its leading marker: "!Warning" marks a warning, and "!Error", "!Assert" or
	/// "!Exception" mark a crash and call ErrorPopup at once. Rows without a marker are only stored
	/// and logged.
	/// </summary>
	private void AddDebugRow(string row, int emptyrows = 0)
	{
		bool crash = false;
		bool warning = false;

		if (row.StartsWith("!Warning")) warning = true;
		else if (row.StartsWith("!Error") || row.StartsWith("!Assert") || row.StartsWith("!Exception")) {crash = true; ErrorPopup();}

		// Any leading "!" is stripped before storing, even without a recognised marker, so "!Error
		// x" is kept as "Error x".
		if (row.StartsWith("!")) row = row.Substring(1);

		// The row goes to the buffer and the log file before trimming, so the log file keeps rows
		// the on-screen buffer later drops.
		debugRows.Add(row);
		WriteLogFile(row, emptyrows);
		TruncateDebugRows();
		ScrollToBottomDebug();

		// A crash always reaches WriteCrashLog, which decides for itself whether to write the
		// file. The report with its attachments is uploaded only when IsSendErrorReport agrees,
		// and PostDataToServer drops it if a crash report was already posted.
		if (crash)
		{
			string crashlog = GetCrashLog();
			WriteCrashLog(crashlog);
			if (IsSendErrorReport())
			{
				string saveGameID, debugLogID, saveGame, debugLog;
				crashlog += GetAdditionalInfo(out saveGameID, out debugLogID, out saveGame, out debugLog);
				PostDataToServer(crashlog, "UnityCrash", saveGameID, debugLogID, saveGame, debugLog);
			}
		}
		// Warnings write no local crash log. They reuse the crash log text plus attachments and
		// are sent only when IsSendWarningReport allows it.
		if (warning && IsSendWarningReport())
		{
			string crashlog = GetCrashLog();
			string saveGameID, debugLogID, saveGame, debugLog;
			crashlog += GetAdditionalInfo(out saveGameID, out debugLogID, out saveGame, out debugLog);
			PostDataToServer(crashlog, "UnityWarni", saveGameID, debugLogID, saveGame, debugLog);
		}
	}
	/// <summary>
	/// Returns the crash log file's text first, if that file exists. It then adds each archive file
	/// whose name, cut by String.Sub(fileName, 0, 5), equals logType. Each file is read in full
	/// from a path rebuilt out of the archive directory and the bare file name.
	/// </summary>
	public static List<string> GetArchiveLogFiles(string logType)
	{
		List<string> res = new List<string>();
		if (File.Exists(GetCrashLogFile())) res.Add(File.ReadAllText(GetCrashLogFile()));
		foreach (string file2 in Directory.GetFiles(GetLogArchiveDir())) {
			// The last element of the split on the directory separator is the bare file name.
			string[] fileSplit = file2.Split(Path.DirectorySeparatorChar);
			if (fileSplit.Length > 0) {
				string fileName = fileSplit[fileSplit.Length - 1];
				if (String.Sub(fileName, 0, 5) != logType) continue;
				res.Add(File.ReadAllText(GetLogArchiveDir()+Path.DirectorySeparatorChar+fileName));
			}
		}
		return res;
	}
	/// <summary>
	/// Returns a footer with the date and an attachment line for the save and the log. Through the
	/// out parameters it also returns the upload IDs, the save file's bytes as Base64 and the whole
	/// debug log text. An empty lastLoadedSave path or a missing save file gives no save
	/// attachment, and a missing or empty log gives no log attachment.
	/// </summary>
	string GetAdditionalInfo(out string saveGameID, out string debugLogID, out string savegameFile, out string logData)
	{
		string path = game.saveGame.lastLoadedSave;
		logData = File.Exists(GetLogFile()) ? File.ReadAllText(GetLogFile()) : "";
		bool savegameExists = path.Length > 0 && File.Exists(path);
		// The IDs are MD5 hashes of a fresh random Guid plus a fixed suffix. An empty ID means
		// there is nothing to upload, and the footer then says "none".
		saveGameID = savegameExists ? Crypto.MD5(System.Guid.NewGuid().ToString()+"savegame") : "";
		debugLogID = logData.Length > 0 ? Crypto.MD5(System.Guid.NewGuid().ToString()+"debuglog") : "";
		savegameFile = savegameExists ? Crypto.Base64Encode(File.ReadAllBytes(path)) : "";
		string url = "https://studio.example/editor/unitycrash/";
		return "\n\nDate: "+Game.FormatDate(0, "yyyy.MM.dd HH:mm:ss")
			+"\nSaveGame: "+(saveGameID.Length>0 ? url+"savegame/"+saveGameID : "none")
			+"\nDebugLog: "+(debugLogID.Length>0 ? url+"debuglog/"+debugLogID : "none")
			+"\n";
	}

	/// <summary>
	/// Warnings need everything an error report needs and are also held back while hero combat is
	/// active.
	/// </summary>
	bool IsSendWarningReport()
	{
		if (!IsSendErrorReport()) return false;
		if (game.IsActiveHeroCombat()) return false;
		return true;
	}

	/// <summary>
	/// Game.IsMe() or a build that disables reports blocks sending. Otherwise sendCrashReport
	/// decides, except that the editor still sends with it turned off.
	/// </summary>
	bool IsSendErrorReport()
	{
		if (Game.IsMe()) return false;
		if (Game.build.IsDiscordReportsDisabled()) return false;
		if (!sendCrashReport)
			return Application.isEditor;
		return true;
	}

	/// <summary>
	/// Only test-enabled builds keep a local crash log. Deleting before appending leaves just the
	/// latest crash text in the file rather than a growing list. File.Delete does not fail when the
	/// file is absent.
	/// </summary>
	void WriteCrashLog(string crashlog)
	{
		if (!Game.build.IsTestEnabled()) return;
		File.Delete(GetCrashLogFile());
		File.AppendAllText(GetCrashLogFile(), crashlog);
	}

	/// <summary>
	/// Posts the two report settings followed by GetInitialLog under the "UnityInits" prefix, with
	/// no attachments. It is skipped under Game.IsMe() or when sendStatReport is off, and no flag
	/// limits how often it posts.
	/// </summary>
	public void PostInitial()
	{
		if (Game.IsMe()) return;
		if (!sendStatReport) return;
		string postdata = "";
		postdata+="sendCrashReport: "+sendCrashReport+"\n";
		postdata+="sendStatReport: "+sendStatReport+"\n\n";
		postdata+=GetInitialLog();
		PostDataToServer(postdata, "UnityInits");
	}

	/// <summary>
	/// The prefix is put in front of the data, so a report's first characters name its kind. A
	/// crash or warning report is dropped while its flag is set. The flag is raised before the
	/// upload starts, so even an upload that does not complete blocks later reports of that kind.
	/// </summary>
	void PostDataToServer(string data, string prefix, string saveGameID = "", string debugLogID = "", string savegame = "", string debuglog = "")
	{
		if (prefix == "UnityCrash" && crashAlreadyPosted) return;
		if (prefix == "UnityWarni" && warningAlreadyPosted) return;
		if (prefix == "UnityCrash") crashAlreadyPosted = true;
		if (prefix == "UnityWarni") warningAlreadyPosted = true;
		// The upload runs as a Unity coroutine on this component, so the caller does not wait for
		// it.
		StartCoroutine(PostThread(prefix+data, saveGameID, debugLogID, savegame, debuglog));
	}

	/// <summary>
	/// Formats seconds since startup as a fixed-width stamp: the whole part is padded on the left
	/// with spaces to five characters, then comes a dot and three fraction digits padded on the
	/// right with zeros. For t = 12.25, "12" becomes "   12", and the fraction text "0.25" gives
	/// "25" and then "250", so the result is "   12.250".
	/// </summary>
	string GetTimeStamp()
	{
		float t = Time.realtimeSinceStartup;
		int i = (int)t;
		float f = t-i;
		string r1 = i.ToString();
		string r2 = f.ToString();
		for (;r1.Length < 5;r1 = " "+r1);
		// Starting at index 2 skips the "0." that begins the fraction's text.
		r2 = String.Sub(r2,2,3);
		for (;r2.Length < 3;r2 = r2+"0");
		return r1+"."+r2;
	}
}
