using System;
using System.Collections.Generic;
using UnityEngine;
using Vagrus.Data;

/// <summary>
/// An event of the scripted content (PoolLoader): where and how often it may happen, its steps and
/// choices, and while it runs its window, text log and the choice being resolved. Running events
/// are kept on stack, the topmost last.
/// </summary>
public partial class GameEvent : AirTableItem<GameEvent>
{
	public static List<GameEvent> stack = new List<GameEvent>();
	public static List<EventVar> globalVars = new List<EventVar>();
	public static List<EventHistory> eventRecords = new List<EventHistory>();
	public static List<TriggerCount> triggerCounts = new List<TriggerCount>();
	public static List<StepTriggerCount> stepTriggerCounts = new List<StepTriggerCount>();
	public static List<ChoiceTriggerCount> choiceTriggerCounts = new List<ChoiceTriggerCount>();
	static readonly List<GameEvent> debugFilter = new List<GameEvent>();

	/// <summary>
	/// Relative weights of the random frequencies when one event is drawn.
	/// </summary>
	const int CommonWeight = 100, RareWeight = 30, VeryRareWeight = 10;

	public string title = "";
	public EventReadiness readiness;
	public EventFreq freq;
	public EventCategory category = EventCategory.Normal;
	public List<EventOccurrence> occurrences = new List<EventOccurrence>();
	public CityEventType cityEventType;
	public List<string> tags = new List<string>();
	public DependencyBlock dependency = new DependencyBlock();
	public List<EventStep> steps = new List<EventStep>();
	public List<Character> characters = new List<Character>();
	public List<string> npcs = new List<string>();
	public string background = "";

	public EventUI eventUI;
	public EventStep curStep;
	public List<int> choiceIndexTable = new List<int>();
	Node triggerNode;
	Action callback;
	string textLog = "";
	readonly List<EventVar> localVars = new List<EventVar>();
	readonly List<GameEvent> nextEvents = new List<GameEvent>();
	CombatStep combatStep;
	bool crewCombatRunning;
	bool inEndAction;
	bool leave;
	int campDays;
	bool ended;

	public override string GetName() => title;
	public override string GetTitle() => title;
	public string GetDescription() => steps.Count > 0 ? steps[0].description : "";
	public Sprite GetBackground() => background.Length > 0 ? Game.LoadSprite("Event/Background/", background, false) : null;
	public Node GetTriggerNode() => triggerNode;
	public string GetTextLog() => textLog;
	public List<EventVar> GetLocalVariables() => localVars;

	public bool IsNormalEvent() => category == EventCategory.Normal;
	public bool IsCrewCombat() => category == EventCategory.CrewCombat;
	public bool IsTask() => category == EventCategory.Task;
	public bool IsHighPriority() => freq == EventFreq.HighPriority;
	public bool IsAnyPriority() => freq == EventFreq.HighPriority || freq == EventFreq.Priority;
	public bool IsPreferred() => freq == EventFreq.Preferred;
	/// <summary>
	/// Drawn by chance and frequency rather than forced.
	/// </summary>
	public bool IsRandom() => freq == EventFreq.Common || freq == EventFreq.Rare || freq == EventFreq.VeryRare;
	public bool IsHiddenChoice(EventChoice choice) => choice.hidden;
	/// <summary>
	/// False while a combat started by a choice is being fought.
	/// </summary>
	public bool IsInputEnabled() => !ended && combatStep == null;
	/// <summary>
	/// True while the outcome of a choice is being applied; camping asked for then waits for the
	/// end of the event (SetCampDays).
	/// </summary>
	public bool IsEndAction() => inEndAction;
	public void SetCampDays(int days) => campDays += days;

	/// <summary>
	/// The task this task event belongs to: the first active task of the node it happens at.
	/// </summary>
	public TaskInstance GetEventTaskInstance()
	{
		if (!IsTask()) return null;
		List<TaskInstance> tasks = game.caravan.taskHolder.GetActiveTasks(triggerNode);
		return tasks.Count > 0 ? tasks[0] : null;
	}

	//
	// Loading (PoolLoader)
	//

