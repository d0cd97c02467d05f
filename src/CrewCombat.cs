using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vagrus;
using TMPro;

public class CrewCombat
{
	/// <summary>
	/// Shared Game instance used for caravan, camp and map access; being static it is the same for
	/// every CrewCombat object and must be assigned before any method here touches game.caravan.
	/// </summary>
	public static Game game;

	//vars
	public CrewCombatUI crewCombatUI;
	public CrewCombatOpenUI crewCombatOpenUI;
	public CrewCombatFightUI crewCombatFightUI;
	/// <summary>
	/// Active template, set by either Begin overload and cleared by Reset, so code that reads
	/// template fields only gets meaningful values between Begin and End.
	/// </summary>
	public CrewCombatTemp template;
	public GameEvent gameEvent;
	/// <summary>
	/// Set only by the Begin overload that receives a choice and null when combat starts straight
	/// from a template, which is why the task, disposition and deal checks below test it for null
	/// first.
	/// </summary>
	private ChoiceCrewCombat choiceCrewCombat;

	/// <summary>
	/// Random seed captured in _Begin and handed to Game.TestRandomize each time the Open status is
	/// entered.
	/// </summary>
	int initialSeed;

	CrewCombatStatus status;

	/// <summary>
	/// Attributes that carry effects, rebuilt from scratch by CollectAttributesWithEffects after
	/// every attribute change.
	/// </summary>
	List<CrewCombatAttribute> attributesWithEffects = new List<CrewCombatAttribute>();

	/// <summary>
	/// Per-property indexes of effect sources for attributes, template effects and selected
	/// actions; each is cleared and rebuilt by its collector, and the public getters return the
	/// stored list itself or null when a property has no entry.
	/// </summary>
	Dictionary<Prop,List<EffectSource>> attrEffectSrcD = new Dictionary<Prop, List<EffectSource>>();
	Dictionary<Prop,List<EffectSource>> activeEffectSrcD = new Dictionary<Prop, List<EffectSource>>();
	Dictionary<Prop,List<EffectSource>> actionEffectSrcD = new Dictionary<Prop, List<EffectSource>>();

	/// <summary>
	/// Caches filled by GetCharacterUnits; an empty list means not built yet, so ResetCharacters
	/// clears both lists to force a rebuild.
	/// </summary>
	List<CharacterUnit> playerCharacters = new List<CharacterUnit>();
	List<CharacterUnit> enemyCharacters = new List<CharacterUnit>();

	/// <summary>
	/// abort is the exit that has taken effect and drives GetAbortReason, IsDealActive and the deal
	/// logic; scheduledAbort is filled by SurrenderTest or RetreatTest during a round and read by
	/// ScheduleAbort once the round animations have played.
	/// </summary>
	public CrewCombatAbort abort;
	public CrewCombatAbort scheduledAbort; // applied after animations
	/// <summary>
	/// Current goal attribute per side; SetGoalAttribute removes the previous goal from the
	/// attribute list before storing a new one, so one goal per side is tracked here.
	/// </summary>
	CrewCombatAttribute goalAttribute;
	CrewCombatAttribute goalAttributeEnemy;

	/// <summary>
	/// Loot and loss tallies; RegisterStat writes to both, roundStat is replaced by ResetRoundStats
	/// at the start of rounds, and totalStat is replaced only by ResetTotalStats in _Begin.
	/// </summary>
	public PropStat roundStat;
	public PropStat totalStat;

	/// <summary>
	/// Pending status change with an execute time. ExecuteScheduledStatus applies it once Time.time
	/// reaches that time and then clears it, and while it is set ExecuteRound returns false so
	/// round loops stop.
	/// </summary>
	ScheduleStatus scheduleStatus;

	/// <summary>
	/// Round counter, 1 after Reset and _Begin and incremented at the end of each ExecuteRound.
	/// Rounds 1 to 3 are the basic rounds shown as Round n/3; from round 4 a Fight is in aftermath,
	/// and once the counter passes maxRounds (35) ReachMaxRounds ends the fight.
	/// </summary>
	int round;
	const int numBasicRounds = 3;
	const int numRounds = 4;
	const int maxRounds = 35;
	/// <summary>
	/// ExecuteRound and ScheduleAbort set this on destruction, retreat, a mobility exit, surrender
	/// or the round limit; ScheduleHealOrGameOver turns it into a scheduled Heal or End and clears
	/// it again.
	/// </summary>
	public bool healOrGameOverScheduled; // set true after animations walk into heal or gameover

	/// <summary>
	/// fleeExecuted is set by FleeSack and later picks an achievement in End; appeaseSuccessful is
	/// set by AppeaseTest and suppresses animations, damage logging and the end-of-round footer.
	/// </summary>
	bool fleeExecuted; // true when the combat was ended with flee or sack
	bool appeaseSuccessful;
	bool healExecuted;

	//containers
	public List<CrewCombatAction> actions = new List<CrewCombatAction>();
	public List<CrewCombatUnit> units;
	public List<CrewCombatGroup> groups;
	List<CrewCombatAction> actionsWithEffects = new List<CrewCombatAction>();
	List<PropQty> actionCosts = new List<PropQty>();
	public List<CrewCombatAttribute> extraGoalAttributes;

	List<CrewCombatAttribute> attributes;
	List<Effect> activeEffects = new List<Effect>();
	public List<DealCrew> dealCrewList = new List<DealCrew>();
	private List<DealType> dealGenerated = new List<DealType>();
	
	public List<CrewCombatGroup> endGroups;
	public List<PropQty> lootSchedule = new List<PropQty>();
	
	public DealType selectedDealType;

	List<Character> randomEnemyLeaders;
	List<Character> randomEnemyElites;
	List<Character> randomEnemyNormal;

	//combatResults
	public CombatProp enemyCombatProp;
	public CombatProp playerCombatProp;
	public EnemyProp enemyProp;

	CrewCombatLoot crewCombatLoot;
	bool wasCompanionCombat = false;
	bool ambush;
	bool playerIsAttacker;
	/// <summary>
	/// Damage aimed at the defending side's valuables rather than its units. ExecuteRound adds this
	/// round's target share, ExecuteDamage adds half of leftover unit damage in early rounds, and
	/// the take helpers spend it as they remove crew or cargo.
	/// </summary>
	public int accruedTargetDamage;

	/// <summary>
	/// Demand model: startDemand is what the attacking side wants, fulfilledDemand what has been
	/// taken or offered so far, and GetDemand returns their difference. Initialize computes both
	/// startFightDemand and, for a defending player, startFleeDemand, and GoFlee swaps startDemand
	/// to the flee value. initialcrave is the crave at the start and the denominator of
	/// GetCraveRate and GetAppeasedRate.
	/// </summary>
	public int startDemand;
	public float demandEqualiser;
	public int startFightDemand;
	public int startFleeDemand;
	public float fleeDemandFactor;
	public int fulfilledDemand;
	public int appeasedDemand;
	public int initialcrave;
	/// <summary>
	/// Snapshots taken in Initialize that serve as denominators for the rate getters; each getter
	/// returns 0 while its snapshot is 0 so nothing is divided by zero.
	/// </summary>
	int startTotalWorth;
	int startTemplateWorth;
	int startCombatStrengthPlayer;
	int startCombatStrengthEnemy;
	/// <summary>
	/// Running damage totals per dealing side: playerDamage and playerEnchantedDamage are dealt by
	/// the player to enemy units, enemyDamage and enemyEnchantedDamage by the enemy to player
	/// units. They are zeroed by Reset and _Begin, grow in ExecuteRound, and are adjusted by
	/// warding and ExecuteDMGRedistribution.
	/// </summary>
	int enemyDamage;
	int playerDamage;
	int playerEnchantedDamage;
	int enemyEnchantedDamage;
	/// <summary>
	/// Parts of the defending side's ward set aside each round by ExecuteWardReDistribution to
	/// absorb target damage against crew, cargo or beasts; ExecuteTargetWarding spends them.
	/// </summary>
	int crewWard;
	int cargoWard;
	int beastWard;

	//combatlog
	string AmbushResults1;
	/// <summary>
	/// Round log fragments filled while a round runs and written out by DumpRoundCombatLog.
	/// ResetRoundStats clears the test, ward, round-end and confidence texts, while the morale and
	/// ambush texts are cleared only by Reset.
	/// </summary>
	string AmbushResults2;
	string CriticalTestResultText;
	string WardingText;
	string roundendtext;
	string MoraleText1;
	string MoraleText2;
	string MoraleText3;
	string ConfidenceText1;
	string ConfidenceText2;
	string ConfidenceText3;

	//vars
	bool running;
	/// <summary>
	/// Queue of log rows: CombatLog appends, WriteCombatLog flushes them to the fight UI's right
	/// scroll and empties the queue.
	/// </summary>
	List<string> logpool;

	/// <summary>
	/// Set from outside; Update keeps the combat in LoadResources until this becomes true.
	/// </summary>
	public bool soundsLoaded = false;
	bool anyCrewForceArmed; // set true if crewforcestance given, for whole combat
	/// <summary>
	/// Guards the combat start sound so entering Open again in the same combat does not replay it;
	/// Reset clears it.
	/// </summary>
	bool combatStartSfxPlayed;

	const string continuesFightText = "Continues the Fight";
		
	//constructor
	public CrewCombat()
	{
		// Reset with running left false, so a freshly built instance reports IsRunning() as false
		// until Begin.
		Reset();
	}

	//static methods
	public static bool IsEnabled()
	{
		// Crew combat is enabled only after a day-count threshold that differs between vanilla and
		// prologue; any other game mode returns false.
		if (Game.IsVanilla()) return Game.game.calendar.GetDayCount(0, 0) > GeneralSettings.CC_StartDayCountVanilla();
		if (Game.IsPrologue()) return Game.game.calendar.GetDayCount(0, 0) > GeneralSettings.CC_StartDayCountPrologue();
		else return false;
	}

	//methods
	void Reset(bool running = false)
	{
		// Begin calls Reset(true) while the constructor, StartGame and End call Reset(), so
		// running is the only difference. The selected actions and actionCosts are not cleared
		// here; RemoveAllActions does that.
		this.running = running;

		//vars
		status = CrewCombatStatus.Initialize;

		// Both exits are dropped so no abort from an earlier combat leaks into deal or heal logic.
		abort = null;
		scheduledAbort = null;

		//containers
		units = new List<CrewCombatUnit>();
		// Fresh lists rather than Clear, so any list handed out earlier by a getter keeps its old
		// contents.
		groups = new List<CrewCombatGroup>();
		attributes = new List<CrewCombatAttribute>();
		attributesWithEffects = new List<CrewCombatAttribute>();
		actionsWithEffects = new List<CrewCombatAction>();
		extraGoalAttributes = new List<CrewCombatAttribute>();
		activeEffects = new List<Effect>();

		goalAttribute = null;
		goalAttributeEnemy = null;
		startDemand = 0;
		demandEqualiser = 1f;
		startFightDemand = 0;
		startFleeDemand = 0;
		fleeDemandFactor = 0f;
		fulfilledDemand = 0;
		appeasedDemand = 0;
		initialcrave = 0;
		startTotalWorth = 0;
		startTemplateWorth = 0;
		startCombatStrengthPlayer = 0;
		startCombatStrengthEnemy = 0;
		playerDamage = 0;
		enemyDamage = 0;
		playerEnchantedDamage = 0;
		enemyEnchantedDamage = 0;
		crewWard = 0;
		cargoWard = 0;
		beastWard = 0;

		// Round numbering starts at 1; GetRoundText and the aftermath checks depend on that base.
		round = 1;
		healOrGameOverScheduled = false;

		fleeExecuted = false;
		appeaseSuccessful = false;
		healExecuted = false;
		anyCrewForceArmed = false;

		choiceCrewCombat = null;
		template = null;

		// ended properties
		playerCombatProp = new CombatProp();
		enemyCombatProp = new CombatProp();
		enemyProp = new EnemyProp();
		// A new loot helper bound to this object for each reset, so loot state from an earlier
		// combat is not reused.
		crewCombatLoot = new CrewCombatLoot(this);

		// ended containers
		victoryPointRows = new List<VictoryPointRow>();

		//combatlogreset
		AmbushResults1 = "";
		AmbushResults2 = "";
		CriticalTestResultText = "";
		WardingText = "";
		roundendtext = "";
		MoraleText1 = "";
		MoraleText2 = "";
		MoraleText3 = "";
		ConfidenceText1 = "";
		ConfidenceText2 = "";
		ConfidenceText3 = "";

		combatStartSfxPlayed = false;

		//vars
		lootSchedule.Clear();

		//logpool
		logpool = new List<string>();

		// Clears the deal selection, the generated-deal memory and the proposed crew list
		// together.
		ResetDeal();

		//tests or debugs
		Property.ClampAll();
	}

	//register statistics (for total and per round)
	void RegisterStat(Prop prop, int qty)
	{
		// Each gain or loss is recorded twice: roundStat feeds the per-round grab lines in
		// DumpRoundCombatLog, totalStat covers the whole combat. Callers pass the signed quantity,
		// negative for the player's losses and positive for gains.
		roundStat.Register(prop, qty);

		totalStat.Register(prop, qty);
	}

	void RegisterStat(Goods goods, int qty) //used for the goods
	{
		roundStat.Register(goods, qty);

		totalStat.Register(goods, qty);
	}

	/// <summary>
	/// Set through AnyCrewForceArmed and only cleared by Reset, so it holds for the rest of the
	/// combat once any crew-force stance was given.
	/// </summary>
	public bool IsAnyCrewForceArmed()
	{
		return anyCrewForceArmed;
	}

	public void AnyCrewForceArmed()
	{
		anyCrewForceArmed = true;
	}

	/// <summary>
	/// Returns null for CrewSide.Unknown, so callers such as AddVictoryPoints and ExecuteEndStatus
	/// must pass Player or Enemy.
	/// </summary>
	public CombatProp GetCombatProp(CrewSide side)
	{
		if (side == CrewSide.Player) return playerCombatProp;
		if (side == CrewSide.Enemy) return enemyCombatProp;
		else return null;
	}

	/// <summary>
	/// Maps a side to its opponent; Unknown maps to Unknown.
	/// </summary>
	public CrewSide GetOppositeSide(CrewSide side)
	{
		switch (side)
		{
			case CrewSide.Player: return CrewSide.Enemy;
			case CrewSide.Enemy: return CrewSide.Player;
		}
		return CrewSide.Unknown;
	}

	public int GetRound()
	{
		return round;
	}

	/// <summary>
	/// Counts rows already written to the UI scroll, not rows still queued in logpool.
	/// </summary>
	public bool IsCombatLogEmpty()
    {
		return crewCombatFightUI.rightScroll.CountLogRows() == 0;
    }

	public void CombatLog(string row = "", bool aftermathLogEnabled = false)
    {
		// During aftermath rounds rows are dropped unless the caller opts in, which keeps the
		// repeated aftermath rounds out of the log. The empty default row is how CombatLogHeader
		// inserts a blank line between sections.
		if (IsAftermath() && !aftermathLogEnabled) return;
		logpool.Add(row);
    }

	public void WriteCombatLog()
    {
		// Rows go to the UI in the order they were queued.
		foreach (var log in logpool) crewCombatFightUI.rightScroll.AddLog(log);		
		logpool.Clear();
    }

	/// <summary>
	/// Drops queued rows and, when a fight UI exists, the rows already shown.
	/// </summary>
	void ClearCombatLog()
    {
		logpool.Clear();
		if (crewCombatFightUI != null) crewCombatFightUI.rightScroll.ClearLog();
    }

	public void CombatLogDebug(string row, bool aftermathLogEnabled = false)
    {
		// Only in test builds; the row is wrapped in a colour tag and still obeys the aftermath
		// filter of CombatLog.
		if (Game.IsTest()) CombatLog($"<color=#c33>{row}</color>",aftermathLogEnabled);
    }
	public CrewCombatStatus GetStatus()
	{
		return status;
	}

	/// <summary>
	/// Changes status and runs the entry handler of the new status. A request for Heal while the
	/// template has HealRestriction.NoHeal is redirected by a recursive call to End, whose handler
	/// and UI invalidation run in that inner call before this one returns.
	/// </summary>
	public void SetStatus(CrewCombatStatus _status)
	{
		// The debug row is logged before the equality check, so even a call that changes nothing
		// leaves a trace in test builds.
		CombatLogDebug($" current status={status.ToString()} new status={_status.ToString()}");
		// Setting the current status again returns here; leaving Flee first tears down the cargo
		// offer UI and reapplies the crew and item offers through RemoveFleeStatus before the new
		// status is entered.
		if (status == _status) return;

		// remove flee status
		if (status == CrewCombatStatus.Flee) RemoveFleeStatus();

		// fast forward to end
		if (_status == CrewCombatStatus.Heal && template.healRestriction == HealRestriction.NoHeal) { SetStatus(CrewCombatStatus.End); return; }
		else status = _status;

		// enter new status
		if (status == CrewCombatStatus.LoadResources) ExecuteLoadResourcesStatus();
		// LoadResources is tested in its own if, so this else-chain starts at Open; Sack and
		// Initialize have no entry handler.
		if (status == CrewCombatStatus.Open) ExecuteOpenStatus();
		else if (status == CrewCombatStatus.OpenGoal) ExecuteOpenGoalStatus();
		else if (status == CrewCombatStatus.Fight) ExecuteFightStatus();
		else if (status == CrewCombatStatus.FleeFight) ExeceuteFleeFightStatus();
		else if (status == CrewCombatStatus.Heal) ExecuteHealStatus();
		else if (status == CrewCombatStatus.End) ExecuteEndStatus();
		else if (status == CrewCombatStatus.Flee) ExecuteFleeStatus();

		// Invalidating the caravan UI after a real change makes property-driven panels re-read the
		// new status.
		game.caravan.InvalidateUI();

		//tests or debugs
		Property.ClampAll();
	}

	/// <summary>
	/// Replaces the goal for one side: the old goal is removed from the attribute list before the
	/// new one goes through AddNewAttribute, which refuses it if that side already holds an
	/// attribute of the same select group. Passing CrewSide.Unknown replaces neither stored goal
	/// but still adds the attribute.
	/// </summary>
	public void SetGoalAttribute(CrewCombatAttribute attribute, CrewSide side = CrewSide.Player)
	{
		if (side == CrewSide.Player)
		{
			if (goalAttribute) RemoveAttribute(goalAttribute, CrewSide.Player);
			goalAttribute = attribute;
		}
		if (side == CrewSide.Enemy)
		{
			if (goalAttributeEnemy) RemoveAttribute(goalAttributeEnemy, CrewSide.Enemy);
			goalAttributeEnemy = attribute;
		}
		AddNewAttribute(attribute, side);

		// The first call that finds startDemand at 0 computes it and the initial crave; later
		// calls keep those values, and Initialize overwrites them with its own figures. The out
		// chance from GetStartDemand is discarded.
		if (startDemand == 0)
        {
			startDemand = GetStartDemand(out float dummyOfCourse);
			initialcrave = GetCrave();
        }

		//tests or debugs
		Property.ClampAll();
	}

	/// <summary>
	/// Copies the list and sorts mandatory and ambush attributes ahead of the rest; only two
	/// optional non-ambush attributes are compared by title, while two mandatory or ambush
	/// attributes both answer -1, so their order among themselves is left to the sort.
	/// </summary>
	public List<CrewCombatAttribute> SortAttributes(List<CrewCombatAttribute> sourceAttributes)
	{
		List<CrewCombatAttribute> effectiveAttributes = new List<CrewCombatAttribute>();
		foreach (var attribute in sourceAttributes) effectiveAttributes.Add(attribute);
		effectiveAttributes.Sort(delegate (CrewCombatAttribute a, CrewCombatAttribute b)
		{
			if (a.type != AttributeType.Mandatory && !a.IsAmbush())
			{
				if (b.type != AttributeType.Mandatory && !b.IsAmbush()) return a.GetTitle().CompareTo(b.GetTitle());
				return 1;
			}
			return -1;
		}
		);
		return effectiveAttributes;
	}

	void ExecuteLoadResourcesStatus()
	{
	}

	void ExecuteOpenStatus()
	{
		// The start sound plays once per combat; Reset clears the flag.
		if (!combatStartSfxPlayed)
		{
			combatStartSfxPlayed = true;
			PlaySfx(SfxAsset.CrewCombatStart);
		}
		// Hands the seed captured in _Begin to Game.TestRandomize each time Open is entered.
		Game.TestRandomize(initialSeed);
	}

	void ExecuteOpenGoalStatus()
	{
	}

	void ExecuteFightStatus()
	{
	}

	void ExecuteHealStatus()
	{
		// The Healing header is written to the UI immediately; when a deal with the enemy is
		// possible, the deal UI is built on the fight screen as well.
		CombatLogHeader("Healing");
		WriteCombatLog();
		if (Game.IsAnyTutorial()) Game.game.caravan.ShowTutorialCrewCombatHeal();

		if (IsDealActive()) crewCombatFightUI.BuildDealWithTheEnemy();
	}

	void ExeceuteFleeFightStatus()
	{
	}

	public bool IsOpen()
	{
		return status == CrewCombatStatus.Open;
	}

	public bool IsOpenGoal()
	{
		return status == CrewCombatStatus.OpenGoal;
	}

	public bool IsFight()
	{
		return status == CrewCombatStatus.Fight;
	}

	public bool IsFleeFight()
	{
		return status == CrewCombatStatus.FleeFight;
	}

	/// <summary>
	/// Sack shares the flee handling in several places: CalculateFightChances, AppeaseOffer and the
	/// offer filters test this combined check.
	/// </summary>
	public bool IsFleeOrSack()
	{
		return status == CrewCombatStatus.Flee || status == CrewCombatStatus.Sack;
	}

	public bool IsFlee()
	{
		return status == CrewCombatStatus.Flee;
	}

	public bool IsSack()
	{
		return status == CrewCombatStatus.Sack;
	}

	public bool IsHeal()
	{
		return status == CrewCombatStatus.Heal;
	}

	public bool IsEnd()
	{
		return status == CrewCombatStatus.End;
	}

	/// <summary>
	/// side is written on every call and is Unknown when no abort has happened.
	/// </summary>
	public AbortReason GetAbortReason(out CrewSide side)
	{
		side = CrewSide.Unknown;
		if (abort == null) return AbortReason.None;
		side = abort.side;
		return abort.reason;
	}

	/// <summary>
	/// A deal needs the feature switch, the Heal status unless checkstatus is false, and an abort
	/// on the enemy side, and either of two enemy attributes rules it out. Flee and Retreat shrink
	/// the enemy crew available for a deal by the caravan's Chase property; Surrender keeps all of
	/// them and other reasons give no deal.
	/// </summary>
	public bool IsDealActive(bool checkstatus = true)
    {

		if (!CrewCombatTweak.DealWithTheEnemyEnabled) return false;
		if (checkstatus && status != CrewCombatStatus.Heal) return false;
		if (abort == null) return false;
		if (abort.side != CrewSide.Enemy) return false;
		if (HasEnemyAttribute("recnAcHsmQshE5uCC") || HasEnemyAttribute("recJkbi93ymTdNY48")) return false;

		int enemyCrewCount = GetCrewCount(CrewSide.Enemy);
		switch (abort.reason)
		{
			case AbortReason.Flee:
				// Flee keeps 40% plus 2% per Chase point, capped at the whole crew. Example: 10
				// enemy crew with Chase 5 keep round(10 * 50 / 100) = 5, so a deal exists; a
				// single enemy with Chase 0 rounds to 0 and gives none.
				enemyCrewCount = Mathf.Min(enemyCrewCount, Mathf.RoundToInt(enemyCrewCount * (40 + 2 * Game.game.caravan.GetProperty(Prop.Chase)) / 100f));
				return enemyCrewCount > 0;
			case AbortReason.Retreat:
				// Retreat keeps 20% plus 1% per Chase point: 10 crew with Chase 5 keep round(2.5),
				// which Mathf.RoundToInt takes to 2.
				enemyCrewCount = Mathf.Min(enemyCrewCount, Mathf.RoundToInt(enemyCrewCount * (20 + Game.game.caravan.GetProperty(Prop.Chase)) / 100f));
				return enemyCrewCount > 0;
			case AbortReason.Surrender:
				return true;
		}
		return false;
	}

	/// <summary>
	/// A capture mercenary task returns an empty list after logging a warning; otherwise the five
	/// deal types are offered unless the enemy holds either of the two deal-blocking attributes.
	/// DealType.Prisoner is never added to this list.
	/// </summary>
	public List<DealType> GetAvailableDealType()
    {
		List<DealType> availableDealTypes = new List<DealType>();
		
		if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask() && choiceCrewCombat.GetInitByTask().mercenaryTask.type==MercenaryTaskType.Capture)
		{
			Debug.LogWarning($"DealType.Prisoner for {choiceCrewCombat.GetInitByTask().ToString()}");
		} 
		else
        {

			if (!HasEnemyAttribute("recnAcHsmQshE5uCC") && !HasEnemyAttribute("recJkbi93ymTdNY48"))
            {
				availableDealTypes.Add(DealType.Conscript);
				availableDealTypes.Add(DealType.Join);
				availableDealTypes.Add(DealType.Enslave);
				availableDealTypes.Add(DealType.Letgo);
				availableDealTypes.Add(DealType.Kill);
			}

		}


