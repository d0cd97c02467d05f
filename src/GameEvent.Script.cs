/*
 * Turns the plain-text rules of an event and its choices into the event's data. Lines splits text
 * into word arrays, and each array's first word picks the handler. ReadSettings fills fields on
 * the event or on one of its steps. ReadChoice builds an EventChoice from a chunk: test lines go
 * to ReadTest and ReadModifier, outcome lines go to ReadAction, and anything else goes to
 * ReadDependency. GetAutoDependencies then adds conditions drawn from the choice's sure outcomes.
 * Any id or line that cannot be resolved logs a warning through Warn and is skipped, so the rest
 * of the text is still read.
 */
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// Reads the rules of events (their settings) and of choices (their script): one rule a line,
/// words split by spaces, "//" starts a comment. Records are named by id (or name).
///
/// Conditions, in settings and scripts: "if [not] [or] kind id [relation] [value] [words]", e.g.
/// "if var met_trader >= 1", "if not journal q-trader completed", "if node node-x enter";
/// "maxtrigger min [max]", "dayfreq min [max]", "direct", "onlyexplore".
/// Settings: "category crewcombat", "city enter|leave|startcamp|endcamp", "background sprite", "npc name", "character id", and
/// "step stepid background|npc|character|noportrait ..." for one step.
/// Choices: "test chance|percent [visible|result|hidden] [leader]", "testmax chance|percent",
/// "testmod mod kind id", "combat template [background]", "combat deploy min max",
/// "crewcombat template [ambush] [match]", "heroselect min max", "hidden", "custom params...",
/// and outcomes "next|success|fail|end|auto what ...", e.g. "success step step-id",
/// "fail prop supply -2", "next var met_trader = 1", "next goods goods-salt 2", "end leave";
/// "afterdays N" on an outcome line delays it N days.
/// </summary>
public partial class GameEvent
{
	/// <summary>
	/// Yields the words of each line, with everything from the first "//" cut off. A null text
	/// yields nothing, and blank or comment-only lines are dropped, so every yielded array has at
	/// least one word and callers may read t[0]. Splitting on '\r' as well handles CRLF text, e.g.
	/// "if var a &gt;= 1 // note\r" gives ["if","var","a","&gt;=","1"].
	/// </summary>
	static IEnumerable<string[]> Lines(string text)
	{
		foreach (string raw in (text ?? "").Split('\n'))
		{
			string line = raw;
			int comment = line.IndexOf("//");
			if (comment >= 0) line = line.Substring(0, comment);
			string[] words = line.Split(new[] { ' ', '\t', '\r' }, System.StringSplitOptions.RemoveEmptyEntries);
			if (words.Length > 0) yield return words;
		}
	}

	/// <summary>
	/// A missing word reads as "" instead of throwing, so short lines fall back to defaults
	/// downstream.
	/// </summary>
	static string Word(string[] t, int i) => i < t.Length ? t[i] : "";

	/// <summary>
	/// Leading '+' signs are stripped, so "+2" gives 2 and "-2" gives -2. A missing or non-numeric
	/// word gives 0.
	/// </summary>
	static int Number(string[] t, int i) => int.TryParse(Word(t, i).TrimStart('+'), out int n) ? n : 0;

	static void Warn(string what) => Debug.LogWarning("Event script: " + what);

	/// <summary>
	/// Tries the UID first and then the name. On a miss it warns and returns false, and callers
	/// then drop the rule.
	/// </summary>
	static bool Find<T>(string id, out T item) where T : AirTableItem<T>, new()
	{
		item = AirTableItem<T>.FindByUID(id) ?? AirTableItem<T>.FindByName(id);
		if (item == null) Warn("no " + typeof(T).Name + " " + id);
		return item != null;
	}

	/// <summary>
	/// Any word that is not one of these operators gives Unknown, which callers use to tell whether
	/// a relation word is present at all.
	/// </summary>
	static Relation ReadRelation(string word)
	{
		switch (word)
		{
			case "=": case "==": return Relation.Equal;
			case "!=": return Relation.NotEqual;
			case "<": return Relation.Less;
			case "<=": return Relation.LessOrEqual;
			case ">": return Relation.Greater;
			case ">=": return Relation.GreaterOrEqual;
		}
		return Relation.Unknown;
	}