	/// <summary>
	/// Makes the event and its steps from a chunk; the texts that refer to other events and steps
	/// are read by Link once every event exists.
	/// </summary>
	public static GameEvent Create(JsonEventChunk chunk)
	{
		GameEvent gameEvent = CreateEntry(chunk.uid);
		gameEvent.title = chunk.title;
		gameEvent.readiness = chunk.deleted != 0 ? EventReadiness.Deleted : String.ParseEnum(chunk.readiness, EventReadiness.Idea);
		gameEvent.freq = String.ParseEnum(chunk.freq, EventFreq.Unknown);
		gameEvent.tags = chunk.tags;
		foreach (string occurrence in chunk.occurrence) gameEvent.occurrences.Add(String.ParseEnum(occurrence, EventOccurrence.Unknown));
		foreach (JsonStepChunk stepChunk in chunk.steps)
		{
			EventStep step = EventStep.CreateEntry(stepChunk.uid);
			step.gameEvent = gameEvent;
			step.title = stepChunk.title;
			step.description = stepChunk.description;
			gameEvent.steps.Add(step);
		}
		return gameEvent;
	}

	public void Link(JsonEventChunk chunk)
	{
		ReadSettings(chunk.settings);
		for (int i = 0; i < steps.Count; i++)
			foreach (JsonChoiceChunk choiceChunk in chunk.steps[i].choices)
				steps[i].choices.Add(ReadChoice(choiceChunk));
	}

	//
	// Picking
	//

	/// <summary>
	/// Why the event cannot happen at node now, or Success. occurrence Unknown matches any but
	/// banter; unlimited ignores the trigger limits; onlyexplore events need fromExplore.
	/// </summary>
	public static FailReason IsEventAllowed(GameEvent gameEvent, Node node, EventOccurrence occurrence, CityEventType cityEventType, EventCategory category, bool unlimited = false, bool fromExplore = false)
	{
		if (!gameEvent) return FailReason.NullEvent;
		if (gameEvent.readiness != EventReadiness.Ready && gameEvent.readiness != EventReadiness.Final) return FailReason.Readiness;
		if (gameEvent.occurrences.Contains(EventOccurrence.Test) && !Game.IsTest()) return FailReason.TestEvent;
		if (category != EventCategory.Unknown && gameEvent.category != category) return FailReason.CategoryNotMatch;
		if (occurrence == EventOccurrence.Unknown ? gameEvent.occurrences.Contains(EventOccurrence.Banter) : !gameEvent.occurrences.Contains(occurrence)) return FailReason.OccurenceNotMatch;

		DependencyBlock block = gameEvent.dependency;
		if (block.direct) return FailReason.DirectEvent;
		if (block.onlyexplore && !fromExplore) return FailReason.OnlyExplore;
		if (!unlimited)
		{
			int max = block.GetMaxTrigger();
			if (max > 0 && GetTriggerCount(gameEvent) >= max) return FailReason.MaxTrigger;
			int dayfreq = block.GetDayFreq();
			TriggerCount last = triggerCounts.Find(t => t.gameEvent == gameEvent);
			if (dayfreq > 0 && last != null && game.calendar.GetDayStamp() - last.daystamp < dayfreq) return FailReason.TriggerFrequency;
		}

		// An event tied to entering, leaving or camping at a settlement happens only then.
		if (gameEvent.cityEventType != cityEventType) return CityFailReason(gameEvent.cityEventType);

		return CheckBlock(block, gameEvent, node, cityEventType);
	}

	static FailReason CityFailReason(CityEventType type)
	{
		switch (type)
		{
			case CityEventType.Enter: return FailReason.CityEventTypeEnter;
			case CityEventType.Leave: return FailReason.CityEventTypeLeave;
			case CityEventType.StartCamp: return FailReason.CityEventTypeStartCamp;
			case CityEventType.EndCamp: return FailReason.CityEventTypeEndCamp;
		}
		return FailReason.CityEventTypeNone;
	}

	/// <summary>
	/// Sorts the events that may happen by frequency. Without ignoreFilter a debug filter, when
	/// set, lets only its events through.
	/// </summary>
	public static void GetEventPriorityGroups(Node node, EventOccurrence occurrence, EventPriorityGroups groups, CityEventType cityEventType, EventCategory category, bool unlimited, bool fromExplore, bool ignoreFilter)
	{
		foreach (GameEvent gameEvent in pool.Values)
		{
			if (!ignoreFilter && debugFilter.Count > 0 && !debugFilter.Contains(gameEvent)) continue;
			if (IsEventAllowed(gameEvent, node, occurrence, cityEventType, category, unlimited, fromExplore) != FailReason.Success) continue;
			switch (gameEvent.freq)
			{
				case EventFreq.HighPriority: groups.highPriorityEvents.Add(gameEvent); break;
				case EventFreq.Priority: groups.priorityEvents.Add(gameEvent); break;
				case EventFreq.Preferred: groups.preferredEvents.Add(gameEvent); break;
				case EventFreq.Common: groups.commonEvents.Add(gameEvent); break;
				case EventFreq.Rare: groups.rareEvents.Add(gameEvent); break;
				case EventFreq.VeryRare: groups.veryRareEvents.Add(gameEvent); break;
			}
		}
	}