		return availableDealTypes;
	}

	/// <summary>
	/// Rebuilds the available list on every call and compares linearly; the warning fires only for
	/// Prisoner, which the list does not contain.
	/// </summary>
	public bool IsDealTypeAvailable(DealType dealType)
    {
		foreach(DealType avDealtype in GetAvailableDealType())
        {
			if (avDealtype == dealType)
            {
				if (dealType == DealType.Prisoner)
				{
					Debug.LogWarning("DealType.Prisoner true in IsDealTypeAvailable");
				}
				return true;
			}
        }
		return false;
    }

	/// <summary>
	/// Conscript is the default selection for the next deal.
	/// </summary>
	public void ResetDeal()
	{
		selectedDealType = DealType.Conscript;
		dealCrewList.Clear();
		dealGenerated.Clear();
	}

	/// <summary>
	/// Records each deal type at most once.
	/// </summary>
	void DealGenerated(DealType dealType)
    {
		if (!IsDealGenerated(dealType)) dealGenerated.Add(dealType);
    }

	/// <summary>
	/// The null check covers a list that is otherwise created with the object.
	/// </summary>
	public bool IsAnyDealGenerated()
    {
		if (dealGenerated != null) return dealGenerated.Count > 0;
		return false;
    }
	bool IsDealGenerated(DealType dealType)
    {
		return dealGenerated.Contains(dealType);
    }

	/// <summary>
	/// Builds DealCrew rows for the selected deal once per type: a type already generated returns
	/// at once, so switching back to it keeps its first random result. abort.reason is read without
	/// a null check, so abort must be set when this runs.
	/// </summary>
	public void DealLogicForSelectedDeal()
    {
		if (IsDealGenerated(selectedDealType)) return;
		if (!IsDealTypeAvailable(selectedDealType))
        {
			Debug.LogWarning($"IsDealTypeAvailable(selectedDealType)==false for {selectedDealType.ToString()}");
			return;
        } 

		DealGenerated(selectedDealType);
		// The same Flee and Retreat reduction as in IsDealActive, applied to the crew count used
		// below.
		int enemyCrewCount = GetCrewCount(CrewSide.Enemy);
		switch (abort.reason)
		{
			case AbortReason.Flee:
				enemyCrewCount = Mathf.Min(enemyCrewCount, Mathf.RoundToInt(enemyCrewCount * (40 + 2 * Game.game.caravan.GetProperty(Prop.Chase)) / 100f));
				break;
			case AbortReason.Retreat:
				enemyCrewCount = Mathf.Min(enemyCrewCount, Mathf.RoundToInt(enemyCrewCount * (20 + Game.game.caravan.GetProperty(Prop.Chase)) / 100f));
				break;
		}
		int conscripts = 0;
		int scouts = 0;
		int workers = 0;
		int slaves = 0;
		int passengers = 0;
		int joy = 0;
		int obed = 0;
		// Ratio of enemy crew on offer to living player fighting crew, with a player count of zero
		// treated as one; higher ratios cost more Morale or Obedience below.
		float enemyDOLvsPlayer = (float)enemyCrewCount / Mathf.Max(1, GetCrewCount(CrewSide.Player));

		switch (selectedDealType)
		{
			// Half to three quarters become fighters, scouts take a random share of the rest and
			// workers fill the remainder, so the three sum to the enemy count. Example: 10 enemies
			// and a 0.6 fraction give 6 conscripts, scouts min(4, (int)random(3, 3.2)) = 3 and 1
			// worker; Morale drops by 1 to 3 as the ratio passes 0.15 and 0.5.
			case DealType.Conscript:
				float procentualFighter = Game.GetFloatRandom(0.5f, 0.75f);
				conscripts = (int)(enemyCrewCount * procentualFighter);
				scouts = Mathf.Min(enemyCrewCount - conscripts, (int)Game.GetFloatRandom(conscripts / 2f, (enemyCrewCount - conscripts) * 0.8f));
				workers = enemyCrewCount - scouts - conscripts;
				joy = enemyDOLvsPlayer > 0.5f ? -3 : enemyDOLvsPlayer > 0.15f ? -2 : -1;
				break;
			
			// Only 40 to 70 percent of the enemies join at all: conscripts take between half and
			// all of that pool, scouts a capped share, and workers the truncated rest, so rounding
			// can leave the total below the pool. Morale drops by 2 above a ratio of 0.25,
			// otherwise by 1.
			case DealType.Join:
				float procentualBonus = Game.GetFloatRandom(0.4f, 0.7f);
				conscripts = (int)(Game.GetFloatRandom(enemyCrewCount * procentualBonus / 2f, enemyCrewCount * procentualBonus));
				scouts = Mathf.Min((int)(enemyCrewCount * procentualBonus) - conscripts, (int)(Game.GetFloatRandom(enemyCrewCount * procentualBonus / 4f, (enemyCrewCount - conscripts) * procentualBonus)));
				workers = (int)(enemyCrewCount * procentualBonus - conscripts - scouts);
				joy = enemyDOLvsPlayer > 0.25f ? -2 : -1;
				break;
			
			// Every remaining enemy becomes a slave; Obedience drops by 1 to 4 as the ratio passes
			// 0.15, 0.3 and 0.5. Example: 6 enemies against 10 crew give a ratio of 0.6 and -4.
			case DealType.Enslave:
				slaves = enemyCrewCount;
				obed = enemyDOLvsPlayer > 0.5f ? -4 : enemyDOLvsPlayer > 0.3f ? -3 : enemyDOLvsPlayer > 0.15f ? -2 : -1;
				break;

			// Passengers are produced only in a capture mercenary task.
			case DealType.Prisoner:
				if (choiceCrewCombat != null
				 && choiceCrewCombat.GetInitByTask() != null
				 && choiceCrewCombat.GetInitByTask().IsMercenaryTask()
				 && choiceCrewCombat.GetInitByTask().mercenaryTask.type == MercenaryTaskType.Capture)
				{
					passengers = enemyCrewCount;
				}
				break;

			// Letting go adds 1 Morale and killing costs 1, or 2 above 8 enemies, but only when
			// the player attacked.
			case DealType.Letgo:
				if (IsPlayerAttacker()) joy = 1;
				break;

			case DealType.Kill:
				if (IsPlayerAttacker()) joy = enemyCrewCount > 8 ? -2 : -1;
				break;
		}
		// Zero quantities produce no row, so an empty dealCrewList means the deal changes nothing.
		if (conscripts != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Fighter, conscripts));
		if (scouts != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Scout, scouts));
		if (workers != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Worker, workers));
		if (slaves != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Slave, slaves));
		// Passenger rows are checked against the capture-task condition a second time before being
		// added.
		if (passengers != 0)
        {
			if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask() && choiceCrewCombat.GetInitByTask().mercenaryTask.type == MercenaryTaskType.Capture)
			{
				dealCrewList.Add(new DealCrew(selectedDealType, Prop.Passenger, passengers));
			}
			else
            {
				Debug.LogWarning("passenger crew combat deal with the enemy result while not a mercenary task related combat");
			}
		}
		if (joy != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Morale, joy));
		if (obed != 0) dealCrewList.Add(new DealCrew(selectedDealType, Prop.Obedience, obed));
	}

	/// <summary>
	/// Attributes show only during Fight, Flee or FleeFight, and the enemy's remain hidden in round
	/// 1.
	/// </summary>
	public bool IsVisibleAttributes(CrewSide side)
	{
		if (!IsFight() && !IsFlee() && !IsFleeFight()) return false;
		if (side == CrewSide.Enemy && GetRound() < 2) return false;
		return true;
	}

	/// <summary>
	/// The status switch runs first so the flee UI is built; startDemand is then rebased on the
	/// flee demand from Initialize and the flee attribute becomes the defending side's goal.
	/// </summary>
	public void GoFlee() //used for the flee attribute only (called from ccui btn)
	{
		if (Game.IsAnyTutorial()) game.caravan.ShowTutorialCrewCombatFlee();

		// go to flee status
		SetStatus(CrewCombatStatus.Flee);
		startDemand = startFleeDemand;
		CombatLogDebug($"startFleeDemand={startFleeDemand.ToString()}");

		AddRemoveFleeingAttribute();
	}

	/// <summary>
	/// Ignored outside Open, like GoMoveOn below, which ends the combat through End without any
	/// round being fought.
	/// </summary>
	public void GoSack()
	{
		if (!IsOpen()) return;

		// go to sack status
		SetStatus(CrewCombatStatus.Sack);
	}

	public void GoMoveOn()
	{
		if (!IsOpen()) return;

		// end without a fight
		End();
	}

	/// <summary>
	/// Label precedence: Aftermath, then Appease or Flee, then the round over the basic round
	/// count, so round 2 of a fight reads Round 2/3.
	/// </summary>
	public string GetRoundText(string pre = "Round")
	{
		if (IsAftermath()) return "Aftermath";
		if (IsFlee() || IsFleeFight())
		{
			if (IsAppeaseSuccessful()) return "Appease";
			return "Flee";
		}

		return pre + " " + GetRound().ToString() + "/" + GetBasicRounds().ToString();
	}

	/// <summary>
	/// Colours the result with the shared tweak colours; the label follows IsVictory.
	/// </summary>
	public string GetEndTitle()
	{
		string s = "";
		if (IsVictory()) return "<color=" + VisualTweak.Green + ">" + s + " Victory</color>";
		return "<color=" + VisualTweak.Red + ">" + s + " Defeat</color>";
	}

	/// <summary>
	/// Victory points decide; on a tie the side with more registered test successes wins, and a tie
	/// on both counts as a defeat for the player.
	/// </summary>
	public bool IsVictory()
	{
		if (playerCombatProp.victorypoints == enemyCombatProp.victorypoints) return playerCombatProp.successcount > enemyCombatProp.successcount;
		else return playerCombatProp.victorypoints > enemyCombatProp.victorypoints;
	}

	/// <summary>
	/// True only during Fight from round 4, that is after the three basic rounds; IsAftermathEnd
	/// starts one round later.
	/// </summary>
	public bool IsAftermath()
	{
		if (IsFight()) return (GetRound() > 3);
		return false;
	}

	public bool IsAftermathEnd()
	{
		if (IsFight()) return (GetRound() > 4); // used for the first aftermath round
		return false;
	}

	public bool IsShowHealthy()
	{
		return !IsEnd();
	}

	/// <summary>
	/// A FleeFight ends after its single round; a Fight ends once the counter passes 35.
	/// </summary>
	bool ReachMaxRounds()
	{
		if (IsFleeFight()) return true;
		if (IsFight())
		{
			return GetRound() > maxRounds;
		}
		return false;
	}

	/// <summary>
	/// Plays the rest of the combat in one call: ExecuteRound loops until it returns false, then
	/// animations and the collected log run once. While in Fight the loop ends at the latest when
	/// the counter passes 35, since ReachMaxRounds then flags heal or game over during aftermath.
	/// </summary>
	public bool AfterMathRounds()
    {
        ResetRoundStats();
        CombatLog("", true);
        CombatLog($"<color=#630><size=120%><b><smallcaps>{GetRoundText("Round")}</smallcaps></b> ------------------------------</size></color>", true);
		while (ExecuteRound()) { }

		crewCombatFightUI.ScheduleRoundAnimations();
		crewCombatUI.StartAnimations(0);
        DumpRoundCombatLog(aftermathLogEnabled: true);
		return true;
    }

	public bool NextRound()
	{
		Caravan caravan = Game.game.caravan;

		// When the player attacks and the enemy holds neither deal-blocking attribute, each round
		// runs a morality action chosen by the player's goal, with weight 0.24, or 0.34 for one
		// goal, and logs its text if any.
		string pName = "";
		if (!HasEnemyAttribute("recnAcHsmQshE5uCC") && !HasEnemyAttribute("recJkbi93ymTdNY48") && !IsPlayerDefender())
		{
		    if (HasPlayerAttribute("recIylqNd2SVjjoJb")) pName = caravan.RunMoralityActionNoLog(ChoiceAttribute.Malevolent, 0.24f);
		    else if (HasPlayerAttribute("recGVTHkSnwJnshSr")) pName = caravan.RunMoralityActionNoLog(ChoiceAttribute.Altruistic, 0.24f);
		    else if (HasPlayerAttribute("recyXqWtN2agsAZbC")) pName = caravan.RunMoralityActionNoLog(ChoiceAttribute.Cruel, 0.34f);
		    else pName = caravan.RunMoralityActionNoLog(ChoiceAttribute.Cruel, 0.24f);		
		}
		if (!string.IsNullOrEmpty(pName)) CombatLog(pName);


		// Stats gathered during a companion combat are kept for this round instead of being reset;
		// the flag is cleared so the next round resets as usual.
		if (wasCompanionCombat)
		{
			wasCompanionCombat = false; // one time only
		}
		else
		{
			ResetRoundStats();
		}

		bool continued = ExecuteRound();
		
		// Ambush lasts one round: after the first round that runs, the flag clears and the
		// defending side's ambush attribute is removed.
		if (IsAmbush() && (GetRound() >= 1 ))
		{
			ambush = false;
			RemoveAttribute(CrewCombatAttribute.FindByUID("recPCa6Grzm6clxrR"), GetDefender());
		}
		return continued;
	}

	int GetBasicRounds()
	{
		return numBasicRounds;
	}

	/// <summary>
	/// Runs the flee or sack round: whatever AppeaseOffer counted as fulfilled is stored as
	/// appeasedDemand, status becomes FleeFight and a single round runs through NextRound.
	/// </summary>
	public bool FleeSack()
	{
		appeasedDemand = fulfilledDemand;
		SetStatus(CrewCombatStatus.FleeFight);
		crewCombatUI.Refresh();
		NextRound();
		// Animations and the fight sound play only when appeasement failed, since a successful
		// appeasement skips the fight.
		if (!IsAppeaseSuccessful()) 
		{
			crewCombatUI.StartAnimations(0);
			crewCombatUI.PlaySfx(SfxAsset.CrewCombatFight);
		}
		fleeExecuted = true;

		// The flee attribute is removed after the round so it no longer drives ExecuteAbort.
		AddRemoveFleeingAttribute(_remove: true);
		
		//show combat log after first activity round in deal with the enemy mode
		if (!IsDealActive(false))
		{
			// The log stays closed when a deal would be possible, whatever the status.
			crewCombatFightUI.OpenLog();
		}

		return true;
	}

	/// <summary>
	/// Entering Flee builds the cargo offer UI; RemoveFleeStatus tears it down.
	/// </summary>
	void ExecuteFleeStatus()
	{
		crewCombatFightUI.BuildCargo();
	}

	void RemoveFleeStatus()
	{
		crewCombatFightUI.DestroyCargo();
		crewCombatFightUI.UpdateCrewOffers();
		crewCombatFightUI.UpdateItemOffers();
		crewCombatFightUI.ApplyOffers();
	}

	/// <summary>
	/// Splits offerable items into wanted and accepted lists from the template, keeping items the
	/// caravan holds that have a positive appease value; accepted items exclude wanted ones.
	/// Without a template both lists are empty.
	/// </summary>
	public List<Item> GetAvailableItemsToOffer(out List<Item> resultAccept)
	{
		List<Item> resultWant = new List<Item>();
		resultAccept = new List<Item>();

		List<Item> appeaseItemWant = template ? template.appeaseItemWant : new List<Item>();
		List<Item> appeaseItemAccept = template ? template.appeaseItemAccept : new List<Item>();

		foreach (var item in appeaseItemWant) if (game.caravan.itemHolder.GetCount(item) != 0 && GetItemAppeaseValue(item) > 0) resultWant.Add(item);
		foreach (var item in appeaseItemAccept) if (!resultWant.Contains(item) && game.caravan.itemHolder.GetCount(item) != 0 && GetItemAppeaseValue(item) > 0) resultAccept.Add(item);

		resultWant.Shuffle();
		resultAccept.Shuffle();
		// The combined length is capped at 10 after shuffling, favouring wanted items: 12 wanted
		// leave 10 wanted and no accepted, while 6 wanted and 7 accepted drop 3 accepted.
		if (resultWant.Count > 10)
		{
			resultWant.RemoveRange(10, resultWant.Count - 10);
			resultAccept.Clear();
		}
		else
		if (resultWant.Count + resultAccept.Count > 10) resultAccept.RemoveRange(10 - resultWant.Count, resultAccept.Count - 10 + resultWant.Count);
		// Both lists end sorted by descending appease value.
		resultWant.Sort(delegate (Item a, Item b) { return GetItemAppeaseValue(b).CompareTo(GetItemAppeaseValue(a)); });
		resultAccept.Sort(delegate (Item a, Item b) { return GetItemAppeaseValue(b).CompareTo(GetItemAppeaseValue(a)); });
		return resultWant;
	}

	/// <summary>
	/// The offer getters read the fight UI's current selections and return 0, or null for the
	/// lists, when no fight UI is attached.
	/// </summary>
	public int GetOfferMoney()
	{
		if (crewCombatFightUI == null) return 0;
		return crewCombatFightUI.offerMoney;
	}

	public int GetOfferSlaves()
	{
		if (crewCombatFightUI == null) return 0;
		return crewCombatFightUI.offerSlaves;
	}

	public int GetOfferMount()
	{
		if (crewCombatFightUI == null) return 0;
		return crewCombatFightUI.offerMount;
	}

	public int GetOfferBeast()
	{
		if (crewCombatFightUI == null) return 0;
		return crewCombatFightUI.offerBeast;
	}

	public List<GoodsQty> GetOfferCargo()
	{
		if (crewCombatFightUI == null) return null;
		return crewCombatFightUI.GetOfferCargo();
	}

	public List<ItemQty> GetOfferItems()
	{
		if (crewCombatFightUI == null) return null;
		return crewCombatFightUI.GetOfferItems();
	}

	/// <summary>
	/// Applies the selected deal only if it was generated. Rows whose property has a Crew
	/// definition and Passenger rows are not added by this method, so property rows such as Morale
	/// and Obedience are what reach the caravan here.
	/// </summary>
	void ExecuteDeal()
    {
		if (!IsDealGenerated(selectedDealType)) return;

		foreach (var crew in dealCrewList)
		{
			if (crew.type == selectedDealType && crew.qty != 0 && !Crew.FindByProperty(crew.prop) && crew.prop != Prop.Passenger)
			{ 
				game.caravan.AddProperty(crew.prop, crew.qty);
			}
		}

		// Join, Enslave and Kill each trigger a morality action whose text is logged past the
		// aftermath filter and flushed at once.
		string moralResults = "";
		switch (selectedDealType)
        {
			case DealType.Join:
				moralResults = game.caravan.RunMoralityActionNoLog(ChoiceAttribute.Kind);
				break;
			case DealType.Enslave:
				moralResults = game.caravan.RunMoralityActionNoLog(ChoiceAttribute.Cruel);
				break;
			case DealType.Kill:
				moralResults = game.caravan.RunMoralityActionNoLog(ChoiceAttribute.Malevolent);
				break;
        }

		if (!string.IsNullOrEmpty(moralResults))
        {
			CombatLog(moralResults, true);
			WriteCombatLog();
        }
	}

	/// <summary>
	/// End bookkeeping in order: apply the deal, generate extra loot, close the log, then award the
	/// final victory points before IsVictory is read for the header, sound and log.
	/// </summary>
	public void ExecuteEndStatus()
	{
		ExecuteDeal();
		crewCombatLoot.GenerateExtraLoot();
		crewCombatFightUI.CloseLog();

		// The defending side gets 3 times crave rate times worth rate for protected valuables and
		// the attacking side 6 times the fulfilled share of crave. Example: crave rate 0.5 and
		// worth rate 0.6 give the defending side round(0.9) = 1 and the attacking side 3.
		float worthrate = GetWorthRate();
		int fromWorth = Mathf.RoundToInt(3f * GetCraveRate() * worthrate);
		int fromCraved = Mathf.RoundToInt(6f * (1f - GetCraveRate()));
		AddVictoryPoints(GetDefender(), "Valuables Protected", fromWorth);
		AddVictoryPoints(GetAttacker(), "Crave Fulfilled", fromCraved);
		//--------------
		int increaseFromKeptAlive = (int)(3f * GetCombatProp(GetDefender()).GetCrewAliveRate());
		AddVictoryPoints(GetDefender(), "Defenders Kept Alive", increaseFromKeptAlive);

		if (IsVictory()) CombatLogHeader("Victory");
		else
            CombatLogHeader("Defeat");

        CombatLogDebug("+" + increaseFromKeptAlive.ToString() + " " + GetDefender().ToString() + " (defender) victorypoints (crew rate = " + GetCombatProp(GetDefender()).GetCrewAliveRate().ToString() + ")");

        CombatLogDebug("+" + fromWorth.ToString() + " " + GetDefender().ToString() + " (defender) victorypoints (crave rate = " + GetCraveRate().ToString() + ")");

		CombatLogDebug("+" + fromCraved.ToString() + " " + GetAttacker().ToString() + " (attacker) victorypoints (crave rate = " + GetCraveRate().ToString() + ")");

		CombatLogDebug("player victorypoints = " + playerCombatProp.victorypoints.ToString());

		CombatLogDebug("enemy victorypoints = " + enemyCombatProp.victorypoints.ToString());

		CombatLogDebug("player successcount = " + playerCombatProp.successcount.ToString());

		CombatLogDebug("enemy successcount = " + enemyCombatProp.successcount.ToString());
		// End groups are collected first so the end scroll lists only the player's wounded or dead
		// groups.
		CollectPlayerWoundedGroups();
		LinkCrewCombatEndGroups();

		//rep changes
		if (IsPlayerAttacker() && template.faction != null)
		{
			// Reputation changes only when the player attacked and the template names a faction;
			// the game log line fills the placeholders of a text template.
			template.faction.AddReputation(template.reputation);
			var iconTagString = "<sprite=\"icon_collector\" index=24>";
			var repChangeText = TextTemplate.GetText(TextTemplateType.GameLog, "FactionReputationChange");
			repChangeText = repChangeText.Replace("%icon%", iconTagString);
			repChangeText = repChangeText.Replace("%amount%", String.Sign(template.reputation));
			repChangeText = repChangeText.Replace("%faction%", template.faction.GetName());
			GameLogUI.Add(GameLogType.Faction, repChangeText, "faction_" + template.faction.airtableUID);
		}
		
		//sfx
		if (IsVictory()) PlaySfx(SfxAsset.CombatVictory);
		else PlaySfx(SfxAsset.CombatDefeat);

		//tutorial
		if (Game.IsAnyTutorial()) Game.game.caravan.ShowTutorialCrewCombatResults();

		//tests or debugs
		Property.ClampAll();
	}

	/// <summary>
	/// Heal round. With no living player unit, game.GameOver() is consulted and a true answer ends
	/// here. Optional boosts cost Move and Resourcefulness up front, then units are healed prop by
	/// prop in CrewCombatTweak.HealOrder.
	/// </summary>
	public bool Heal()
	{
		healExecuted = true;

		ResetRoundStats();

		if (!IsAlive(CrewSide.Player) && game.GameOver()) return true;

		// use heal opt
		if (crewCombatFightUI.activeStopHeal)
		{
			// The boost toggles are read from the fight UI; CalculateHealChances reads the same
			// toggles to raise the chances.
			game.caravan.AddProperty(Prop.Move, -CrewCombatTweak.StopForHealMoveCost);
			CombatLog($"{-CrewCombatTweak.StopForHealMoveCost} Move");
		}
		if (crewCombatFightUI.activeHealRF)
		{
			game.caravan.AddProperty(Prop.Resourcefulness, -CrewCombatTweak.HealResourcefulnessCost);
			CombatLog($"{-CrewCombatTweak.HealResourcefulnessCost} Resourcefulness");
		}

		// register spent  medkits
		int beforeMedkits = Item.GetMedkits();
		// heal units in prop order
		foreach (var prop in CrewCombatTweak.HealOrder) HealUnits(prop);
		// Change in the medkit count across the healing, so the logged figure is negative when
		// supplies were spent.
		int medkits = Item.GetMedkits() - beforeMedkits;
		DumpHealCombatLog();
		if (medkits != 0)
		{
			CombatLog($"{medkits} Medical Supplies");
		}

		// Group counters are recounted so the UI reflects the healed and lost units.
		UpdateCrewCombatGroups();

		//debug
		Property.ClampAll();
		
		return true;
	}

	public bool UseMedkit(int value = 1)
	{
		return game.caravan.itemHolder.Remove(Item.GetMedkit(), value, false, false);
	}

	/// <summary>
	/// Each unhealthy player unit of the prop rolls its own heal test. Passengers are healed on
	/// every outcome; on a fail or critical fail a wounded crew unit that was not taken dies; a
	/// success heals other units with the first argument false; a critical success heals with true
	/// and 0 as the last argument.
	/// </summary>
	void HealUnits(Prop prop)
	{
		foreach (var unit in units)
			if (unit.side == CrewSide.Player && unit.prop == prop && !unit.IsHealthy())
			{
				// The chances are recomputed per unit because they depend on the current medkit
				// count.
				CriticalTest test = CalculateHealChances();
				test.Test();
				switch (test.result)
				{
					case CriticalTestResult.CritFail:
						if (unit.IsPassenger())
						{
							unit.Heal(true, test.result, 100);
						}
						else if (unit.IsWounded() && !unit.IsTaken() && unit.IsCrew())
						{
							unit.Kill(true);
						}
						break;
					case CriticalTestResult.Fail:
						if (unit.IsPassenger())
						{
							unit.Heal(true, test.result, 100);
						}
						else if (unit.IsWounded() && !unit.IsTaken() && unit.IsCrew())
						{
							unit.Kill(true);
						}
						break;
					case CriticalTestResult.Success:
						if (unit.IsPassenger())
						{
							unit.Heal(true, test.result, 100);
						}
						else
							unit.Heal(false, test.result, 100);
						break;
					case CriticalTestResult.CritSuccess:
						unit.Heal(true, test.result, 0);
						break;
				}
			}

		//tests or debugs
		Property.ClampAll();
	}

	public bool IsFleeOrSackExecuted()
	{
		return fleeExecuted;
	}
	public bool IsAppeaseSuccessful()
	{
		return appeaseSuccessful;
	}

	public bool IsHealExecuted()
	{
		return healExecuted;
	}

	/// <summary>
	/// newgame is ignored; the state is reset the same way either way.
	/// </summary>
	public void StartGame(bool newgame)
	{
		Reset();
	}

	/// <summary>
	/// Entry point from a choice: the choice picks a random template and is kept for disposition,
	/// ambush, task and deal rules.
	/// </summary>
	public void Begin(ChoiceCrewCombat choiceCrewCombat, GameEvent gameEvent)
	{
		Reset(true);
		this.choiceCrewCombat = choiceCrewCombat;
		template = choiceCrewCombat.GetRandomTemplate();
		this.gameEvent = gameEvent;
		_Begin();
	}

	/// <summary>
	/// Entry point straight from a template; choiceCrewCombat stays null from the reset.
	/// </summary>
	public void Begin(CrewCombatTemp template, GameEvent gameEvent = null)
	{
		Reset(true);
		this.template = template;
		this.gameEvent = gameEvent;
		_Begin();
	}

	/// <summary>
	/// Order matters: effects are rolled, the attacking side is decided, then ambush, because
	/// SetAmbush and BuildAttributes read that role and BuildAttributes adds the ambush attribute
	/// to the defending side. Units are not built here; Initialize does that later.
	/// </summary>
	void _Begin()
	{
		if (!template) Game.Exception("CrewCombat template undefined");
		// Property boosts are switched off for the combat and switched back on in End.
		Property.EnableBoost(false);
		initialSeed = Game.GetRandomSeed();
		// Update leaves LoadResources for Open once soundsLoaded is true.
		SetStatus(CrewCombatStatus.LoadResources);

		round = 1;
		accruedTargetDamage = 0;
		enemyDamage = 0;
		playerDamage = 0;
		playerEnchantedDamage = 0;
		enemyEnchantedDamage = 0;
		crewWard = 0;
		cargoWard = 0;
		beastWard = 0;

		InitializeActiveEffects();
		CalculatePlayerIsAttacker();
		SetAmbush();
		BuildAttributes();
		ResetTotalStats();

		// Opens the combat UI; its flag is passed as false.
		game.caravan.OpenCrewCombatUI(false);
	}

	/// <summary>
	/// True between Begin, which resets with running set, and End, whose plain Reset clears it.
	/// </summary>
	public bool IsRunning()
	{
		return running;
	}

	public bool CanRetreat(CrewSide side)
	{
		return true;
	}

	public bool CanDisengage(CrewSide side)
	{
		return true;
	}

	/// <summary>
	/// playerIsAttacker is the single source for the role helpers below; the enemy always takes the
	/// other role.
	/// </summary>
	public bool IsPlayerAttacker()
	{
		return playerIsAttacker;
	}

	public bool IsPlayerDefender()
	{
		return !playerIsAttacker;
	}

	public bool IsEnemyAttacker()
	{
		return !playerIsAttacker;
	}

	public bool IsEnemyDefender()
	{
		return playerIsAttacker;
	}

	public bool IsAttacker(bool player)
	{
		if (player) return IsPlayerAttacker();
		return !IsPlayerAttacker();
	}

	public bool IsAttacker(CrewSide side)
	{
		if (side == CrewSide.Player) return IsPlayerAttacker();
		return IsEnemyAttacker();
	}

	public bool IsDefender(CrewSide side)
	{
		return !IsAttacker(side);
	}

	public CrewSide GetAttacker()
	{
		if (IsPlayerAttacker()) return CrewSide.Player;
		return CrewSide.Enemy;
	}

	public CrewSide GetDefender()
	{
		if (IsPlayerDefender()) return CrewSide.Player;
		return CrewSide.Enemy;
	}

	/// <summary>
	/// The choice's disposition wins unless it is None; with no disposition at all the roles are a
	/// 50% roll and a warning is logged unless the console is open.
	/// </summary>
	void CalculatePlayerIsAttacker()
	{
		EnemyDisposition disposition = (choiceCrewCombat == null || choiceCrewCombat.disposition == EnemyDisposition.None) ? template.enemyDisposition : choiceCrewCombat.disposition;
		switch (disposition)
		{
			case EnemyDisposition.Attacker:
				playerIsAttacker = false;
				break;
			case EnemyDisposition.Defender:
				playerIsAttacker = true;
				break;
			default:
				playerIsAttacker = Game.Test(50);
				if (!Console.open) Debug.LogWarning("Missing disposition -> Random: playerIsAttacker=" + playerIsAttacker.ToString());
				break;
		}

		//tests or debugs
		Property.ClampAll();
	}

	#region actions
	/// <summary>
	/// At most two actions, no duplicates, and the action must pass IsActionAvailable including its
	/// own resourcefulness cost.
	/// </summary>
	public bool CanAddAction(CrewCombatAction action)
	{
		if (HasAction(action)) return false;
		if (actions.Count >= 2) return false;
		if (IsActionAvailable(action, true) != ActionReason.Available) return false;
		return true;
	}

	public bool AddAction(CrewCombatAction action)
	{
		if (!CanAddAction(action)) return false;
		// Costs are booked before the action joins the list, because GetActionRFCost prices by
		// actions.Count: the first action added is priced as slot 0.
		UpdateActionCosts(action, 1);
		actions.Add(action);
		CollectActionsWithEffects();
		game.caravan.InvalidateUI();
		// Adding costs can make an earlier action unaffordable, so invalid actions are dropped
		// right away.
		UpdateActiveActions(true);
		return true;
	}

	public bool RemoveAction(CrewCombatAction action)
	{
		if (!HasAction(action)) return false;
		actions.Remove(action);
		// The refund is priced for the slot count after removal, mirroring AddAction pricing
		// before insertion.
		UpdateActionCosts(action, -1);
		CollectActionsWithEffects();
		game.caravan.InvalidateUI();
		return true;
	}

	/// <summary>
	/// Cost effects must be AddValue mods; other mod types only log a warning. The resourcefulness
	/// cost is stored negated, so actionCosts holds negative totals for what the selection spends.
	/// </summary>
	void UpdateActionCosts(CrewCombatAction action, int sign)
	{
		foreach (var effect in action.cost)
		{
			if (effect.mod.type == ModType.AddValue) PropQty.Add(ref actionCosts, effect.property.prop, sign * effect.mod.value);
			else Debug.LogWarning("CrewCombatAction " + action.GetUID() + " cost " + effect.mod.type.ToString() + " not implemented.");
		}
		int rfCost = -GetActionRFCost(action);
		PropQty.Add(ref actionCosts, Prop.Resourcefulness, sign * rfCost);
	}

	public void ApplyActions()
	{
		// With Command enabled and no action chosen, CommandRFCost is added to Resourcefulness as
		// it stands.
		if (crewCombatFightUI.commandEnabled && actions.Count == 0) game.caravan.AddProperty(Prop.Resourcefulness, CrewCombatTweak.CommandRFCost);
		int index = 0;
		// Actions apply in selection order, each with its slot index.
		foreach (var action in actions) action.Apply(index++);
		CollectActionsWithEffects();
		crewCombatFightUI.UpdateActiveActionRow();
		crewCombatFightUI.buttonCommand.Select(false);
		crewCombatFightUI.commandEnabled = false;
		game.caravan.InvalidateUI();
	}

	/// <summary>
	/// Clears actions and their booked costs together so IsActionCostAvailable starts from zero.
	/// </summary>
	public void RemoveAllActions()
	{
		actions.Clear();
		actionCosts.Clear();
		CollectActionsWithEffects();
		crewCombatFightUI.availActionInitialList = null;
		crewCombatFightUI.UpdateActiveActionRow();
		game.caravan.InvalidateUI();
	}

	public int CountActions()
	{
		return actions.Count;
	}

	public bool HasAction(CrewCombatAction action)
	{
		return actions.Contains(action);
	}

	/// <summary>
	/// AttackerOnly fails for the defending side and DefenderOnly for the attacking side; any other
	/// value matches both.
	/// </summary>
	bool IsDispositionMatch(CrewSide side, Disposition disposition)
	{
		if (disposition == Disposition.AttackerOnly && IsDefender(side)) return false;
		if (disposition == Disposition.DefenderOnly && IsAttacker(side)) return false;
		return true;
	}

	/// <summary>
	/// Base cost is 3 for the first slot and 5 for the second, or 4 with Command on.
	/// Companion-combat actions cost 3 less, a defensive action while defending or an offensive one
	/// while attacking 1 less, the matching caravan role 1 less, and cunning actions under Command
	/// 1 less, floored at 0. Example: a second offensive action while attacking, with Command and
	/// the MarauderPrime role, costs 4 - 1 - 1 = 2.
	/// </summary>
	public int GetActionRFCost(CrewCombatAction action, int actionIndex = -1)
	{
		int cost = 0;
		int index = actionIndex == -1 ? actions.Count : actionIndex;
		if (index == 0) cost += 3;
		else cost += crewCombatFightUI.commandEnabled ? 4 : 5;
		if (action.type == ActionType.CompCombat) cost -= 3;
		if (action.type == ActionType.Defensive && IsPlayerDefender()) cost--;
		if (action.type == ActionType.Offensive && IsPlayerAttacker()) cost--;
		if (action.type == ActionType.Defensive && game.caravan.role.HasRole(RoleType.GuardCaptain)) cost--;
		if (action.type == ActionType.Offensive && game.caravan.role.HasRole(RoleType.MarauderPrime)) cost--;
		if (crewCombatFightUI.commandEnabled && action.type == ActionType.Cunning) cost--;
		if (cost < 0) cost = 0;
		return cost;
	}

	/// <summary>
	/// Booked costs are negative in actionCosts, so each is negated before it is compared with what
	/// the caravan holds; the first property that cannot be paid decides the reason.
	/// </summary>
	ActionReason IsActionCostAvailable(CrewCombatAction action, bool addActionCost)
	{
		foreach (var propQty in actionCosts)
		{
			Prop prop = propQty.prop;
			if (-PropQty.Get(ref actionCosts, prop) > game.caravan.GetProperty(prop))
			{
				if (prop == Prop.Resourcefulness) return ActionReason.RFCostFail;
				return ActionReason.CostFail;
			}
		}
		// Resourcefulness is checked again in total, adding the candidate's own cost when
		// addActionCost is true.
		int rfCost = -PropQty.Get(ref actionCosts, Prop.Resourcefulness);
		if (addActionCost) rfCost += GetActionRFCost(action);
		if (rfCost > game.caravan.GetProperty(Prop.Resourcefulness)) return ActionReason.RFCostFail;
		return ActionReason.Available;
	}

	/// <summary>
	/// Removing from actions inside the foreach would break enumeration, so each pass removes at
	/// most one invalid action and breaks; two passes cover the two-action limit.
	/// </summary>
	public void UpdateActiveActions(bool warning = false)
	{
		for (int i = 0; i < 2; i++)
		{
			foreach (var action in actions)
			{
				if (IsActionAvailable(action, false) != ActionReason.Available)
				{
					if (warning) Debug.LogWarning("Action auto removed by dependencies: " + action.GetName());
					RemoveAction(action);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Checks run in a fixed order and the first failure is the reason shown by the UI.
	/// Companion-combat actions need a living character on both sides, and a different selected
	/// action of the same selectGroup blocks this one.
	/// </summary>
	public ActionReason IsActionAvailable(CrewCombatAction action, bool addActionCost)
	{
		if (!action.IsAvailable()) return ActionReason.NotAvailable;
		if (!IsDispositionMatch(CrewSide.Player, action.disposition)) return ActionReason.DispositionFail;
		if (!action.IsDependenciesMet()) return ActionReason.DependencyFail;
		if (action.GetMechanics() == ActionMechanics.CompCombat)
		{
			if (CountAliveCharacters(CrewSide.Player) == 0 || CountAliveCharacters(CrewSide.Enemy) == 0) return ActionReason.MechanicsFail;
		}
		if (TweakFunctions.HasCommand() && action.HasCommandDependency() && !crewCombatFightUI.commandEnabled) return ActionReason.CommandNotEnabled;
		foreach (var selected in actions)
		{
			if (action.selectGroup == selected.selectGroup && action != selected) return ActionReason.SingleSelectFail;
		}
		ActionReason costReason = IsActionCostAvailable(action, addActionCost);
		if (costReason != ActionReason.Available) return costReason;
		return ActionReason.Available;
	}

	public bool HasCompCombatAction()
	{
		foreach (var action in actions) if (action.GetMechanics() == ActionMechanics.CompCombat) return true;
		return false;
	}

	/// <summary>
	/// Looser than IsActionAvailable: no dependency, cost or select-group checks, and companion
	/// combat needs only a living player character, so an action can be listed while still
	/// disabled.
	/// </summary>
	public ActionReason IsActionListable(CrewCombatAction action)
	{
		if (!action.IsAvailable()) return ActionReason.NotAvailable;
		if (!IsDispositionMatch(CrewSide.Player, action.disposition)) return ActionReason.DispositionFail;
		if (action.GetMechanics() == ActionMechanics.CompCombat && CountAliveCharacters(CrewSide.Player) == 0) return ActionReason.MechanicsFail;
		if (action.HasCommandDependency() && !TweakFunctions.HasCommand()) return ActionReason.CommandNotEnabled;
		return ActionReason.Available;
	}

	/// <summary>
	/// Companion-combat actions are placed after the normal ones, keeping pool order within each
	/// part.
	/// </summary>
	public List<CrewCombatAction> GetActionsList()
	{
		List<CrewCombatAction> result = new List<CrewCombatAction>();
		List<CrewCombatAction> normalActions = new List<CrewCombatAction>();
		List<CrewCombatAction> compCombatActions = new List<CrewCombatAction>();
		foreach (var action in CrewCombatAction.GetPool(false))
		{
			if (IsActionListable(action) != ActionReason.Available) continue;
			if (action.GetMechanics() == ActionMechanics.CompCombat) compCombatActions.Add(action);
			else normalActions.Add(action);
		}
		foreach (var action in normalActions) result.Add(action);
		foreach (var action in compCombatActions) result.Add(action);
		return result;
	}
	#endregion

	#region companion_combat
	/// <summary>
	/// Round stats are reset so the hero combat's results are counted fresh; the background comes
	/// from the event's trigger node when there is one, otherwise the caravan's current node, and
	/// CompCombatCallback resumes the crew combat.
	/// </summary>
	public void SwitchToCompCombat()
	{
		ResetRoundStats();
		CombatBack background = null;
		if (gameEvent != null && gameEvent.GetTriggerNode()) background = gameEvent.GetTriggerNode().LoadCombatBackground(true);
		else if (game.caravan.curNode != null) background = game.caravan.curNode.LoadCombatBackground(true);
		game.StartHeroCombat(CompCombatCallback, null, null, background, 0);
	}

	/// <summary>
	/// Restores the map UI, applies the hero combat result, continues the fight UI, then moves each
	/// unit's companionFight flag into saveCompanionFight and clears it. Character caches and group
	/// counters are rebuilt, and wasCompanionCombat makes the next NextRound keep the round stats.
	/// </summary>
	void CompCombatCallback()
	{
		wasCompanionCombat = true;
		game.caravan.InvalidateUI();
		game.map.ShowMapCodex(true);
		game.map.ShowMapJournal(true);
		game.map.ShowMapChart(true);
		game.map.ShowPriceHistory(Map.IsPriceHistoryEnabled());
		game.map.ShowMapLeader(true);
		game.caravan.ShowCalendarUI(true);

		CombatResult result = game.combatResult;
		// Success costs 10 Grit; a fail or flee costs 2 Morale.
		if (result == CombatResult.Success) game.caravan.AddProperty(Prop.Grit, -10);
		else if (result == CombatResult.Fail || result == CombatResult.Flee) game.caravan.AddProperty(Prop.Morale, -2);

		crewCombatFightUI.ContinueExecute();
		foreach (var unit in units)
		{
			unit.saveCompanionFight = unit.companionFight;
			unit.companionFight = false;
		}
		ResetCharacters();
		UpdateCrewCombatGroups();
		crewCombatUI.Refresh();
		game.caravan.InvalidateUI();
	}
	#endregion

	#region attributes
	/// <summary>
	/// Goal choices for the player. When attacking, task combats offer fixed goals by task type and
	/// other combats the template's select-group-1 mandatory player attributes, each kept only if
	/// CanLoot allows it; when defending, select-group-3 mandatory attributes from the global pool
	/// that CanDefend allows.
	/// </summary>
	public List<CrewCombatAttribute> ListGoalAttributes()
	{
		List<CrewCombatAttribute> candidates = new List<CrewCombatAttribute>();
		List<CrewCombatAttribute> result = new List<CrewCombatAttribute>();
		if (IsPlayerAttacker())
		{
			if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask())
			{
				switch (choiceCrewCombat.GetInitByTask().mercenaryTask.type)
				{
					case MercenaryTaskType.Conquer:
					case MercenaryTaskType.Abduct:
					case MercenaryTaskType.Rescue:
					case MercenaryTaskType.Eliminate:
					case MercenaryTaskType.Capture:
					case MercenaryTaskType.Bounty:
					case MercenaryTaskType.Destroy:
					case MercenaryTaskType.Assasinate:
					case MercenaryTaskType.Sabotage:
						candidates.Add(CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb"));
						candidates.Add(CrewCombatAttribute.FindByUID("recyXqWtN2agsAZbC"));
						break;
					case MercenaryTaskType.Pillage:
						candidates.Add(CrewCombatAttribute.FindByUID("reclLHhWav7yD6BxC"));
						candidates.Add(CrewCombatAttribute.FindByUID("recyXqWtN2agsAZbC"));
						break;
					case MercenaryTaskType.Defend:
					case MercenaryTaskType.Escort:
					case MercenaryTaskType.Deliver:
						Debug.LogWarning("IsPlayerAttacker()=true for " + choiceCrewCombat.GetInitByTask().GetUID() + " " + choiceCrewCombat.GetInitByTask().mercenaryTask.type.ToString() + " task");
						break;
				}
			}
			else candidates = FilterAttributes(template.playerAttributes, AttributeType.Mandatory, CrewSide.Player, 1);
			// Goals the enemy cannot be looted for are dropped from the choice.
			foreach (var attribute in candidates) if (CanLoot(attribute)) result.Add(attribute);
		}
		else
		{
			candidates = FilterAttributes(CrewCombatAttribute.GetPool(false), AttributeType.Mandatory, CrewSide.Player, 3);
			foreach (var attribute in candidates) if (CanDefend(attribute, CrewSide.Player)) result.Add(attribute);
		}

		// An empty choice falls back to one fixed goal for each role.
		if (result.Count == 0)
		{
			if (IsPlayerAttacker()) result.Add(CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb"));
			else result.Add(CrewCombatAttribute.FindByUID("recQUQbVQYrnucDLo"));
		}
		result.Sort(delegate (CrewCombatAttribute a, CrewCombatAttribute b) { return a.GetName().CompareTo(b.GetName()); });

		// From round 2, outside OpenGoal, an exit option is appended unless the enemy already
		// holds a select-group-4 attribute: an attacking player gets disengage below a crave rate
		// of 0.5 and retreat otherwise, so 0.3 gives disengage and 0.6 retreat.
		if (!HasAttributeFromSelectGroup(4, CrewSide.Enemy))
		{
			if (IsPlayerAttacker())
			{
				if (!IsOpenGoal() && GetRound() > 1)
				{
					if (GetCraveRate() < 0.5f) result.Add(CrewCombatAttribute.FindByUID("reco38qQJnbsUDUAU")); // Disengage
					else result.Add(CrewCombatAttribute.FindByUID("recPGIK3tf7AaYJVi")); // Retreat
				}
			}
			else if (!IsOpenGoal() && GetRound() > 1) result.Add(CrewCombatAttribute.FindByUID("recz1nmMw38UFwhsk")); // Flee
		}
		return result;
	}

	/// <summary>
	/// Extra goals are collected separately and are not added to the active attributes here.
	/// </summary>
	public void AddGoalAttribute(CrewCombatAttribute attribute)
	{
		extraGoalAttributes.Add(attribute);
	}

	/// <summary>
	/// Keeps attributes of the given type; Unknown side skips the disposition test and selectGroup
	/// -1 skips the group test.
	/// </summary>
	List<CrewCombatAttribute> FilterAttributes(List<CrewCombatAttribute> source, AttributeType type, CrewSide side = CrewSide.Unknown, int selectGroup = -1)
	{
		List<CrewCombatAttribute> result = new List<CrewCombatAttribute>();
		foreach (var attribute in source)
		{
			if (attribute.type != type) continue;
			if (side != CrewSide.Unknown && !IsDispositionMatch(side, attribute.disposition)) continue;
			if (selectGroup != -1 && attribute.selectGroup != selectGroup) continue;
			result.Add(attribute);
		}
		return result;
	}

	/// <summary>
	/// Filters the active list by the side stored on each attribute; the result is a new list.
	/// </summary>
	public List<CrewCombatAttribute> GetAttributes(CrewSide side)
	{
		List<CrewCombatAttribute> result = new List<CrewCombatAttribute>();
		foreach (var attribute in attributes) if (attribute.IsSide(side)) result.Add(attribute);
		return result;
	}

	public List<CrewCombatAttribute> GetAttributesWithEffects()
	{
		return attributesWithEffects;
	}

	public List<CrewCombatAction> GetActiveActionsWithEffects()
	{
		return actionsWithEffects;
	}

	public List<Effect> GetActiveEffects()
	{
		return activeEffects;
	}

	public CrewCombatTemp GetActiveTemplate()
	{
		return template;
	}

	/// <summary>
	/// Rebuilds the effect index from scratch; effects without a property still mark the attribute
	/// as having effects but get no source entry.
	/// </summary>
	void CollectAttributesWithEffects()
	{
		Property.ClampAll();
		attributesWithEffects = new List<CrewCombatAttribute>();
		attrEffectSrcD.Clear();
		foreach (var attribute in attributes)
		{
			if (attribute.effects.Count == 0) continue;
			attributesWithEffects.Add(attribute);
			foreach (var effect in attribute.effects)
			{
				if (effect.property == null) continue;
				if (!attrEffectSrcD.ContainsKey(effect.property.prop)) attrEffectSrcD.Add(effect.property.prop, new List<EffectSource>());
				attrEffectSrcD[effect.property.prop].Add(new EffectSource(effect, attribute.GetName(), 1));
			}
		}
	}

	public List<EffectSource> GetAttrEffectSourcesForProp(Prop prop)
	{
		if (attrEffectSrcD.ContainsKey(prop)) return attrEffectSrcD[prop];
		return null;
	}

	public List<EffectSource> GetActiveEffectSourcesForProp(Prop prop)
	{
		if (activeEffectSrcD.ContainsKey(prop)) return activeEffectSrcD[prop];
		return null;
	}

	public List<EffectSource> GetActionEffectSourcesForProp(Prop prop)
	{
		if (actionEffectSrcD.ContainsKey(prop)) return actionEffectSrcD[prop];
		return null;
	}

	void CollectActionsWithEffects()
	{
		Property.ClampAll();
		actionsWithEffects = new List<CrewCombatAction>();
		actionEffectSrcD.Clear();
		foreach (var action in actions)
		{
			if (action.effects.Count == 0) continue;
			actionsWithEffects.Add(action);
			foreach (var effect in action.effects)
			{
				if (effect.property == null) continue;
				if (!actionEffectSrcD.ContainsKey(effect.property.prop)) actionEffectSrcD.Add(effect.property.prop, new List<EffectSource>());
				actionEffectSrcD[effect.property.prop].Add(new EffectSource(effect, action.GetTitle(), 1));
			}
		}
	}

	/// <summary>
	/// Each template effect is rolled separately against effectChance, while effectGroups are all
	/// or nothing on a single effectGroupChance roll.
	/// </summary>
	void InitializeActiveEffects()
	{
		Property.ClampAll();
		activeEffects = new List<Effect>();
		activeEffectSrcD.Clear();
		foreach (var effect in template.effects)
		{
			if (!Game.Test(template.effectChance)) continue;
			AddActiveEffect(effect);
		}
		if (Game.Test(template.effectGroupChance))
		{
			foreach (var effect in template.effectGroups) AddActiveEffect(effect);
		}
	}

	/// <summary>
	/// Every rolled effect is listed as active, but only effects with a property get a source
	/// entry, named after the template title.
	/// </summary>
	void AddActiveEffect(Effect effect)
	{
		activeEffects.Add(effect);
		if (effect.property == null) return;
		if (!activeEffectSrcD.ContainsKey(effect.property.prop)) activeEffectSrcD.Add(effect.property.prop, new List<EffectSource>());
		activeEffectSrcD[effect.property.prop].Add(new EffectSource(effect, GetActiveTemplate().GetTitle(), 1));
	}

	/// <summary>
	/// An attacking enemy draws its goal from the template's select-group-1 mandatory attributes, a
	/// defending enemy from select-group-3 attributes of the global pool; fixed optional attributes
	/// follow, then random optional ones.
	/// </summary>
	void BuildEnemyAttributes()
	{
		List<CrewCombatAttribute> mandatoryAttributes = IsEnemyAttacker() ? FilterAttributes(template.enemyAttributes, AttributeType.Mandatory, CrewSide.Enemy, 1) : FilterAttributes(CrewCombatAttribute.GetPool(false), AttributeType.Mandatory, CrewSide.Enemy, 3);
		List<CrewCombatAttribute> optionalAttributes = FilterAttributes(template.enemyAttributes, AttributeType.Optional, CrewSide.Enemy);
		List<CrewCombatAttribute> randomOptionalAttributes = FilterAttributes(template.optionalEnemyAttributes, AttributeType.Optional, CrewSide.Enemy);

		// task related goals
		if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask())
		{
			// Mercenary tasks override the candidates: Deliver uses one fixed goal, and several
			// other task types force one fixed goal when the enemy attacks.
			switch (choiceCrewCombat.GetInitByTask().mercenaryTask.type)
			{
				case MercenaryTaskType.Deliver:
					mandatoryAttributes.Clear();
					mandatoryAttributes.Add(CrewCombatAttribute.FindByUID("reclLHhWav7yD6BxC"));
					break;
				case MercenaryTaskType.Defend:
				case MercenaryTaskType.Conquer:
				case MercenaryTaskType.Escort:
				case MercenaryTaskType.Abduct:
				case MercenaryTaskType.Rescue:
				case MercenaryTaskType.Capture:
					if (IsEnemyAttacker())
					{
						mandatoryAttributes.Clear();
						mandatoryAttributes.Add(CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb"));
					}
					break;
			}
		}

		// goal
		if (mandatoryAttributes.Count > 0)
		{
			// Candidates are shuffled and the first usable one wins: an attacking enemy's goal
			// must pass CanDefend, which checks that the caravan holds what the goal targets, and
			// a defending enemy's goal must pass CanLoot.
			mandatoryAttributes.Shuffle();
			for (int i = 0; i < mandatoryAttributes.Count; i++)
			{
				CrewCombatAttribute attribute = mandatoryAttributes[i];
				if ((IsEnemyAttacker() && CanDefend(attribute, CrewSide.Enemy)) || (!IsEnemyAttacker() && CanLoot(attribute)))
				{
					SetGoalAttribute(attribute, CrewSide.Enemy);
					// One particular goal brings a second fixed enemy attribute with it.
					if (goalAttributeEnemy == CrewCombatAttribute.FindByUID("recyXqWtN2agsAZbC")) AddNewAttribute(CrewCombatAttribute.FindByUID("recLAQbZFtsQm0VZ1"), CrewSide.Enemy);
					if (goalAttributeEnemy != null) break;
				}
			}
		}
		// With no usable candidate a fixed default goal is set, chosen by role and ambush.
		if (!goalAttributeEnemy)
		{
			if (IsEnemyAttacker()) SetGoalAttribute(CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb"), CrewSide.Enemy);
			else if (IsAmbush()) SetGoalAttribute(CrewCombatAttribute.FindByUID("recQUQbVQYrnucDLo"), CrewSide.Enemy);
			else SetGoalAttribute(CrewCombatAttribute.FindByUID("reciE4qAEIvLJ2Gsp"), CrewSide.Enemy);
		}

		// fixed optional attributes
		if (optionalAttributes.Count > 0)
		{
			// Fixed optional attributes are added in template order; AddNewAttribute refuses those
			// whose select group the enemy already holds.
			foreach (var attribute in optionalAttributes) AddNewAttribute(attribute, CrewSide.Enemy);
		}

		// random optional attributes
		if (randomOptionalAttributes.Count > 0)
		{
			// Random picks go on until the enemy holds maxAttributes in total, goal and fixed ones
			// included. Picks whose select group is already held are refused, so the 1024 cap ends
			// the loop when the target cannot be reached.
			int maxAttributes = Game.GetRandomIncludeMax(CrewCombatTweak.MinimumEnemyAttributes, CrewCombatTweak.MaximumEnemyAttributes);
			for (int i = 0; i < 1024; i++)
			{
				if (GetAttributes(CrewSide.Enemy).Count >= maxAttributes) break;
				int rand = Game.GetRandom(0, randomOptionalAttributes.Count);
				AddNewAttribute(randomOptionalAttributes[rand], CrewSide.Enemy);
			}
		}
	}

	/// <summary>
	/// The same random fill for the player's optional attributes, counted against the player's
	/// total.
	/// </summary>
	void BuildPlayerAttributes()
	{
		List<CrewCombatAttribute> optionalAttributes = FilterAttributes(template.playerAttributes, AttributeType.Optional, CrewSide.Player);
		if (optionalAttributes.Count > 0)
		{
			int maxAttributes = Game.GetRandomIncludeMax(CrewCombatTweak.MinimumPlayerAttributes, CrewCombatTweak.MaximumPlayerAttributes);
			for (int i = 0; i < 1024; i++)
			{
				if (GetAttributes(CrewSide.Player).Count >= maxAttributes) break;
				int rand = Game.GetRandom(0, optionalAttributes.Count);
				AddNewAttribute(optionalAttributes[rand], CrewSide.Player);
			}
		}
	}

	void BuildAttributes()
	{
		attributes = new List<CrewCombatAttribute>();
		extraGoalAttributes = new List<CrewCombatAttribute>();
		// The ambush attribute is added first so it counts toward the defending side's total and
		// blocks same-group picks.
		if (IsAmbush()) AddNewAttribute(CrewCombatAttribute.FindByUID("recPCa6Grzm6clxrR"), GetDefender());
		BuildEnemyAttributes();
		BuildPlayerAttributes();

		//tests or debugs
		Property.ClampAll();
	}

	/// <summary>
	/// Refuses a new attribute when the given side already holds one of the same select group,
	/// which also blocks duplicates; the effect index is rebuilt after every addition.
	/// </summary>
	public void AddNewAttribute(CrewCombatAttribute newAttribute, CrewSide side)
	{
		foreach (var attribute in attributes)
			if (attribute.selectGroup == newAttribute.selectGroup && HasAttribute(attribute.GetID(), side)) return;
		newAttribute.SetSide(side);
		attributes.Add(newAttribute);
		CollectAttributesWithEffects();
	}

	/// <summary>
	/// Removes only the first match on that side and rebuilds the effect index even when nothing
	/// matched.
	/// </summary>
	public void RemoveAttribute(CrewCombatAttribute removeAttribute, CrewSide side)
	{
		for (int i = 0; i < attributes.Count; i++)
		{
			CrewCombatAttribute attribute = attributes[i];
			if (removeAttribute == attribute && attribute.IsSide(side))
			{
				attributes.RemoveAt(i);
				break;
			}
		}
		CollectAttributesWithEffects();
	}

	/// <summary>
	/// Adding makes flee the defending side's goal, replacing its previous goal; removing only
	/// drops the flee attribute and does not restore an earlier goal.
	/// </summary>
	public void AddRemoveFleeingAttribute(bool _remove = false)
	{
		if (_remove)
		{
			RemoveAttribute(CrewCombatAttribute.FindByUID("recz1nmMw38UFwhsk"), GetDefender());
			return;
		}
		SetGoalAttribute(CrewCombatAttribute.FindByUID("recz1nmMw38UFwhsk"), GetDefender());
	}
	#endregion

	public void GoFight()
	{
		SetStatus(CrewCombatStatus.Fight);
		crewCombatFightUI.StartInitialAnimation();
		if (Game.IsAnyTutorial())
		{
			if (Game.game.caravan.IsTutorialActive("CrewCombatGoals")) Game.game.caravan.CloseTutorialUI(true);
			game.caravan.ShowTutorialCrewCombatFight1();
		}
	}

	/// <summary>
	/// Uniform pick among non-null characters marked available; null when none is.
	/// </summary>
	Character GetRandomAvailCharacter(List<Character> characters)
	{
		List<Character> available = new List<Character>();
		foreach (var character in characters) if (character != null && character.available) available.Add(character);
		if (available.Count == 0) return null;
		int rand = Game.GetRandom(0, available.Count);
		return available[rand];
	}

	/// <summary>
	/// Uniform pick among living units of a side that pass the filters: a prop restricts to crew of
	/// that prop, with None accepting any unit; non-fighting passengers are always excluded;
	/// maxDefense caps the normal or take defence depending on take; units in a companion fight are
	/// skipped. Damage code passes its remaining damage as maxDefense so it only picks units it can
	/// still pay for.
	/// </summary>
	CrewCombatUnit GetRandomCrewCombatUnit(CrewSide side, Prop prop, bool onlyFightingCrew, bool exceptElite = false, bool impervious = false, int maxDefense = 99, bool take = false)
	{
		List<CrewCombatUnit> candidates = new List<CrewCombatUnit>();
		foreach (var unit in units)
		{
			if (unit.side != side || unit.IsDead()) continue;
			if (prop != Prop.None && !(unit.IsCrew() && unit.prop == prop)) continue;
			if (onlyFightingCrew && !unit.IsFighting()) continue;
			if (unit.IsPassenger() && !unit.IsFighting()) continue;
			if (exceptElite && unit.IsCharacter() && unit.IsElite()) continue;
			if (impervious && !unit.IsImpervious()) continue;
			if (!take && unit.GetDefense() > maxDefense) continue;
			if (take && unit.GetDefenseAgainstTake() > maxDefense) continue;
			if (unit.IsCompanionFight()) continue;
			candidates.Add(unit);
		}
		if (candidates.Count == 0) return null;
		int rand = Game.GetRandom(0, candidates.Count);
		return candidates[rand];
	}

	/// <summary>
	/// Builds the battlefield after Begin: units, groups and UI links, then combat props, enemy
	/// worth and loot pools, then the demand and grit starting values.
	/// </summary>
	public void Initialize()
	{
		wasCompanionCombat = false;
		ResetCharacters();
		BuildUnits();
		GenerateCrewCombatGroups(true);
		LinkCrewCombatOpenGroups();
		LinkCrewCombatFightGroups();
		UpdateCrewCombatGroups();

		playerCombatProp.Reset();
		enemyCombatProp.Reset();
		enemyProp.Reset();

		// Enemy worth is a fifth when the enemy defends, grows with enemy crew to the power 1.2
		// and with the WorthEnemy percent. Example: an attacking enemy with 10 crew, template
		// worth 100 and WorthEnemy 0 gives (int)(15.85 * 100) = 1584.
		startTemplateWorth = (int)((IsEnemyAttacker() ? 1f : 0.2f) * Mathf.Pow((float)GetCrewCount(CrewSide.Enemy), 1.2f) * template.worth * (100 + game.caravan.GetProperty(Prop.WorthEnemy)) / 100f);
		enemyProp.UpdateMoney(startTemplateWorth);
		Property.ClampAll();
		BuildEnemyPools();

		// Taken after BuildEnemyPools has filled enemy cargo and money, so the worth rates start
		// from the full pool.
		startTotalWorth = GetWorth();
		startCombatStrengthPlayer = game.caravan.GetProperty(Prop.CombatStrengthFightingCrew);
		startCombatStrengthEnemy = game.caravan.GetProperty(Prop.CombatStrengthEnemy);
		// Fight demand is the default; the flee figure is only computed when the player defends,
		// and GoFlee switches startDemand to it.
		startFightDemand = GetStartDemand(out float chanceToMeet, false);
		startFleeDemand = IsPlayerDefender() ? GetStartDemand(out chanceToMeet, true) : 0;
		startDemand = startFightDemand;
		fulfilledDemand = 0;
		appeasedDemand = 0;
		initialcrave = GetCrave();
		// Grit starts at the template value, or the tweak default when the template gives none.
		game.caravan.SetProperty(Prop.Grit, GetGritBaseRate(), false);

		playerCombatProp.Begin(CrewSide.Player);
		enemyCombatProp.Begin(CrewSide.Enemy);
		enemyProp.Begin();

		// A game event with no living player unit jumps straight to End.
		if (gameEvent != null && !IsAlive(CrewSide.Player)) SetStatus(CrewCombatStatus.End);

		//tests or debugs
		Property.ClampAll();

		WriteAmbushLog();
		ResetRoundStats();
		InitializeGritSubs();
	}

	/// <summary>
	/// Gives chosen units the grit removed when they are killed: a pool of 50 spread over leaders
	/// when one attribute is present, otherwise 20 over elites and leaders. Example: 20 over 3
	/// units gives 6 each and then 1 more to the first two, so 7, 7 and 6.
	/// </summary>
	void InitializeGritSubs()
	{
		List<CrewCombatUnit> gritUnits = new List<CrewCombatUnit>();
		int gritSub = 0;
		if (HasAttribute("recWAiffeLWdDuuSO"))
		{
			gritSub = 50;
			foreach (var unit in units) if (unit.IsLeader()) gritUnits.Add(unit);
		}
		else
		{
			gritSub = 20;
			foreach (var unit in units) if (unit.IsElite() || unit.IsLeader()) gritUnits.Add(unit);
		}
		if (gritUnits.Count == 0) return;

		// share the grit evenly, the remainder goes to the first units
		int share = gritSub / gritUnits.Count;
		foreach (var unit in gritUnits)
		{
			unit.gritsubIfKilled = share;
			gritSub -= unit.gritsubIfKilled;
		}
		foreach (var unit in gritUnits)
		{
			if (gritSub <= 0) return;
			unit.gritsubIfKilled++;
			gritSub--;
		}
	}

	/// <summary>
	/// Copies the list and removes random entries until at most max remain; a max of zero or below
	/// empties it.
	/// </summary>
	List<Character> MaximizeRandomEnemies(List<Character> sourceList, int max)
	{
		List<Character> list = new List<Character>();
		foreach (var character in sourceList)
		{
			list.Add(character);
		}
		while (list.Count > max)
		{
			int rand = Game.GetRandom(0, list.Count);
			list.RemoveAt(rand);
		}
		return list;
	}

	/// <summary>
	/// Resyncs mount, outrider and fighter units with the caravan counts, then regenerates groups
	/// without clearing them so existing groups keep their UI links, and relinks the fighter and
	/// outrider groups when the caravan has any.
	/// </summary>
	public void UpdateAllUnitQty()
	{
		UpdatePlayerUnitQty(Prop.Mount);
		UpdatePlayerUnitQty(Prop.Outrider);
		UpdatePlayerUnitQty(Prop.Fighter);

		GenerateCrewCombatGroups(initial: false);
		bool result;
		if (game.caravan.GetProperty(Prop.Fighter) > 0) crewCombatFightUI.GroupLink(FindGroup(Prop.Fighter), CrewSlotCategory.Fighter, CrewCombatFightUI.FighterIndex, out result);
		if (game.caravan.GetProperty(Prop.Outrider) > 0) crewCombatFightUI.GroupLink(FindGroup(Prop.Outrider), CrewSlotCategory.Outrider, CrewCombatFightUI.OutriderIndex, out result);
		UpdateCrewCombatGroups();
	}

    /// <summary>
    /// Adds units for a surplus; for a shortfall it removes the first unit in the list with that
    /// prop once per missing unit.
    /// </summary>
    void UpdatePlayerUnitQty(Prop prop)
    {
		if (prop == Prop.None) return;
		Crew c = Crew.FindByProperty(prop);
		if (!c) return;
		int count = CountUnit(CrewSide.Player, prop);
		int overhang = game.caravan.GetProperty(prop) - count;
		if (overhang > 0)
		{
			for (int i = 0; i < overhang; i++) units.Add(new CrewCombatUnit(c));
		}
		else
        {
			while (overhang < 0)
			{
				overhang += 1;
				CrewCombatUnit unitToDelete = GetUnit(prop);
				if (unitToDelete != null) units.Remove(unitToDelete);
			}
		}
	}

	/// <summary>
	/// First unit with that prop, on either side.
	/// </summary>
	CrewCombatUnit GetUnit(Prop prop)
    {
		foreach (var unit in units) if (unit.prop == prop) return unit;
		return null;
    }
	public CrewCombatUnit GetUnit(CrewSide side, Character character)
	{
		foreach (var unit in units)
		{
			if (unit.IsCharacter() && unit.side == side && unit.gchar.character == character) return unit;
		}
		return null;
	}

	/// <summary>
	/// Rolls from the task's strength range; a Defend task in PrepReady status is lowered by 7 per
	/// reinforcement target but not below half. Example: 100 with 4 reinforcements gives max(50,
	/// 72) = 72.
	/// </summary>
	int GetTargetValueByTask(TaskInstance taskInstance)
    {
		if (taskInstance == null) return 0;
		if (taskInstance.csDefRange == null) return 0;
        int cs = taskInstance.csDefRange.GetRandomInt();

        // adjust target value according to taskinstance
        MercenaryTaskType type = taskInstance.mercenaryTask.type;
        switch (type)
        {
            case MercenaryTaskType.Defend:
                // request reinforcements for defend task to lower enemy strength
                if (taskInstance.GetStatus() == TaskStatus.PrepReady)
					cs = Mathf.Max((cs / 2), (cs - 7 * taskInstance.mercenaryTask.GetReinforcementTarget(taskInstance.GetLevel())));
                break;
        }
		return cs;
    }

	/// <summary>
	/// Priority: the choice's own strength (the player's CS plus DEF when match is set, else a
	/// random value from a range whose ends are both positive), then the task's value, then the
	/// template's TargetCSDEF. 0 makes BuildUnits use template counts instead; any result is scaled
	/// by a random 0.92 to 1.02, so 200 becomes 184 to 204.
	/// </summary>
	int CalculateTargetValue()
    {
		int minEnemyCS;
		int maxEnemyCS;
		int targetValue = 0;

		// ChoiceCrewCombat may define a combat strength range on top of the source task target cs
		if (targetValue == 0 && choiceCrewCombat != null && choiceCrewCombat.combatStrength != null)
        {
			if (choiceCrewCombat.match)
			{
				targetValue = game.caravan.GetProperty(Prop.CSplusDEFFightingCrew);
			}
			else
			{
				choiceCrewCombat.combatStrength.GetIntRange(out minEnemyCS, out maxEnemyCS);
				if (minEnemyCS > 0 && maxEnemyCS > 0) targetValue = choiceCrewCombat.combatStrength.GetRandomInt();
			}
		}

        //adjust target value according to taskinstance
        if (targetValue == 0 && choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null)
        {
			targetValue = GetTargetValueByTask(choiceCrewCombat.GetInitByTask());
        }
        else if(targetValue == 0 && template.TargetCSDEF > 0)
        {
			targetValue = template.TargetCSDEF;
		}

		// randomize
		targetValue = (int)(targetValue * Game.GetFloatRandom(0.92f, 1.02f));
		return targetValue;
	}

	/// <summary>
	/// Player side first: companions that fight, then crew per prop, with passengers counted from
	/// the passenger holder's fighters. Enemy pools are cut to the tweak maxima, elites and normals
	/// sharing what leaders leave, then units are drawn either against a target strength value or
	/// by template counts.
	/// </summary>
	void BuildUnits()
	{
		units = new List<CrewCombatUnit>();
		// add posible companion who can follow the caravan
		int companionUIs = CrewCombatFightUI.CompanionIndices.Length;
		// Companions stop once the companion UI slots are used up.
		foreach (GameCharacter gc in game.caravan.GetCharacters(true, false))
		{
			if (gc.character != null && gc.character.IsHirelingNoFight()) continue; // not take part in combat: hireling (advisors and companion)
			units.Add(new CrewCombatUnit(gc, false));
			companionUIs--;
			if (companionUIs <= 0) break; // maximum uis to display companions
		}
		// add fighting crew
		foreach (Prop p in PropList.CrewCombat)
		{
			if (p == Prop.Passenger)
            {
				int passengers = game.caravan.passengerHolder.CountFighters();
				for (int i = 0; i < passengers; i++)
				{
					units.Add(new CrewCombatUnit(p));
				}
				continue;
			}
			Crew c = Crew.FindByProperty(p);
			if (!c) continue;

			// One unit per crew member of each prop that has a Crew definition.
			int qty = game.caravan.GetProperty(p);

			for (int i = 0; i < qty; i++)
			{
				units.Add(new CrewCombatUnit(c));
			}
		}
		// add enemy leaders
		randomEnemyLeaders = MaximizeRandomEnemies(template.leaders, CrewCombatTweak.MaximumEnemyLeaders);
		// add enemy elites
		randomEnemyElites = MaximizeRandomEnemies(template.elites, CrewCombatTweak.MaximumEnemyElites - randomEnemyLeaders.Count);
		// add enemy normal
		randomEnemyNormal = MaximizeRandomEnemies(template.enemies, CrewCombatTweak.MaximumEnemyCharacters - randomEnemyLeaders.Count - randomEnemyElites.Count);

		// switch between the two options:
		int enemyTargetValue = CalculateTargetValue();
		// A positive target value spends strength budgets; otherwise the template's random counts
		// are used.
		if (enemyTargetValue > 0)
		{
			// use target value system, the order of leader, elites and character depends on target value
			int maxElitesValue = randomEnemyNormal.Count == 0 ? enemyTargetValue : randomEnemyElites.Count > 0 ? (int)(Game.GetFloatRandom(0.15f, 0.2f) * enemyTargetValue) : 0; // 15-20% for elite
			int maxNormalValue = enemyTargetValue - maxElitesValue; // rest for normal
			
			// leader depends on target value
			if (enemyTargetValue >= 100 && randomEnemyLeaders.Count > 0)
			{
				// A single leader joins only at a target of 100 or more; its CS plus DEF is taken
				// from the normal budget and any overdraw is moved to the elite budget.
				int count = 1;
				for (int i = 0; i < count; i++)
				{
					Character c = GetRandomAvailCharacter(randomEnemyLeaders);
					if (c)
					{
						GameCharacter gc = game.caravan.GetGameCharacter(c);
						if (gc != null)
						{
							if (gc.IsPlayer()) Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
							else
							{
								CrewCombatUnit unit = new CrewCombatUnit(gc, true, true);
								units.Add(unit);
								int unitValue = unit.GetCombatStrength() + unit.GetDefense();
								maxNormalValue -= unitValue;
								if (maxNormalValue < 0) maxElitesValue += maxNormalValue;
							}
						}
					}
				}
			}

			// elites are added until the target elite value before summoning normal characters
			for (int i = 0; i < 100 * 100; i++)
			{
				// Elites are added until the elite budget is spent; overspending is taken from the
				// normal budget. Drawing a player character stops elite filling, and the 10000 cap
				// bounds the loop.
				if (maxElitesValue <= 0 || randomEnemyElites.Count == 0) break;
				Character c = GetRandomAvailCharacter(randomEnemyElites);
				if (!c) break;
				GameCharacter gc = game.caravan.GetGameCharacter(c);

				if (gc != null)
				{
					if (gc.IsPlayer())
					{
						Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
						break;
					}
					CrewCombatUnit unit = new CrewCombatUnit(gc, true, false);
					units.Add(unit);
					int unitValue = unit.GetCombatStrength() + unit.GetDefense();
					maxElitesValue -= unitValue;
					if (maxElitesValue < 0) maxNormalValue += maxElitesValue;
				}
			}

			// finaly: normal characters
			for (int i = 0; i < 100 * 100; i++)
			{
				// Normals fill the rest of the budget; a player character is skipped and drawing
				// continues.
				if (maxNormalValue <= 0) break;
				Character c = GetRandomAvailCharacter(randomEnemyNormal);
				if (!c) break;
				GameCharacter gc = game.caravan.GetGameCharacter(c);
				if (gc != null)
				{
					if (gc.IsPlayer())
					{
						Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
						continue;
					}
					CrewCombatUnit unit = new CrewCombatUnit(gc, false, false);
					units.Add(unit);
					int unitValue = unit.GetCombatStrength() + unit.GetDefense();
					maxNormalValue -= unitValue;
				}
			}
		}
		else
		{
			// use fallback system, the order enemylead, elites, chars is fixed
			// add specific amount of enemy characters
			int enemyCount = template.GetEnemyCountRandom();
			// Fallback order is normals, elites, then leaders, each from its random template
			// count; a null draw stops that kind.
			for (int i = 0; i < enemyCount; i++)
			{
				Character c = GetRandomAvailCharacter(randomEnemyNormal);
				if (!c) break;
				GameCharacter gc = game.caravan.GetGameCharacter(c);
				if (gc != null)
				{
					if (gc.IsPlayer()) Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
					else units.Add(new CrewCombatUnit(gc, false, false));
				}
			}

			// add specific amount of enemy elites
			int eliteCount = template.GetEliteCountRandom();
			for (int i = 0; i < eliteCount; i++)
			{
				Character c = GetRandomAvailCharacter(randomEnemyElites);
				if (!c) break;
				GameCharacter gc = game.caravan.GetGameCharacter(c);
				if (gc != null)
				{
					if (gc.IsPlayer()) Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
					else units.Add(new CrewCombatUnit(gc, true, false));
				}
			}

			// add specific amount of enemy leaders
			int leaderCount = template.GetLeaderCountRandom();
			for (int i = 0; i < leaderCount; i++)
			{
				Character c = GetRandomAvailCharacter(randomEnemyLeaders);
				if (!c) break;
				GameCharacter gc = game.caravan.GetGameCharacter(c);
				if (gc != null)
				{
					if (gc.IsPlayer()) Debug.LogWarning("using player character " + gc.character.GetName() + " as enemy at cc template " + template.GetID());
					else units.Add(new CrewCombatUnit(gc, true, true));
				}
			}
		}
		// warn if no enemy was added
		if (!IsAlive(CrewSide.Enemy)) Debug.LogWarning("No enemies");
	}

	/// <summary>
	/// Random entries from the template pools; null when a pool is empty.
	/// </summary>
	Item GetRandomItemFromPool()
    {
		if (!HasItemPool()) return null;

		int rand = Game.GetRandom(0, template.itemPool.Count);

		return template.itemPool[rand];
	}

	Item GetRandomItemFromElitePool()
    {
		if (!HasItemPoolElite()) return null;

		int rand = Game.GetRandom(0, template.itemPoolElite.Count);

		return template.itemPoolElite[rand];
    }

	bool HasItemPool()
	{
		return template.itemPool.Count > 0;
	}
	bool HasItemPoolElite()
	{
		return template.itemPoolElite.Count > 0;
	}
	/// <summary>
	/// Random placeholder goods are resolved into one concrete goods through GetRandom; null when
	/// that yields nothing.
	/// </summary>
	Goods GetRandomGoodsFromPool()
	{
		if (!HasGoodsPool()) return null;

		int rand = Game.GetRandom(0, template.goodsPool.Count);
		Goods goods = template.goodsPool[rand];
		if (!goods.IsRandom()) return goods;

		List<GoodsQty> random = goods.GetRandom(true, false, false, 1, true, true);
		if (random.Count == 0) return null;
		return random[0].goods;
	}

	bool HasGoodsPool()
	{
		return template.goodsPool.Count > 0;
	}

	/// <summary>
	/// Rolls enemy loot per enemy unit: mounts, beasts, slaves, an item from the normal pool only
	/// when the template has no elite pool, and an elite item for elite units. Chances are percents
	/// scaled by the drop factor and capped at 100.
	/// </summary>
	void BuildEnemyPools()
	{
		enemyProp.crew = GetCrewCount(CrewSide.Enemy);
		foreach (var unit in units)
			if (unit.side == CrewSide.Enemy)
			{
				if (Game.Test(Mathf.Min(100, Mathf.RoundToInt(template.mountChancePerUnit * CrewCombatTweak.GetDropChanceFactor()))))
					enemyProp.mounts++;
				// Beasts are also capped at all units on both sides times beastChancePerUnit.
				if (enemyProp.beasts < units.Count * template.beastChancePerUnit &&
					Game.Test(Mathf.Min(100, Mathf.RoundToInt(template.beastChancePerUnit * CrewCombatTweak.GetDropChanceFactor()))))
				{
					enemyProp.beasts++;
				}
				if (Game.Test(Mathf.Min(100, Mathf.RoundToInt(template.slaveChancePerUnit * CrewCombatTweak.GetDropChanceFactor()))))
					enemyProp.slaves++;
				if (HasItemPool() && !HasItemPoolElite() && Game.Test(Mathf.Min(100, Mathf.RoundToInt(template.itemChancePerUnit * CrewCombatTweak.GetDropChanceFactor()))))
					enemyProp.AddItem(GetRandomItemFromPool());
				if (unit.elite && HasItemPoolElite())
				{
					if (Game.Test(Mathf.Min(100, Mathf.RoundToInt(template.itemChancePerElite * CrewCombatTweak.GetDropChanceFactor()))))
						enemyProp.AddItem(GetRandomItemFromElitePool());
				}
			}
		// add goods with the left value to match worth
		if (HasGoodsPool())
		{
			// Goods are fitted to the worth budget: 16 candidate fills each add random pool goods
			// until GoodsWorth.Add refuses, and the fill with the least remaining worth is used.
			int wd = Mathf.RoundToInt(startTemplateWorth * CrewCombatTweak.GetDropChanceFactor());
			List<GoodsWorth> goodsWorthList = new List<GoodsWorth>();
			for (int j = 0; j < 16; j++)
			{
				GoodsWorth goodsWorth = new GoodsWorth(wd);
				for (int i = 0; i < 4096 ; i++)
				{
					if (!goodsWorth.Add(GetRandomGoodsFromPool())) break;
				}
				if (goodsWorth.goodsList.Count > 0) goodsWorthList.Add(goodsWorth);
			}
			if (goodsWorthList.Count > 0)
			{
				GoodsWorth bestGoodsWorth = goodsWorthList[0];
				foreach (var goodsWorth in goodsWorthList) if (goodsWorth.remainWorth < bestGoodsWorth.remainWorth) bestGoodsWorth = goodsWorth;
				foreach (var goods in bestGoodsWorth.goodsList) enemyProp.AddCargo(goods);
			}

			// add food supply for non sentient templates
			bool hasSupplyGoods = false;
			// Templates whose pool holds supply or random food goods also get supply of
			// sqrt(budget) * random(50, 100) / 90 / StackOfSupply; with budget 900 and a roll of
			// 90 that is 30 / StackOfSupply. Other templates add 0 supply.
			foreach (var goods in template.goodsPool) if (goods.IsSupply() || goods == Goods.FindByName("RandomFood") || goods == Goods.FindByName("RandomFoodandDrinks")) hasSupplyGoods = true;
			int value = hasSupplyGoods ? (int)(Mathf.Pow(wd, 0.5f) * (Game.GetRandom(50, 100) / 90f / Goods.StackOfSupply)) : 0;
			enemyProp.AddCargo(Goods.GetSupply(), value);

			// finalize pool
			enemyProp.UpdateMoney(-1);
		}

		//tests or debugs
		Property.ClampAll();
	}

	/// <summary>
	/// Integer percent of the start worth that remains; 0 before Initialize or when not running.
	/// </summary>
	public int GetWorthEnemyBaseRate()
	{
		if (!IsRunning()) return 0;
		if (startTotalWorth == 0) return 0;
		return 100 * GetWorth() / startTotalWorth;
	}

	/// <summary>
	/// Integer percent of the start demand still open, so it reaches 0 when demand is met and goes
	/// negative when exceeded.
	/// </summary>
	public int GetCraveBaseRate()
	{
		if (!IsRunning()) return 0;
		if (startDemand == 0) return 0;
		return 100 * GetDemand() / startDemand;
	}

	/// <summary>
	/// Crave of the attacking side: Crave when the player attacks, CraveEnemy otherwise, floored at
	/// 0.
	/// </summary>
	public int GetCrave()
	{
		return Mathf.Max(0, IsPlayerAttacker() ? Game.game.caravan.GetProperty(Prop.Crave) : Game.game.caravan.GetProperty(Prop.CraveEnemy));
	}

	/// <summary>
	/// Remaining crave as a fraction of the start crave; 0 when the start crave was 0, which
	/// RetreatTest reads as satisfied.
	/// </summary>
	public float GetCraveRate()
	{
		if (initialcrave > 0)
        {
			return (float)GetCrave() / (float)initialcrave;
        }
		return 0f;
	}

	/// <summary>
	/// Appeased amount as a fraction of the start crave, 0 when that was 0.
	/// </summary>
	public float GetAppeasedRate()
	{
		if (initialcrave > 0)
        {
			return (float)appeasedDemand / (float)initialcrave;
        }
		return 0f;
	}

	private float GetWorthRate()
	{
		if (!IsRunning()) return 0f;
		if (startTotalWorth == 0) return 0f;
		return (float)GetWorth() / (float)startTotalWorth;
	}

	public int GetPlayerStrengthRateBase()
	{
		if (!IsRunning()) return 0;
		if (startCombatStrengthPlayer == 0) return 0;
		return 100 * game.caravan.GetProperty(Prop.CombatStrength) / startCombatStrengthPlayer;
	}

	public int GetEnemyStrengthRateBase()
	{
		if (!IsRunning()) return 0;
		if (startCombatStrengthEnemy == 0) return 0;
		return 100 * game.caravan.GetProperty(Prop.CombatStrengthEnemy) / startCombatStrengthEnemy;
	}

	/// <summary>
	/// A template grit of 0 or below uses the tweak default.
	/// </summary>
	int GetGritBaseRate()
	{
		if (template.grit <= 0) return CrewCombatTweak.DefaultGrit;
		return template.grit;
	}

	/// <summary>
	/// Net strength floored at 0: Player is player CS minus enemy defence, Enemy is enemy CS minus
	/// player defence. The enchanted variant instead gives Player's impervious defence minus enemy
	/// enchanted strength, and Enemy's impervious defence minus player enchanted strength.
	/// </summary>
	public int GetCSMinusDefense(CrewSide side, bool enchanted = false, bool fightingCrew = false)
	{
		int value = 0;
		switch (side)
		{
			case CrewSide.Player:
				int player = fightingCrew ? game.caravan.GetProperty(Prop.CombatStrengthFightingCrew) : game.caravan.GetProperty(Prop.CombatStrength);
				value = enchanted ? game.caravan.GetProperty(Prop.ImperviousDefense) - game.caravan.GetProperty(Prop.EnchantedStrengthEnemy) : player - game.caravan.GetProperty(Prop.DefenseEnemy);
				break;
			case CrewSide.Enemy:
				int enemy = fightingCrew ? game.caravan.GetProperty(Prop.DefenseFightingCrew) : game.caravan.GetProperty(Prop.Defense);
				value = enchanted ? game.caravan.GetProperty(Prop.ImperviousDefenseEnemy) - game.caravan.GetProperty(Prop.EnchantedStrength) : game.caravan.GetProperty(Prop.CombatStrengthEnemy) - enemy;
				break;
		}
		if (value < 0) value = 0;
		return value;
	}

	/// <summary>
	/// Ratio of the Enemy-side net figures to the Player-side ones, each adding its enchanted net
	/// figure, squared when the Enemy-side enchanted figure is positive. Totals of zero or below
	/// become 1, and the ratio is raised to pow; with pow 0.5, 400 against 100 gives 2.
	/// </summary>
	public float GetCSDefenseRate(bool fightingCrew = false, float pow = 0.5f)
	{
		float powDoubleIfFortsAdded = GetCSMinusDefense(CrewSide.Enemy, enchanted: true) > 0 ? 2 : 1;
		float playerCS = GetCSMinusDefense(CrewSide.Enemy, false, fightingCrew) + Mathf.Pow(GetCSMinusDefense(CrewSide.Enemy, true), powDoubleIfFortsAdded);
		float enemyCS = GetCSMinusDefense(CrewSide.Player, false, fightingCrew) + Mathf.Pow(GetCSMinusDefense(CrewSide.Player, true), powDoubleIfFortsAdded);
		if (enemyCS <= 0) enemyCS = 1;
		if (playerCS <= 0) playerCS = 1;
		// Fighting-crew rates use a smaller exponent, 0.25 less but at least 0.02.
		if (fightingCrew) pow = Mathf.Max(0.02f, pow - 0.25f);
		return Mathf.Pow(playerCS / enemyCS, pow);
	}

	/// <summary>
	/// Base ward and damage come straight from caravan properties; the enchanted versions scale
	/// impervious defence or enchanted strength by a percent factor, so 50 enchanted strength at
	/// factor 40 gives 20 damage.
	/// </summary>
	public float GetWard(CrewSide side)
	{
		float value = 0;
		if (side == CrewSide.Player) value = game.caravan.GetProperty(Prop.PlayerBaseWard);
		else
			value = game.caravan.GetProperty(Prop.EnemyBaseWard);
		return value;
	}

	public float GetEnchantedWard(CrewSide side)
	{
		float value = 0;
		if (side == CrewSide.Player) value = game.caravan.GetProperty(Prop.ImperviousDefense) * game.caravan.GetProperty(Prop.WardDefFactor) / 100f;
		else
			value = game.caravan.GetProperty(Prop.ImperviousDefenseEnemy) * game.caravan.GetProperty(Prop.WardDefFactorEnemy) / 100f;
		return value;
	}

	public float GetNormalDMG(CrewSide side)
	{
		float value = 0;
		if (side == CrewSide.Player) value = game.caravan.GetProperty(Prop.PlayerBaseDMG);
		else
			value = game.caravan.GetProperty(Prop.EnemyBaseDMG);
		return value;
	}

	public float GetEnchantedDMG(CrewSide side)
	{
		float value = 0;
		if (side == CrewSide.Player) value = game.caravan.GetProperty(Prop.EnchantedStrength) * game.caravan.GetProperty(Prop.DamageCSFactor) / 100f;
		else
			value = game.caravan.GetProperty(Prop.EnchantedStrengthEnemy) * game.caravan.GetProperty(Prop.DamageCSFactorEnemy) / 100f;
		return value;
	}

	/// <summary>
	/// Carves target-specific wards out of the defending side's ward, by the first matching
	/// attribute: an eighth each to crew, cargo and beasts, a quarter each, or two thirds to one
	/// pool. Example: ward 100 with the quarter rule gives 25 to each pool and leaves 25 against
	/// unit damage.
	/// </summary>
	public void ExecuteWardReDistribution(ref int attackerDMG, ref int defenderWard)
	{
		crewWard = 0;
		cargoWard = 0;
		beastWard = 0;
		if (HasAttribute("recQUQbVQYrnucDLo"))
		{
			crewWard = Mathf.RoundToInt(defenderWard / 8f);
			cargoWard = Mathf.RoundToInt(defenderWard / 8f);
			beastWard = Mathf.RoundToInt(defenderWard / 8f);
		}
		else
		if (HasAttribute("reciE4qAEIvLJ2Gsp"))
		{
			crewWard = Mathf.RoundToInt(defenderWard / 4f);
			cargoWard = Mathf.RoundToInt(defenderWard / 4f);
			beastWard = Mathf.RoundToInt(defenderWard / 4f);
		}
		else
		if (HasAttribute("recKPa74oTqLA9jhi"))
		{
			crewWard = Mathf.RoundToInt(defenderWard * 2 / 3f);
		}
		else
		if (HasAttribute("receNoDsWky3xhOv7"))
		{
			cargoWard = Mathf.RoundToInt(defenderWard * 2 / 3f);
		}
		else
		if (HasAttribute("recl9BxYioeONTzHf"))
		{
			beastWard = Mathf.RoundToInt(defenderWard * 2 / 3f);
		}
		defenderWard = defenderWard - (cargoWard + beastWard + crewWard);
	}

	/// <summary>
	/// 1 plus the template modifier as a percent, so 20 gives 1.2; 0 when not running.
	/// </summary>
	public float GetTemplateStrengthFactor()
	{
		if (!IsRunning()) return 0;
		return 1 + template.attibuteTemplateStrenghtModifier / 100f;
	}

	// returns true if strength of one side is a multiple of combat power of the opponent
	public bool IsOverwhelmed(CrewSide side, float times = 2f)
	{
		// The denominator is floored at 1. Example: player strength 500 against enemy 200 makes
		// IsOverwhelmed(Enemy, 2) true since 2.5 > 2.
		float otherSideCombatPower = (side == CrewSide.Enemy ? game.caravan.GetProperty(Prop.CombatStrengthEnemy) : game.caravan.GetProperty(Prop.CombatStrength));
		return (side == CrewSide.Player ? game.caravan.GetProperty(Prop.CombatStrengthEnemy) : game.caravan.GetProperty(Prop.CombatStrength)) / Mathf.Max(otherSideCombatPower, 1f) > times;
	}

	/// <summary>
	/// Chance is 25 per Morale point minus the fighting-crew strength ratio in percent above 1
	/// (capped at 100), clamped to 0 to 100. Example: Morale 3 and ratio 1.2 give 75 - 20 = 55.
	/// </summary>
	public bool MoraleTest()
	{
		int moraleChance = Mathf.RoundToInt(25f * game.caravan.GetProperty(Prop.Morale) - Mathf.Min((GetCSDefenseRate(true) - 1f) * 100f, 100f));
		moraleChance = Mathf.Clamp(moraleChance, 0, 100);

		bool returnValue = Game.Test(moraleChance, out int randomResult);

		// Log lines are only set when the test can fail.
		if (moraleChance < 100)
		{
			MoraleText1 = "<b>Morale check </b>(" + randomResult.ToString() + " to " + moraleChance.ToString() + ")";
			MoraleText2 = "<b>Your Crew " + (!returnValue ? IsPlayerAttacker() ? "Retreats</b>" : "Flees</b>" : continuesFightText);
		}
		return returnValue;
	}

	/// <summary>
	/// Never succeeds in Fight. craveRate holds the remaining crave amount from GetCrave; the enemy
	/// is appeased at 0, below 25 on a critical success or below 10 on a success, and End is then
	/// scheduled after half a second.
	/// </summary>
	public bool AppeaseTest(CriticalTestResult result)
	{
		if (IsFight()) return false;
		float craveRate = GetCrave();
		float appeasedRate = GetAppeasedRate();
		if (craveRate == 0 || (((craveRate < 25) && (result == CriticalTestResult.CritSuccess)) || ((craveRate < 10) && (result == CriticalTestResult.Success))))
		{
			ConfidenceText1 = "<b>The Enemy was successfully appeased</b>";
			CombatLogDebug($"craveRate={craveRate.ToString()} result ={result.ToString()}");
			appeaseSuccessful = true;
			scheduleStatus = new ScheduleStatus(CrewCombatStatus.End, 0.5f);
			return true;
		}
		if (appeasedRate > 0 & appeasedRate < 100)
			ConfidenceText1 = "<b>The Enemy was only partially appeased</b>";
		return false;
	}

	/// <summary>
	/// A defending player rolls nothing: only a flee fight counts. When the player attacks, chance
	/// is sqrt(worth rate * StrengthRate / 100) * 100 plus the capped strength term plus Grit minus
	/// 50, clamped. Example: worth rate 0.81, StrengthRate 100, strength term 0 and Grit 40 give 90
	/// + 40 - 50 = 80.
	/// </summary>
	public bool SurrenderTest()
	{
		if (IsPlayerDefender())
		{
			if (IsFleeFight()) return true;
			return false;
		}
		if (HasAttribute("recMsiuLwsnxil4dA")) return false; // Fanatical

		int testResult = Mathf.RoundToInt(Mathf.Pow(GetWorthRate() * game.caravan.GetProperty(Prop.StrengthRate) / 100f, 0.5f) * 100f + Mathf.Min((GetCSDefenseRate(true) - 1f) * 100f, 100f) + game.caravan.GetProperty(Prop.Grit) - 50f);
		CombatLogDebug($"<b>SurrenderTest chance</b> = WorthR({GetWorthRate().ToString()})*SR({(game.caravan.GetProperty(Prop.StrengthRate) / 100f).ToString()})+ CSR/CSP({Mathf.Min((GetCSDefenseRate(true) - 1f) * 100f, 100f).ToString()})+ Grit({game.caravan.GetProperty(Prop.Grit).ToString()})- 50");
		testResult = Mathf.Clamp(testResult, 0, 100);
		bool confidence = Game.Test(testResult, out int randomResult);
		ConfidenceText1 = "<b>Confidence check </b>(" + randomResult.ToString() + " to " + testResult.ToString() + ")";

		// A failed roll schedules an enemy flee unless no event is running, the enemy is
		// overwhelmed 2 to 1, the player lacks one goal and the template allows surrender, in
		// which case it schedules a surrender; true means the enemy gives up.
		if(gameEvent != null || !IsOverwhelmed(CrewSide.Enemy, 2) || HasPlayerAttribute("recIylqNd2SVjjoJb") || template.surrenderNotAllowed)
        {
			ConfidenceText2 = "<b>The Enemy " + (!confidence ? "tries to Flee</b>" : continuesFightText);
			if (!confidence) scheduledAbort = new CrewCombatAbort(AbortReason.Flee, CrewSide.Enemy);
		}
		else
        {
			ConfidenceText2 = "<b>The Enemy " + (!confidence ? "Surrenders</b>" : continuesFightText);
			if (!confidence) scheduledAbort = new CrewCombatAbort(AbortReason.Surrender, CrewSide.Enemy);
        }
		return !confidence;
	}

	/// <summary>
	/// Only for an attacking enemy. Below 5 percent remaining crave it disengages as satisfied
	/// without a roll; otherwise it uses the SurrenderTest formula with crave rate in place of
	/// worth rate.
	/// </summary>
	bool RetreatTest()
	{
		if (IsPlayerAttacker()) return false;
		if (HasAttribute("recMsiuLwsnxil4dA")) return false; // Fanatical

        bool confidence;
        if (0.05f > GetCraveRate())
		{
			confidence = false;
			scheduledAbort = new CrewCombatAbort(AbortReason.Satisfied, CrewSide.Enemy);
			ConfidenceText1 = "<b>The Enemy Filled Its Crave and tries to Disengage</b>";
			return !confidence;
		}

		int testResult = Mathf.RoundToInt(Mathf.Pow(GetCraveRate() * game.caravan.GetProperty(Prop.StrengthRate) / 100f, 0.5f) * 100f + Mathf.Min((GetCSDefenseRate(true) - 1f) * 100f, 100f) + game.caravan.GetProperty(Prop.Grit) - 50f);
		CombatLogDebug($"<b>RetreatTest chance</b> = CraveR({GetCraveRate().ToString()})*SR({game.caravan.GetProperty(Prop.StrengthRate).ToString()})={(Mathf.Pow(GetCraveRate() * game.caravan.GetProperty(Prop.StrengthRate) / 100f, 0.5f) * 100f).ToString()} CSR/CSP({Mathf.Min((GetCSDefenseRate(true) - 1f) * 100f, 100f).ToString()})+ Grit({game.caravan.GetProperty(Prop.Grit).ToString()})- 50");
		testResult = Mathf.Clamp(testResult, 0, 100);
		confidence = Game.Test(testResult, out int randomResult);
		ConfidenceText1 = "<b>Confidence check </b>(" + randomResult.ToString() + " to " + testResult.ToString() + ")";
		// A failed roll schedules a retreat when the enemy is overwhelmed 2 to 1 and a disengage
		// otherwise.
		if (IsOverwhelmed(CrewSide.Enemy, 2))
		{
			ConfidenceText2 = "<b>The Enemy " + (!confidence ? "tries to Retreat</b>" : continuesFightText);
			if (!confidence) scheduledAbort = new CrewCombatAbort(AbortReason.Retreat, CrewSide.Enemy);
		}
		else
		{
			ConfidenceText2 = "<b>The Enemy " + (!confidence ? "tries to Disengage</b>" : continuesFightText);
			if (!confidence) scheduledAbort = new CrewCombatAbort(AbortReason.Disengage, CrewSide.Enemy);
		}
		return !confidence;
	}

	/// <summary>
	/// Each FindGroup overload returns the first group that matches, or null.
	/// </summary>
	CrewCombatGroup FindGroup(Prop prop)
	{
		foreach (var group in groups) if (group.IsMatch(prop)) return group;
		return null;
	}
	CrewCombatGroup FindGroup(GameCharacter gchar, bool elite = false, bool leader = false)
	{
		foreach (var group in groups) if (group.IsMatch(gchar, elite, leader)) return group;
		return null;
	}
	CrewCombatGroup FindGroup(CrewCombatUnit unit)
	{
		foreach (var group in groups) if (group.IsMatch(unit)) return group;
		return null;
	}

	/// <summary>
	/// Puts each unit into the first matching group, creating a group for each new kind; initial
	/// false keeps existing groups and only adds groups for new kinds.
	/// </summary>
	void GenerateCrewCombatGroups(bool initial = true)
    {
		if (initial) groups = new List<CrewCombatGroup>();
		foreach (var unit in units) 
		{
			CrewCombatGroup group = FindGroup(unit);
			if (group == null)
            {
				group = new CrewCombatGroup(unit);
				groups.Add(group);
			}
			unit.group = group;
		}
	}

	/// <summary>
	/// Fills the open screen's enemy slots with leader, elite and normal groups in that order; a
	/// failed link leaves the slot for the next group, and leftover slots are cleared with null
	/// links until one refuses.
	/// </summary>
	void LinkCrewCombatOpenGroups()
	{
		bool result;
		int counter = 0;
		// fill open scroll with enemies
		foreach (var leader in randomEnemyLeaders)
		{
			if (counter == CrewCombatOpenUI.OpenEnemyIndices.Length) break;
			CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(leader), elite: true, leader: true);
			result = false;
			if (group != null && crewCombatOpenUI.GroupLink(group, CrewCombatOpenUI.OpenEnemyIndices[counter], out result)) counter++;
		}
		foreach (var elite in randomEnemyElites)
		{
			if (counter == CrewCombatOpenUI.OpenEnemyIndices.Length) break;
			CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(elite), elite: true, leader: false);
			result = false;
			if (group != null && crewCombatOpenUI.GroupLink(group, CrewCombatOpenUI.OpenEnemyIndices[counter], out result)) counter++;
		}
		foreach (var normal in randomEnemyNormal)
		{
			if (counter == CrewCombatOpenUI.OpenEnemyIndices.Length) break;
			CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(normal), elite: false, leader: false);
			result = false;
			if (group != null && crewCombatOpenUI.GroupLink(group, CrewCombatOpenUI.OpenEnemyIndices[counter], out result)) counter++;
		}
		while (counter < CrewCombatOpenUI.OpenEnemyIndices.Length)
		{
			if (!crewCombatOpenUI.GroupLink(null, CrewCombatOpenUI.OpenEnemyIndices[counter], out result)) break;
			counter++;
		}
	}

	/// <summary>
	/// Only the player's groups with wounded or dead members are kept for the end screen.
	/// </summary>
	void CollectPlayerWoundedGroups()
    {
		endGroups = new List<CrewCombatGroup>();
		foreach (var group in groups)
        {
			if (group.IsPlayer())
			{
				if (group.IsWounded() || group.IsDeadAny())
				{
					endGroups.Add(group);
				}
			}
        }
    }

	/// <summary>
	/// Characters first, then crew groups mapped to slot categories, where unlisted props keep
	/// Companion; endScrollerUnits records the real entries before the rest are padded with empty
	/// links.
	/// </summary>
	void LinkCrewCombatEndGroups()
	{
		bool dummy;
		int counter = 0;
		// fill end scroll with wounded or dead from player groups
		foreach (var woundedOrDead in endGroups) if (woundedOrDead.IsCharacter()) crewCombatFightUI.EndGroupLink(woundedOrDead, CrewSlotCategory.Companion, counter++, out dummy);
		foreach (var woundedOrDead in endGroups) if (!woundedOrDead.IsCharacter())
        {
			CrewSlotCategory category = CrewSlotCategory.Companion;
			switch (woundedOrDead.prop)
			{
				case Prop.Fighter: category = CrewSlotCategory.Fighter; break;
				case Prop.Outrider: category = CrewSlotCategory.Outrider; break;
				case Prop.Slave: category = CrewSlotCategory.Slave; break;
				case Prop.Scout: category = CrewSlotCategory.Scout; break;
				case Prop.Worker: category = CrewSlotCategory.Worker; break;
				case Prop.Passenger: category = CrewSlotCategory.Passenger; break;
				case Prop.FighterOnly: break;
				case Prop.Beast: break;
			}
			crewCombatFightUI.EndGroupLink(woundedOrDead, category, counter++, out dummy);
        }
		// set upper limit of available units
		crewCombatFightUI.endScrollerUnits = counter;
		while (counter < crewCombatFightUI.GetAvailableEndUnits()) crewCombatFightUI.EndGroupLink(null, CrewSlotCategory.Companion, counter++, out dummy);
	}

	/// <summary>
	/// Builds a standalone group around one new unit of the prop; it is not added to units or
	/// groups.
	/// </summary>
	public CrewCombatGroup CreateCustomGroup(Prop prop)
    {
		CrewCombatUnit unit = new CrewCombatUnit(Crew.FindByProperty(prop));
		if (unit == null)
        {
			Debug.LogWarning($"unit is null for prop {prop.ToString()}");
			return null;
        }
		CrewCombatGroup group = new CrewCombatGroup(unit);
		if (group == null)
        {
			Debug.LogWarning($"group is null for unit {unit.GetName()}");
			return null;
        }
		unit.group = group;
		return group;
    }
	/// <summary>
	/// Crew groups go to fixed slot indices. For companions and enemies the inner loop retries the
	/// same group up to 128 times, moving to the next slot after each successful link, so a group
	/// can fill successive slots until GroupLink reports result true or slots run out.
	/// </summary>
	void LinkCrewCombatFightGroups()
	{
		crewCombatFightUI.VisualGroupLink();

		// link player crew groups
		bool result;
		crewCombatFightUI.GroupLink(FindGroup(Prop.Fighter), CrewSlotCategory.Fighter, CrewCombatFightUI.FighterIndex, out result);
		crewCombatFightUI.GroupLink(FindGroup(Prop.Outrider), CrewSlotCategory.Outrider, CrewCombatFightUI.OutriderIndex, out result);
		crewCombatFightUI.GroupLink(FindGroup(Prop.Slave), CrewSlotCategory.Slave, CrewCombatFightUI.SlaveIndex, out result);
		crewCombatFightUI.GroupLink(FindGroup(Prop.Scout), CrewSlotCategory.Scout, CrewCombatFightUI.ScoutIndex, out result);
		crewCombatFightUI.GroupLink(FindGroup(Prop.Worker), CrewSlotCategory.Worker, CrewCombatFightUI.WorkerIndex, out result);
		crewCombatFightUI.GroupLink(FindGroup(Prop.Passenger), CrewSlotCategory.Passenger, CrewCombatFightUI.PassengerIndex, out result);

		// link companion groups, remaining slots are emptied
		int counter = 0;
		foreach (var gc in game.caravan.GetCharacters(true, false))
		{
			for (int i = 0; i < 128; i++)
			{
				if (counter == CrewCombatFightUI.CompanionIndices.Length) break;
				CrewCombatGroup group = FindGroup(gc);
				result = false;
				if (group != null && crewCombatFightUI.GroupLink(group, CrewSlotCategory.Companion, CrewCombatFightUI.CompanionIndices[counter], out result)) counter++;
				if (result) break;
			}
		}
		// Unused companion slots are cleared with null links.
		for (; counter < CrewCombatFightUI.CompanionIndices.Length; counter++)
			if (!crewCombatFightUI.GroupLink(null, CrewSlotCategory.Companion, CrewCombatFightUI.CompanionIndices[counter], out result)) break;
		// Elite slots take leaders then elites; normal enemies use their own slot set with a fresh
		// counter.
		counter = 0;
		// link enemy groups
		foreach (var leader in randomEnemyLeaders)
		{
			for (int i = 0; i < 128; i++)
			{
				if (counter == CrewCombatFightUI.EliteIndices.Length) break;
				CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(leader), elite: true, leader: true);
				result = false;
				if (group != null && crewCombatFightUI.GroupLink(group, CrewSlotCategory.Enemy, CrewCombatFightUI.EliteIndices[counter], out result)) counter++;
				if (result) break;
			}
		}
		foreach (var elite in randomEnemyElites)
		{
			for (int i = 0; i < 128; i++)
			{
				if (counter == CrewCombatFightUI.EliteIndices.Length) break;
				CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(elite), elite: true, leader: false);
				result = false;
				if (group != null && crewCombatFightUI.GroupLink(group, CrewSlotCategory.Enemy, CrewCombatFightUI.EliteIndices[counter], out result)) counter++;
				if (result) break;
			}
		}
		counter = 0;
		foreach (var normal in randomEnemyNormal)
		{
			for (int i = 0; i < 128; i++)
			{
				if (counter == CrewCombatFightUI.EnemyIndices.Length) break;
				CrewCombatGroup group = FindGroup(game.caravan.GetGameCharacter(normal), elite: false, leader: false);
				result = false;
				if (group != null && crewCombatFightUI.GroupLink(group, CrewSlotCategory.Enemy, CrewCombatFightUI.EnemyIndices[counter], out result)) counter++;
				if (result) break;
			}
		}
		for (; counter < CrewCombatFightUI.EnemyIndices.Length; counter++)
			if (!crewCombatFightUI.GroupLink(null, CrewSlotCategory.Enemy, CrewCombatFightUI.EnemyIndices[counter], out result)) break;
	}

	public void ResetSaveCompanionFight()
    {
		foreach (var unit in units) unit.SetSaveCompanionFight(false);
	}

	/// <summary>
	/// Recounts each group over units from scratch; with compFightingReset it instead clears the
	/// saved companion-fight flags and starting counters without recounting.
	/// </summary>
	public void UpdateCrewCombatGroups(bool compFightingReset = false)
	{
		// reset 
		if (compFightingReset) ResetSaveCompanionFight();

		foreach (var group in groups)
		{
			if (compFightingReset) group.ResetStartingCompanionFighterCounters();
			else
			{
				group.ResetCounters();
				foreach (var unit in units) if (group.IsMatch(unit)) group.UpdateCounters(unit);
			}
		}
	}
	#region teststuff
	/// <summary>
	/// While running, sums the CS of fighting units of a side whose enchanted state matches the
	/// flag, and during Flee or FleeFight scales the enemy total by crave rate. Otherwise, or with
	/// simpleTotal, only the player is estimated, from characters and crew counts; the enemy gets
	/// 0.
	/// </summary>
	public int GetCombatStrengthBase(CrewSide side, bool enchanted = false, bool simpleTotal = false)
    {
		int value = 0;
		if (IsRunning() && !simpleTotal)
		{
			foreach (var unit in units)
			{
				if (unit.side == side && unit.IsFighting() && enchanted == unit.IsEnchanted())
				{
					value += unit.GetCombatStrength();
				}
			}
			if (side == CrewSide.Enemy && (IsFlee() || IsFleeFight())) value = Mathf.RoundToInt(value * GetCraveRate());
		}
		else
        {
			if (side == CrewSide.Player)
			{
				foreach (var gchar in game.caravan.GetCharacters(false, false))
                {
					// Wounded characters count at half strength; severely or mortally wounded ones
					// not at all.
					if (gchar.IsWounded()) value += gchar.GetCombatStrength() / 2;
					else if (!gchar.IsMortallyWounded() && !gchar.IsSeverelyWounded()) value += gchar.GetCombatStrength();
				}

				foreach (var prop in PropList.CrewCombatDefault)
				{
					value += game.caravan.GetProperty(prop) * game.caravan.GetProperty(Property.ToCombatStrength(prop));
				}
			}
        }
		return value;
	}
	/// <summary>
	/// Same structure for defence; outside the running sum only characters at full health count.
	/// </summary>
	public int GetDefenseBase(CrewSide side, bool impervious = false, bool simpleTotal = false)
	{
		int value = 0;
		if (IsRunning() && !simpleTotal)
		{
			foreach (var unit in units)
			{
				if (unit.side == side && unit.IsFighting() && impervious == unit.IsImpervious())
				{
					value += unit.GetDefense();
				}
			}
			if (side == CrewSide.Enemy && (IsFlee() || IsFleeFight())) value = Mathf.RoundToInt(value * GetCraveRate());
		}
		else
        {
			if (side == CrewSide.Player)
            {
				foreach (var gchar in game.caravan.GetCharacters(false, false))
				{
					if (gchar.IsMaxHealth()) value += gchar.GetDefense();
				}

				foreach (var prop in PropList.CrewCombatDefault)
				{
					value += game.caravan.GetProperty(prop) * game.caravan.GetProperty(Property.ToDefense(prop));
				}
			}
			
        }
		return value;
    }

	/// <summary>
	/// Player vigilance in percent: armed crew while camping, otherwise scouts plus outriders, over
	/// crew, companions and passengers. Example: 6 of 30 gives 20; with nobody counted it is 0. The
	/// enemy uses the template value.
	/// </summary>
	public int GetVigilanceBase(CrewSide side)
	{
		if (side == CrewSide.Player)
		{
			float source = game.camp.IsCamping() ? game.caravan.GetProperty(Prop.CrewArmed) : (float)game.caravan.GetProperty(Prop.Scout) + (float)game.caravan.GetProperty(Prop.Outrider);
			if (game.caravan.GetProperty(Prop.CrewCompanionPassenger) <= 0) return 0;
			return Mathf.RoundToInt(source / game.caravan.GetProperty(Prop.CrewCompanionPassenger) * 100f);
		}
		if (side == CrewSide.Enemy && IsRunning())
		{
			return template.vigilance;
		}
		return 0;
	}

	/// <summary>
	/// Player ambush in percent: scouts while camping, otherwise scouts plus outriders, over armed
	/// crew; the enemy uses the template value.
	/// </summary>
	public int GetAmbushBase(CrewSide side)
	{
		if (side == CrewSide.Player)
		{
			float source = game.camp.IsCamping() ? game.caravan.GetProperty(Prop.Scout) : (float)game.caravan.GetProperty(Prop.Scout) + (float)game.caravan.GetProperty(Prop.Outrider);
			if (game.caravan.GetProperty(Prop.CrewArmed) <= 0) return 0;
			return Mathf.RoundToInt(source / game.caravan.GetProperty(Prop.CrewArmed) * 100f);
		}
		if (side == CrewSide.Enemy && IsRunning())
		{
			return template.ambush;
		}
		return 0;
	}

	/// <summary>
	/// Mounts left after two per beast, in percent of crew, companions and passengers, plus the
	/// vigor factor. Example: 10 mounts, 2 beasts, 30 people and Vigor 7 give 20 + 10 = 30. The
	/// enemy's template value counts only in Flee.
	/// </summary>
	public int GetFleeBase(CrewSide side)
	{
		if (side == CrewSide.Player)
		{
			if (game.caravan.GetProperty(Prop.CrewCompanionPassenger) <= 0) return 0;
			return Mathf.RoundToInt(GetVigorFactor() + Mathf.Max(0f, (float)game.caravan.GetProperty(Prop.Mount) - 2f * (float)game.caravan.GetProperty(Prop.Beast)) / (float)game.caravan.GetProperty(Prop.CrewCompanionPassenger) * 100f);
		}
		if (side == CrewSide.Enemy && IsRunning() && IsFlee())
		{
			return template.flee;
		}
		return 0;

	}
	/// <summary>
	/// Outriders in percent of armed crew plus the vigor factor; the enemy's template value counts
	/// only in Flee.
	/// </summary>
	public int GetChaseBase(CrewSide side)
	{
		if (side == CrewSide.Player)
		{
			if (game.caravan.GetProperty(Prop.CrewArmed) <= 0) return 0;
			return Mathf.RoundToInt(GetVigorFactor() + (float)game.caravan.GetProperty(Prop.Outrider) / (float)game.caravan.GetProperty(Prop.CrewArmed) * 100f);
		}
		if (side == CrewSide.Enemy && IsRunning() && IsFlee())
		{
			return template.chase;
		}
		return 0;
	}

	/// <summary>
	/// Vigor 4 to 6 is neutral; above 6 adds 5 per point over 5 (7 gives 10), below 4 subtracts
	/// (5.7 - vigor)^2.5 rounded (3 gives 12, 0 gives 78).
	/// </summary>
	public int GetVigorFactor()
	{
		int vigor = game.caravan.GetProperty(Prop.Vigor);
		int value = 0;
		if (vigor > 6) value = 5 * (vigor - 5);
		else if (vigor < 4) value = -Mathf.RoundToInt(Mathf.Pow(5.7f - vigor, 2.5f));
		return value;
	}

	public int GetSettleBase()
	{
		return 0;
	}

	public int GetPacifyBase()
	{
		return 0;
	}
	#endregion

	/// <summary>
	/// (100 + flee - chase) / 100 raised to 0.8, floored at 0; flee 30 against chase 10 gives about
	/// 1.16. 0 when not running.
	/// </summary>
	public float GetFleeChaseFactor()
	{
		if (!IsRunning()) return 0;
		// With a select-group-4 attribute on the player, the player's chase and the enemy's flee
		// are used instead of the player's flee and the enemy's chase.
		bool mounted = HasAttributeFromSelectGroup(4, CrewSide.Player); // outrider and mount
        float selectedCompanionsFlee = game.caravan.GetProperty(mounted ? Prop.ChaseBaseCombat : Prop.FleeBaseCombat);
		float selectedCompanionsChase = game.caravan.GetProperty(mounted ? Prop.FleeBaseCombatEnemy : Prop.ChaseBaseCombatEnemy);
		return Mathf.Pow(Mathf.Max(0f, 100f + selectedCompanionsFlee - selectedCompanionsChase) / 100f, 0.8f);
	}

	/// <summary>
	/// Both ambush rows are written even when empty, as blank lines.
	/// </summary>
	void WriteAmbushLog()
	{
		CombatLogHeader("Ambush Phase");
		CombatLog(AmbushResults1);
		CombatLog(AmbushResults2);
		CombatLog("<b>End of Ambush Phase ------------------------------</b>");
		WriteCombatLog();
	}

	/// <summary>
	/// A normal game event takes the choice's ambush flag; a combat without a task rolls for it; a
	/// task combat returns early and leaves the ambush flag and texts untouched, since Reset does
	/// not clear them.
	/// </summary>
	void SetAmbush()
	{
		// ambush can be pre configured by gameevents, otherwise it is tested (no ambush test in task related combat)
		if(gameEvent && gameEvent.IsNormalEvent())
        {
			ambush = choiceCrewCombat.ambush;
			if (IsPlayerDefender())
				AmbushResults1 = ambush ? "The Enemy got close your comitatus without you noticing." : "You notice your enemy just in time.";
			else
				AmbushResults1 = ambush ? "You managed to get close without them noticing." : "They noticed you.";
		}
		else if (choiceCrewCombat == null || choiceCrewCombat.GetInitByTask() == null)
		{
			int dice;
			if (IsPlayerDefender())
			{
				// For a defending player the chance is enemy ambush minus player vigilance,
				// floored at 0, then camping adds 40 - 35 * (defence mode - 1) for modes above 1:
				// mode 1 adds 40, mode 2 adds 5, mode 3 subtracts 30.
				int chanceToNotBeAmbushed = Mathf.Max(0, game.caravan.GetProperty(Prop.AmbushEnemy) - game.caravan.GetProperty(Prop.Vigilance));
				if (game.camp.camping) chanceToNotBeAmbushed += 40 - Mathf.Max((game.camp.GetDefenceMode() - 1) * maxRounds, 0);
				ambush = Game.Test(chanceToNotBeAmbushed, out dice);
				AmbushResults1 = "<b>Ambush check </b>(" + dice.ToString() + " to " + chanceToNotBeAmbushed.ToString() + ")";
				AmbushResults2 = ambush ? "The Enemy got close your comitatus without you noticing." : "You notice your enemy just in time.";
			}
			else
			{
				// An attacking player rolls its own ambush against enemy vigilance.
				int chance = Mathf.Max(0, game.caravan.GetProperty(Prop.Ambush) - game.caravan.GetProperty(Prop.VigilanceEnemy));
				ambush = Game.Test(chance, out dice);
				AmbushResults1 = "<b>Ambush check </b>(" + dice.ToString() + " to " + chance.ToString() + ")";
				AmbushResults2 = ambush ? "You managed to get close without them noticing." : "They noticed you.";
			}
		}
		else return;
		Property.ClampAll();
	}

	public bool IsAmbush()
	{
		return ambush;
	}

	/// <summary>
	/// Builds the round test. Mobile logic, meaning flee or sack or any side holding a
	/// select-group-4 attribute, with zero crave returns a flat 100 percent plain success.
	/// </summary>
	public CriticalTest CalculateFightChances() // activity rounds
	{
		bool mobileLogic = IsFleeOrSack() || HasAttributeFromSelectGroup(4); // group 4 = Mobility
		int fCFM = 0;
		int fCF = 0;
		int fCSS = 0;
		int fCS = 0;
		if (mobileLogic && GetCrave() == 0) return new CriticalTest(0, 0, 100, 0);
		float csThePl = GetCSMinusDefense(CrewSide.Player);
		float csEnem = GetCSMinusDefense(CrewSide.Enemy);

		// Success share is 1 / (rate + 1), where rate is GetCSDefenseRate; a rate of 1 gives 50
		// percent and 3 gives 25. Mobile logic also multiplies it by the flee and chase factor.
		float rate = 1f / (GetCSDefenseRate() + 1f);
		if (mobileLogic) rate *= GetFleeChaseFactor();

		// chance0 feeds the success results and chance2 the fail results, clamped so success stays
		// within 0 to 99.
		int chance0 = Mathf.Clamp(Mathf.RoundToInt(rate * 100f), 0, 99); // no progress
		int chance2 = 100 - chance0;

		// After round 4 there are no critical results; before that the margins split off critical
		// parts, so 50 percent success with a 20 percent margin becomes 10 critical and 40 plain.
		fCFM = GetRound() > 4 ? 0 : Mathf.RoundToInt(chance2 * game.caravan.GetProperty(Prop.CritFailMargin) / 100f);
		fCF = chance2 - fCFM;
		fCSS = GetRound() > 4 ? 0 : Mathf.RoundToInt(chance0 * game.caravan.GetProperty(Prop.CritSuccessMargin) / 100f);
		fCS = chance0 - fCSS;
		return new CriticalTest(fCFM, fCF, fCS, fCSS);
	}

	/// <summary>
	/// Heal success percent is base plus HealingBase plus VH when medkits exist (healboost outside
	/// crew combat) plus M for stop-to-heal plus M for the resourcefulness option, capped at 100.
	/// Outside crew combat stop-to-heal always counts and the resourcefulness option never does.
	/// </summary>
	public CriticalTest CalculateHealChances(bool crewcombat = true, int _healBaseChance = 0, bool healboost = false) // heal round
	{
		int iCFM = 0;
		int iCF = 0;
		int iCSS = 0;
		int iCS = 0;

		int medkits = Item.GetMedkits();
		int healchancepercent = 0;

		bool usemedkit = crewcombat ? medkits > 0 : healboost;
		bool stopheal = crewcombat ? crewCombatFightUI.activeStopHeal : true;
		bool usearmy = crewcombat ? crewCombatFightUI.activeHealRF : false;

        healchancepercent += _healBaseChance;
		healchancepercent += game.caravan.GetProperty(Prop.HealingBase);
		healchancepercent += Game.GetChanceModValue(ChanceMod.VH) * (usemedkit ? 1 : 0);
		healchancepercent += Game.GetChanceModValue(ChanceMod.M) * (stopheal ? 1 : 0);
		healchancepercent += Game.GetChanceModValue(ChanceMod.M) * (usearmy ? 1 : 0);
		if (healchancepercent > 100) healchancepercent = 100;

		int healchance0 = Mathf.RoundToInt(100f * healchancepercent / 100f);
		int healchance2 = 100 - healchance0;

		// CritialMarginHeal splits each part: at 60 percent with a margin of 0.1 that is 6
		// critical and 54 plain successes, 4 critical and 36 plain fails.
		iCFM = Mathf.RoundToInt(healchance2 * CrewCombatTweak.CritialMarginHeal);
		iCF = healchance2 - iCFM;
		iCSS = Mathf.RoundToInt(healchance0 * CrewCombatTweak.CritialMarginHeal);
		iCS = healchance0 - iCSS;

		return new CriticalTest(iCFM, iCF, iCS, iCSS);

	}

	/// <summary>
	/// Clears per-round stats and texts; the morale texts are left for Reset.
	/// </summary>
	void ResetRoundStats()
	{
		roundStat = new PropStat();
		foreach (CrewCombatGroup group in groups) group.stat = new GroupStat();
		CriticalTestResultText = "";
		WardingText = "";
		roundendtext = "";
		ConfidenceText1 = "";
		ConfidenceText2 = "";
		ConfidenceText3 = "";
	}

	void ResetTotalStats()
	{
		totalStat = new PropStat();
	}

	public List<VictoryPointRow> victoryPointRows; //used for the end for breakdown overview of source and points

	/// <summary>
	/// Adds to the side's total and records a breakdown row for the end screen.
	/// </summary>
	public void AddVictoryPoints(CrewSide side, string text, int points)
	{
		GetCombatProp(side).victorypoints += points; // possible claim to success for one side is added
		victoryPointRows.Add(new VictoryPointRow(side, text, points));
	}

	/// <summary>
	/// Turns the flag into a scheduled Heal while a player unit lives, End otherwise; an already
	/// pending status is kept, and the flag is cleared either way.
	/// </summary>
	public void ScheduleHealOrGameOver()
    {
		if (crewCombatFightUI.IsPlayingRoundAnimations()) Debug.LogWarning("Heal or GameOver scheduled too early");
		if (scheduleStatus==null) scheduleStatus = new ScheduleStatus(IsAlive(CrewSide.Player)?CrewCombatStatus.Heal:CrewCombatStatus.End, 0f);
		healOrGameOverScheduled = false;
    }

	/// <summary>
	/// Applies scheduledAbort after animations: updates the line art and installs the matching
	/// enemy goal. Only Surrender runs ExecuteAbort at once and flags heal or game over; the other
	/// reasons only install the goal here. scheduledAbort must be set.
	/// </summary>
	public void ScheduleAbort()
    {
		if (crewCombatFightUI.IsPlayingRoundAnimations()) Debug.LogWarning("Abort scheduled too early");
        crewCombatFightUI.UpdateLineArt(scheduledAbort.reason, scheduledAbort.side);

        switch (scheduledAbort.reason)
        {
			case AbortReason.Disengage:
				SetGoalAttribute(CrewCombatAttribute.FindByUID("reco38qQJnbsUDUAU"), CrewSide.Enemy); // Disengage
				break;
			case AbortReason.Satisfied:
				SetGoalAttribute(CrewCombatAttribute.FindByUID("reco38qQJnbsUDUAU"), CrewSide.Enemy); // Disengage
				break;
			case AbortReason.Flee:
				SetGoalAttribute(CrewCombatAttribute.FindByUID("recz1nmMw38UFwhsk"), CrewSide.Enemy); // Flee
				break;
			case AbortReason.Retreat:
				SetGoalAttribute(CrewCombatAttribute.FindByUID("recPGIK3tf7AaYJVi"), CrewSide.Enemy); // Retreat
				break;
			case AbortReason.Surrender:
				SetGoalAttribute(CrewCombatAttribute.FindByUID("recxxviOUuYvQHPfb"), CrewSide.Enemy); // Surrender
				ExecuteAbort();
				healOrGameOverScheduled = true;
				break;
        }
    }

    /// <summary>
    /// These counters count groups, not units.
    /// </summary>
    public int CountDamagedGroups()
    {
		int value = 0;
		foreach (CrewCombatGroup group in groups) if (group.stat.damageCount > 0) value++;
		return value;
	}
	public int CountKillGroups()
	{
		int value = 0;
		foreach (CrewCombatGroup group in groups) if (group.stat.killCount > 0) value++;
		return value;
	}
	/// <summary>
	/// A player group that healed both severely wounded and wounded units counts twice.
	/// </summary>
	public int CountHealedGroups()
	{
		int value = 0;
		foreach (CrewCombatGroup group in groups) if (!group.IsEnemy())
			{
				if (group.stat.healFromDeadCount > 0) value++;
				if (group.stat.healFromWoundedCount > 0) value++;
			}
		return value;
	}
	public int CountTakenGroups()
	{
		int value = 0;
		foreach (CrewCombatGroup group in groups) if (group.stat.takenCount > 0) value++;
		return value;
	}

	/// <summary>
	/// Turns the first exit goal present into an abort with its side and victory points: fled,
	/// retreated (with 1 Morale for the caravan), disengaged or surrendered. With none present,
	/// abort keeps its value.
	/// </summary>
	public void ExecuteAbort()
	{
		if (HasAttribute("recz1nmMw38UFwhsk"))
		{
			abort = new CrewCombatAbort(AbortReason.Flee, GetDefender());
			AddVictoryPoints(GetAttacker(), "Defender Fled", CrewCombatVictoryPoints.DefenderFled);
			CombatLogDebug($"+{CrewCombatVictoryPoints.DefenderFled.ToString() } {GetAttacker().ToString()} victorypoints (defender fled)");
		}
		else if (HasAttribute("recPGIK3tf7AaYJVi"))
		{
			abort = new CrewCombatAbort(AbortReason.Retreat, GetAttacker());
			AddVictoryPoints(GetDefender(), "Attacker Retreated", CrewCombatVictoryPoints.AttackerRetreated);
			CombatLogDebug($"+{CrewCombatVictoryPoints.AttackerRetreated} {GetDefender().ToString()} victorypoints (attacker retreated)");
			game.caravan.AddProperty(Prop.Morale, 1);
			ConfidenceText3 = "+1 Morale";
		}
		else if (HasAttribute("reco38qQJnbsUDUAU"))
		{
			abort = new CrewCombatAbort(AbortReason.Disengage, GetAttacker());
			AddVictoryPoints(GetDefender(), "Attacker Disengaged", CrewCombatVictoryPoints.AttackerDisengaged);
			CombatLogDebug($"+{CrewCombatVictoryPoints.AttackerDisengaged} {GetDefender().ToString()} victorypoints (attacker disengaged)");
		}
		else if (HasAttribute("recxxviOUuYvQHPfb"))
		{
			abort = new CrewCombatAbort(AbortReason.Surrender, GetDefender());
			AddVictoryPoints(GetAttacker(), "Defender Surrendered", CrewCombatVictoryPoints.DefenderSurrendered);
			CombatLogDebug($"+{CrewCombatVictoryPoints.DefenderSurrendered.ToString()} {GetAttacker().ToString()} victorypoints (defender surrendered)");
		}
	}
	/// <summary>
	/// One combat round. Returns false when a status change is pending or, in aftermath, heal or
	/// game over is flagged, so callers stop looping; otherwise true.
	/// </summary>
	bool ExecuteRound() //returns true if round can be repeated
	{
		// header
		CombatLogHeader(GetRoundText());
		WriteCombatLog();

		// Round 1 logs the role and starting demand in test builds.
		if (GetRound() == 1)
		{
            CombatLogDebug($"player is {(IsPlayerAttacker() ? "attacker" : "defender")}");
            CombatLogDebug($"StartDemand={startDemand.ToString()}");
            CombatLogDebug($"CraveBaseRate={GetCraveBaseRate().ToString()}");
        }

        // From round 2, when the player holds a select-group-4 attribute, the enemy's goal is
        // picked between two fixed attributes by comparing crave rate, strength rate and the flee
        // and chase factor against 1.1 for a defending player or 0.5 for an attacking one, or by
        // one enemy attribute.
        if (HasAttributeFromSelectGroup(4, CrewSide.Player) && GetRound() > 1)
		{
			if (IsPlayerDefender() && GetCraveRate() + GetCSDefenseRate() - GetFleeChaseFactor() > 1.1f || HasEnemyAttribute("recMsiuLwsnxil4dA"))
				SetGoalAttribute(CrewCombatAttribute.FindByUID("recAGw1iIS7q3uP8h"), CrewSide.Enemy);
			else
				if (IsPlayerAttacker() && GetCSDefenseRate() - GetFleeChaseFactor() > 0.5f)
				SetGoalAttribute(CrewCombatAttribute.FindByUID("recAGw1iIS7q3uP8h"), CrewSide.Enemy);
			else
				SetGoalAttribute(CrewCombatAttribute.FindByUID("reckQBMZ0dLSDHxAy"), CrewSide.Enemy);
		}

		// That second goal ends the round at once: ExecuteAbort runs and heal or game over is
		// flagged, with no damage dealt.
		if (HasAttribute("reckQBMZ0dLSDHxAy"))
		{
			ExecuteAbort();
			healOrGameOverScheduled = true;
			CombatLog("Your crew stands down following your order");
		}
		else
		{

			//fight result
			CriticalTest test = CalculateFightChances();
			// One test per round decides the damage split and the morale and grit changes below.
			test.Test();

			CombatLogDebug($"FulfilledDemand={fulfilledDemand.ToString()}");
			CombatLogDebug($"ActualDemand={GetDemand().ToString()}");
			CombatLogDebug($"CraveRate={GetCraveRate().ToString()}");
			CombatLogDebug($"testResult={test.result.ToString()}");

			//DistributeDamage
			CrewCombatTweak.GetDamageDistribution(test.result, playerIsAttacker, out float attackerSpread, out float defenderSpread, out float targetSpread, out float attackerWardFactor, out float defenderWardFactor, IsFleeFight());
			CombatLogDebug($"DMGFactors | Attacker={attackerSpread} Defender{defenderSpread} Target={targetSpread} attackerWardFactor={attackerWardFactor} defenderWardFactor={defenderWardFactor}");

			// The attacking side's random factor is 0.8 to 1.2 and the defending side's 0.9 to
			// 1.1; target damage and wards divide by it, so a roll of 1.2 raises unit damage by 20
			// percent but cuts target damage to about 83 percent.
			float attackerRndFactor = Game.GetRandom(800, 1200) / 1000f;
			float defenderRndFactor = Game.GetRandom(900, 1100) / 1000f;
			CombatLogDebug($"RNDFactors | Attacker={attackerRndFactor} Defender{defenderRndFactor} Target={1f / attackerRndFactor}");
			//calculate damage
			int attackerNormalDmg = Mathf.RoundToInt(GetNormalDMG(GetAttacker()) * attackerSpread * attackerRndFactor);
			int defenderNormalDmg = Mathf.RoundToInt(GetNormalDMG(GetDefender()) * defenderSpread * defenderRndFactor);
			int attackerEnchantedDmg = Mathf.RoundToInt(GetEnchantedDMG(GetAttacker()) * attackerSpread * attackerRndFactor);
			int defenderEnchantedDmg = Mathf.RoundToInt(GetEnchantedDMG(GetDefender()) * defenderSpread * defenderRndFactor);
			int targetNormalDmg = Mathf.RoundToInt(GetNormalDMG(GetAttacker()) * targetSpread / attackerRndFactor);
			int attackerWard = Mathf.RoundToInt((GetWard(GetAttacker()) + GetEnchantedWard(GetAttacker())) * attackerWardFactor / attackerRndFactor);
			int defenderWard = Mathf.RoundToInt((GetWard(GetDefender()) + GetEnchantedWard(GetDefender())) * defenderWardFactor / defenderRndFactor);
			// The defending side's ward is split before use: part goes to crew, cargo and beast
			// wards, the rest remains against unit damage.
			ExecuteWardReDistribution(ref attackerNormalDmg, ref defenderWard);
			CombatLogDebug($"attackerDMG={attackerNormalDmg.ToString()} attackerEnchDMG={attackerEnchantedDmg.ToString()} defenderDMG{defenderNormalDmg.ToString()} defenderEnchDMG{defenderEnchantedDmg.ToString()} targetDMG={targetNormalDmg.ToString()}\n attackerWard={attackerWard.ToString()} defenderWard={defenderWard.ToString()} beastWard={beastWard.ToString()} crewWard={crewWard.ToString()} cargoWard={cargoWard.ToString()}");
			//test & damage done by caravan
			int increaseGrit = -(1 + GetRound()) * 5;
			// Grit change starts at -5 * (round + 1), so -10 in round 1. A critical fail softens
			// it by 5 and costs 1 Morale; a critical success deepens it by 5 and adds 1 Morale.
			switch (test.result)
			{
				case CriticalTestResult.CritFail:
					game.caravan.AddProperty(Prop.Morale, -1);
					CriticalTestResultText = test.Format() + " -1 Morale";
					increaseGrit += 5;
					break;
				case CriticalTestResult.Fail:
					CriticalTestResultText = test.Format();
					break;
				case CriticalTestResult.Success:
					CriticalTestResultText = test.Format();
					break;
				case CriticalTestResult.CritSuccess:
					game.caravan.AddProperty(Prop.Morale, 1);
					CriticalTestResultText = test.Format() + " +1 Morale";
					increaseGrit -= 5;
					break;
			}

			// check for appease result
			if (AppeaseTest(test.result))
			{
				// A successful appeasement aborts as Appeased and skips the damage step.
				abort = new CrewCombatAbort(AbortReason.Appeased, GetAttacker());
				healOrGameOverScheduled = true;
				if (test.result == CriticalTestResult.CritSuccess || test.result == CriticalTestResult.Success)
				{
					attackerNormalDmg = 0;
					defenderNormalDmg = 0;
					attackerEnchantedDmg = 0;
					defenderEnchantedDmg = 0;
					targetNormalDmg = 0;
				}
			}
			else
			// execute damage
			{
				// add targetdamage to accrued list
				accruedTargetDamage += targetNormalDmg;
				// Target damage accrues across rounds until it is spent.
				CombatLogDebug($"DMG | Attacker={attackerNormalDmg.ToString()} Defender={defenderNormalDmg.ToString()} Target={targetNormalDmg.ToString()} Accrued={accruedTargetDamage.ToString()}");

				// playerward absorbs damage dealt by the player and so holds the enemy's ward;
				// enemyward holds the player's.
				int playerward = IsPlayerAttacker() ? defenderWard : attackerWard;
				int enemyward = IsPlayerAttacker() ? attackerWard : defenderWard;

				// ward normal damage
				enemyDamage += IsPlayerAttacker() ? defenderNormalDmg : attackerNormalDmg;
				// New damage is added to the running totals, then the ward absorbs what it can;
				// normal damage is warded first and enchanted damage uses the ward that is left.
				playerDamage += IsPlayerAttacker() ? attackerNormalDmg : defenderNormalDmg;
				ExecuteWarding(ref playerDamage, ref playerward, CrewSide.Enemy);
				ExecuteWarding(ref enemyDamage, ref enemyward, CrewSide.Player);

				// ward enchanted damage
				enemyEnchantedDamage += IsPlayerAttacker() ? defenderEnchantedDmg : attackerEnchantedDmg;
				playerEnchantedDamage += IsPlayerAttacker() ? attackerEnchantedDmg : defenderEnchantedDmg;
				ExecuteWarding(ref playerEnchantedDamage, ref playerward, CrewSide.Enemy);
				ExecuteWarding(ref enemyEnchantedDamage, ref enemyward, CrewSide.Player);

				CombatLogDebug($"ExecuteTargetDamage on defender with MandatoryAttribute: {GetMandatoryAttribute(GetAttacker()).GetName()}");
				// Target damage follows the attacking side's mandatory goal, which must exist
				// here. It runs before unit damage, so target damage redistributed to units is
				// dealt in this same round.
				ExecuteTargetDamage(GetMandatoryAttribute(GetAttacker()).GetID());
				CombatLogDebug($"accruedTargetDamage={accruedTargetDamage.ToString()}");

				CombatLogDebug($"ExecuteDamage on enemy={playerDamage.ToString()} + {playerEnchantedDamage.ToString()} enchantedDmg vs playerWard={playerward.ToString()}");
				// Unit damage: player damage to enemy units, then enemy damage to player units.
				ExecuteDamage(CrewSide.Enemy, ref playerDamage, ref playerEnchantedDamage);
				CombatLogDebug($"ExecuteDamage on player={enemyDamage.ToString()} + {enemyEnchantedDamage.ToString()} enchantedDmg vs playerWard={enemyward.ToString()}");
				ExecuteDamage(CrewSide.Player, ref enemyDamage, ref enemyEnchantedDamage);

				CombatLogDebug($"FulfilledDemand={fulfilledDemand.ToString()}");

				// A damage round costs 1 Vigor, 2 in a flee fight, and applies the grit change;
				// the flee-fight log omits the grit line.
				int deduction = 1;
				if (IsFleeFight()) deduction++;
				game.caravan.AddProperty(Prop.Vigor, -deduction);
				game.caravan.AddProperty(Prop.Grit, increaseGrit);
				roundendtext = String.Sign(-deduction) + " Vigor\n" + ((IsFleeFight()) ? "" : increaseGrit.ToString() + " Grit");
			}
			//add up victory points if not aftermath
			if (!IsAftermath())
			{
				// Test results are not registered in aftermath, so aftermath rounds leave the
				// success counts used by IsVictory unchanged; the enemy gets the swapped result.
				playerCombatProp.RegisterTest(test.result);
				enemyCombatProp.RegisterTest(CriticalTest.SwapResult(test.result));
			}

			// tests if anybody is destroyed (confidence, morale)
			if (!IsAppeaseSuccessful())
				{

				// The first matching outcome wins: both destroyed, enemy destroyed, player
				// destroyed ignoring passengers and slaves, failed morale for an attacking player
				// (retreat, -3 Morale), an active mobility goal through ExecuteAbort, else the
				// surrender test.
				if (!IsAlive(CrewSide.Enemy) && !IsAlive(CrewSide.Player)) // tests if both sides are destroyed
				{
					abort = new CrewCombatAbort(AbortReason.BothDestroyed, CrewSide.Unknown);
					ConfidenceText1 = "<color=" + VisualTweak.Red + ">Both sides completely destroyed</color>";
				}
				else
				if (!IsAlive(CrewSide.Enemy)) // tests if enemy is destroyed, player wins the combat
				{
					abort = new CrewCombatAbort(AbortReason.Destroyed, CrewSide.Enemy);
					AddVictoryPoints(CrewSide.Player, "Enemy Destroyed", CrewCombatVictoryPoints.EnemyDestroyed);
					CombatLogDebug($"+{CrewCombatVictoryPoints.EnemyDestroyed} {CrewSide.Player.ToString()} victorypoints (enemy destroyed)");
					ConfidenceText1 = "<color=" + VisualTweak.Red + ">Enemy Destroyed</color>";

					healOrGameOverScheduled = true;
				}
				else
				if (!IsAlive(CrewSide.Player, true)) // tests if comitatus is destroyed, enemy wins the combat
				{
					abort = new CrewCombatAbort(AbortReason.Destroyed, CrewSide.Player);
					AddVictoryPoints(CrewSide.Enemy, "Enemy Destroyed", CrewCombatVictoryPoints.EnemyDestroyed);
					CombatLogDebug($"+{CrewCombatVictoryPoints.EnemyDestroyed} {CrewSide.Enemy.ToString()} victorypoints (comitatus destroyed)");
					ConfidenceText1 = "<color=" + VisualTweak.Red + ">Comitatus Destroyed</color>";

					healOrGameOverScheduled = true;
				}
				else
				if (IsPlayerAttacker() && !MoraleTest()) // tests morale for attacking player
				{
					abort = new CrewCombatAbort(AbortReason.Retreat, CrewSide.Player);
					AddVictoryPoints(GetDefender(), "Attacker Retreated", CrewCombatVictoryPoints.AttackerRetreated);
					CombatLogDebug($"+{CrewCombatVictoryPoints.AttackerRetreated} {GetDefender().ToString()} victorypoints (attacker retreated)");
					game.caravan.AddProperty(Prop.Morale, -3);
					MoraleText3 = "-3 Morale Due To Your Retreat";
					healOrGameOverScheduled = true;
				}
				else
				if (HasAttributeFromSelectGroup(4)) // group 4 = Mobility
				{
					ExecuteAbort();
					healOrGameOverScheduled = true;
				}
				else
				if (HasAttributeFromSelectGroup(4) || !SurrenderTest())
				{
					// When the enemy holds on, RetreatTest follows except in a flee fight.
					if (!IsFleeFight())
					{
						RetreatTest();
					}
				}
			}
		}
		if (!IsAftermath())
		{
			// Outside aftermath animations are queued unless appeased and the round log is
			// written; aftermath rounds leave both to AfterMathRounds.
			if (!IsAppeaseSuccessful()) crewCombatFightUI.ScheduleRoundAnimations();
			DumpRoundCombatLog();
		}
		UpdateCrewCombatGroups();
		// The round advances even when the combat ends here.
		round++;
        
		// No living player unit or the round limit flags heal or game over; in aftermath that
		// stops the loop, in basic rounds the caller handles the flag.
		if (!IsAlive(CrewSide.Player) || ReachMaxRounds()) healOrGameOverScheduled = true;
		if (IsAftermath() && healOrGameOverScheduled) return false;

		if (scheduleStatus != null) return false;
		return true;
	}

	public bool IsStatusScheduled()
    {
		return scheduleStatus != null;
    }

	public void ExecuteScheduledStatus() // executed from ccui update loop
    {
		if (!IsStatusScheduled()) return;
		// Waits until the scheduled time is reached.
		if (Time.time < scheduleStatus.executeTime) return;
		SetStatus(scheduleStatus.status);
		scheduleStatus = null;
	}

	public bool IsAlive(CrewSide side, bool IgnorePassengersAndSlaves = false)
	{
		return CountAlive(side, IgnorePassengersAndSlaves) > 0;
	}
	/// <summary>
	/// With IgnorePassengersAndSlaves, passengers and slaves are not counted, so a side down to
	/// passengers and slaves counts as destroyed in ExecuteRound.
	/// </summary>
	public int CountAlive(CrewSide side, bool IgnorePassengersAndSlaves = false)
	{
		int alive = 0;
		foreach (var unit in units)
			if (unit.side == side)
				if (!IgnorePassengersAndSlaves || (!unit.IsPassenger() && unit.prop != Prop.Slave))
					if (!unit.IsDead())
						alive++;
		return alive;
	}

	public int CountUnit(CrewSide side, Prop prop)
	{
		int result = 0;
		foreach (var unit in units)
			if (unit.side == side && unit.prop == prop)
				result++;
		return result;
	}

	public int CountPlayerCompanion()
	{
		int result = 0;
		foreach (var unit in units)
			if (unit.IsPlayerCharacter())
				result++;
		return result;
	}

	public int CountEnemyCharacters()
	{
		int result = 0;
		foreach (var unit in units)
			if (unit.IsEnemyCharacter())
				result++;
		return result;
	}

	public int CountAliveCharacters(CrewSide side)
	{
		int result = 0;
		foreach (var unit in units)
			if (unit.side == side && unit.IsCharacter() && !unit.IsDead())
				result++;
		return result;
	}

	public int CountAliveCrew(CrewSide side, Prop prop)
	{
		int result = 0;
		foreach (var unit in units)
			if (unit.side == side && unit.IsCrew() && unit.prop == prop && !unit.IsDead())
				result++;
		return result;
	}
	#region action_selection_filtering
	/// <summary>
	/// Copies the list; player characters are not filtered.
	/// </summary>
	List<CrewCombatUnit> FilterPlayerFightingUnitsByAction(List<CrewCombatUnit> units)
	{
		List<CrewCombatUnit> result = new List<CrewCombatUnit>();
		foreach (var unit in units) result.Add(unit);
		return result;
	}

	/// <summary>
	/// Picks at most six enemy characters to face companions by the chosen or simulated action. The
	/// pool is min(6, total, Companion + 2). Units split into leaders, other elites and non-elites,
	/// each shuffled; without an action all are taken and then cut to six.
	/// </summary>
	List<CrewCombatUnit> FilterEnemyFightingUnitsByAction(List<CrewCombatUnit> units, string simulatedAction = "")
	{
		bool leaders = simulatedAction == CrewCombatAction.EliminateLeaders || HasAction(CrewCombatAction.FindByUID(CrewCombatAction.EliminateLeaders));
		bool elites = simulatedAction == CrewCombatAction.CullTheirRanks || HasAction(CrewCombatAction.FindByUID(CrewCombatAction.CullTheirRanks));
		bool DPS = simulatedAction == CrewCombatAction.HoldThemOff || HasAction(CrewCombatAction.FindByUID(CrewCombatAction.HoldThemOff));
		bool Target = simulatedAction == CrewCombatAction.Spearhead || HasAction(CrewCombatAction.FindByUID(CrewCombatAction.Spearhead));
		List<CrewCombatUnit> result = new List<CrewCombatUnit>();
		List<CrewCombatUnit> leaderList = new List<CrewCombatUnit>();
		List<CrewCombatUnit> charList = new List<CrewCombatUnit>();
		List<CrewCombatUnit> bulkList = new List<CrewCombatUnit>();
		foreach (var unit in units)
			if (unit.group.IsElite())
				if (unit.group.IsLeader()) leaderList.Add(unit);
				else charList.Add(unit);
			else
				bulkList.Add(unit);
		leaderList.Shuffle();
		charList.Shuffle();
		bulkList.Shuffle();
		//
		int leadersCount = leaderList.Count;
		int charsCount = charList.Count;
		int bulkCount = bulkList.Count;
		int total = leadersCount + charsCount + bulkCount;
		int maxEnemy = Mathf.Min(new int[] { 6, total, game.caravan.GetProperty(Prop.Companion) + 2 });
		string action = "";

		if (leaders)
		{
			action = "eliminateLeaders";
			// EliminateLeaders: 1 leader when more than six enemies, else up to 2, then 80 percent
			// of the rest to elites and the remainder to non-elites. Example: 4 companions, 2
			// leaders, 3 elites and 5 others give 1 leader, 3 elites and 2 others.
			leadersCount = Mathf.Min(leadersCount, total > 6 ? 1 : 2);
			maxEnemy -= leadersCount;
			charsCount = Mathf.Min((int)(maxEnemy * 0.8f), charsCount);
			maxEnemy -= charsCount;
			bulkCount = Mathf.Min(maxEnemy, bulkCount);
			maxEnemy -= bulkCount;
		}
		else
		if (elites)
		{
			action = "cullTheirRanks";
			// CullTheirRanks reverses the weight toward non-elites and adds at most 2 leaders only
			// when 3 or more slots remain or nothing else was picked.
			bulkCount = Mathf.Min((int)(maxEnemy * 0.8f), bulkCount);
			maxEnemy -= bulkCount;
			charsCount = Mathf.Min(maxEnemy, charsCount);
			maxEnemy -= charsCount;
			if (charsCount + bulkCount > 0 && maxEnemy < 3) leadersCount = 0;
			else
				leadersCount = Mathf.Min(new int[] { maxEnemy, leadersCount, 2 });
			maxEnemy -= leadersCount;
		}
		else
		if (DPS || Target)
		{
			action = DPS ? "holdThemOff" : "spearhead";
			// HoldThemOff and Spearhead give half to elites and at most 1 leader, only with 2
			// slots left or nothing else picked.
			charsCount = Mathf.Min((int)(maxEnemy * 0.5f), charsCount);
			maxEnemy -= charsCount;
			bulkCount = Mathf.Min(maxEnemy, bulkCount);
			maxEnemy -= bulkCount;
			if (charsCount + bulkCount > 0 && maxEnemy < 2) leadersCount = 0;
			else
				leadersCount = Mathf.Min(new int[] { maxEnemy, leadersCount, 1 });
			maxEnemy -= leadersCount;
		}
        else
        {
			Debug.LogWarning("FilterEnemyFightingUnitsByAction invited without action");
		}
		
		for (int i = 0; i < leadersCount; i++)
		{
			CrewCombatUnit unitToAdd = leaderList[i];
			if (!result.Contains(unitToAdd)) result.Add(unitToAdd);
		}
		for (int i = 0; i < charsCount; i++)
		{
			CrewCombatUnit unitToAdd = charList[i];
			if (!result.Contains(unitToAdd)) result.Add(unitToAdd);
		}
		for (int i = 0; i < bulkCount; i++)
		{
			CrewCombatUnit unitToAdd = bulkList[i];
			if (!result.Contains(unitToAdd)) result.Add(unitToAdd);
		}
		// The overflow warning and cut to six matter when no action applied.
		if (result.Count > 6)
		{
			Debug.LogWarning("More than 6 enemy units selected (" + result.Count.ToString() + ") for " + action + " while maxEnemy=" + maxEnemy.ToString() + " Leader=" + leadersCount.ToString() + " elite=" + charsCount.ToString() + " normal=" + bulkCount.ToString());
			result.RemoveRange(6, result.Count - 6);
		}
		return result;
	}
	#endregion
	//characters
	void ResetCharacters()
	{
		playerCharacters.Clear();
		enemyCharacters.Clear();
	}

	/// <summary>
	/// Cached per side: the first call builds and stores the list and later calls return it until
	/// ResetCharacters, even for a different simulatedAction. An empty result is rebuilt on each
	/// call.
	/// </summary>
	public List<CharacterUnit> GetCharacterUnits(CrewSide side, string simulatedAction = "")
	{
		if (side == CrewSide.Player && playerCharacters.Count > 0) return playerCharacters;
		if (side == CrewSide.Enemy && enemyCharacters.Count > 0) return enemyCharacters;

		List<CrewCombatUnit> tempCharacters = new List<CrewCombatUnit>();
		foreach (var unit in units)
			if (unit.side == side && unit.IsCharacter() && !unit.IsDead()) tempCharacters.Add(unit);
		if (side == CrewSide.Enemy) tempCharacters = FilterEnemyFightingUnitsByAction(tempCharacters, simulatedAction);
		else tempCharacters = FilterPlayerFightingUnitsByAction(tempCharacters);
		List<CharacterUnit> result = new List<CharacterUnit>();
		foreach (var tCharacter in tempCharacters) result.Add(new CharacterUnit(tCharacter.gchar.character, tCharacter));
		if (side == CrewSide.Player) playerCharacters = result;
		else
        if (side == CrewSide.Enemy) enemyCharacters = result;
        return result;
	}

	void CombatLogHeader(string header, bool aftermathLogEnabled = false)
	{
		// A blank line separates the header from earlier rows once the UI log has content.
		if (!IsCombatLogEmpty()) CombatLog("", aftermathLogEnabled);
		CombatLog($"<color=#630><size=120%><b><smallcaps>{header}</smallcaps></b> ------------------------------</size></color>", aftermathLogEnabled);
	}

	/// <summary>
	/// Writes the round log in order: test, warding, per-group damage and severe wounds, casualty
	/// morale, grabs, then footer texts.
	/// </summary>
	public void DumpRoundCombatLog(bool aftermathLogEnabled = false)
	{
		//aftermath announcement
		if (IsAftermath()) CombatLogDebug($"{(GetRound() - 4).ToString()} aftermath rounds executed", aftermathLogEnabled);

		//test and ward
		CombatLog(CriticalTestResultText);
		if (WardingText != "") CombatLog(WardingText, true);

		int playerCasualties = 0;
		//fightinggroups 
		foreach (var group in groups)
		{
			// binder names who dealt the damage, so a player group's losses are credited to the
			// enemy.
			string binder = group.IsPlayer() ? "The Enemy" : "Your Crew";
			if (group.stat.damageCount > 0) CombatLog($"<b>{binder}</b> inflicts <color={VisualTweak.Red}>{group.stat.damageCount.ToString()} DMG</color> to <b>{group.GetName() + (group.elite ? group.leader ? " Leader" : " Elite" : "")}{((group.GetNotDeadOrTakenCount() > 1 && group.stat.killCount > 1) ? "s" : "")}</b>", aftermathLogEnabled);
			if (group.stat.killCount > 0)
			{
				string binder3 = group.elite ? (group.leader ? " Leader" : " Elite") + (group.stat.killCount > 1 ? "s" : "") + ", causing additional grit damage" : "";
				string binder2 = (group.IsCharacter() && group.IsPlayer()) ? "" : group.stat.killCount.ToString() + " ";
				CombatLog($"<b>{binder}</b> severely wounds <color={VisualTweak.Red}>{binder2}</color><b>{group.GetName() + binder3}</b>", aftermathLogEnabled);
			}
			if ((group.stat.killCount + group.stat.takenCount) > 0) playerCasualties += group.IsPlayer() ? (group.stat.killCount + group.stat.takenCount) : 0;
		}

		// Player casualties over 10 percent of all player units, fighting or not, cost round(6 *
		// casualties / units) Morale, capped at 3; 5 lost of 20 gives round(1.5) = 2.
		if (playerCasualties > (0.1f * GetCrewCount(CrewSide.Player, Prop.None, false)))
		{
			int fromCasualties = Mathf.RoundToInt(Mathf.Min(3f, 6f * playerCasualties / GetCrewCount(CrewSide.Player, Prop.None, false)));
			game.caravan.AddProperty(Prop.Morale, -fromCasualties);
			CombatLog(String.Sign(-fromCasualties) + " Morale due to your casualties");
		}

		//lootswaps
		if (roundStat.propList.Count > 0 || roundStat.cargoList.Count > 0) CombatLog("<b>" + (IsEnemyAttacker() ? "The Enemy" + (HasAttribute("recnAcHsmQshE5uCC") || HasAttribute("recJkbi93ymTdNY48") ? " ravages</b>" : " grabs</b>") : "Your Crew grabs</b>"));
		// Grab lines come from roundStat, so they include the round's losses and gains from the
		// take helpers.
		foreach (var propQty in roundStat.propList) CombatLog(String.Sign(propQty.qty) + " " + game.caravan.FindProperty(propQty.prop).GetName(), aftermathLogEnabled);
		foreach (var goodsQty in roundStat.cargoList) CombatLog(String.Sign(goodsQty.qty) + " " + goodsQty.goods.GetName(), aftermathLogEnabled);

		//footer
		if (!IsAppeaseSuccessful()) CombatLog("<b>End of round ------------------------------</b>", true);
		CombatLog(roundendtext, true);
		if (MoraleText1 != "") CombatLog(MoraleText1, true);
		if (MoraleText2 != "") CombatLog(MoraleText2, true);
		if (MoraleText3 != "") CombatLog(MoraleText3, true);
		if (ConfidenceText1 != "") CombatLog(ConfidenceText1, true);
		if (ConfidenceText2 != "") CombatLog(ConfidenceText2, true);
		if (ConfidenceText3 != "") CombatLog(ConfidenceText3, true);

		WriteCombatLog();
	}

	void DumpHealCombatLog()
	{
		foreach (var group in groups)
		{
			if (group.stat.healFromDeadCount > 0)
				if (group.IsCharacter()) CombatLog("Severely wounded <b>" + group.GetName() + "</b> healed");
				else
					CombatLog("<color=" + VisualTweak.Green + ">" + group.stat.healFromDeadCount.ToString() + "</color> severely wounded <b>" + group.GetName() + "</b> healed");
			if (group.stat.healFromWoundedCount > 0)
				if (group.IsCharacter()) CombatLog("Wounded <b>" + group.GetName() + "</b> healed");
				else
					CombatLog("<color=" + VisualTweak.Green + ">" + group.stat.healFromWoundedCount.ToString() + "</color> wounded <b>" + group.GetName() + "</b> healed");
			if (group.stat.killDuringHeal > 0) CombatLog("<color=" + VisualTweak.Red + ">" + group.stat.killDuringHeal.ToString() + "</color> wounded <b>" + group.GetName() + "</b> could not be saved");
		}
		WriteCombatLog();
	}

	/// <summary>
	/// The damage budget is only spent when the unit actually took the hit.
	/// </summary>
	void UnitDamage(CrewCombatUnit unit, ref int leftDamage, int unitDef)
	{
		if (unit.Damage()) leftDamage = leftDamage - unitDef;
	}

	/// <summary>
	/// Three passes: enchanted damage, normal damage, then, for the defending side, spill onto
	/// non-fighting units. Each hit costs defence plus 1 and happens only while the remaining
	/// damage is larger than that cost; 12 damage against defence 4 pays 5 per hit, 12 then 7 then
	/// 2, and stops.
	/// </summary>
	void ExecuteDamage(CrewSide side, ref int damage, ref int enchantedDamage)
	{
		// work on copies of the damage values and keep the original values for the turn
		int lDMG = damage;
		int lEDMG = enchantedDamage;

		//deal enchanted damage
		int safeCount = 256;
		// Enchanted damage targets impervious fighting units first when any exist.
		bool hasImpervious = GetRandomCrewCombatUnit(side, Prop.None, true, false, impervious: true) != null;
		while (lEDMG > 0 && safeCount > 0)
		{
			safeCount--;
			CrewCombatUnit unit = GetRandomCrewCombatUnit(side, Prop.None, true, false, hasImpervious, lEDMG);
			if (unit == null)
			{
				if (!hasImpervious)
				{
					break;
				}

				// When no impervious unit is cheap enough, rounds 1 and 2 stop here while later
				// rounds, or a side without impervious units, fall back to any fighting unit.
				hasImpervious = GetRandomCrewCombatUnit(side, Prop.None, onlyFightingCrew: true, exceptElite: false, impervious: true, 99) != null && GetRound() < 3;
				if (!hasImpervious) continue;
				break;
			}
			int unitDef = Mathf.Max(1, unit.GetDefense() + 1);
			if ((float)lEDMG / unitDef > 1f) UnitDamage(unit, ref lEDMG, unitDef);
		}

		// add leftover enchanted dmg depending on round
		if (GetRound() > 2) lDMG = lDMG + lEDMG;

		//deal normal damage
		safeCount = 256;
		// Normal damage hits random fighting units; an impervious unit soaks only 1 point per
		// pick.
		while (lDMG > 0)
		{
			CrewCombatUnit unit = GetRandomCrewCombatUnit(side, Prop.None, true, false, false, 99);
			if (unit == null)
			{
				break;
			}
			if (!unit.IsImpervious())
			{
				int unitDef = Mathf.Max(1, unit.GetDefense() + 1);
				if ((float)lDMG / unitDef > 1f) UnitDamage(unit, ref lDMG, unitDef);
			}
			else
				lDMG--;
			safeCount--;
			if (safeCount < 0)
			{
				break;
			}
		}
		// The attacking side takes no spill onto non-fighting units.
		if (side == GetAttacker()) return;
		// In rounds 1 and 2, without one particular goal, half of the leftover becomes target
		// damage instead of spilling onto non-fighting units.
		if(!HasAttribute("recIylqNd2SVjjoJb") && GetRound() < 3)
		{
			accruedTargetDamage += lDMG /2;
			return;
		}
		safeCount = 256;
		while (lDMG > 0)
		{
			// Any living unit can be picked here, fighting or not, except non-fighting passengers.
			CrewCombatUnit unit = GetRandomCrewCombatUnit(side, Prop.None, false);
			if (unit == null)
			{
				break;
			}
			if (!unit.IsImpervious())
			{
				int unitDef = Mathf.Max(1, unit.GetDefense() + 1);
				if ((float)lDMG / unitDef > 1f) UnitDamage(unit, ref lDMG, unitDef);
			}
			else
				lDMG--;
			safeCount--;
			if (safeCount < 0)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Spends accrued target damage by taking enemy fighting units whose take defence fits the
	/// remaining damage; each pick excludes elites 85 percent of the time.
	/// </summary>
	void __TakeEnemyRandomUnit()
	{
		int propAmountTaken = 0;
		if (accruedTargetDamage <= 0) return;
		int safeCount = 256;
		while (accruedTargetDamage > 0 && safeCount > 0)
		{
			safeCount--;
			bool isElite = Game.Test(85);
			CrewCombatUnit unit = GetRandomCrewCombatUnit(CrewSide.Enemy, Prop.None, true, exceptElite: isElite, impervious: false, accruedTargetDamage, take: true);
			if (unit != null)
			{
				unit.Take();
				int takenDef = unit.GetDefenseAgainstTake();
				accruedTargetDamage -= takenDef;
				// Each take counts one slave toward demand, and the total is scheduled as slave
				// loot and registered.
				CalculateFulFilledDemand(Prop.Slave);
				propAmountTaken++;
				CombatLogDebug($" Fighting crew {unit.GetName()} ({takenDef.ToString()} def)  -1. EnemyCrew={GetCrewCount(CrewSide.Enemy).ToString()} New fulfilledDemand={fulfilledDemand.ToString()}");
			}
		}
		if (propAmountTaken > 0)
		{
			lootSchedule.Add(new PropQty(Prop.Slave, propAmountTaken));
			RegisterStat(Prop.Slave, propAmountTaken);
		}
	}

	/// <summary>
	/// A collection prop is expanded into a random split of concrete crew props; a single prop uses
	/// its full count. For each prop, fighting units are taken first, then non-fighting units, then
	/// crew without a unit through AddCrew, each take spending its take defence.
	/// </summary>
	void __TakePlayerCrew(Prop _prop)
	{
		List<PropQty> crewList = new List<PropQty>();
		Property prop = game.caravan.FindProperty(_prop).property;
		int qty = game.caravan.GetProperty(_prop);
		if (prop.IsCrewCollection())
			crewList = game.caravan.GetRandomCrewList(Property.ToPropList(_prop), qty);
		else crewList.Add(new PropQty(_prop, qty));
		foreach (var propQty in crewList)
		{
			Prop fProp = propQty.prop;
			int fQty = Mathf.Abs(propQty.qty);
			int safeCount = 256;
			while (accruedTargetDamage > 0 && fQty > 0 && safeCount > 0)
			{
				safeCount--;
				CrewCombatUnit fightingUnit = GetRandomCrewCombatUnit(CrewSide.Player, fProp, true, exceptElite: false, impervious: false, accruedTargetDamage, take: true);
				if (fightingUnit != null)
				{
					fightingUnit.Take();
					int takenDef = fightingUnit.GetDefenseAgainstTake();
					accruedTargetDamage -= takenDef;
					fQty--;
					RegisterStat(fProp, -1);
					CalculateFulFilledDemand(fProp);
					CombatLogDebug($" Fighting crew {fProp.ToString()} ({takenDef.ToString()} def) -1. qtyLeft={fQty.ToString()} New fulfilledDemand={fulfilledDemand.ToString()}");
				}
				else
				{
					CrewCombatUnit nonFightingUnit = GetRandomCrewCombatUnit(CrewSide.Player, fProp, false, exceptElite: false, impervious: false, accruedTargetDamage, take: true);
					if (nonFightingUnit != null)
					{
						nonFightingUnit.Take();
						int takenDef = nonFightingUnit.GetDefenseAgainstTake();
						accruedTargetDamage -= takenDef;
						RegisterStat(fProp, -1);
						fQty--;
						CalculateFulFilledDemand(fProp);
						CombatLogDebug($" Non-fighting crew {fProp.ToString()} ({takenDef.ToString()} def) -1. New fulfilledDemand={fulfilledDemand.ToString()}");
					}
					else
					{
						// A take without a unit stops this prop when its defence exceeds the
						// damage left or AddCrew removes nothing.
						int takenDef = Crew.FindByProperty(fProp).GetDefenseAgainstTake();
						if (takenDef > accruedTargetDamage || game.caravan.AddCrew(fProp, -1)==0)
						{
							break;
						}
						else
						{
							accruedTargetDamage -= takenDef;
							RegisterStat(fProp, -1);
							fQty--;
							CalculateFulFilledDemand(fProp);
							CombatLogDebug($" Outsider crew {fProp.ToString()} ({takenDef.ToString()} def) -1. qtyLeft={fQty.ToString()} New fulfilledDemand={fulfilledDemand.ToString()}");
						}
					}
				}
			}
			// Remaining props are skipped once the damage is spent.
			if (accruedTargetDamage < 1)
			{
				break;
			}
			CombatLogDebug($" Prop={fProp.ToString()} qtyLeft={fQty.ToString()} before={qty.ToString()} after={game.caravan.GetProperty(fProp).ToString()} accruedTargetDamage={accruedTargetDamage.ToString()}");
		}
		Property.ClampAll();
	}

	/// <summary>
	/// Resolves the losing side: opposition Defender means the defending side, mapped to Player or
	/// Enemy by role. Unknown opposition and passengers are ignored.
	/// </summary>
	void TakeCrew(Prop prop, Opposition opposition = Opposition.Defender)
	{
		if (opposition == Opposition.Unknown) return; //used by swap initiative
		if (prop == Prop.Passenger)
        {
			return;
        }
		CrewSide side = CrewSide.Unknown;
		if (IsPlayerDefender()) side = opposition == Opposition.Defender ? CrewSide.Player : CrewSide.Enemy;
		else
			side = opposition == Opposition.Defender ? CrewSide.Enemy : CrewSide.Player;

		int accruedTargetDamageBefore = accruedTargetDamage;
		if (side == CrewSide.Player)
			switch (prop)
			{
				case Prop.Beast:
				case Prop.Worker:
				case Prop.Slave:
				case Prop.Mount:
				case Prop.Crew:
				case Prop.CrewWorking:
					// Mounts are not taken from the player while the caravan's mount cargo size is
					// 0.
					if (prop == Prop.Mount && game.caravan.cargo.GetSizeMount() == 0) break;
					__TakePlayerCrew(prop);
					break;
			}
		else
		{
			int takenAmount = 0;
			switch (prop)
			{
				case Prop.Beast:
				case Prop.Slave:
				case Prop.Mount:
					// Beasts, slaves and mounts come from the enemy pools, which spend the damage
					// and return how many were taken.
					if (enemyProp.TakeProp(prop, ref accruedTargetDamage, out takenAmount))
					{
						game.caravan.AddCrew(prop, takenAmount);
						RegisterStat(prop, takenAmount);
					}
					break;
				case Prop.Crew: //RandomCrew
					__TakeEnemyRandomUnit();
					break;
				default:
					break;
			}
			// Demand for the enemy side uses the amount taken here; random crew adds its demand
			// per unit inside __TakeEnemyRandomUnit and passes 0 here.
			CalculateFulFilledDemand(prop, takenAmount, GetAppeaseMultiplier(Property.FindByProp(prop).GetUID()), false, opposition);
			int takenDef = accruedTargetDamageBefore - accruedTargetDamage;
			CombatLogDebug($"TakeCrew() {side.ToString()}: {prop.ToString()} qty={takenAmount.ToString()} damage={takenDef.ToString()} accruedTargetDamage={accruedTargetDamage.ToString()}");
		}
		Property.ClampAll();
	}

	/// <summary>
	/// Quantities are negative when taking: -25 moves 25 goods. The damage cost is _sub when given,
	/// else the quantity, so TakeCargo(supply, -25, -1) moves 25 supply for 1 damage and
	/// TakeCargo(goods) moves 1 for 1. Nothing moves and nothing is spent when the losing side
	/// lacks the full quantity.
	/// </summary>
	void TakeCargo(Goods goods, int _qty = -1, int _sub = int.MaxValue, Opposition opposition = Opposition.Defender)
	{
		int cost = _sub == int.MaxValue ? _qty : _sub;
		int resQty = 0;
		if (opposition == Opposition.Unknown) return; //used by swap initiative
		CrewSide side = CrewSide.Unknown;
		if (IsPlayerDefender()) side = opposition == Opposition.Defender ? CrewSide.Player : CrewSide.Enemy;
		else
			side = opposition == Opposition.Defender ? CrewSide.Enemy : CrewSide.Player;

		int resTorg = 0;
		if (side == CrewSide.Player)
		{
			if (game.caravan.cargo.CountGoodsQty(goods) >= -_qty)
			{
				game.caravan.cargo.Remove(goods, -_qty, false, true, true, true, false);
				enemyProp.AddCargo(goods, _qty);
				resQty = -_qty;
				resTorg = -cost;
				RegisterStat(goods, _qty);
			}
		}
		else
		{
			if (enemyProp.RemoveCargo(goods, -_qty, simulate: true))
			{
				enemyProp.RemoveCargo(goods, -_qty, simulate: false);
				resQty = -_qty;
				resTorg = -cost;
				game.caravan.cargo.ForceAdd(goods, -_qty);
				RegisterStat(goods, -_qty);
			}
		}
		CalculateFulFilledDemand(goods, resQty, GetAppeaseMultiplier(goods.GetID()), appeaseOffer: false, opposition);
		accruedTargetDamage -= resTorg;
		Property.ClampAll();
	}

	/// <summary>
	/// Only during Flee; pacify attributes are checked before settle ones.
	/// </summary>
	public bool IsPacifyOrSettle(out string pacifyOrSettle)
	{
		pacifyOrSettle = "";
		if (!IsRunning() || !IsFlee()) return false;
		if (HasAttribute("recVN3xhxic8sDT26") || ((HasAttribute("recuUgfy7PXSLHDyv") && HasAttribute("recnAcHsmQshE5uCC"))))
		{
			pacifyOrSettle = "Pacify";
			return true;
		}
		if (HasAttribute("recpjS1O15WGBP6gI") || HasAttribute("reclLHhWav7yD6BxC") || HasAttribute("recyXqWtN2agsAZbC"))
		{
			pacifyOrSettle = "Settle";
			return true;
		}
		return false;
	}

	/// <summary>
	/// Multiplier on appease values: 0 when not running, 1 outside Flee, otherwise 1 plus Pacify or
	/// Settle in percent, so Settle 25 gives 1.25.
	/// </summary>
	public float GetPacifyOrSettle()// value > 1 only from pacify or settle attributes
	{
		if (!IsRunning()) return 0;
		if (!IsFlee()) return 1;

		if (HasAttribute("recVN3xhxic8sDT26") || ((HasAttribute("recuUgfy7PXSLHDyv") && HasAttribute("recnAcHsmQshE5uCC"))))
			return 1 + game.caravan.GetProperty(Prop.Pacify) / 100f;
		if (HasAttribute("recpjS1O15WGBP6gI") || HasAttribute("reclLHhWav7yD6BxC") || HasAttribute("recyXqWtN2agsAZbC"))
			return 1 + game.caravan.GetProperty(Prop.Settle) / 100f;
		return 1;
	}

	public void CalculateFulFilledDemand(Item item, int quantity, Opposition opposition = Opposition.Defender)
	{
		// Only the defending side's losses count toward demand.
		if (opposition != Opposition.Defender) return;
		float applied = GetItemAppeaseValue(item);
		fulfilledDemand += Mathf.RoundToInt(applied * quantity);
	}

	/// <summary>
	/// Three regimes by attribute: for one group the item's lure equivalent midpoint is used (or a
	/// third of local price under one of them) and scaled by demandEqualiser for one goal; one goal
	/// values items at 0; otherwise local price. All results are scaled by the appease multiplier
	/// and the pacify or settle factor.
	/// </summary>
	public float GetItemAppeaseValue(Item item)
	{
		float multiplier = GetAppeaseMultiplier(item.GetID());
		float value = 0;
		if (HasAttribute("recuUgfy7PXSLHDyv") || HasAttribute("recVN3xhxic8sDT26") || HasAttribute("recIylqNd2SVjjoJb"))
		{
			if (item.lureEquivalent.iMin > 0) value = item.lureEquivalent.GetMiddleInt() * multiplier;
			else if (HasAttribute("recuUgfy7PXSLHDyv")) value = item.GetPrice(PriceMode.Local) * multiplier / 3f;
			if (HasAttribute("recIylqNd2SVjjoJb")) value *= demandEqualiser;
		}
		else
		if (HasAttribute("recGVTHkSnwJnshSr")) value = 0; // stop freedom seekers from taking items
		else
			value = item.GetPrice(PriceMode.Local) * multiplier;
		return value * GetPacifyOrSettle();
	}

	public void CalculateFulFilledDemand(Goods goods, int quantity, float multiplier = 1, bool appeaseOffer = false, Opposition opposition = Opposition.Defender)
	{
		if (opposition != Opposition.Defender) return;
		float applied = GetGoodsAppeaseValue(goods, appeaseOffer, opposition);
		fulfilledDemand += Mathf.RoundToInt(applied * quantity);
	}

	/// <summary>
	/// For two goals, goods with a supply equivalent use its midpoint when offered or the average
	/// of two random rolls when taken, else price. Otherwise, offered goods with a supply
	/// equivalent blend three times the supply value with price; supply value 30 and price 60 give
	/// (2 * 30 + 60) / 3 = 40, or (30 + 180) / 4 for one goal.
	/// </summary>
	public float GetGoodsAppeaseValue(Goods goods, bool appeaseOffer = false, Opposition opposition = Opposition.Defender)
	{
		float multiplier = GetAppeaseMultiplier(goods.GetID());
		float value = 0;
		if (HasAttribute("recuUgfy7PXSLHDyv") || HasAttribute("recVN3xhxic8sDT26"))
		{
			if (goods.supplyEquivalent.iMin > 0) value = (appeaseOffer ? goods.supplyEquivalent.GetMiddleInt() : (goods.supplyEquivalent.GetRandomInt() + goods.supplyEquivalent.GetRandomInt()) / 2f) * multiplier;
			else value = goods.GetPrice(PriceMode.Local) * multiplier;
		}
		else
		if (goods.supplyEquivalent.iMin > 0 & appeaseOffer)
		{
			float supplyBasedValue = goods.supplyEquivalent.GetMiddleInt() * multiplier * 3f;
			float priceBasedValue2 = goods.GetPrice(PriceMode.Local) * multiplier;
			if (HasAttribute("reclLHhWav7yD6BxC")) value = (supplyBasedValue + 3f * priceBasedValue2) / 4f;
			else value = (2f * supplyBasedValue + priceBasedValue2) / 3f;
		}
		else
			value = goods.GetPrice(PriceMode.Local) * multiplier;
		return value * GetPacifyOrSettle();
	}

	/// <summary>
	/// One unit taken; an outrider counts as a mount plus a fighter.
	/// </summary>
	public void CalculateFulFilledDemand(Prop prop)
    {
        if (prop == Prop.Outrider)
        {
			CalculateFulFilledDemand(Prop.Mount, 1, GetAppeaseMultiplier(Property.FindByProp(Prop.Mount).GetUID()), false, Opposition.Defender);
			CalculateFulFilledDemand(Prop.Fighter, 1, GetAppeaseMultiplier(Property.FindByProp(Prop.Fighter).GetUID()), false, Opposition.Defender);
			return;
        }
		CalculateFulFilledDemand(prop, 1, GetAppeaseMultiplier(Property.FindByProp(prop).GetUID()), false, Opposition.Defender);
	}

	/// <summary>
	/// Values props by goal. The first pair uses supply equivalents for beasts and mounts (midpoint
	/// when offered), slaves only for one of them, supply at face value, money at a tenth unless a
	/// blocking attribute is present, and workers at nothing.
	/// </summary>
	public void CalculateFulFilledDemand(Prop prop, int quantity, float multiplier = 1, bool appeaseOffer = false, Opposition opposition = Opposition.Defender)
	{
		float applied = 0;
		if (HasAttribute("recuUgfy7PXSLHDyv") || HasAttribute("recVN3xhxic8sDT26"))// supply/money, mount, beast or slave
		{
			switch (prop)
			{
				case Prop.Worker:
					break;
				case Prop.Beast:
				case Prop.Mount:
					applied = quantity * (appeaseOffer ? Crew.FindByProperty(prop).supplyEquivalent.GetMiddleInt() : Crew.FindByProperty(prop).supplyEquivalent.GetRandomInt()) * multiplier;
					break;
				case Prop.Slave:
					if (HasAttribute("recVN3xhxic8sDT26")) applied = quantity * (appeaseOffer ? Crew.FindByProperty(prop).supplyEquivalent.GetMiddleInt() : Crew.FindByProperty(prop).supplyEquivalent.GetRandomInt()) * multiplier;
					break;
				case Prop.Supply:
					applied = quantity * multiplier;
					break;
				case Prop.Money:
					if (!HasAttribute("recnAcHsmQshE5uCC") && !HasAttribute("recJkbi93ymTdNY48")) applied = quantity * multiplier / 10f;
					break;
			}
		}
		else
		if (HasAttribute("recyXqWtN2agsAZbC")) // slaves, beasts, values
		{
			// This goal prices beasts and mounts locally, money at face value and every other prop
			// at the local slave price.
			int slavePrice = Crew.FindByProperty(Prop.Slave).GetPrice(PriceMode.Local);
			switch (prop)
			{
				case Prop.Supply:
					Debug.LogWarning("Supply should not come through here");
					break;
				case Prop.Beast:
				case Prop.Mount:
					applied = quantity * Crew.FindByProperty(prop).GetPrice(PriceMode.Local) * multiplier;
					break;
				case Prop.Money:
					applied = quantity * multiplier;
					break;
				default:
					applied = quantity * slavePrice * multiplier;
					break;
			}
		}
		else
		if (HasAttribute("recpjS1O15WGBP6gI") || HasAttribute("reclLHhWav7yD6BxC"))// beasts, supply
		{
			// These goals price beasts, mounts and supply locally and money at face value; other
			// props count nothing.
			switch (prop)
			{
				case Prop.Beast:
				case Prop.Mount:
				case Prop.Supply:
					applied = quantity * Crew.FindByProperty(prop).GetPrice(PriceMode.Local) * multiplier;
					break;
				case Prop.Money:
					applied = quantity * multiplier;
					break;
			}
		}
		else
		if (HasAttribute("recIylqNd2SVjjoJb") || HasAttribute("recGVTHkSnwJnshSr"))// slaves, money
		{
			// These goals count any prop at face value times demandEqualiser.
			applied = quantity * multiplier;
			applied *= demandEqualiser;
		}

		// Scaled by the pacify or settle factor and added only for the defending side's losses.
		if (opposition == Opposition.Defender) fulfilledDemand += Mathf.RoundToInt(applied * GetPacifyOrSettle());
	}

	/// <summary>
	/// Player characters have 2 life; enemy characters get hit points from their maximum vitality
	/// plus 1 when elite; workers and slaves have 1; passengers and other crew have 2.
	/// </summary>
	public static int GetMaxLife(Prop prop, GameCharacter gchar = null, bool elite = false)
	{
		int maxLife = 0;
		if (gchar != null)
		{
			if (gchar.IsPlayer()) maxLife = 2;
			else maxLife = CrewCombatTweak.GetEnemyHitPoints(gchar.GetMaxVitality(true)) + (elite ? 1 : 0);
		}
		else

		if (prop == Prop.Passenger) maxLife = 2;
		else
		if (prop == Prop.Worker || prop == Prop.Slave) maxLife = 1;
		else
			maxLife = 2;
		return maxLife;
	}

	/// <summary>
	/// Checks if attribute with the uid is one of the current attributes of the given side (or of any side)
	/// </summary>
	/// <param name="uid"></param>
	/// <param name="side"></param>
	/// <returns></returns>
	public bool HasAttribute(string uid, CrewSide side = CrewSide.Unknown)
	{
		// Unknown side checks both sides' active attributes; an unknown UID returns false.
		if (side == CrewSide.Enemy) return HasEnemyAttribute(uid);
		if (side == CrewSide.Player) return HasPlayerAttribute(uid);
		CrewCombatAttribute attribute = CrewCombatAttribute.FindByUID(uid);
		if (!attribute) return false;
		return attributes.Contains(attribute);
	}

	/// <summary>
	/// Checks if any of the current attributes of the player or the enemy has this groupid
	/// </summary>
	/// <param name="groupid"></param>
	/// <param name="side"></param>
	/// <returns></returns>
	public bool HasAttributeFromSelectGroup(int groupid, CrewSide side = CrewSide.Unknown)
	{
		// Unknown side collects both sides' attributes before looking for the group id.
		List<CrewCombatAttribute> crewCombatAttributes = new List<CrewCombatAttribute>();

		if (side == CrewSide.Unknown)
		{
			foreach (var attribute in GetAttributes(CrewSide.Player)) crewCombatAttributes.Add(attribute);
			foreach (var attribute in GetAttributes(CrewSide.Enemy)) crewCombatAttributes.Add(attribute);
		}
		else
		{
			crewCombatAttributes = GetAttributes(side);
		}

		if (crewCombatAttributes.Count > 0)
		{
			foreach (var attribute in crewCombatAttributes)
			{
				if (attribute.selectGroup == groupid) return true;
			}
		}
		return false;
	}

	public bool HasPlayerAttribute(string uid)
	{
		CrewCombatAttribute attribute = CrewCombatAttribute.FindByUID(uid);
		if (!attribute) return false;
		return GetAttributes(CrewSide.Player).Contains(attribute);
	}

	public bool HasEnemyAttribute(string uid)
	{
		CrewCombatAttribute attribute = CrewCombatAttribute.FindByUID(uid);
		if (!attribute) return false;
		return GetAttributes(CrewSide.Enemy).Contains(attribute);
	}

	/// <summary>
	/// First mandatory attribute on the side in list order, or null; ExecuteRound and
	/// GetAppeaseMultiplier dereference the result without a check.
	/// </summary>
	public CrewCombatAttribute GetMandatoryAttribute(CrewSide side)
	{
		foreach (var attribute in attributes)
			if (attribute.type == AttributeType.Mandatory && attribute.IsSide(side))
				return attribute;
		return null;
	}

	/// <summary>
	/// The player side draws a random goods from the collection definition; the enemy side ignores
	/// the collection and draws from enemy cargo.
	/// </summary>
	Goods GetRandomGoods(Goods collection, CrewSide side)
	{
		if (!collection) return null;
		List<GoodsQty> rand = new List<GoodsQty>();
		if (side == CrewSide.Player) rand = collection.GetRandom(false, false, false, 1, false, true);
		else
			rand = enemyProp.GetRandomCargo();
		if (rand.Count == 0) return null;
		return rand[0].goods;
	}
	/// <summary>
	/// With no companion-combat action chosen the limit is 6, and CullTheirRanks allows min(6,
	/// DeployableCompanion).
	/// </summary>
	public int GetCompCombatDeployMax(string simulatedAction = "")
    {
		if (simulatedAction == "")
		{
			if (HasAction(CrewCombatAction.FindByUID(CrewCombatAction.CullTheirRanks))) simulatedAction = CrewCombatAction.CullTheirRanks;
			else if (HasAction(CrewCombatAction.FindByUID(CrewCombatAction.EliminateLeaders))) simulatedAction = CrewCombatAction.EliminateLeaders;
			else if (HasAction(CrewCombatAction.FindByUID(CrewCombatAction.HoldThemOff))) simulatedAction = CrewCombatAction.HoldThemOff;
			else if (HasAction(CrewCombatAction.FindByUID(CrewCombatAction.Spearhead))) simulatedAction = CrewCombatAction.Spearhead;
			else return 6;
		}
			
		int maxDeployAmount = Mathf.Min(6, game.caravan.GetProperty(Prop.DeployableCompanion));
		if (simulatedAction == CrewCombatAction.CullTheirRanks) return maxDeployAmount;

		// fetch hard/soft limit
		List<CharacterUnit> enemies = game.crewCombat.GetCharacterUnits(CrewSide.Enemy, simulatedAction);
		// Character lists come from the GetCharacterUnits cache, so a simulated action only takes
		// effect on a fresh cache.
		List<CharacterUnit> characters = game.crewCombat.GetCharacterUnits(CrewSide.Player);
		int enemyCount = enemies.Count;

		int enemyCrew = Mathf.Max(1, game.crewCombat.GetCrewCount(CrewSide.Enemy)); // avoid div by zero
		int playerCrew = Mathf.Max(1, game.crewCombat.GetCrewCount(CrewSide.Player)); // avoid div by zero
		float defRate = game.crewCombat.GetCSDefenseRate(true);

		// player ratio <1: fewer player troops can face more enemy troops, >1: more troops can face fewer enemy troops
		float ratio = Mathf.Pow((float)playerCrew / enemyCrew / defRate, 0.25f);

		// Limit is enemy characters times (player crew / enemy crew / rate)^0.25, clamped between
		// half and double the enemy count and capped by the deployable maximum. Example: 4
		// enemies, equal crews and rate 1 give 4.
		int hardLimit = Mathf.Min(maxDeployAmount, Mathf.Clamp((int)(enemyCount * ratio), enemyCount / 2, enemyCount * 2));
		return hardLimit;
	}

	/// <summary>
	/// Counts living units: prop None counts every unit including characters, a prop counts crew
	/// units of it, and onlyFightingCrew drops non-fighting units.
	/// </summary>
	public int GetCrewCount(CrewSide side, Prop prop = Prop.None, bool onlyFightingCrew = true)
	{
		int value = 0;
		foreach (var unit in units)
		{
			if (unit.side == side && !unit.IsDead())
			{
				if (!onlyFightingCrew || unit.IsFighting())
				{
					if (prop == Prop.None || (unit.IsCrew() && unit.prop == prop)) value++;
				}
			}
		}
		return value;
	}
	#region Demand
	/// <summary>
	/// (worth / 15000)^0.4 clamped to 0.1 to 2.5: 15000 gives 1 and 60000 about 1.74.
	/// </summary>
	float GetComitatusWorthFactor()
	{
		float playerWorth = game.caravan.GetProperty(Prop.ComitatusWorth);
		return Mathf.Clamp(Mathf.Pow(1f + (playerWorth - 15000) / 15000f, 0.4f), 0.1f, 2.5f);
	}

	/// <summary>
	/// (supply equivalent / 3000)^0.5 clamped to 0.5 to 2.5: 12000 gives 2.
	/// </summary>
	float GetComitatusSEFactor()
	{
		float playerSE = game.caravan.GetProperty(Prop.SupplyEquivalent);
		return Mathf.Clamp(Mathf.Pow(1f + (playerSE - 3000) / 3000f, 0.5f), 0.5f, 2.5f);
	}

	public int GetStartDemand(out float chanceToMeet, bool flee = false)
	{
		chanceToMeet = 0f;
		// An attacking player without a chosen goal has no demand yet.
		if (IsPlayerAttacker() && !goalAttribute) return 0;
		float enemyDemand = 0;
		CrewCombatAttribute goal;

		float templateMultiplier = template.demand > 0 ? template.demand / 100f : 1f;
		float baseDemand = 0.75f;
		float playerWorthFactor = GetComitatusWorthFactor();
		float playerSEFactor = GetComitatusSEFactor();
		float CSvsDEF = GetCSDefenseRate(true, 0.25f);
		int enemyCombatStrength = (int)(game.caravan.GetProperty(Prop.CombatStrengthEnemy) / 9f);


		if (IsEnemyAttacker()) goal = GetMandatoryAttribute(CrewSide.Enemy) == null ? CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb") : GetMandatoryAttribute(CrewSide.Enemy);
		else
			goal = this.goalAttribute;


		// baseDemand, only important if enemy is attacker
		if (IsEnemyAttacker())
        {
			// Base demand by enemy goal: supply goals 16.7 to 25 times the supply factor, worth
			// goals 70 to 90 times the worth factor, one goal 0.33 to 1, and others 0.666 with a
			// warning.
			switch (goal.GetID())
			{
				case "recuUgfy7PXSLHDyv":
				case "recVN3xhxic8sDT26":
					baseDemand = Game.GetRandom(200, 300) / 12f * playerSEFactor;
					break;
				case "recyXqWtN2agsAZbC":
				case "reclLHhWav7yD6BxC":
                case "recpjS1O15WGBP6gI":
                    baseDemand = Game.GetRandom(700, 900) / 10f * playerWorthFactor;
					break;
				case "recIylqNd2SVjjoJb":
					baseDemand = Game.GetRandom(200, 600) / 600f;
					break;
				case "recGVTHkSnwJnshSr":
				case "recLju5DijaGB41Yc":
				default:
					baseDemand = 0.666f;
					Debug.LogWarning("Could not find attribute: " + goal.title + " (" + goal.GetID() + ")");
					break;
			}
		}
		if (IsPlayerAttacker())
		{
			// An attacking player's demand is min(worth, upkeep * (15 + Vigor + Morale +
			// UnpaidDays) * 0.75 * (0.75 + Renown / 4) * rate^0.25). Example: upkeep 10, sum 23,
			// Renown 1 and rate 1 give 230 * 0.75 * 1 = 172.5, capped by worth.
			float potential = game.caravan.GetProperty(Prop.TotalUpkeep) * (15f + game.caravan.GetProperty(Prop.Vigor) + game.caravan.GetProperty(Prop.Morale) + game.caravan.GetProperty(Prop.UnpaidDays));
			float RF = 0.75f + game.caravan.GetProperty(Prop.Renown) / 4f;
			enemyDemand = Mathf.Min(GetWorth(), potential *
				baseDemand * RF *
				CSvsDEF);

			// demandEqualiser is demand per enemy crew (or per enemy slave for freedom seekers). A
			// count of zero is treated as one.
			demandEqualiser = goal == CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb") ? enemyDemand / Mathf.Max(1, GetCrewCount(CrewSide.Enemy)) : goal == CrewCombatAttribute.FindByUID("recGVTHkSnwJnshSr") ? enemyDemand / Mathf.Max(1, GetCrewCount(CrewSide.Enemy, Prop.Slave)) : 1f;
		}
		else if (goal == CrewCombatAttribute.FindByUID("recIylqNd2SVjjoJb"))
			enemyDemand = game.caravan.GetProperty(Prop.CrewCompanion) * baseDemand * templateMultiplier;

		else enemyDemand = enemyCombatStrength * baseDemand * templateMultiplier;

		// Flee demand multiplies fight demand by (7 + r) / r - 0.25 with r a random 5 to 35 set by
		// enemy strength, damped to 60 to 100 percent before day 400, and by the strength rate.
		// Example: r = 10 gives 1.45, so 200 becomes 290 after day 400.
		if (flee && IsEnemyAttacker())
		{
			float fleeDemand = 0f;
			int minDemandBasedOnComStrength = Mathf.Clamp(4000 - 50 * enemyCombatStrength, 500, 3500);
			int maxDemandBasedOnComStrength = Mathf.Clamp(1500 - 20 * enemyCombatStrength, 500, minDemandBasedOnComStrength - 100);
			float randomIndicator = Game.GetRandom(maxDemandBasedOnComStrength, minDemandBasedOnComStrength) / 100f;
			float randFactorEnding = (7 + randomIndicator) / randomIndicator - 0.25f;
			int daysPlayed = Game.game.calendar.GetDayCount(0, 0);
			if (daysPlayed < 400) randFactorEnding *= Mathf.Clamp(0.6f + 0.001f * daysPlayed, 0.6f, 1f);
			fleeDemand = enemyDemand * randFactorEnding * CSvsDEF;
			CombatLogDebug($"Attribute={goal.GetTitle()} Demandgoalfactor={baseDemand.ToString()} & demandtemplatemultiplyer={templateMultiplier.ToString()}");
			CombatLogDebug($"WorthFactor={playerWorthFactor.ToString()} & SEFactor={playerSEFactor.ToString()}");
			CombatLogDebug($"Random={randomIndicator.ToString()} & min={maxDemandBasedOnComStrength.ToString()} * max={minDemandBasedOnComStrength.ToString()}");
			CombatLogDebug($"Flee={flee.ToString()} & startFightDemand={enemyDemand.ToString()} * randomFactor={randFactorEnding.ToString()} = startFleeDemand={fleeDemand.ToString()}");
			enemyDemand = fleeDemand;
		}
		// set value
		if (IsEnemyAttacker())
		{
			// chanceToMeet is the caravan's matching resource over demand, clamped to 0 to 0.75,
			// or 1 when demand is 0.
			switch (goal.GetID())
			{
				case "recuUgfy7PXSLHDyv":
				case "recVN3xhxic8sDT26":
					chanceToMeet = enemyDemand == 0 ? 1 : Mathf.Clamp((float)game.caravan.GetProperty(Prop.SupplyEquivalent) / enemyDemand, 0.0f, 0.75f);
					break;
				case "recyXqWtN2agsAZbC":
				case "reclLHhWav7yD6BxC":
				case "recpjS1O15WGBP6gI":
					chanceToMeet = enemyDemand == 0 ? 1 : Mathf.Clamp((float)game.caravan.GetProperty(Prop.ComitatusWorthWOTasks) / enemyDemand, 0.0f, 0.75f);
					break;
				case "recGVTHkSnwJnshSr":
				case "recIylqNd2SVjjoJb":
					chanceToMeet = enemyDemand == 0 ? 1 : Mathf.Clamp((float)game.caravan.GetProperty(Prop.Slave) * demandEqualiser / enemyDemand, 0.0f, 0.75f);
					break;
				default:
					Debug.LogWarning("Could not find attribute: " + goal.title + " (" + goal.GetID() + ")");
					break;
			}
		}
		return Mathf.RoundToInt(enemyDemand);
	}

	/// <summary>
	/// Open demand; negative once more than demanded has been taken.
	/// </summary>
	int GetDemand()
	{
		return startDemand - fulfilledDemand;
	}
	#endregion

	/// <summary>
	/// Weight for one thing given up, chosen by the attacking side's mandatory goal; two enemy
	/// attributes then lower supply and drinks and raise mounts, beasts and crew. IDs or categories
	/// not listed give 0.
	/// </summary>
	public float GetAppeaseMultiplier(string uid)
	{
		float valueItem = 0;
		float valueMount = 0;
		float valueBeast = 0;
		float valueCrew = 0;
		float valueSupply = 0;
		float valueDrink = 0;
		float valueOther = 0;
		float valueItemBonusAndMaluses = 1;

		switch (GetMandatoryAttribute(GetAttacker()).GetID())
		{
			// raider
			case "recuUgfy7PXSLHDyv":
				valueSupply = 1.4f;
				valueDrink = 1f;
				valueMount = 1.1f;
				valueBeast = 1f;
				valueItem = 0.7f;
				valueOther = 0.2f;
				break;

			// slaver
			case "recVN3xhxic8sDT26":
				valueSupply = 1.1f;
				valueDrink = 0.85f;
				valueMount = 1.5f;
				valueBeast = 1.2f;
				valueCrew = 1.1f;
				break;

			// looter
			case "recyXqWtN2agsAZbC":
				valueCrew = 1.1f;
				valueMount = 0.65f;
				valueBeast = 0.55f;
				valueItem = 1f;
				valueSupply = 0.9f;
				valueDrink = 0.9f;
				valueOther = 0.6f;
				valueItemBonusAndMaluses = 0.9f;
				break;
			// plunderer
			case "reclLHhWav7yD6BxC":
				valueItem = 1.15f;
				valueOther = 1.1f;
				valueCrew = 0.8f;
				valueMount = 0.9f;
				valueBeast = 0.8f;
				valueSupply = 0.8f;
				valueDrink = 0.9f;
				valueItemBonusAndMaluses = 1.1f;
				break;
			// flat rate
			case "recpjS1O15WGBP6gI":
				valueItem = 1f;
				valueCrew = 0.8f;
				valueMount = 1.5f;
				valueBeast = 1.4f;
				valueSupply = 1f;
				valueDrink = 1f;
				valueOther = 0.7f;
				valueItemBonusAndMaluses = 0.9f;
				break;

			// piratous
			case "recIylqNd2SVjjoJb":
				valueCrew = 1;
				valueMount = 2.5f;
				valueBeast = 8;
				if (!((HasAttribute("recnAcHsmQshE5uCC") || HasAttribute("recJkbi93ymTdNY48")) && !HasAttribute("recWAiffeLWdDuuSO")))
				{
					valueItemBonusAndMaluses = 0;
				}
				break;

			// freedom seekers
			case "recGVTHkSnwJnshSr":
				valueCrew = 1;
				valueItem = 0.4f;
				valueItemBonusAndMaluses = 0.4f;
				break;
		}

		if (HasAttribute("recnAcHsmQshE5uCC") || HasAttribute("recJkbi93ymTdNY48"))
		{
			valueSupply = 0.9f * valueSupply;
			valueDrink = 0.6f * valueDrink;
			valueMount = 1.5f * valueMount;
			valueBeast = 1.25f * valueBeast;
			valueCrew = 1.25f * valueCrew;
		}


		// Items use the bonus weight, raised 25 percent when the template wants the item and cut
		// 30 percent when it only accepts it; 0.9 for an accepted item gives 0.63. Money uses the
		// item weight.
		float demandMultiplier = 0;
		Item item = Item.FindByUID(uid);
		if (item != null && template)
		{

			if (template.appeaseItemWant != null && template.appeaseItemWant.Contains(item)) valueItemBonusAndMaluses = valueItemBonusAndMaluses * 1.25f;
			else
				if (template.appeaseItemAccept != null && template.appeaseItemAccept.Contains(item)) valueItemBonusAndMaluses = valueItemBonusAndMaluses * 0.7f;
			demandMultiplier = valueItemBonusAndMaluses;
		}
		else
		{
			if (Property.FindByUID(uid) != null)
			{
				switch (Property.FindByUID(uid).prop)
				{
					case Prop.Money:
						demandMultiplier = valueItem;
						break;
					case Prop.Fighter:
					case Prop.Scout:
					case Prop.Worker:
					case Prop.Slave:
						demandMultiplier = valueCrew;
						break;
					case Prop.Mount:
						demandMultiplier = valueMount;
						break;
					case Prop.Beast:
						demandMultiplier = valueBeast;
						break;
				}
			}
			else if (Goods.FindByUID(uid) != null)
				switch (Goods.FindByUID(uid).category)
				{
					case GoodsCategory.Supply:
						// Supply goods weigh 10 percent above food; other goods use 90 percent of
						// the other weight.
						demandMultiplier = valueSupply * 1.1f;
						break;
					case GoodsCategory.Food:
						demandMultiplier = valueSupply;
						break;
					case GoodsCategory.Drinks:
						demandMultiplier = valueDrink;
						break;
					case GoodsCategory.RawMaterials:
					case GoodsCategory.CraftedGoods:
					case GoodsCategory.OtherFoodLike:
					case GoodsCategory.Crystals:
					case GoodsCategory.Metal:
					case GoodsCategory.UltraRareMetal:
					case GoodsCategory.RareCrafted:
						demandMultiplier = valueOther * 0.9f;
						break;
				}
		}
		return demandMultiplier;
	}

	/// <summary>
	/// Recomputes fulfilled demand from scratch from the current offer, using offer-time midpoints
	/// instead of random rolls; only in Flee or Sack.
	/// </summary>
	public void AppeaseOffer()
	{
		if (!IsFleeOrSack()) return;
		fulfilledDemand = 0;
		CalculateFulFilledDemand(Prop.Money, GetOfferMoney(), GetAppeaseMultiplier(Property.FindByProp(Prop.Money).GetUID()), appeaseOffer: true, Opposition.Defender);
		CalculateFulFilledDemand(Prop.Slave, GetOfferSlaves(), GetAppeaseMultiplier(Property.FindByProp(Prop.Slave).GetUID()), appeaseOffer: true, Opposition.Defender);
		CalculateFulFilledDemand(Prop.Mount, GetOfferMount(), GetAppeaseMultiplier(Property.FindByProp(Prop.Mount).GetUID()), appeaseOffer: true, Opposition.Defender);
		CalculateFulFilledDemand(Prop.Beast, GetOfferBeast(), GetAppeaseMultiplier(Property.FindByProp(Prop.Beast).GetUID()), appeaseOffer: true, Opposition.Defender);
		foreach (var goodsQty in GetOfferCargo()) CalculateFulFilledDemand(goodsQty.goods, goodsQty.qty, GetAppeaseMultiplier(goodsQty.goods.GetID()), appeaseOffer: true, Opposition.Defender);
		foreach (var itemQty in GetOfferItems()) CalculateFulFilledDemand(itemQty.item, itemQty.qty, Opposition.Defender);
	}

	/// <summary>
	/// A defending enemy's worth is cargo plus money plus beasts, mounts and slaves at local crew
	/// prices; otherwise the caravan's ComitatusWorth.
	/// </summary>
	int GetWorth()
	{
		int beastSE = Crew.FindByProperty(Prop.Beast).GetPrice(PriceMode.Local);
		int mountSE = Crew.FindByProperty(Prop.Mount).GetPrice(PriceMode.Local);
		int slaveSE = Crew.FindByProperty(Prop.Slave).GetPrice(PriceMode.Local);
		if (IsEnemyDefender()) return enemyProp.GetCargoWorth() + enemyProp.money + enemyProp.beasts * beastSE + enemyProp.mounts * mountSE + enemyProp.slaves * slaveSE;
		else
		{
			return game.caravan.GetProperty(Prop.ComitatusWorth);
		}
	}

	/// <summary>
	/// Offer filter for Flee; outside Flee everything passes, and with no crave left nothing does.
	/// </summary>
	public bool CanAccept(Prop prop)
	{
		if (!IsFlee()) return true;
		if (GetCrave() == 0) return false;
		// "recIylqNd2SVjjoJb" is the piratous and "recWAiffeLWdDuuSO" is the Lureless
		if (HasAttribute("recIylqNd2SVjjoJb") && prop != Prop.Slave)
		{
			// Under this goal non-slave props pass only when a blocking attribute is present
			// without the third, and then only beasts and mounts.
			if ((!HasAttribute("recJkbi93ymTdNY48") && !HasAttribute("recnAcHsmQshE5uCC")) || HasAttribute("recWAiffeLWdDuuSO")) return false;
			if (prop != Prop.Beast && prop != Prop.Mount) return false;
		}
		if (HasAttribute("recuUgfy7PXSLHDyv") && prop == Prop.Slave) return false; // recuUgfy7PXSLHDyv is the raider
		// Money is refused when the first attribute is present, or the second without the third,
		// since && binds tighter than ||.
		if (prop == Prop.Money) if (HasAttribute("recnAcHsmQshE5uCC") || HasAttribute("recJkbi93ymTdNY48") && !HasAttribute("recWAiffeLWdDuuSO")) return false; // recnAcHsmQshE5uCC is the Peakless and recJkbi93ymTdNY48 is the Worthless and recWAiffeLWdDuuSO is the Lureless
		return true;
	}

	/// <summary>
	/// Returns true if the given attribute can be used as defense goal
	/// </summary>
	/// <param name="attribute"></param>
	/// <returns></returns>
	public bool CanDefend(CrewCombatAttribute attribute, CrewSide side)
	{
		// Checked against the caravan even for an enemy goal, as BuildEnemyAttributes uses it;
		// goals not listed are allowed.
		bool defend = true;
		// An ambushed defending side may only use one fixed goal.
		if (GetDefender() == side && IsAmbush() && attribute.GetID() != "recQUQbVQYrnucDLo") return false; // recQUQbVQYrnucDLo is the threatless Insect
		if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask()) return true; // taskrelated defense goals are available at all times

		switch (attribute.GetID())
		{
			case "recuUgfy7PXSLHDyv": // Raider
				if (game.caravan.GetProperty(Prop.Supply) + game.caravan.GetProperty(Prop.Mount) + game.caravan.GetProperty(Prop.Beast) == 0) defend = false;
				break;
			case "recpjS1O15WGBP6gI": // Raidflat
			case "recl9BxYioeONTzHf": // Raidflatnormal
				if (game.caravan.GetProperty(Prop.Mount) + game.caravan.GetProperty(Prop.Beast) == 0) defend = false;
				break;
			case "reclLHhWav7yD6BxC": // Plunder
			case "receNoDsWky3xhOv7": // Plundernormal
				if (game.caravan.cargo.IsEmpty()) defend = false;
				break;
			case "recVN3xhxic8sDT26": // Slaver
			case "recIylqNd2SVjjoJb": // Piratous
			case "recyXqWtN2agsAZbC": // Loot
			case "recKPa74oTqLA9jhi": // Looterstandard
				if (game.caravan.GetProperty(Prop.CrewTotal) == 0) defend = false;
				break;
		}

		return defend;
	}

	/// <summary>
	/// Returns true if the given attribute can be used as attack goal
	/// </summary>
	/// <param name="attribute"></param>
	/// <returns></returns>
	public bool CanLoot(CrewCombatAttribute attribute)
	{
		// Goals not listed give false, unlike CanDefend's default of true.
		bool loot = false;
		// Against a defending enemy with either blocking attribute only two fixed goals qualify.
		if (IsEnemyDefender() && (HasEnemyAttribute("recnAcHsmQshE5uCC") || HasEnemyAttribute("recJkbi93ymTdNY48")))
		{
			if (attribute.GetID() == "recQUQbVQYrnucDLo" || attribute.GetID() == "recIylqNd2SVjjoJb") loot = true;  // recQUQbVQYrnucDLo is the threatless passive and recIylqNd2SVjjoJb is the piratous passive
			return loot;
		}

		if (choiceCrewCombat != null && choiceCrewCombat.GetInitByTask() != null && choiceCrewCombat.GetInitByTask().IsMercenaryTask()) return true; // taskrelated attack goals are available at all times

		switch (attribute.GetID())
		{
			case "recuUgfy7PXSLHDyv": // Raider
				if (enemyProp.GetSupply() > 0 || enemyProp.beasts > 0 || enemyProp.mounts > 0) loot = true;
				break;
			case "recVN3xhxic8sDT26": // Slaver
				if (enemyProp.GetSupply() > 0 || enemyProp.beasts > 0 || enemyProp.mounts > 0 || enemyProp.crew > 0) loot = true;
				break;
			case "recKPa74oTqLA9jhi": // Looterstandard
			case "recyXqWtN2agsAZbC": // Loot
				if (enemyProp.slaves > 0 || enemyProp.crew > 0) loot = true;
				break;
			case "receNoDsWky3xhOv7": // Plundernormal
			case "reclLHhWav7yD6BxC": // Plunder
				if (enemyProp.GetSupply() > 0 || enemyProp.GetCargoList().Count > 0) loot = true;
				break;
			case "recl9BxYioeONTzHf": // Raidflatnormal
			case "recpjS1O15WGBP6gI": // Raidflat
				// This goal is refused when the caravan's beasts are insectoid.
				if (Game.game.caravan.GetBeastType() == BeastType.Insectoid) break;
				if (enemyProp.beasts > 0 || enemyProp.mounts > 0) loot = true;
				break;
			case "recIylqNd2SVjjoJb": // Piratous
				loot = true;
				break;
			case "recGVTHkSnwJnshSr": // Freedom Seekers
				if (enemyProp.slaves > 0) loot = true;
				break;
		}
		return loot;
	}

	/// <summary>
	/// Returns true if attacking with the current attribute will result in loot of the prop
	/// </summary>
	/// <param name="attribute"></param>
	/// <param name="prop"></param>
	/// <returns></returns>
	public bool CanLoot(CrewCombatAttribute attribute, Prop prop)
	{
		bool loot = false;
		switch (attribute.GetID())
		{
			case "recuUgfy7PXSLHDyv": // Raider
				if (prop == Prop.Supply || prop == Prop.Mount || prop == Prop.Beast) loot = true;
				break;
			case "recVN3xhxic8sDT26": // Slaver
				if (prop == Prop.Supply || prop == Prop.Mount || prop == Prop.Beast || prop == Prop.Crew) loot = true;
				break;
			case "recyXqWtN2agsAZbC": // Loot
				if (prop == Prop.Slave || prop == Prop.Crew) loot = true;
				break;
			case "reclLHhWav7yD6BxC": // Plunder
				if (prop == Prop.Supply || prop == Prop.Cargo) loot = true;
				break;
			case "recpjS1O15WGBP6gI": // Raidflat
				if (prop == Prop.Mount || prop == Prop.Beast) loot = true;
				break;
			case "recGVTHkSnwJnshSr": // Freedom Seekers
				if (prop == Prop.Slave) loot = true;
				break;
		}
		return loot;
	}

	/// <summary>
	/// Moves unwarded target damage into the attacking side's unit damage, split by the ratio of
	/// enchanted to normal damage. Example: normal 20, enchanted 5 and 10 to move give 2 enchanted
	/// (round 2.5) and 8 normal. The passed amount is zeroed.
	/// </summary>
	void ExecuteDMGRedistribution(ref int dmgToDistribute) //unwarded target dmg is redistributed to normal and enchanted damage
	{
		if (IsPlayerAttacker())
		{
			int enchantedDmg = Mathf.RoundToInt(playerDamage > 0 ? ((float)playerEnchantedDamage / (float)playerDamage * dmgToDistribute) : playerEnchantedDamage > 0 ? dmgToDistribute : 0);
			playerEnchantedDamage += enchantedDmg;
			playerDamage += dmgToDistribute - enchantedDmg;
			CombatLogDebug($"+{enchantedDmg.ToString()} playerEnchantedDamage and +{(dmgToDistribute - enchantedDmg).ToString()} playerDamage");
		}
		else
		{
			int enchantedDmg = Mathf.RoundToInt(enemyDamage > 0 ? ((float)enemyEnchantedDamage / (float)enemyDamage * dmgToDistribute) : enemyEnchantedDamage > 0 ? dmgToDistribute : 0);
			enemyEnchantedDamage += enchantedDmg;
			enemyDamage += dmgToDistribute - enchantedDmg;
			CombatLogDebug($"+{enchantedDmg.ToString()} enemyEnchantedDamage and +{(dmgToDistribute - enchantedDmg).ToString()} enemyDamage");
		}
		dmgToDistribute = 0;
	}

	/// <summary>
	/// Absorbs min(damage, ward) from both; skipped for Unknown side or no ward. Damage 12 against
	/// ward 5 leaves 7 and 0.
	/// </summary>
	void ExecuteWarding(ref int damage, ref int ward, CrewSide side = CrewSide.Unknown)
	{
		if (side == CrewSide.Unknown || ward < 1) return;
		int actualWarding = 0;
		actualWarding = Mathf.Min(damage, ward);
		damage = damage - actualWarding;
		ward = ward - actualWarding;
		if (actualWarding > 0) WardingText = WardingText + actualWarding.ToString() + " DMG successfully warded off by " + (side == CrewSide.Player ? "your Fighting Crew" : "the Enemy") + "\n";
	}

	/// <summary>
	/// Spends the ward matching the target goal; the absorbed amount is not lost but goes back to
	/// unit damage.
	/// </summary>
	void ExecuteTargetWarding(string target)
	{
		int actualWarding = 0;
		if (target == "recpjS1O15WGBP6gI" && beastWard > 0) // recpjS1O15WGBP6gI is the raidflat
		{
			actualWarding = Mathf.Min(beastWard, accruedTargetDamage);
			if (actualWarding > 0) WardingText = WardingText + actualWarding.ToString() + " DMG against Beasts absorbed by " + (IsPlayerDefender() ? "your Fighting Crew" : "the Enemy") + "\n";
			accruedTargetDamage -= actualWarding;
			beastWard -= actualWarding;
		}
		else
		if (target == "recyXqWtN2agsAZbC" || target == "recGVTHkSnwJnshSr" || target == "recDxvpAcQVkVqTYV") // recyXqWtN2agsAZbC is the Loot and recGVTHkSnwJnshSr is the Freedom Seekers and recDxvpAcQVkVqTYV is the Hold Hostage
		{
			if (crewWard > 0)
			{
				actualWarding = Mathf.Min(crewWard, accruedTargetDamage);
				if (actualWarding > 0)
				{
					if (target == "recyXqWtN2agsAZbC") WardingText = WardingText + actualWarding.ToString() + " DMG against Crew absorbed by " + (IsPlayerDefender() ? "your Fighting Crew" : "the Enemy") + "\n";
					else
					if (target == "recDxvpAcQVkVqTYV") WardingText = WardingText + actualWarding.ToString() + " DMG against Passengers absorbed by " + (IsPlayerDefender() ? "your Fighting Crew" : "the Enemy") + "\n";
					else
					if (target == "recGVTHkSnwJnshSr") WardingText = WardingText + actualWarding.ToString() + " DMG to free Slaves absorbed by " + (IsPlayerDefender() ? "your Fighting Crew" : "the Enemy") + "\n";
				}
				accruedTargetDamage -= actualWarding;
				crewWard -= actualWarding;
			}
		}
		else
		if (target == "reclLHhWav7yD6BxC" && cargoWard > 0) // reclLHhWav7yD6BxC is the Plunder
		{
			actualWarding = Mathf.Min(cargoWard, accruedTargetDamage);
			if (actualWarding > 0) WardingText = WardingText + actualWarding.ToString() + " DMG against Cargo absorbed by " + (IsPlayerDefender() ? "your Fighting Crew" : "the Enemy") + "\n";
			accruedTargetDamage -= actualWarding;
			cargoWard -= actualWarding;
		}
		if (actualWarding > 0) ExecuteDMGRedistribution(ref actualWarding);
	}

	/// <summary>
	/// Recursive dispatcher by target goal. Warding runs first; the damage is cleared and the call
	/// ends when nothing is left, the defending side is wiped out or counter reaches 21, and each
	/// redirect raises counter so recursion is bounded.
	/// </summary>
	void ExecuteTargetDamage(string target, int counter = 1)
	{
		ExecuteTargetWarding(target);
		if (accruedTargetDamage < 1 || counter == 21 || !IsAlive(GetDefender()))
		{
			accruedTargetDamage = 0;
			return;
		}

		// Picks a random target the defending side can still lose; with none, or at counter 20,
		// the damage goes to units instead.
		if (target == "recLDcz7BKZcwIbbd")// passive engine, picks a random available target
		{
			List<string> potentialTargets = new List<string>();
			if ((IsEnemyAttacker() && (game.caravan.GetProperty(Prop.Mount) + game.caravan.GetProperty(Prop.Beast)) != 0) || ((!IsEnemyAttacker() && (enemyProp.mounts + enemyProp.beasts) != 0))) potentialTargets.Add("recpjS1O15WGBP6gI"); // raidflat
			if (IsEnemyAttacker() && game.caravan.GetProperty(Prop.Crew) > 0) potentialTargets.Add("recyXqWtN2agsAZbC"); // loot
			if ((IsEnemyAttacker() && !game.caravan.cargo.IsEmpty()) || (!IsEnemyAttacker() && enemyProp.GetCargoList().Count != 0)) potentialTargets.Add("reclLHhWav7yD6BxC"); // plunder
			if (potentialTargets.Count == 0 || counter == 20)
			{
				ExecuteDMGRedistribution(ref accruedTargetDamage);
				CombatLogDebug($"potentialTargets.Count={potentialTargets.Count.ToString()} counter={counter.ToString()}");
			}
			else
			{
				CombatLogDebug($"potentialTargets.Count={potentialTargets.Count.ToString()} counter={counter.ToString()}");
				ExecuteTargetDamage(potentialTargets[Game.GetRandom(0, potentialTargets.Count)], counter + 1);
			}
		}
		//
		if (target == "recuUgfy7PXSLHDyv" || target == "recVN3xhxic8sDT26") // recuUgfy7PXSLHDyv -> raider and recVN3xhxic8sDT26 -> slaver
		{
			// Spends damage on mounts, beasts, supply and, for one goal, working crew, choosing by
			// how much remains. Takes that find nothing spend no damage, so the 256 cap ends the
			// loop.
			int safeCount = 256;
			while (accruedTargetDamage > 0)
			{
				if (counter > 75)
				{
					if (Game.Test(95))
						if (accruedTargetDamage > 10 && counter > 90)
							TakeCargo(Goods.GetSupply(), -Game.GetRandom(90, 151), -5);
						else TakeCargo(Goods.GetSupply(), -Game.GetRandom(18, 31), -1);
					else
					if (Game.Test(50))
						TakeCrew(Prop.Mount);
					else if (target == "recVN3xhxic8sDT26")
						TakeCrew(Prop.CrewWorking);
				}
				else
				{
					if (accruedTargetDamage >= 30)
						if (Game.Test(50)) TakeCrew(Prop.Mount);
						else TakeCrew(Prop.Beast);
					if (accruedTargetDamage >= 10)
						if (Game.Test(50)) TakeCrew(Prop.Mount);
						else
						if (target == "recVN3xhxic8sDT26") TakeCrew(Prop.CrewWorking);
						else
							TakeCargo(Goods.GetSupply(), -Game.GetRandom(20, 31), -1);
					else
						if (Game.Test(80)) TakeCargo(Goods.GetSupply(), -Game.GetRandom(20, 31), -2);
					else
					if (target == "recVN3xhxic8sDT26") TakeCrew(Prop.CrewWorking);
				}
				safeCount--;
				if (safeCount < 0)
				{
					break;
				}
			}
			// When the player has no supply, mounts or beasts left, the rest goes to unit damage.
			if (IsEnemyAttacker() && (game.caravan.GetProperty(Prop.Supply) + game.caravan.GetProperty(Prop.Mount) + game.caravan.GetProperty(Prop.Beast)) == 0) ExecuteDMGRedistribution(ref accruedTargetDamage);
		}
		//

		if (target == "recyXqWtN2agsAZbC") // loot
		{
			if (accruedTargetDamage > 0) TakeCrew(Prop.Crew);
			// From round 3, damage left after taking crew goes to the random target picker.
			if (accruedTargetDamage > 0 && IsAlive(GetDefender()) && GetRound() > 2)
			{
				CombatLogDebug($"Slaver last round redirect to Raider, counter={counter.ToString()}");
				ExecuteTargetDamage("recLDcz7BKZcwIbbd", counter + 1);
			}
		}
		if (target == "reclLHhWav7yD6BxC")// plunderer
		{
			// Looks in the first goods collection 90 percent of the time until it runs dry, then
			// only the second, and stops when that is dry too.
			bool look1st = true;
			bool look2nd = true;
			CrewSide searchSide = GetDefender();
			for (int safeCount = 0; safeCount < 256 && accruedTargetDamage > 0; safeCount++)
			{
				Goods lookat;
				if (Game.Test(90) & look1st)
					lookat = Goods.FindByUID("rec19fcNBy43lWf1I");
				else lookat = Goods.FindByUID("recxqXYXlx1xu9abi");
				Goods randomgoods = GetRandomGoods(lookat, searchSide);

				if (!randomgoods)
				{
					if (look1st)
					{
						look1st = false;
						continue;
					}
					if (!look2nd) continue;
					break;
				}
				if (randomgoods.IsSupply())
				{
					// Supply is taken in stacks, 30 to 80 divided by StackOfSupply, or 1 when the
					// defending side has fewer; each take costs 1 damage.
					int random = Game.GetRandom(30, 80) / Goods.StackOfSupply;
					int availablesupply = (IsPlayerDefender() ? game.caravan.GetProperty(Prop.Supply) : enemyProp.GetSupply()) / Goods.StackOfSupply;
					int randomsupply = availablesupply >= random ? random : 1;
					CombatLogDebug($"random={random.ToString()} availablesupplies={availablesupply.ToString()} randomsupply={randomsupply.ToString()}");
					TakeCargo(randomgoods, -randomsupply, -1);
				}
				else
					TakeCargo(randomgoods);
			}
			// Once the defending side's cargo is empty, the remaining damage goes to the random
			// target picker.
			if ((IsEnemyAttacker() && IsAlive(CrewSide.Player) && game.caravan.cargo.IsEmpty()) || (!IsEnemyAttacker() && IsAlive(CrewSide.Enemy) && enemyProp.GetCargoList().Count == 0))
			{
				CombatLogDebug($"Looter Cargo empty redirect to Raider, counter={counter.ToString()}");
				ExecuteTargetDamage("recLDcz7BKZcwIbbd", counter + 1);
			}
		}
		if (target == "recpjS1O15WGBP6gI") // raidflat
		{
			// Up to 10 passes while 10 or more damage remains: beast at 35, mount at 10, outrider
			// at 15 when the enemy attacks and the caravan has outriders, and on the last pass
			// beast at 20 and outrider at 7.
			for (int i = 10; accruedTargetDamage >= 10 && i > 0; i--)
			{
				if (accruedTargetDamage >= maxRounds) TakeCrew(Prop.Beast);    // 35 DMG
				if (accruedTargetDamage >= 10) TakeCrew(Prop.Mount);           // 10 DMG
				if (accruedTargetDamage >= 15 && IsEnemyAttacker() && game.caravan.GetProperty(Prop.Outrider) > 0) TakeCrew(Prop.Outrider);   // 15 DMG
				if (accruedTargetDamage >= 20 && i == 1) TakeCrew(Prop.Beast);    // 20 DMG
				if (accruedTargetDamage >= 7 && i == 1) TakeCrew(Prop.Outrider);   // 7 DMG
			}
			// With no mounts or beasts left on the defending side, the rest goes to the random
			// target picker.
			if ((IsEnemyAttacker() && IsAlive(CrewSide.Player) && (game.caravan.GetProperty(Prop.Mount) + game.caravan.GetProperty(Prop.Beast)) == 0) || (!IsEnemyAttacker() && IsAlive(CrewSide.Enemy) && (enemyProp.mounts + enemyProp.beasts) == 0))
			{
				CombatLogDebug($"Looter Cargo empty redirect to Raider, counter={counter.ToString()}");
				ExecuteTargetDamage("recLDcz7BKZcwIbbd", counter + 1);
			}
		}
		//
		if (target == "recIylqNd2SVjjoJb")// piratous
		{
			// All target damage becomes the attacking side's unit damage at once.
			if (IsPlayerAttacker()) playerDamage += accruedTargetDamage;
			else
				enemyDamage += accruedTargetDamage;
			accruedTargetDamage = 0;

		}
		//
		if (target == "recGVTHkSnwJnshSr")
		{
			// Each point of damage gives one slave take try with chance (10 - Obedience) * 10
			// percent; Obedience 7 gives 30. The damage is consumed whether or not the take
			// succeeds.
			for (; accruedTargetDamage > 0; accruedTargetDamage--) if (Game.Test((int)(100f * (10f - game.caravan.GetProperty(Prop.Obedience)) / 10f))) TakeCrew(Prop.Slave);
			if (game.caravan.GetProperty(Prop.Slave) == 0) ExecuteDMGRedistribution(ref accruedTargetDamage);
		}

		//tests or debugs
		Property.ClampAll();
	}

	// end
	public void Success()
	{
		// Success and Fail record the result for the game and then end the combat.
		game.combatResult = CombatResult.Success;
		End();
	}

	public void Fail()
	{
		game.combatResult = CombatResult.Fail;
		End();
	}

	public void End()
	{
        // Captured first because Reset discards the units.
        bool playerAlive = IsAlive(CrewSide.Player);
		game.caravan.CloseCrewCombatUI(true, false);
		// Enemy characters' stats are reloaded after the combat changed them.
		foreach (var unit in units) if (unit.side == CrewSide.Enemy && unit.IsCharacter()) game.caravan.ReloadStat(unit.gchar);

		//achievement
		if (playerAlive)
        {
			// For a surviving player one achievement is chosen: appease, then flee, then a battle
			// against enemy strength over 1000.
			if (appeaseSuccessful) Achievement.Unlock(Achievement.FindByUID("recxRmXb3bpCIcNnv"), false); // appease
			else
			if (HasPlayerAttribute("recz1nmMw38UFwhsk") || fleeExecuted) Achievement.Unlock(Achievement.FindByUID("recPj8FP1m9loR2vT"), false); // flee
			else
				if (startCombatStrengthEnemy > 1000) Achievement.Unlock("Vanilla_RealBattle");
		}

		// Reset runs before the game-over check so no combat state outlives the combat.
		Reset();
		Property.EnableBoost(true);

		if (!playerAlive && game.GameOver()) return;

		CargoUI.ThrowOutWasUserInitiated = false;
		game.caravan.cargo.UpdateSize();

		if (Game.IsAnyTutorial()) Game.game.caravan.CloseTutorialUI();
	}

	// public methods
	public void Update()
	{
		// Polled by the caller; leaves LoadResources once sounds are loaded.
		if (status == CrewCombatStatus.LoadResources && soundsLoaded) SetStatus(CrewCombatStatus.Open);
	}

	public void PlaySfx(SfxAsset asset, float delay = 0f)
	{
		// Delegates to the combat UI, so crewCombatUI must be set.
		crewCombatUI.PlaySfx(asset, delay);
	}
}
