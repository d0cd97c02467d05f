/*
 * Keeps a character's perk levels and the records of past events, steps, choices and tutorials,
 * and converts those records to and from save forms. PerkEntry splits a level into a base part,
 * clamped to the perk's maximum, and an effect part added on top, and builds tooltip text that is
 * cached when no character is involved. Runtime records resolve their saved string UIDs back into
 * data items through FindByUID. Each save class turns a live reference into its ID, or into an
 * empty string when the reference tests false.
 */
using Vagrus.Data;
using Vagrus.Data.Model;

public class PerkEntry
{
	public Perk		perk;
	/// <summary>
	/// Bought level; it may exceed perk.maxLevel when built unclamped or loaded from a save,
	/// because reads clamp it again by default.
	/// </summary>
	private int		baselevel;
	/// <summary>
	/// Bonus levels from other sources; writes never clamp it, and both save constructors reset it
	/// to zero.
	/// </summary>
	private int		effectlevel;
	public int		dummylevel;

	/// <summary>
	/// With clamped set, a base level above perk.maxLevel is cut down to it; values below zero are
	/// kept.
	/// </summary>
	public PerkEntry(Perk perk, int baselevel = 1, int effectlevel = 0, bool clamped = true)
	{
		this.perk = perk;
		this.baselevel = baselevel;
		this.effectlevel = effectlevel;
		if (clamped && this.baselevel > perk.maxLevel)
			this.baselevel = perk.maxLevel;
	}

	public PerkEntry(PerkEntrySave entrySave)
	{
		perk = Perk.FindByUID(entrySave.perk);
		// The saved level is taken as is; GetBaseLevel clamps it when read.
		baselevel = entrySave.baselevel;
		effectlevel = 0;
	}

	public PerkEntry(PerkEntryOldSave entrySave)
	{
		perk = Perk.FindByUID(entrySave.perk);
		baselevel = entrySave.level;
		effectlevel = 0;
	}

	/// <summary>
	/// With clamped set the result stays in 0 to perk.maxLevel: adding -5 to 2 gives 0, and adding
	/// 5 to 2 on a three-level perk gives 3.
	/// </summary>
	public void AddBase(int add = 1, bool clamped = true)
	{
		baselevel += add;
		if (clamped)
		{
			if (baselevel > perk.maxLevel)
				baselevel = perk.maxLevel;
			if (baselevel < 0)
				baselevel = 0;
		}
	}

	public void AddEffect(int add = 1)
	{
		effectlevel += add;
	}

	public void SetEffect(int set = 0)
	{
		effectlevel = set;
	}

	public string GetName()
	{
		return perk.GetName();
	}

	public string GetNameAndLevel()
	{
		// A total of 1 shows only the name and a trailing space; any other total, including 0,
		// gets ToRoman appended.
		return perk.GetName() + " " + (GetLevel() == 1 ? "" : GetLevel().ToRoman());
	}

	public int GetLevel(bool clamped = true)
	{
		// With the default clamping a combat trait's total never passes perk.maxLevel, because
		// GetEffectLevel trims the effect part against the raw base level.
		return GetBaseLevel(clamped) + GetEffectLevel();
	}

	public int GetBaseLevel(bool clamped = true)
	{
		if (clamped && (baselevel > perk.maxLevel))
			return perk.maxLevel;
		return baselevel;
	}

	/// <summary>
	/// For combat traits the effect part is cut so that base plus effect stays within
	/// perk.maxLevel, never below zero: with maxLevel 3, base 2 and effect 3 the balance is 5, the
	/// excess 2, and 1 is returned. A virtualLevel other than -1 replaces the stored base in this
	/// check.
	/// </summary>
	public int GetEffectLevel(int virtualLevel = -1)
	{
		if (perk.type == PerkType.CombatTrait)
		{
			int balance = effectlevel + (virtualLevel != -1 ? virtualLevel : baselevel);
			if (balance > perk.maxLevel)
				return UnityEngine.Mathf.Max((effectlevel - (balance - perk.maxLevel)), 0);
		}
		return effectlevel;
	}