	/// <summary>
	/// A "step" prefix needs at least three words. The step is looked up by ID in this event's
	/// steps list, so steps must already be filled before this runs. The prefix is then sliced off,
	/// e.g. "step s1 npc guard" leaves step s1 and t = ["npc","guard"]. A two-word "step" line
	/// falls through to ReadDependency and is warned about as unknown.
	/// </summary>
	void ReadSettings(string settings)
	{
		foreach (string[] line in Lines(settings))
		{
			string[] t = line;
			EventStep step = null;
			if (t[0] == "step" && t.Length > 2)
			{
				step = steps.Find(s => s.ID == t[1]);
				if (!step) { Warn("no step " + t[1] + " in " + ID); continue; }
				t = t[2..];
			}
			switch (t[0])
			{
				// Normal and None are the defaults handed to ParseEnum for these words.
				case "category": category = String.ParseEnum(Word(t, 1), EventCategory.Normal); break;
				case "city": cityEventType = String.ParseEnum(Word(t, 1), CityEventType.None); break;
				// With a step prefix, background, npc and character go to that step; otherwise
				// they go to the event.
				case "background": if (step) step.background = Word(t, 1); else background = Word(t, 1); break;
				case "npc": (step ? step.npcs : npcs).Add(Word(t, 1)); break;
				case "character": if (Find(Word(t, 1), out Character character)) (step ? step.characters : characters).Add(character); break;
				// At event level "noportrait" is accepted but changes nothing.
				case "noportrait": if (step) step.noportrait = true; break;
				// Condition lines always land in the event's dependency block, even when they
				// carry a step prefix.
				default: if (!ReadDependency(dependency, t)) Warn("unknown rule '" + string.Join(" ", t) + "' in " + ID); break;
			}
		}
	}

	/// <summary>
	/// Scalar fields are overwritten by each matching line, so the last line wins. The list fields
	/// (templates, customs, outcomes) accumulate across lines.
	/// </summary>
	EventChoice ReadChoice(JsonChoiceChunk chunk)
	{
		EventChoice choice = new EventChoice();
		choice.description = chunk.description;
		choice.hidden = chunk.hidden;
		choice.crypted = chunk.crypted;
		choice.rawscript = chunk.script;
		choice.script = chunk.script;
		// A hidden script is not read.
		foreach (string[] t in Lines(chunk.crypted ? "" : chunk.script))
		{
			switch (t[0])
			{
				case "test": ReadTest(choice.test, t); break;
				// A number goes to maxvalue; any other word is parsed as a Chance into maxchance.
				case "testmax":
					if (int.TryParse(Word(t, 1), out int max)) choice.test.maxvalue = max;
					else choice.test.maxchance = String.ParseEnum(Word(t, 1), Chance.Unknown);
					break;
				case "testmod": ReadModifier(choice.test, t); break;
				case "combat":
					// "deploy" breaks out before the template lookup, so it is never looked up as
					// a template id; missing numbers give 0.
					if (Word(t, 1) == "deploy") { choice.combat.MAX_MIN = Number(t, 2); choice.combat.MAX_MAX = Number(t, 3); break; }
					if (Find(Word(t, 1), out CombatTemplate template)) choice.combat.templates.Add(template);
					// The background is optional and is read only when a third word exists.
					if (t.Length > 2 && Find(t[2], out CombatBack back)) choice.combat.backgrounds.Add(back);
					break;
				case "crewcombat":
					if (Find(Word(t, 1), out CrewCombatTemp crewTemplate)) choice.crewcombat.templates.Add(crewTemplate);
					// IndexOf > 0 keeps the rule word itself from counting. Every crewcombat line
					// overwrites both flags, e.g. "crewcombat t1 match" gives ambush false and
					// match true.
					choice.crewcombat.ambush = System.Array.IndexOf(t, "ambush") > 0;
					choice.crewcombat.match = System.Array.IndexOf(t, "match") > 0;
					break;
				case "heroselect":
					choice.heroselect.mode = HeroSelectMode.Select;
					choice.heroselect.min = Number(t, 1);
					choice.heroselect.max = Number(t, 2);
					break;
				case "hidden": choice.hidden = true; break;
				case "custom": choice.customs.Add(new CustomScript(new List<string>(t[1..]))); break;
				// The outcome word is sliced off, so ReadAction sees the kind at index 0 and the
				// id at index 1.
				case "next": ReadAction(choice.next, t[1..]); break;
				case "success": ReadAction(choice.success, t[1..]); break;
				case "fail": ReadAction(choice.fail, t[1..]); break;
				case "end": ReadAction(choice.end, t[1..]); break;
				case "auto": ReadAction(choice.auto, t[1..]); break;
				// Lines that no case above matches are read as conditions on this choice.
				default: if (!ReadDependency(choice.dependency, t)) Warn("unknown rule '" + string.Join(" ", t) + "' in " + ID); break;
			}
		}
		// Runs after every line has been read, so it sees all outcomes.
		choice.SetAutoDependencyBlock(GetAutoDependencies(choice));
		return choice;
	}