	/// <summary>
	/// Picks the event to happen: a high priority one, else a priority one; else, when the chance
	/// roll succeeds, a preferred one, else one drawn by frequency. freqFilter, when given, limits
	/// the frequencies taken.
	/// </summary>
	public static GameEvent PickEvent(Node node, EventOccurrence occurrence, CityEventType cityEventType, EventCategory category, int chance = 100, List<EventFreq> freqFilter = null, bool unlimited = false, bool fromExplore = false)
	{
		EventPriorityGroups groups = new EventPriorityGroups();
		GetEventPriorityGroups(node, occurrence, groups, cityEventType, category, unlimited, fromExplore, false);
		bool Takes(EventFreq f, List<GameEvent> list) => list.Count > 0 && (freqFilter == null || freqFilter.Contains(f));

		if (Takes(EventFreq.HighPriority, groups.highPriorityEvents)) return PickRandom(groups.highPriorityEvents);
		if (Takes(EventFreq.Priority, groups.priorityEvents)) return PickRandom(groups.priorityEvents);
		if (!Game.Test(chance)) return null;
		if (Takes(EventFreq.Preferred, groups.preferredEvents)) return PickRandom(groups.preferredEvents);

		List<GameEvent> drawn = new List<GameEvent>();
		List<int> weights = new List<int>();
		int total = 0;
		void Add(EventFreq f, List<GameEvent> list, int weight)
		{
			if (!Takes(f, list)) return;
			foreach (GameEvent gameEvent in list) { drawn.Add(gameEvent); weights.Add(weight); total += weight; }
		}
		Add(EventFreq.Common, groups.commonEvents, CommonWeight);
		Add(EventFreq.Rare, groups.rareEvents, RareWeight);
		Add(EventFreq.VeryRare, groups.veryRareEvents, VeryRareWeight);
		if (total == 0) return null;
		int roll = Game.GetRandom(0, total);
		for (int i = 0; i < drawn.Count; i++)
		{
			roll -= weights[i];
			if (roll < 0) return drawn[i];
		}
		return null;
	}

	static GameEvent PickRandom(List<GameEvent> list) => list[Game.GetRandom(0, list.Count)];

	/// <summary>
	/// The stories a settlement offers: its events not tied to entering, leaving or camping.
	/// </summary>
	public static List<GameEvent> GetNodeEvents(Node node, EventOccurrence occurrence)
	{
		List<GameEvent> list = new List<GameEvent>();
		foreach (GameEvent gameEvent in pool.Values)
			if (IsEventAllowed(gameEvent, node, occurrence, CityEventType.None, EventCategory.Normal) == FailReason.Success) list.Add(gameEvent);
		return list;
	}

	/// <summary>
	/// A banter event of the character that may happen now, or null.
	/// </summary>
	public static GameEvent GetBanterEvent(Character character)
	{
		List<GameEvent> list = new List<GameEvent>();
		foreach (GameEvent gameEvent in pool.Values)
			if (gameEvent.characters.Contains(character) && IsEventAllowed(gameEvent, game.caravan.curNode, EventOccurrence.Banter, CityEventType.None, EventCategory.Unknown) == FailReason.Success)
				list.Add(gameEvent);
		return list.Count > 0 ? PickRandom(list) : null;
	}

	public static string AddDebugFilter(GameEvent gameEvent)
	{
		if (!debugFilter.Contains(gameEvent)) debugFilter.Add(gameEvent);
		return "event filter: " + string.Join(", ", debugFilter.ConvertAll(e => e.GetName()));
	}

	public static void ClearDebugFilter() => debugFilter.Clear();

	//
	// History
	//

	public static int GetTriggerCount(GameEvent gameEvent) => triggerCounts.Find(t => t.gameEvent == gameEvent)?.count ?? 0;

	public static int GetStepTriggerCount(EventStep step) => stepTriggerCounts.Find(t => t.step == step)?.count ?? 0;