	//
	// Text cache related
	//

	public static TextCache textCache = new TextCache();

	public string GetTooltip(Character character = null)
	{
		// The cache key is the perk ID plus the total level, so the character (and its dependency
		// text) is not part of the key; only tooltips built without a character are cached.
		string key = perk.GetID() + GetLevel().ToString();
		string result = character == null ? textCache.Get(key) : null;
		if (result != null)
		{
			return result;
		}

		// The header puts the name and level in bold, sized by VisualTweak.TooltipHeaderSize;
		// effects follow, then the description if it is non-empty.
		result = "<b><size=" + VisualTweak.TooltipHeaderSize + "%>" + GetNameAndLevel() + "</size></b>";
		result += perk.FormatEffects();
		if (perk.description.Length > 0)
			result += "\n\n" + perk.GetDescription();
		if (character != null)
			result += perk.FormatDependency(GetBaseLevel(), character);

		if (character == null)
			textCache.Add(key, result);

		return result;
	}

	public string GetTooltip(Character character, VirtualPerk virtualPerk)
	{
		// Uses keys of its own, and caches only when neither character nor virtualPerk is given.
		string key = "|virtual|" + perk.GetID() + GetLevel().ToString();
		string result = (character == null && virtualPerk == null) ? textCache.Get(key) : null;
		if (result != null)
		{
			return result;
		}

		result = "<b><size=" + VisualTweak.TooltipHeaderSize + "%>" + GetNameAndLevel() + "</size></b>";
		result += perk.FormatEffects();
		if (perk.description.Length > 0)
			result += "\n\n" + perk.GetDescription();
		// Unlike the other overload, dependency text is appended even when character and
		// virtualPerk are both null.
		result += perk.FormatDependency(GetBaseLevel(), character, virtualPerk);

		if (character == null && virtualPerk == null)
			textCache.Add(key, result);

		return result;
	}

	// dummy level
	public int GetDummmyLevel()
	{
		return dummylevel;
	}

	public void SetDummyLevel(int level)
	{
		dummylevel = level;
	}
}

public class EventHistory
{
	public int				daystamp;
	public GameEvent		gameEvent;
	public Node				node;

	public EventHistory(GameEvent gameEvent, Node node, int daystamp)
	{
		this.gameEvent = gameEvent;
		this.node = node;
		this.daystamp = daystamp;
	}

	public EventHistory(EventHistorySave historySave)
	{
		// The stored strings are passed to the lookups unchanged, including the empty string
		// written for a missing reference.
		gameEvent = AirTableItem<GameEvent>.FindByUID(historySave.gameEvent);
		node = Node.FindByUID(historySave.node);
		daystamp = historySave.daystamp;
	}
}

public class TriggerCount
{
	public GameEvent		gameEvent;
	public int				count;
	public int				totalcount;
	public int				daystamp;

	/// <summary>
	/// A new counter stands for its first trigger, so count and totalcount both start at 1.
	/// </summary>
	public TriggerCount(GameEvent gameEvent, int daystamp)
	{
		this.gameEvent = gameEvent;
		count = 1;
		totalcount = 1;
		this.daystamp = daystamp;
	}

	public TriggerCount(TriggerCountSave countSave)
	{
		gameEvent = AirTableItem<GameEvent>.FindByUID(countSave.gameEvent);
		count = countSave.count;
		totalcount = countSave.totalcount;
		daystamp = countSave.daystamp;
	}
}

public class StepTriggerCount
{
	public EventStep		step;
	public int				count;
	public int				totalcount;
	public int				daystamp;

	public StepTriggerCount(EventStep step, int daystamp)
	{
		this.step = step;
		count = 1;
		totalcount = 1;
		this.daystamp = daystamp;
	}

	public StepTriggerCount(StepTriggerCountSave countSave)
	{
		step = AirTableItem<EventStep>.FindByUID(countSave.step);
		count = countSave.count;
		totalcount = countSave.totalcount;
		daystamp = countSave.daystamp;
	}
}