	/// <summary>
	/// What a choice asks for by itself: the comitatus must have what its sure outcomes (next, end,
	/// auto) take away.
	/// </summary>
	static DependencyBlock GetAutoDependencies(EventChoice choice)
	{
		// Only next, end and auto count; success and fail are left out. Only negative numeric
		// changes to the comitatus itself, not to a character, qualify. For example, "next prop
		// supply -2" adds a dependency on supply built with value 2 and not, or and equal all
		// false.
		DependencyBlock block = new DependencyBlock();
		foreach (ChoiceAction action in new[] { choice.next, choice.end, choice.auto })
			foreach (PropertyAction a in action.properties)
				if (a.value < 0 && !a.character && a.property.type == PropertyType.Numeric)
					block.properties.Add(new PropertyDependency(0, a.property, null, false, false, false, -a.value));
		return block;
	}

	/// <summary>
	/// The number or chance comes from the second word. Type is reset to Visible on each test line,
	/// and every later word either sets onlyLeader or is parsed as the type. For example, "test 40
	/// hidden leader" gives value 40, a type parsed from "hidden", and onlyLeader true. A numeric
	/// test leaves chance untouched.
	/// </summary>
	static void ReadTest(ChoiceTest test, string[] t)
	{
		if (int.TryParse(Word(t, 1), out int value)) test.value = value;
		else test.chance = String.ParseEnum(Word(t, 1), Chance.Unknown);
		test.type = ChoiceTestType.Visible;
		for (int i = 2; i < t.Length; i++)
		{
			if (t[i] == "leader") test.onlyLeader = true;
			else test.type = String.ParseEnum(t[i], ChoiceTestType.Visible);
		}
	}