	public static int GetChoiceTriggerCount(EventStep step, int choiceIdx) => choiceTriggerCounts.Find(t => t.step == step && t.idx == choiceIdx)?.count ?? 0;

	/// <summary>
	/// Days since the choice was last taken, or -1 when it never was.
	/// </summary>
	public static int GetLastChoiceTriggerDayElapsed(EventStep step, int choiceIdx)
	{
		ChoiceTriggerCount last = choiceTriggerCounts.Find(t => t.step == step && t.idx == choiceIdx);
		return last == null ? -1 : game.calendar.GetDayStamp() - last.daystamp;
	}

	static void CountEvent(GameEvent gameEvent, int daystamp)
	{
		TriggerCount t = triggerCounts.Find(c => c.gameEvent == gameEvent);
		if (t == null) triggerCounts.Add(new TriggerCount(gameEvent, daystamp));
		else { t.count++; t.totalcount++; t.daystamp = daystamp; }
	}

	static void CountStep(EventStep step, int daystamp)
	{
		StepTriggerCount t = stepTriggerCounts.Find(c => c.step == step);
		if (t == null) stepTriggerCounts.Add(new StepTriggerCount(step, daystamp));
		else { t.count++; t.totalcount++; t.daystamp = daystamp; }
	}

	static void CountChoice(EventStep step, int choiceIdx, int daystamp)
	{
		ChoiceTriggerCount t = choiceTriggerCounts.Find(c => c.step == step && c.idx == choiceIdx);
		if (t == null) choiceTriggerCounts.Add(new ChoiceTriggerCount(step, choiceIdx, daystamp));
		else { t.count++; t.totalcount++; t.daystamp = daystamp; }
	}

	/// <summary>
	/// Restores the history of a save; saves of the old kind kept every trigger, and the counts are
	/// rebuilt from them.
	/// </summary>
	public static void LoadHistory(List<EventHistorySave> records, List<EventHistorySave> eventHistory, List<StepHistorySave> stepHistory, List<ChoiceHistorySave> choiceHistory, List<TriggerCountSave> counts, List<StepTriggerCountSave> stepCounts, List<ChoiceTriggerCountSave> choiceCounts)
	{
		eventRecords.Clear();
		triggerCounts.Clear();
		stepTriggerCounts.Clear();
		choiceTriggerCounts.Clear();
		foreach (EventHistorySave save in records ?? new List<EventHistorySave>()) eventRecords.Add(new EventHistory(save));
		foreach (TriggerCountSave save in counts ?? new List<TriggerCountSave>()) triggerCounts.Add(new TriggerCount(save));
		foreach (StepTriggerCountSave save in stepCounts ?? new List<StepTriggerCountSave>()) stepTriggerCounts.Add(new StepTriggerCount(save));
		foreach (ChoiceTriggerCountSave save in choiceCounts ?? new List<ChoiceTriggerCountSave>()) choiceTriggerCounts.Add(new ChoiceTriggerCount(save));
		foreach (EventHistorySave save in eventHistory ?? new List<EventHistorySave>())
		{
			EventHistory history = new EventHistory(save);
			eventRecords.Add(history);
			CountEvent(history.gameEvent, history.daystamp);
		}
		foreach (StepHistorySave save in stepHistory ?? new List<StepHistorySave>()) CountStep(EventStep.FindByUID(save.step), save.daystamp);
		foreach (ChoiceHistorySave save in choiceHistory ?? new List<ChoiceHistorySave>()) CountChoice(EventStep.FindByUID(save.step), save.idx, save.daystamp);
	}

	//
	// Variables
	//

	/// <summary>
	/// Variables named with a leading '_' belong to the running event (its root) and end with it.
	/// </summary>
	static List<EventVar> VarsOf(string prop) => prop.StartsWith("_") && stack.Count > 0 ? stack[0].localVars : globalVars;

	public static EventVar GetGlobalVariable(string prop) => VarsOf(prop).Find(v => v.prop == prop);