public class ChoiceTriggerCount
{
	public EventStep		step;
	public int				idx;
	public int				count;
	public int				totalcount;
	public int				daystamp;

	public ChoiceTriggerCount(EventStep step, int idx, int daystamp)
	{
		this.step = step;
		this.idx = idx;
		count = 1;
		totalcount = 1;
		this.daystamp = daystamp;
	}

	public ChoiceTriggerCount(ChoiceTriggerCountSave countSave)
	{
		step = AirTableItem<EventStep>.FindByUID(countSave.step);
		idx = countSave.idx;
		count = countSave.count;
		totalcount = countSave.totalcount;
		daystamp = countSave.daystamp;
	}
}

[System.Serializable]
public class EventHistorySave
{
	public int			daystamp;
	public string		gameEvent;
	public string		node;

	public EventHistorySave(EventHistory eventHistory)
	{
		// The cast makes the condition use AirTableItem's truth test; a missing event is saved as
		// an empty string, not null.
		gameEvent = ((AirTableItem<GameEvent>) eventHistory.gameEvent) ? eventHistory.gameEvent.ID : "";
		node = eventHistory.node ? eventHistory.node.uid : "";
		daystamp = eventHistory.daystamp;
	}
}

[System.Serializable]
public class StepHistorySave
{
	public int			daystamp;
	public string		step;

	public StepHistorySave(StepHistory stepHistory)
	{
		step = ((AirTableItem<EventStep>) stepHistory.step) ? stepHistory.step.ID : "";
		daystamp = stepHistory.daystamp;
	}
}

[System.Serializable]
public class ChoiceHistorySave
{
	public int			daystamp;
	public int			idx;
	public string		step;

	public ChoiceHistorySave(ChoiceHistory choiceHistory)
	{
		step = ((AirTableItem<EventStep>)choiceHistory.step) ? choiceHistory.step.ID : "";
		idx = choiceHistory.idx;
		daystamp = choiceHistory.daystamp;
	}
}

[System.Serializable]
public class TriggerCountSave
{
	public string		gameEvent;
	public int			count;
	public int			totalcount;
	public int			daystamp;

	public TriggerCountSave(TriggerCount triggerCount)
	{
		gameEvent = ((AirTableItem<GameEvent>) triggerCount.gameEvent) ? triggerCount.gameEvent.ID : "";
		count = triggerCount.count;
		totalcount = triggerCount.totalcount;
		daystamp = triggerCount.daystamp;
	}
}

[System.Serializable]
public class StepTriggerCountSave
{
	public string		step;
	public int			count;
	public int			totalcount;
	public int			daystamp;

	public StepTriggerCountSave(StepTriggerCount triggerCount)
	{
		step = ((AirTableItem<EventStep>)triggerCount.step) ? triggerCount.step.ID : "";
		count = triggerCount.count;
		totalcount = triggerCount.totalcount;
		daystamp = triggerCount.daystamp;
	}
}

[System.Serializable]
public class ChoiceTriggerCountSave
{
	public string			step;
	public int				idx;
	public int				count;
	public int				totalcount;
	public int				daystamp;

	public ChoiceTriggerCountSave(ChoiceTriggerCount triggerCount)
	{
		step = ((AirTableItem<EventStep>)triggerCount.step) ? triggerCount.step.ID : "";
		idx = triggerCount.idx;
		count = triggerCount.count;
		totalcount = triggerCount.totalcount;
		daystamp = triggerCount.daystamp;
	}
}

[System.Serializable]
public class TutorialHistorySave
{
	public string		tutorial;

	public TutorialHistorySave(Tutorial tutorial)
	{
		// Tutorials are saved by airtableUID, where the other save classes use ID or uid.
		this.tutorial = tutorial ? tutorial.airtableUID : "";
	}
}

[System.Serializable]
public class TradeHistoryOld
{
	public string		uid;
	public bool			buy;
	public int			price;
	public int			qty;
	public int			daystamp;

	public TradeHistoryOld()
	{}
}