	/// <summary>
	/// Reads "testmod mod kind id". An unparsed mod stays ChanceMod.Unknown without a warning. The
	/// bool argument is true for goods, gear, item and equipment and false for the other kinds.
	/// </summary>
	static void ReadModifier(ChoiceTest test, string[] t)
	{
		ChanceMod mod = String.ParseEnum(Word(t, 1), ChanceMod.Unknown);
		string id = Word(t, 3);
		switch (Word(t, 2))
		{
			case "perk": if (Find(id, out Perk perk)) test.chanceModifiers.Add(new ChanceModifier(mod, false, perk)); break;
			case "goods": if (Find(id, out Goods goods)) test.chanceModifiers.Add(new ChanceModifier(mod, true, goods)); break;
			case "gear": if (Find(id, out Gear gear)) test.chanceModifiers.Add(new ChanceModifier(mod, true, gear)); break;
			case "item": if (Find(id, out Item item)) test.chanceModifiers.Add(new ChanceModifier(mod, true, item)); break;
			case "equipment": if (Find(id, out Equipment equipment)) test.chanceModifiers.Add(new ChanceModifier(mod, true, equipment)); break;
			case "passenger": if (Find(id, out Passenger passenger)) test.chanceModifiers.Add(new ChanceModifier(mod, false, passenger)); break;
			case "codex": if (Find(id, out CodexEntry codex)) test.chanceModifiers.Add(new ChanceModifier(mod, false, codex)); break;
			case "journal": if (Find(id, out Journal journal)) test.chanceModifiers.Add(new ChanceModifier(mod, false, journal)); break;
			case "character": if (Find(id, out Character character)) test.chanceModifiers.Add(new ChanceModifier(mod, false, character)); break;
			case "event": if (Find(id, out GameEvent gameEvent)) test.chanceModifiers.Add(new ChanceModifier(mod, false, gameEvent)); break;
			// Race needs no record lookup; the id is parsed as a RaceType.
			case "race": test.chanceModifiers.Add(new ChanceModifier(mod, false, String.ParseEnum(id, RaceType.Unknown))); break;
			default: Warn("unknown test modifier " + Word(t, 2)); break;
		}
	}