	/// <summary>
	/// Equal sets the text; the other relations count with the whole numbers of the old and the
	/// given value (a variable not set yet counts as 0).
	/// </summary>
	public static void SetGlobalVariable(string prop, string value, SetRelation relation)
	{
		EventVar var = GetGlobalVariable(prop);
		if (var == null) VarsOf(prop).Add(var = new EventVar(prop));
		if (relation == SetRelation.Equal || relation == SetRelation.Unknown)
		{
			var.val = value;
			return;
		}
		int.TryParse(var.val, out int a);
		int.TryParse(value, out int b);
		switch (relation)
		{
			case SetRelation.PlusEqual: a += b; break;
			case SetRelation.MinusEqual: a -= b; break;
			case SetRelation.MultiplyEqual: a *= b; break;
			case SetRelation.DivEqual: if (b != 0) a /= b; break;
		}
		var.val = a.ToString();
	}

	public static void LoadVars(List<EventVar> vars)
	{
		globalVars = new List<EventVar>();
		if (vars != null) foreach (EventVar var in vars) globalVars.Add(new EventVar(var));
	}

	//
	// Running
	//

	/// <summary>
	/// Opens the event at node from its step startStep (counted from 0); callback runs when it and
	/// the events it leads to have ended.
	/// </summary>
	public static void TriggerNewEvent(GameEvent gameEvent, Node node, Action callback = null, int startStep = 0)
	{
		if (!gameEvent || gameEvent.steps.Count == 0)
		{
			callback?.Invoke();
			return;
		}
		gameEvent.Begin(node, callback, Mathf.Clamp(startStep, 0, gameEvent.steps.Count - 1));
	}

	void Begin(Node node, Action callback, int startStep)
	{
		triggerNode = node;
		this.callback = callback;
		textLog = "";
		localVars.Clear();
		nextEvents.Clear();
		combatStep = null;
		crewCombatRunning = false;
		leave = false;
		campDays = 0;
		ended = false;

		int daystamp = game.calendar.GetDayStamp();
		eventRecords.Add(new EventHistory(this, node, daystamp));
		CountEvent(this, daystamp);
		game.caravan.staySettlementFromEvent = false;

		EventUI.game = game;
		EventUI.IsTask = IsTask();
		GameObject go = new GameObject("Event " + GetName());
		eventUI = go.AddComponent<EventUI>();
		go.AddComponent<Vagrus.GameEventHolder>().Event = this;
		stack.Add(this);
		eventUI.PrepareNewEvent(this);
		eventUI.Show(true);
		if (Game.IsTest()) AddLog(String.TestBlock("<link=event_" + ID + ">" + GetName() + "</link>") + "\n");
		game.caravan.InvalidateUI();
		SelectStep(steps[startStep]);
	}

	/// <summary>
	/// Adds text to the log shown in the window; the codex entries it links to become known.
	/// </summary>
	public void AddLog(string text)
	{
		textLog += text;
		const string codexLink = "<link=codex_";
		for (int i = text.IndexOf(codexLink); i >= 0; i = text.IndexOf(codexLink, i))
		{
			i += codexLink.Length;
			int end = text.IndexOf('>', i);
			if (end < 0) break;
			CodexEntry codex = AirTableItem<CodexEntry>.FindByUID(text.Substring(i, end - i));
			if (codex) codex.MarkAsAvailable();
		}
	}

	public void SelectStep(EventStep step)
	{
		curStep = step;
		CountStep(step, game.calendar.GetDayStamp());
		float start = eventUI.GetTextHeight();
		if (Game.IsTest()) AddLog(String.TestBlock("<link=step_" + step.ID + ">" + step.GetName() + "</link>") + "\n");
		AddLog(Game.FormatText(step.description) + "\n");
		eventUI.UpdateScrollTarget();
		eventUI.SelectStep(step);
		if (eventUI.CurrentChoiceButtonCount == 0) eventUI.AddEndButton();
		eventUI.UpdateScrollTarget(true, eventUI.GetTextHeight() - start);
	}

	/// <summary>
	/// Whether the choice may be taken: its conditions hold and its own trigger limits allow it.
	/// </summary>
	public bool CanSelectChoice(EventStep step, EventChoice choice, int choiceIdx)
	{
		DependencyBlock block = choice.dependency.AddDependencyBlock(choice.GetAutoDependencyBlock());
		if (CheckBlock(block, this, triggerNode, CityEventType.None) != FailReason.Success) return false;
		int max = choice.dependency.GetMaxTrigger();
		if (max > 0 && GetChoiceTriggerCount(step, choiceIdx) >= max) return false;
		int dayfreq = choice.dependency.GetDayFreq();
		int elapsed = GetLastChoiceTriggerDayElapsed(step, choiceIdx);
		if (dayfreq > 0 && elapsed != -1 && elapsed < dayfreq) return false;
		return choice.heroselect.mode != HeroSelectMode.Select || game.caravan.GetDepoyableCompanions() >= choice.heroselect.min;
	}

	internal bool SelectChoice(EventStep step, int choiceIdx)
	{
		if (ended || step != curStep || !IsInputEnabled() || choiceIdx < 1 || choiceIdx > step.choices.Count) return false;
		EventChoice choice = step.choices[choiceIdx - 1];
		if (!CanSelectChoice(step, choice, choiceIdx)) return false;
		if (choice.heroselect.mode == HeroSelectMode.Select)
		{
			eventUI.OpenHeroSelectUI(choice.heroselect, idx => ResolveChoice(step, idx), choiceIdx);
			return true;
		}
		if (choice.heroselect.mode == HeroSelectMode.Deselect) game.caravan.heroselects.Clear();
		return ResolveChoice(step, choiceIdx);
	}

	/// <summary>
	/// Takes the choice: logs it, then fights its combat, rolls its test or goes on with its
	/// outcome.
	/// </summary>
	bool ResolveChoice(EventStep step, int choiceIdx)
	{
		EventChoice choice = step.choices[choiceIdx - 1];
		CountChoice(step, choiceIdx, game.calendar.GetDayStamp());
		eventUI.RemoveUnusedChoicesFromLog(choiceIdx);
		AddLog("\n<indent=5%><i>" + Game.FormatText(choice.GetDescription()) + "</i></indent>\n");
		foreach (CustomScript custom in choice.customs)
			if (custom.paramlist.Count >= 2) TweakFunctions.ExecuteCustomAction(custom.paramlist[0], custom.paramlist[1]);
		RunAction(choice.auto);
		if (ended) return true;

		if (choice.combat.templates.Count > 0)
		{
			combatStep = new CombatStep(step, choiceIdx, null, null, null, null, choice.success, choice.fail);
			List<CombatBack> backs = choice.combat.backgrounds;
			int deployMax = choice.combat.MAX_MAX > 0 ? Game.GetRandomIncludeMax(choice.combat.MAX_MIN, choice.combat.MAX_MAX) : 0;
			game.StartHeroCombat(CombatEnded, choice.combat.templates[Game.GetRandom(0, choice.combat.templates.Count)], null, backs.Count > 0 ? backs[Game.GetRandom(0, backs.Count)] : null, deployMax);
			return true;
		}
		if (choice.crewcombat.templates.Count > 0)
		{
			combatStep = new CombatStep(step, choiceIdx, null, null, null, null, choice.success, choice.fail);
			crewCombatRunning = true;
			if (IsTask()) choice.crewcombat.SetInitByTask(GetEventTaskInstance());
			game.StartCrewCombat(choice.crewcombat, this);
			return true;
		}

		int chance = step.ComputeTestChance(choice.test);
		if (chance > 0)
		{
			chance = EventTweak.EnhancedTestChanceForceEnhance(chance, EventUI.UsingEnhance1, EventUI.UsingEnhance2);
			EventUI.ResetEnhance();
			bool success = Game.Test(chance);
			if (choice.test.type != ChoiceTestType.Hidden) AddLog("<b>" + (success ? "Success" : "Failure") + "</b>\n");
			RunOutcome(success ? choice.success : choice.fail);
		}
		else RunOutcome(choice.next.exists ? choice.next : choice.end);
		return true;
	}

	void CombatEnded()
	{
		CombatStep step = combatStep;
		combatStep = null;
		crewCombatRunning = false;
		if (step == null || ended) return;
		if (!eventUI.IsVisible()) eventUI.Show(true, true);
		bool success = game.combatResult == CombatResult.Success;
		AddLog("<b>" + (success ? "Victory" : "Defeat") + "</b>\n");
		RunOutcome(success ? step.successAction : step.failAction);
	}

	/// <summary>
	/// Called every frame by the event's GameEventHolder: a crew combat started by a choice is
	/// followed until it is over.
	/// </summary>
	public void Update()
	{
		if (crewCombatRunning && !game.crewCombat.IsRunning()) CombatEnded();
	}

	/// <summary>
	/// Applies the outcome and goes to its next step (one of them at random), or offers the end.
	/// </summary>
	void RunOutcome(ChoiceAction action)
	{
		RunAction(action);
		if (ended) return;
		if (action.steps.Count > 0) SelectStep(action.steps[Game.GetRandom(0, action.steps.Count)]);
		else
		{
			eventUI.UpdateScrollTarget();
			eventUI.AddEndButton();
		}
	}