	/// <summary>
	/// t starts at the outcome kind. exists is set before the id is checked, so it stays true even
	/// when the lookup fails. "remove" counts only after the id (index &gt; 1). Option returns the
	/// word after the first occurrence of a keyword past index 0, or "". afterdays is read for
	/// every kind, e.g. "var x += 1 afterdays 3" gives PlusEqual, value "1" and afterdays 3.
	/// </summary>
	void ReadAction(ChoiceAction action, string[] t)
	{
		action.exists = true;
		string id = Word(t, 1);
		bool remove = System.Array.IndexOf(t, "remove") > 1;
		string Option(string word) => System.Array.IndexOf(t, word) > 0 ? Word(t, System.Array.IndexOf(t, word) + 1) : "";
		int Value(string word) => int.TryParse(Option(word).TrimStart('+'), out int n) ? n : 0;
		int afterdays = Value("afterdays");
		switch (Word(t, 0))
		{
			case "step": if (Find(id, out EventStep step)) action.steps.Add(step); break;
			case "event": if (Find(id, out GameEvent gameEvent)) action.events.Add(gameEvent); break;
			case "leave": action.leave = true; break;
			case "stay": action.stay = true; break;
			case "gameover": action.gameover = true; break;
			case "wingame": action.wingame = true; break;
			case "removecontraband": action.removecontraband = true; break;
			case "attribute": action.choiceAttribute = String.ParseEnum(id, ChoiceAttribute.None); break;
			case "taskstatus": action.taskstatus = String.ParseEnum(id, TaskStatus.None); break;
			case "var":
				SetRelation relation = SetRelation.Equal;
				// Any other operator, "=" included, keeps Equal.
				switch (Word(t, 2)) { case "+=": relation = SetRelation.PlusEqual; break; case "-=": relation = SetRelation.MinusEqual; break; case "*=": relation = SetRelation.MultiplyEqual; break; case "/=": relation = SetRelation.DivEqual; break; }
				// The value is stored as text without being parsed here.
				action.vars.Add(new VariableAction { prop = id, value = Word(t, 3), relation = relation, afterdays = afterdays });
				break;
			case "journal":
				if (!Find(id, out Journal journal)) break;
				// A third word of "hide" sets the hide flag.
				JournalAction journalAction = new JournalAction(journal, afterdays, remove, Word(t, 2) == "hide", false);
				if (journal.IsQuality())
				{
					// For quality journals the sign picks the mode: "+2" adds 2, "-1" adds -1, and
					// "5" sets 5. Other journals parse the word as an objective, with Assigned as
					// the default.
					journalAction.type = Word(t, 2).StartsWith("+") || Word(t, 2).StartsWith("-") ? ValueType.AddValue : ValueType.SetValue;
					journalAction.value = Number(t, 2);
				}
				else journalAction.objective = String.ParseEnum(Word(t, 2), JournalObjective.Assigned);
				action.journals.Add(journalAction);
				break;
			case "prop":
				if (!Find(id, out Property property)) break;
				Character character = null;
				// An optional "character name" in the fourth and fifth words targets a character.
				// If that name is not found, the whole outcome is dropped.
				if (Word(t, 3) == "character" && !Find(Word(t, 4), out character)) break;
				action.properties.Add(new PropertyAction(property, character, Number(t, 2), 0, ValueType.AddValue, 0, 0, afterdays, remove, false, false, null));
				break;
			case "perk": if (Find(id, out Perk perk)) action.perks.Add(new PerkAction(perk, afterdays, remove, false, false)); break;
			case "faction": if (Find(id, out Faction faction)) action.factions.Add(new FactionAction(faction, Number(t, 2), 0, afterdays, false, false, false)); break;
			case "rumor": if (Find(id, out Rumor rumor)) action.rumors.Add(new RumorAction(rumor, afterdays, remove, false, false)); break;
			case "passenger": if (Find(id, out Passenger passenger)) action.passengers.Add(new PassengerAction(passenger, afterdays, remove, false, false)); break;
			case "achievement": if (Find(id, out Achievement achievement)) action.achievements.Add(new AchievementAction(achievement)); break;
			case "goods":
				if (!Find(id, out Goods goods)) break;
				GoodsAction goodsAction = new GoodsAction { goods = goods, value = Number(t, 2), type = ValueType.AddValue, afterdays = afterdays, remove = remove };
				// The quantity list holds a single entry carrying the same amount as value.
				goodsAction.SetGoodsQtyList(new List<GoodsQty> { new GoodsQty(goods, goodsAction.value) });
				action.goods.Add(goodsAction);
				break;
			case "gear": if (Find(id, out Gear gear)) action.gears.Add(new GearAction { gear = gear, value = Number(t, 2), type = ValueType.AddValue, afterdays = afterdays, remove = remove }); break;
			case "item": if (Find(id, out Item item)) action.items.Add(new ItemAction { item = item, value = Number(t, 2), type = ValueType.AddValue, afterdays = afterdays, remove = remove }); break;
			case "equipment": if (Find(id, out Equipment equipment)) action.equipments.Add(new EquipmentAction { equipment = equipment, value = Number(t, 2), type = ValueType.AddValue, afterdays = afterdays, remove = remove }); break;
			case "character":
				if (!Find(id, out Character companion)) break;
				// stat and health are taken from the word after each keyword, and reset is set
				// when the third word is "reset".
				CharacterAction characterAction = new CharacterAction { character = companion, stat = String.ParseEnum(Option("stat"), CharacterStat.Unknown), health = String.ParseEnum(Option("health"), Health.Unknown), afterdays = afterdays, remove = remove, reset = Word(t, 2) == "reset" };
				// Health takes precedence: it forces stat to Health. Otherwise a known stat reads
				// its amount from the word after the stat name, e.g. "character c1 stat S +2"
				// gives a stat parsed from S and value 2.
				if (characterAction.health != Health.Unknown) characterAction.stat = CharacterStat.Health;
				else if (characterAction.stat != CharacterStat.Unknown) { characterAction.type = ValueType.AddValue; characterAction.value = Value(Option("stat")); }
				characterAction.SetCharacter(companion);
				action.characters.Add(characterAction);
				break;
			case "node":
				// The node id is kept as text with no lookup, so unknown nodes are not warned
				// about here. Each setting is read by its keyword, and "jumpto" must be the third
				// word.
				action.nodes.Add(new NodeAction(id, afterdays, Value("news"), 0, String.ParseEnum(Option("settlement"), SettlementType.None), String.ParseEnum(Option("poi"), POIType.None),
					String.ParseEnum(Option("condition"), NodeCondition.None), String.ParseEnum(Option("beast"), BeastType.Unknown), remove ? 3 : 1, Value("expire"), Value("protect"),
					Value("contraband"), Value("slavery"), Value("mansiolevel"), Value("unrest"), Word(t, 2) == "jumpto", false, remove, false, false));
				break;
			case "task":
				// The id is looked up by UID only, in all three task tables. The outcome is added
				// when any one matches, and the status comes from the third word.
				TaskAction taskAction = new TaskAction(0, 0, afterdays, remove, false, false);
				taskAction.tradeTask = TradeTask.FindByUID(id);
				taskAction.mercenaryTask = MercenaryTask.FindByUID(id);
				taskAction.explorationTask = ExplorationTask.FindByUID(id);
				taskAction.status = String.ParseEnum(Word(t, 2), TaskStatus.None);
				if (!taskAction.tradeTask && !taskAction.mercenaryTask && !taskAction.explorationTask) Warn("no task " + id);
				else action.tasks.Add(taskAction);
				break;
			case "leader":
				// A leader outcome has no id; each type is read from the word after its keyword.
				action.leaders.Add(new LeaderAction { callingType = String.ParseEnum(Option("calling"), CallingType.Unknown), raceType = String.ParseEnum(Option("race"), RaceType.Unknown),
					backgroundType = String.ParseEnum(Option("background"), BackgroundType.Unknown), ambitionType = String.ParseEnum(Option("ambition"), AmbitionType.Unknown), afterdays = afterdays });
				break;
			// The line is warned about, but exists has already been set to true.
			default: Warn("unknown outcome '" + string.Join(" ", t) + "' in " + ID); break;
		}
	}