	void RunAction(ChoiceAction action)
	{
		if (!action.exists) return;
		inEndAction = true;
		// Each outcome goes through the schedule: it runs at once, or after its afterdays.
		foreach (JournalAction a in action.journals) { a.rvalue = Roll(a.value, a.value2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (PerkAction a in action.perks) game.ScheduleAction(a, a.afterdays, false);
		foreach (GoodsAction a in action.goods) game.ScheduleAction(a, a.afterdays, false);
		foreach (GearAction a in action.gears) { a.rvalue = Roll(a.value, a.value2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (ItemAction a in action.items) { a.rvalue = Roll(a.value, a.value2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (FactionAction a in action.factions) { a.rvalue = Roll(a.value, a.value2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (EquipmentAction a in action.equipments) game.ScheduleAction(a, a.afterdays, false);
		foreach (CharacterAction a in action.characters) game.ScheduleAction(a, a.afterdays, false);
		foreach (PassengerAction a in action.passengers) game.ScheduleAction(a, a.afterdays, false);
		foreach (NodeAction a in action.nodes) { a.rnode = Node.FindByUID(a.node); a.rfreshvalue = Roll(a.freshvalue, a.freshvalue2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (RegionAction a in action.regions) game.ScheduleAction(a, a.afterdays, false);
		foreach (LineAction a in action.lines) game.ScheduleAction(a);
		foreach (RumorAction a in action.rumors) game.ScheduleAction(a, a.afterdays, false);
		foreach (PropertyAction a in action.properties)
		{
			a.rvalue = Roll(a.value, a.value2);
			a.rcharacter = a.character;
			game.ScheduleAction(a, a.afterdays, false);
		}
		foreach (TaskAction a in action.tasks) { a.rvalue = Roll(a.value, a.value2); game.ScheduleAction(a, a.afterdays, false); }
		foreach (LeaderAction a in action.leaders) game.ScheduleAction(a, a.afterdays, false);
		foreach (VariableAction a in action.vars) game.ScheduleAction(a, a.afterdays, false);
		foreach (AchievementAction a in action.achievements) game.ScheduleAction(a, false);
		if (action.removecontraband) game.caravan.cargo.RemoveContraband();
		if (action.choiceAttribute != ChoiceAttribute.None) game.caravan.RunMoralityAction(action.choiceAttribute);
		if (action.taskstatus != TaskStatus.None && GetEventTaskInstance() != null) GetEventTaskInstance().SetStatus(action.taskstatus, true);
		if (action.stay) game.caravan.staySettlementFromEvent = true;
		if (action.leave) leave = true;
		nextEvents.AddRange(action.events);
		inEndAction = false;
		if (action.gameover) { End(false); game.GameOver(); }
		else if (action.wingame) { End(false); game.WinGame(); }
	}

	/// <summary>
	/// value, or a value drawn from value to value2 when a range is given.
	/// </summary>
	static int Roll(int value, int value2) => value2 != 0 && value2 > value ? Game.GetRandomIncludeMax(value, value2) : value;

	/// <summary>
	/// Closes the event. With callback set it then leaves the settlement or camps as its outcome
	/// asked, and opens the event it leads to, or runs the callback.
	/// </summary>
	public void End(bool withCallback = true)
	{
		if (ended) return;
		// The hero combat of a choice closes every window as it loads: the event is only hidden, and
		// comes back when the fight is over (CombatEnded).
		if (!withCallback && combatStep != null && Game.phase == GamePhase.LoadingCombat)
		{
			eventUI.Show(false, true);
			return;
		}
		ended = true;
		stack.Remove(this);
		curStep = null;
		if (eventUI)
		{
			eventUI.CloseHeroSelectUI(false);
			eventUI.Kill();
			eventUI.enabled = false;
			UnityEngine.Object.Destroy(eventUI.gameObject);
		}
		eventUI = null;
		// A settlement's story that is told once leaves its list as it ends.
		if (occurrences.Contains(EventOccurrence.City)) game.caravan.UpdateAvailableCityEvents();
		if (!withCallback) return;
		if (leave) game.caravan.LeaveSettlement(true);
		if (campDays > 0) game.camp.CampDays(campDays);
		if (nextEvents.Count > 0) TriggerNewEvent(nextEvents[0], triggerNode, callback);
		else callback?.Invoke();
	}
}