	/// <summary>
	/// A block of the condition rules of a text (Dependency records).
	/// </summary>
	public static DependencyBlock ReadDependencies(string text)
	{
		// This static path has no event, so its warnings carry no event id.
		DependencyBlock block = new DependencyBlock();
		foreach (string[] t in Lines(text)) if (!ReadDependency(block, t)) Warn("unknown condition '" + string.Join(" ", t) + "'");
		return block;
	}

	/// <summary>
	/// Reads a condition rule into the block; false when the line is no condition.
	/// </summary>
	static bool ReadDependency(DependencyBlock b, string[] t)
	{
		// A single number sets both bounds, so "maxtrigger 3" gives 3..3 while "dayfreq 2 5" gives
		// 2..5. Any first word other than these and "if" returns false.
		switch (t[0])
		{
			case "maxtrigger": b.maxTriggerMin = Number(t, 1); b.maxTriggerMax = t.Length > 2 ? Number(t, 2) : b.maxTriggerMin; return true;
			case "dayfreq": b.dayFreqMin = Number(t, 1); b.dayFreqMax = t.Length > 2 ? Number(t, 2) : b.dayFreqMin; return true;
			case "direct": b.direct = true; return true;
			case "onlyexplore": b.onlyexplore = true; return true;
			case "if": break;
			default: return false;
		}
		// "not" and "or" may come in any order and may repeat, e.g. "if or not var x" sets both.
		int i = 1;
		bool not = false, or = false;
		for (; i < t.Length && (t[i] == "not" || t[i] == "or"); i++)
		{
			if (t[i] == "not") not = true;
			else or = true;
		}
		string kind = Word(t, i), id = Word(t, i + 1);
		// rest holds the words after kind and id, and is empty when there are none.
		string[] rest = i + 2 < t.Length ? t[(i + 2)..] : new string[0];
		bool equal = Word(rest, 0) == "=" || Word(rest, 0) == "==";
		// When rest opens with a relation, the number after it is used; otherwise rest[0] itself
		// is parsed. So "if var x >= 1" gives 1, "if item sword 2" gives 2, and "if journal q
		// completed" gives 0.
		int value = Number(rest, ReadRelation(Word(rest, 0)) != Relation.Unknown ? 1 : 0);
		// Unlike ReadAction's Option, a keyword is found anywhere in rest and the result is the
		// number after it, or 0 when the keyword is absent.
		int Option(string word) => System.Array.IndexOf(rest, word) >= 0 ? Number(rest, System.Array.IndexOf(rest, word) + 1) : 0;
		bool Flag(string word) => System.Array.IndexOf(rest, word) >= 0;
		switch (kind)
		{
			case "contraband": b.contraband = true; b.contraband_logic_not = not; b.contraband_logic_or = or; break;
			case "camp": b.camp = true; b.camp_logic_not = not; b.camp_logic_or = or; break;
			case "daytime": b.daytime = true; b.daytime_logic_not = not; b.daytime_logic_or = or; break;
			// poi and insettlement read their number from the id position, e.g. "if poi 3" sets
			// poi_value 3.
			case "poi": b.poi = true; b.poi_value = Number(t, i + 1); b.poi_logic_not = not; b.poi_logic_or = or; break;
			case "insettlement": b.settlement = true; b.settlement_value = Number(t, i + 1); b.settlement_logic_not = not; b.settlement_logic_or = or; break;
			case "event": if (Find(id, out GameEvent gameEvent)) b.events.Add(new EventDependency(0, gameEvent, not, or, equal, value)); break;
			case "codex": if (Find(id, out CodexEntry codex)) b.codexes.Add(new CodexDependency(0, codex, not, or, value)); break;
			case "rumor": if (Find(id, out Rumor rumor)) b.rumors.Add(new RumorDependency(0, rumor, not, or, value)); break;
			case "perk": if (Find(id, out Perk perk)) b.perks.Add(new PerkDependency(0, perk, not, or, value)); break;
			case "passenger": if (Find(id, out Passenger passenger)) b.passengers.Add(new PassengerDependency(0, passenger, not, or, value)); break;
			case "achievement": if (Find(id, out Achievement achievement)) b.achievements.Add(new AchievementDependency(0, achievement, not, or, value)); break;
			case "item": if (Find(id, out Item item)) b.items.Add(new ItemDependency(0, item, not, or, value)); break;
			case "gear": if (Find(id, out Gear gear)) b.gears.Add(new GearDependency(0, gear, not, or, value, Flag("mounted"))); break;
			case "equipment": if (Find(id, out Equipment equipment)) b.equipments.Add(new EquipmentDependency(0, equipment, not, or, value, Flag("mounted"))); break;
			case "goods": if (Find(id, out Goods goods)) b.goods.Add(new GoodsDependency(0, goods, not, or, Flag("nostash"), Flag("dostash"), Flag("frompool"), equal, value)); break;
			case "faction":
				// The id is first tried as a FactionPrefix. Only when that gives None is it looked
				// up as a Faction, so a prefix condition carries a null faction.
				FactionPrefix prefix = String.ParseEnum(id, FactionPrefix.None);
				Faction faction = null;
				if (prefix == FactionPrefix.None && !Find(id, out faction)) break;
				b.factions.Add(new FactionDependency(0, faction, not, or, prefix, value, Option("presence")));
				break;
			case "prop":
				if (!Find(id, out Property property)) break;
				Character owner = null;
				// An optional "character name" in rest names the owner; if that owner is not
				// found, the condition is dropped.
				if (Flag("character") && !Find(Word(rest, System.Array.IndexOf(rest, "character") + 1), out owner)) break;
				b.properties.Add(new PropertyDependency(0, property, owner, not, or, equal, value));
				break;
			case "task":
				TaskDependency task = new TaskDependency(0, not, or, value);
				task.tradeTask = TradeTask.FindByUID(id);
				task.mercenaryTask = MercenaryTask.FindByUID(id);
				task.explorationTask = ExplorationTask.FindByUID(id);
				task.status = String.ParseEnum(Word(rest, 0), TaskStatus.None);
				if (!task.tradeTask && !task.mercenaryTask && !task.explorationTask) Warn("no task " + id);
				else b.tasks.Add(task);
				break;
			case "generaltask":
				// The id is parsed both as a TaskStatus and as a MercenaryTaskType. Only "level"
				// reads a number, from rest[0], e.g. "if generaltask level 2" gives 2.
				b.generaltasks.Add(new GeneralTaskDependency(0, not, or, id == "level" ? Number(rest, 0) : 0, String.ParseEnum(id, TaskStatus.None), String.ParseEnum(id, MercenaryTaskType.Unknown)));
				break;
			case "node":
				Node node = Node.FindByUID(id);
				// An unknown node is warned about only when Game.game is set; either way it is
				// dropped, and the line still counts as a condition.
				if (!node) { if (Game.game != null) Warn("no node " + id); break; }
				b.nodes.Add(new NodeDependency(0, node, not, or, Flag("visit"), Flag("news"), Flag("leave"), Flag("enter"), Flag("startcamp"), Flag("endcamp"),
					Flag("condition") ? String.ParseEnum(Word(rest, System.Array.IndexOf(rest, "condition") + 1), NodeCondition.None) : NodeCondition.None, Option("unrest"), 0));
				break;
			case "region":
				Region region = Region.FindByUID(id);
				if (!region) { if (Game.game != null) Warn("no region " + id); break; }
				b.regions.Add(new RegionDependency(0, region, not, or, Flag("visit"), Flag("news"), Option("unrest"), 0));
				break;
			case "journal":
				if (!Find(id, out Journal journal)) break;
				// Both the objective and the number come from rest[0], so "if journal q 3" gives 3
				// with the objective parsed from "3", while "if journal q completed" gives that
				// objective and 0.
				b.journals.Add(new JournalDependency(0, journal, not, or, String.ParseEnum(Word(rest, 0), JournalObjective.Any), Number(rest, 0)));
				break;
			case "character":
				if (!Find(id, out Character character)) break;
				// The stat threshold is the number after the stat name, e.g. "if character c stat
				// S 4" gives 4; a relation word in that place reads as 0.
				b.characters.Add(new CharacterDependency(0, character, not, or, Flag("deployable"),
					Flag("health") ? String.ParseEnum(Word(rest, System.Array.IndexOf(rest, "health") + 1), Health.Unknown) : Health.Unknown,
					Flag("stat") ? String.ParseEnum(Word(rest, System.Array.IndexOf(rest, "stat") + 1), CharacterStat.Unknown) : CharacterStat.Unknown, Flag("stat") ? Option(Word(rest, System.Array.IndexOf(rest, "stat") + 1)) : 0));
				break;
			// These kinds only parse the id as an enum, with no lookup and no warning.
			case "calling": b.callingtypes.Add(new CallingDependency(0, String.ParseEnum(id, CallingType.Unknown), not, or, 0)); break;
			case "race": b.racetypes.Add(new RaceDependency(0, String.ParseEnum(id, RaceType.Unknown), not, or, 0)); break;
			case "background": b.backgroundtypes.Add(new BackgroundDependency(0, String.ParseEnum(id, BackgroundType.Unknown), not, or, 0)); break;
			case "ambition": b.ambitiontypes.Add(new AmbitionDependency(0, String.ParseEnum(id, AmbitionType.Unknown), not, or, 0)); break;
			case "settlement": b.settlements.Add(new SettlementDependency(0, String.ParseEnum(id, SettlementType.None), not, or, 0)); break;
			case "build": b.builds.Add(new BuildDependency(0, String.ParseEnum(id, BuildType.Unknown), Flag("tutorial"), not, or)); break;
			case "date":
				// The type is parsed from the id with Date as the default, the relation comes from
				// rest[0], and value1 from rest[1].
				b.dates.Add(new DateDependency { logic_not = not, logic_or = or, type = String.ParseEnum(id, DateDependencyType.Date), relation = ReadRelation(Word(rest, 0)), value1 = Number(rest, 1) });
				break;
			case "var":
				Relation relation = ReadRelation(Word(rest, 0));
				// Without a relation word, the relation becomes True and the value is "", as in
				// "if var met_trader". With "if var met_trader >= 1" the relation is
				// GreaterOrEqual and the value is "1".
				b.vars.Add(new VariableDependency { logic_not = not, logic_or = or, prop = id, relation = relation == Relation.Unknown ? Relation.True : relation, value = Word(rest, 1) });
				break;
			// An unknown kind returns false, so the caller warns even though the line began with
			// "if".
			default: return false;
		}
		// True means the line was a condition, even when a lookup failed and nothing was added.
		return true;
	}
}
