using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The caravan's state: where it stands and travels, its holders, its properties and statuses,
/// and the screens it has open.
/// </summary>
public partial class Caravan : MonoBehaviour
{
	public static Game game;
	public static int charIndex;
	public static int encourageCanActiveDay;
	public static int traverseCanActiveDay;

	// Days between two paid deputy changes outside camp and settlements.
	const int RFRoleChangeDays = 7;

	#region State
	public Node curNode;
	public List<Node> movePath = new List<Node>();
	List<Node> savedMovePath = new List<Node>();
	Node targetNode;
	Node eventNode;
	Node forcePickCheckedNode;
	Line activeLine;
	Node activeNode;
	public bool moving;
	bool firstMove;
	float timeToNextNode;
	float stopFlagMovingTime;
	bool rangesDirty = true;
	int settledMaxMove, settledMaxMarch;
	int refreshFrame = -10;

	public bool loaded;
	public bool insettlement;
	public bool staySettlementFromEvent;
	bool leaveSettlementFromEvent;
	bool leaderDependency;
	public bool skipinvalidateUI;
	public bool skipSetSupply;
	public bool doRemoveDependentEquipments = true;
	public bool shouldStartFirstTutorial;
	public bool autoSaveOnly;
	public bool sergorodOn, ahskulOn, balurkaalOn;
	public bool miniCaravanTopOpen = true, miniCaravanBottomOpen = true;
	bool autoEnterScrapheap, showTutorialCongregation, baseUIWasOpen;
	bool saveMapLeader, saveMapCodex, saveMapJournal, saveMapChart;
	string charhash = "";
	string flagID = "";
	bool flagVisible = true;

	public int daysWithoutEvent, daysWithoutCrewCombat;
	public int nextOutpostEventDay, nextRFRoleChangeDay;
	public int visitedPOICount, newsExchanged, openCampCount;
	public List<BigCityHistory> bigCityHistory = new List<BigCityHistory>();
	public SavedCombatFormation[] savedFormations = new SavedCombatFormation[] { new SavedCombatFormation(), new SavedCombatFormation(), new SavedCombatFormation() };

	public GameEvent exploreEvent;
	GameEvent selectEvent, triggerSelectEvent;
	List<GameEvent> cityEvents = new List<GameEvent>();

	// dev toggles, kept in the developer settings
	public bool dayeventsDisabled, freemove, allskill, freeRF, singlecoin;
	public int testscout;
	#endregion

	#region Holders
	public Dictionary<Prop, PropInstance> properties = new Dictionary<Prop, PropInstance>();
	public List<PropertyStatus> propertyStatusList = new List<PropertyStatus>();
	public List<PropertyStatus> statusesWithEffects = new List<PropertyStatus>();
	Dictionary<Prop, List<EffectSource>> statusEffectSrcD = new Dictionary<Prop, List<EffectSource>>();
	public Cargo cargo;
	public EquipmentHolder equipmentHolder;
	public GearHolder gearHolder;
	public ItemHolder itemHolder;
	public PassengerHolder passengerHolder;
	public TaskHolder taskHolder;
	public NewsHolder newsHolder;
	public RumorHolder rumorHolder;
	public RoleHolder role = new RoleHolder();
	public List<GameCharacter> characters = new List<GameCharacter>();
	public List<GameCharacter> enemies = new List<GameCharacter>();
	public List<GameCharacter> heroselects = new List<GameCharacter>();
	public BeastType beastType = BeastType.Unknown;
	public VirtualVagrus virtualVagrus = new VirtualVagrus();
	public RegionMusic regionMusic = new RegionMusic();
	public ThrowOut throwOut;
	public Action throwOutCallback;
	#endregion

	#region Screens
	public BookUI bookUI;
	public LeaderUI leaderUI;
	public CargoUI cargoUI;
	public CrewUI crewUI;
	public RoleUI roleUI;
	public StoryUI storyUI;
	public MansioUI mansioUI;
	public MarketUI marketUI;
	public FactionUI factionUI;
	public StickyUI stickyUI;
	public PerkUI perkUI;
	public TutorialUI tutorialUI;
	public ChartUI chartUI;
	public ScoutUI scoutUI;
	public MainMenuUI mainMenuUI;
	public CampUI campUI;
	public CampFireUI campFireUI;
	public VagrusCreationUI vagrusCreationUI;
	public MarketQtyUI marketQtyUI;
	public MiniCaravanUI miniCaravanUI;
	public CalendarUI calendarUI;
	public GameLogUI gameLogUI;
	public CrewCombatUI crewCombatUI;
	public HeroSelectUI heroSelectUI;
	public GameOverUI gameOverUI;
	public WinGameUI winGameUI;
	public TimeLimitUI timeLimitUI;
	public MessageBoxUI messageBoxUI;
	public BigMessageBoxUI bigMessageBoxUI;
	public VagrusMessageBoxUI vagrusMessageBoxUI;
	public HFResultUI hfResultUI;
	public Vagrus.SuppliesUI suppliesUI;
	GameObject helpInstance;
	TutorialCursor tutorialCursor;
	public List<UIStore> storedUIs = new List<UIStore>();
	CampUISave campUISave;

	GameObject CampUIPrefab, GameLogPrefab, HuntForageUIPrefab;

	// the comitatus flag on the map
	GameObject comitatusFig, comitatusShadow;
	Vector3 comitatusPosition, comitatusTargetPosition, comitatusRising, comitatusTargetRising;
	List<Line> hackLines = new List<Line>();

	// route colours
	Color shadowColor = new Color(0f, 0f, 0f, 0.6f);
	Color scoutShadowColor = new Color(0.1f, 0.1f, 0.1f, 0.8f);
	Color activeLineColor = new Color(1f, 0.85f, 0.4f);
	Color partOfPathColor = new Color(0.95f, 0.95f, 0.85f);
	Color overMovePathColor = new Color(0.85f, 0.25f, 0.2f);
	Color planningPathColor = new Color(0.6f, 0.6f, 0.6f);
	Color normalLineColor = new Color(0.9f, 0.85f, 0.7f);
	Color farLineColor = new Color(0.55f, 0.5f, 0.45f);
	Color fogLineColor = new Color(0.35f, 0.32f, 0.3f);
	#endregion

	void Awake()
	{
		CampUIPrefab = Resources.Load("Camp/Prefab/Camp") as GameObject;
		GameLogPrefab = Resources.Load("UI/Prefab/GameLog") as GameObject;
		HuntForageUIPrefab = Resources.Load("UI/Prefab/HuntForageUI") as GameObject;
	}

	// Game sets game.caravan after adding this component, and the property instances read it.
	void Start()
	{
		if (cargo == null) CreationReset();
	}

	void LateUpdate()
	{
		if (loaded && rangesDirty && curNode && !moving) UpdateMovementRange();
	}

	public void LoadSettings()
	{
		DevSettings dev = game.settings.devSettings;
		dayeventsDisabled = dev.dayevents;
		freemove = dev.freemove;
		allskill = dev.allskill;
		freeRF = dev.freeRF;
		singlecoin = dev.singlecoin;
	}

	#region Refresh
	// Screens redraw on the frame of the change and the one after, whatever their update order.
	public void InvalidateUI()
	{
		if (skipinvalidateUI) return;
		refreshFrame = Time.frameCount;
	}

	public bool IsNeedRefresh() => Time.frameCount - refreshFrame <= 1;

	public void InvalidateMovementRange()
	{
		rangesDirty = true;
		InvalidateUI();
	}

	// After changes to the caravan the planned path stays only while it can still be planned.
	public void InvalidatePath()
	{
		if (moving) return;
		if (!IsEmptyPath() && Node.GetPathMovePoints(movePath, 0) > GetMaxPlanningMovement()) ClearPath();
		Node.CloseRadialUI();
		InvalidateMovementRange();
	}
	#endregion

	#region New game
	/// <summary>
	/// A caravan with nothing: fresh properties, empty holders, no companions.
	/// </summary>
	public void CreationReset()
	{
		properties = new Dictionary<Prop, PropInstance>();
		propertyStatusList.Clear();
		statusesWithEffects.Clear();
		statusEffectSrcD.Clear();
		cargo = new Cargo();
		equipmentHolder = new EquipmentHolder();
		gearHolder = new GearHolder();
		itemHolder = new ItemHolder();
		passengerHolder = new PassengerHolder();
		taskHolder = new TaskHolder();
		newsHolder = new NewsHolder();
		rumorHolder = new RumorHolder();
		role = new RoleHolder();
		RemoveAllCharacter();
		properties = Property.CreateProperties(PropertyTargetCategory.Caravan);
		beastType = BeastType.Unknown;
		flagID = "";
		movePath.Clear();
		savedMovePath.Clear();
		moving = false;
		insettlement = false;
		throwOut = null;
		exploreEvent = selectEvent = triggerSelectEvent = null;
		daysWithoutEvent = daysWithoutCrewCombat = 0;
		nextOutpostEventDay = nextRFRoleChangeDay = 0;
		visitedPOICount = newsExchanged = openCampCount = 0;
		encourageCanActiveDay = traverseCanActiveDay = 0;
		bigCityHistory.Clear();
		sergorodOn = ahskulOn = balurkaalOn = autoSaveOnly = false;
		savedFormations = new SavedCombatFormation[] { new SavedCombatFormation(), new SavedCombatFormation(), new SavedCombatFormation() };
		Property.InvalidateCache();
		InvalidateUI();
	}

	/// <summary>
	/// A new game from the selected Initial records. When the leader was made in the creation
	/// screen, the leader's stats and perks set there are kept.
	/// </summary>
	public void LoadInitialGame()
	{
		bool created = virtualVagrus != null && virtualVagrus.IsInitialized();
		int insight = GetProperty(Prop.Insight, false), authority = GetProperty(Prop.Authority, false);
		int rf = GetProperty(Prop.Resourcefulness, false), maxrf = GetProperty(Prop.MaxResourcefulness, false);
		InitialMix mix = new InitialMix(Initial.GetList(true));
		CreationReset();
		AddAvailableEnemies();
		if (!created)
		{
			// As the creation screen sets them.
			maxrf = rf = mix.resourcefulness;
			authority = mix.authority;
			insight = mix.insight;
			game.leader.perks.RemoveAll();
			foreach (PerkLevel perkLevel in mix.leaderperks) game.leader.perks.AddBase(perkLevel.perk, perkLevel.level, false, false);
		}
		SetProperty(Prop.MaxResourcefulness, maxrf);
		SetProperty(Prop.Resourcefulness, rf);
		SetProperty(Prop.Authority, authority);
		SetProperty(Prop.Insight, insight);
		// The initials give the camp statuses the caravan starts with.
		if (mix.morale != 0) SetProperty(Prop.Morale, 0);
		if (mix.nutrition != 0) SetProperty(Prop.Nutrition, 0);
		if (mix.obedience != 0) SetProperty(Prop.Obedience, 0);
		if (mix.vigor != 0) SetProperty(Prop.Vigor, 0);
		LoadFromInitial(mix, false);
		shouldStartFirstTutorial = Game.IsVanilla();
		Node start = Node.FindByName("NodeSTARTING");
		if (!start) Game.Exception("Starting node NodeSTARTING not found");
		PlaceAtNode(start);
		UpdateMaxMovements(true);
		Property.UpdateStatuses(DependencyScope.Always);
		Property.ClampAll();
	}

	/// <summary>
	/// Adds what an initial mix gives, as bonuses: leader stats and perks, crew, money, camp
	/// statuses, goods, items, gear, equipment and reputations.
	/// </summary>
	public void LoadFromInitial(InitialMix mix, bool leaderStats = true)
	{
		if (leaderStats)
		{
			AddProperty(Prop.MaxResourcefulness, mix.resourcefulness);
			AddProperty(Prop.Resourcefulness, mix.resourcefulness);
			AddProperty(Prop.Authority, mix.authority);
			AddProperty(Prop.Insight, mix.insight);
			foreach (PerkLevel perkLevel in mix.leaderperks)
				game.leader.perks.AddBase(perkLevel.perk, perkLevel.level, false, false);
		}
		AddProperty(Prop.Renown, mix.renown);
		if (mix.beastType != BeastType.Unknown) SetBeastType(mix.beastType);
		AddCrew(Prop.Beast, mix.beasts);
		AddCrew(Prop.Mount, mix.mounts);
		AddCrew(Prop.Fighter, mix.fighters);
		AddCrew(Prop.Scout, mix.scouts);
		AddCrew(Prop.Slave, mix.slaves);
		AddCrew(Prop.Worker, mix.workers);
		if (mix.outriders > 0) MountOutriders(mix.outriders);
		AddProperty(Prop.Money, mix.money);
		AddProperty(Prop.Morale, mix.morale);
		AddProperty(Prop.Nutrition, mix.nutrition);
		AddProperty(Prop.Obedience, mix.obedience);
		AddProperty(Prop.Vigor, mix.vigor);
		if (mix.supply != 0) AddSupply(mix.supply);
		foreach (Container container in mix.containers)
		{
			if (container.IsGoods()) cargo.Add(container.goods, container.num);
			else if (container.IsItem()) itemHolder.Add(container.item, container.num);
		}
		foreach (Gear gear in mix.gears) gearHolder.Add(gear);
		foreach (Equipment equipment in mix.equipments)
			if (equipmentHolder.Add(equipment)) equipmentHolder.TryMount(equipment);
		foreach (FactionReputation fr in mix.factions) fr.faction.AddReputation(fr.reputation);
		cargo.UpdateSize(true);
		InvalidateUI();
	}

	/// <summary>
	/// Before a loaded save is applied the caravan may stand nowhere yet; loading then places it
	/// through TeleportToNode.
	/// </summary>
	public void StartGame(bool newgame)
	{
		if (!comitatusFig)
		{
			comitatusFig = Instantiate(Resources.Load("Map/Prefab/Comitatus") as GameObject, Map.mapHolder.transform);
			comitatusShadow = Instantiate(Resources.Load("Map/Prefab/ComitatusShadow") as GameObject, Map.mapHolder.transform);
		}
		UpdateFlag();
		// The prologue shows the flag once its movement tutorial starts.
		ShowFlag(!(newgame && Game.IsPrologueTutorial()));
		regionMusic.Reset();
		hackLines.Clear();
		movePath.Clear();
		savedMovePath.Clear();
		moving = false;
		if (!Game.IsPrologueTutorial())
		{
			OpenCalendarUI();
			OpenMiniCaravanUI();
			OpenGameLogUI();
		}
		if (curNode)
		{
			comitatusTargetPosition = curNode.transform.position;
			UpdatePosition(true);
			game.map.SetCameraPosition(comitatusTargetPosition, true);
			SetTargetNode(null, true);
			if (newgame)
			{
				curNode.BuildHFChances(false);
				PullExploreEvent();
			}
		}
		InvalidateUI();
	}

	public void SetLeaderDependency(bool dependency) => leaderDependency = dependency;
	public bool IsLeaderDependency() => leaderDependency;
	#endregion

	#region Properties
	public PropInstance FindProperty(string name) => FindProperty(String.ParseEnum<Prop>(name, Prop.None));

	// Impacts name the caravan properties, consumptions shortened to "Cons".
	static Prop ToProp(ImpactProperty impact)
	{
		string name = impact.ToString();
		return String.ParseEnum<Prop>(name.EndsWith("Cons") ? name + "umption" : name, Prop.None);
	}

	public int GetProperty(ImpactProperty impact) => GetProperty(ToProp(impact));
	public void SetProperty(ImpactProperty impact, int value) => SetProperty(ToProp(impact), value);

	public PropInstance FindProperty(Prop prop)
	{
		PropInstance instance;
		return properties.TryGetValue(prop, out instance) ? instance : null;
	}

	public int GetProperty(Prop prop, bool total = true)
	{
		PropInstance instance = FindProperty(prop);
		if (instance == null)
		{
			Debug.LogError("Property " + prop.ToString() + " not found.");
			return 0;
		}
		return instance.Get(total);
	}

	public void SetProperty(Prop prop, int value, bool simulate = false)
	{
		PropInstance instance = FindProperty(prop);
		if (instance == null)
		{
			Debug.LogError("Property " + prop.ToString() + " not found.");
			return;
		}
		instance.Set(value, simulate);
		if (!simulate) InvalidateUI();
	}

	public void AddProperty(Prop prop, int value, bool simulate = false)
	{
		PropInstance instance = FindProperty(prop);
		if (instance == null)
		{
			Debug.LogError("Property " + prop.ToString() + " not found.");
			return;
		}
		instance.Add(value, simulate);
		if (!simulate) InvalidateUI();
	}

	public string GetPropertyTooltip(Prop prop, bool rightAlign = false, bool onlyEffects = false, bool summed = false)
	{
		PropInstance instance = FindProperty(prop);
		return instance != null ? instance.GetTooltip(0, rightAlign, onlyEffects, summed) : "";
	}

	/// <summary>
	/// The name of the status a level stands for; int.MaxValue stands for the current level.
	/// </summary>
	public string GetPropertyLevelName(Prop prop, int level = int.MaxValue)
	{
		if (level == int.MaxValue) level = GetProperty(prop);
		Status status = Status.FindByProperty(prop, level);
		return status ? status.GetName() : level.ToString();
	}

	public string GetPropertyEffectTooltip(Prop prop, int level = int.MaxValue)
	{
		if (level == int.MaxValue) level = GetProperty(prop);
		Status status = Status.FindByProperty(prop, level);
		if (!status) return "";
		string t = "";
		foreach (Effect effect in status.effects) t += effect.Format(Colorize.Tooltip) + "\n";
		return t.Trim();
	}

	string FormatProperty(List<Prop> props, string separator = " ")
	{
		string t = "";
		foreach (Prop prop in props)
		{
			PropInstance instance = FindProperty(prop);
			if (instance != null) t += (t.Length > 0 ? ", " : "") + instance.Format(separator);
		}
		return t;
	}

	public void SaveProperties(ref List<PropInstanceSave> save)
	{
		save = new List<PropInstanceSave>();
		foreach (PropInstance instance in properties.Values) save.Add(new PropInstanceSave(instance));
	}

	public void RestoreProperties(ref List<PropInstanceSave> save)
	{
		if (save == null) return;
		foreach (PropInstanceSave propSave in save)
		{
			PropInstance instance = FindProperty(propSave.prop);
			if (instance != null) instance.Load(propSave);
		}
		Property.InvalidateCache();
		InvalidateUI();
	}

	/// <summary>
	/// Maximum properties fixed by the data are set back to the data's value; those the game
	/// changes (resourcefulness) and the computed ones are left alone.
	/// </summary>
	public void ResetAbsoluteMaximumProperties()
	{
		foreach (PropInstance instance in properties.Values)
			if (instance.IsMaxProperty() && !instance.property.computedBase && !instance.property.readOnlyBase && instance.property.prop != Prop.MaxResourcefulness)
				instance.SetToInitial();
		Property.ClampAll();
	}
	#endregion

	#region Statuses
	public PropertyStatus FindStatus(Property property)
	{
		foreach (PropertyStatus status in propertyStatusList)
			if (status.property == property) return status;
		return null;
	}

	public bool HasStatus(Property property)
	{
		if (!property) return false;
		return FindStatus(property) != null;
	}

	/// <summary>
	/// A status already held gets a new expiry instead of a second copy.
	/// </summary>
	public bool AddStatus(Property property, bool simulate = false)
	{
		if (!property) return false;
		if (property.targetCategory == PropertyTargetCategory.Companion)
		{
			Debug.LogError("Cannot set property " + property.GetName() + " as caravan status");
			return false;
		}
		if (simulate) return true;
		PropertyStatus status = FindStatus(property);
		if (status != null)
		{
			status.UpdateExpire();
			return true;
		}
		propertyStatusList.Add(new PropertyStatus(property));
		property.AddStatusPerks(null);
		CollectStatusesWithEffects();
		Property.ClampAll();
		cargo.UpdateSize(true);
		InvalidateMovementRange();
		return true;
	}

	public bool RemoveStatus(Property property)
	{
		if (!property) return false;
		bool found = false;
		for (int i = propertyStatusList.Count - 1; i >= 0; i--)
			if (propertyStatusList[i].property == property)
			{
				propertyStatusList.RemoveAt(i);
				property.RemoveStatusPerks(null);
				found = true;
			}
		if (!found) return false;
		CollectStatusesWithEffects();
		Property.ClampAll();
		cargo.UpdateSize(true);
		InvalidateMovementRange();
		return true;
	}

	public void LoadPropertyStatus(PropertyStatusSave save)
	{
		Property property = Property.FindByUID(save.property);
		if (property) propertyStatusList.Add(new PropertyStatus(property, save.expires));
		Property.InvalidateCache();
	}

	/// <summary>
	/// Gathers the statuses of the caravan and of its companions that carry effects, and indexes
	/// their effects by the property they change.
	/// </summary>
	public void CollectStatusesWithEffects()
	{
		statusesWithEffects.Clear();
		statusEffectSrcD.Clear();
		List<PropertyStatus> all = new List<PropertyStatus>(propertyStatusList);
		foreach (GameCharacter gchar in characters) all.AddRange(gchar.propertyStatusList);
		foreach (PropertyStatus status in all)
		{
			if (status.property.statusEffects.Count == 0) continue;
			statusesWithEffects.Add(status);
			foreach (Effect effect in status.property.statusEffects)
			{
				if (!effect.property) continue;
				List<EffectSource> list;
				if (!statusEffectSrcD.TryGetValue(effect.property.prop, out list)) statusEffectSrcD[effect.property.prop] = list = new List<EffectSource>();
				list.Add(new EffectSource(effect, status.property.GetTitle()));
			}
		}
		Property.InvalidateCache();
	}

	public List<EffectSource> GetStatusEffectSourcesForProp(Prop prop)
	{
		List<EffectSource> list;
		return statusEffectSrcD.TryGetValue(prop, out list) ? list : null;
	}

	/// <summary>
	/// The caravan statuses of the given targets that grant or remove the perk, each with 1, 2
	/// (level 2 grant) or -1 (removal); count sums them.
	/// </summary>
	public Dictionary<Property, int> FindStatusesByGrantedPerk(Perk perk, List<PropertyTarget> targets, out int count)
	{
		Dictionary<Property, int> result = new Dictionary<Property, int>();
		count = 0;
		foreach (PropertyStatus status in propertyStatusList)
		{
			Property property = status.property;
			if (!targets.Contains(property.target) || result.ContainsKey(property)) continue;
			int level = 0;
			if (property.perkGranted.Contains(perk)) level = 1;
			if (property.perkGrantedLevel2.Contains(perk)) level = 2;
			if (property.perkRemoved.Contains(perk)) level = -1;
			if (level == 0) continue;
			result.Add(property, level);
			count += level;
		}
		return result;
	}

	/// <summary>
	/// The daily expiry of statuses, on the caravan and on each companion.
	/// </summary>
	void UpdateStatusesEndTurn()
	{
		for (int i = propertyStatusList.Count - 1; i >= 0; i--)
			if (propertyStatusList[i].IsExpired()) RemoveStatus(propertyStatusList[i].property);
		foreach (GameCharacter gchar in new List<GameCharacter>(characters)) gchar.UpdateStatuses();
	}

	// A companion's statuses that follow from its standing, added whenever it joins again.
	void UpdatePermanentRelatedStatuses(GameCharacter gchar)
	{
		Property.UpdateStatuses(DependencyScope.Always, gchar);
	}
	#endregion

	#region Characters
	// False when the character was not in the caravan.
	public bool RemoveCharacter(Character character)
	{
		if (!character) return false;
		heroselects.RemoveAll(g => g.character == character);
		if (characters.RemoveAll(g => g.character == character) + enemies.RemoveAll(g => g.character == character) == 0) return false;
		role.RemoveCharacter(character);
		character.SetGameCharacter(null);
		CollectStatusesWithEffects();
		InvalidateUI();
		Property.ClampAll();
		return true;
	}

	public void RemoveAllCharacter()
	{
		foreach (GameCharacter gchar in GetAllCharacters()) gchar.character.SetGameCharacter(null);
		characters.Clear();
		enemies.Clear();
		heroselects.Clear();
		InvalidateUI();
	}

	// Every enemy character gets its GameCharacter, so hero combat can field it.
	public void AddAvailableEnemies()
	{
		foreach (Character character in Character.GetPool())
			if (character.enemy) AddEnemyCharacter(character);
	}

	/// <summary>
	/// A companion as saved: its character, then its health, properties, statuses, perks and
	/// skill levels.
	/// </summary>
	public void LoadCharacter(GameCharacterSave save)
	{
		Character character = Character.FindByUID(save.character);
		if (!character) return;
		GameCharacter gchar = AddCharacter(character, false, true, true);
		if (gchar == null) return;
		gchar.perks.LoadEntries(save.perks);
		foreach (PropInstanceSave propSave in save.properties)
		{
			PropInstance instance = gchar.FindProperty(propSave.prop);
			if (instance != null) instance.Load(propSave);
		}
		gchar.propertyStatusList.Clear();
		foreach (PropertyStatusSave statusSave in save.propertyStatusList) gchar.LoadPropertyStatus(statusSave);
		for (int i = 0; i < save.skills.Count && i < save.skillLevels.Count; i++)
		{
			Skill skill = Skill.FindByUID(save.skills[i]);
			if (skill) gchar.GetLevelsOfSkill(skill).level = save.skillLevels[i];
		}
		gchar.SetHealth(save.health);
		CollectStatusesWithEffects();
	}

	// Saved formations keep only the companions still in the caravan.
	public void UpdateFormations()
	{
		foreach (SavedCombatFormation formation in savedFormations)
			for (int i = 0; i < formation.CharacterIDs.Length; i++)
				if (!String.IsNullOrEmpty(formation.CharacterIDs[i]) && !HasCharacter(Character.FindByUID(formation.CharacterIDs[i])))
					formation.CharacterIDs[i] = "";
	}

	public BeastType GetBeastType() => beastType;

	public void SetBeastType(BeastType type, bool autoUnmount = true, bool log = true)
	{
		if (log && type != beastType) Console.Debug("Beast type " + beastType + " -> " + type);
		beastType = type;
		cargo.UpdateSize(autoUnmount);
		InvalidateMovementRange();
		Property.InvalidateCache();
	}

	public void LoadBeastType(BeastType type) => beastType = type;

	// Beasts and mounts are of the caravan's beast kind; people are of none.
	BeastType GetCrewBeastType(Prop prop) => (prop == Prop.Beast || prop == Prop.Mount) ? beastType : BeastType.Unknown;

	int CountOf(Prop prop)
	{
		PropInstance instance = FindProperty(prop);
		return instance != null ? instance.Get(false) : 0;
	}
	#endregion

	#region Crew bases
	public int GetConsumptionBase(Prop prop, bool multiply = true)
	{
		switch (prop)
		{
			case Prop.Passenger: return passengerHolder != null ? passengerHolder.GetConsumption() : 0;
			case Prop.CrewGuard: return GetConsumptionBase(Prop.Fighter, multiply) + GetConsumptionBase(Prop.Outrider, multiply);
			case Prop.Companion:
				Crew hero = Crew.FindByProperty(Prop.Companion);
				return hero ? hero.consumption * (multiply ? characters.Count : 1) : 0;
		}
		Crew crew = Crew.FindByProperty(prop, GetCrewBeastType(prop));
		return crew ? crew.consumption * (multiply ? CountOf(prop) : 1) : 0;
	}

	public int GetUpkeepBase(Prop prop, bool multiply = true)
	{
		switch (prop)
		{
			case Prop.Passenger: return 0;
			case Prop.CrewGuard: return GetUpkeepBase(Prop.Fighter, multiply) + GetUpkeepBase(Prop.Outrider, multiply);
			case Prop.Companion:
				int upkeep = 0;
				foreach (GameCharacter gchar in characters) upkeep += gchar.GetUpkeep();
				return upkeep;
		}
		Crew crew = Crew.FindByProperty(prop, GetCrewBeastType(prop));
		return crew ? crew.upkeep * (multiply ? CountOf(prop) : 1) : 0;
	}

	// Workforce is kept ×100, as everywhere.
	public int GetWorkForceNeedBase(Prop prop, bool multiply = true)
	{
		switch (prop)
		{
			case Prop.Passenger: return passengerHolder != null ? passengerHolder.GetWorkforceNeed() : 0;
			case Prop.Companion:
				Crew hero = Crew.FindByProperty(Prop.Companion);
				return hero ? Mathf.RoundToInt(100 * hero.workforceNeed * (multiply ? characters.Count : 1)) : 0;
		}
		Crew crew = Crew.FindByProperty(prop, GetCrewBeastType(prop));
		return crew ? Mathf.RoundToInt(100 * crew.workforceNeed * (multiply ? CountOf(prop) : 1)) : 0;
	}

	// The people whose consumption the caravan pays: crew, companions and passengers.
	public int GetConsumptionPaidCrew() => GetProperty(Prop.CrewCompanionPassenger);

	public int GetSupplyDays(int supply = int.MaxValue)
	{
		if (supply == int.MaxValue) supply = GetProperty(Prop.Supply);
		int consumption = GetProperty(Prop.TotalConsumption);
		return consumption > 0 ? Mathf.Max(0, supply) / consumption : int.MaxValue;
	}

	public string FormatSupplyDays(int supply = int.MaxValue)
	{
		int days = GetSupplyDays(supply);
		return days == int.MaxValue ? "∞" : days.ToString();
	}

	public bool IsDailyUpkeepWarning(int upkeep) => upkeep > GetMoney();

	// Supply is held as supply goods in the cargo; the property mirrors them.
	public void SetSupply(int supply, bool partialModifyEnabled = false, bool setProperty = true)
	{
		if (skipSetSupply || cargo == null) return;
		cargo.UpdateSupplyQty(Mathf.Max(0, supply), partialModifyEnabled, setProperty);
	}

	public void AddSupply(int qty, bool partialModifyEnabled = false, bool setProperty = true)
	{
		cargo.UpdateSupplyQty(Mathf.Max(0, GetProperty(Prop.Supply) + qty), partialModifyEnabled, setProperty);
		InvalidateUI();
	}

	/// <summary>
	/// The outpost holds fighters and scouts for a third and a tenth of its people, workers and
	/// slaves for the rest; mounts and beasts for half of the armed and a quarter of the working.
	/// </summary>
	public int GetOutpostCrewDifference(Prop diffProp)
	{
		int total = CountOf(Prop.FighterOutpost) + CountOf(Prop.ScoutOutpost) + CountOf(Prop.WorkerOutpost) + CountOf(Prop.SlaveOutpost);
		int fighters = total / 3, scouts = total / 10, working = total - fighters - scouts;
		switch (diffProp)
		{
			case Prop.FighterOPDiffToOpt: return CountOf(Prop.FighterOutpost) - fighters;
			case Prop.ScoutOPDiffToOpt: return CountOf(Prop.ScoutOutpost) - scouts;
			case Prop.CrewWorkingOPDiffToOpt: return CountOf(Prop.WorkerOutpost) + CountOf(Prop.SlaveOutpost) - working;
			case Prop.MountOPDiffToOpt: return CountOf(Prop.MountOutpost) - (fighters + scouts) / 2;
			case Prop.BeastOPDiffToOpt: return CountOf(Prop.BeastOutpost) - working / 4;
		}
		return 0;
	}

	// The sum of the differences, or with imbalance their share of the outpost's people in percent.
	public int GetTotalOutpostCrewDifference(bool imbalance = false)
	{
		int sum = 0;
		foreach (Prop prop in PropList.CrewTotalOPDiffToOpt) sum += Mathf.Abs(GetOutpostCrewDifference(prop));
		if (!imbalance) return sum;
		int total = GetProperty(Prop.CrewTotalOutpost);
		return total > 0 ? 100 * sum / total : 0;
	}

	/// <summary>
	/// A day at the outpost: its workforce gathers supplies, its people eat them, and hunger
	/// lowers its morale.
	/// </summary>
	public void OutpostMechanics()
	{
		if (FindProperty(Prop.CrewTotalOutpost) == null || GetProperty(Prop.CrewTotalOutpost) == 0) return;
		int produced = GetProperty(Prop.TotalWorkforceOutpost) / 100;
		int eaten = GetProperty(Prop.CrewTotalOutpost);
		int supplies = GetProperty(Prop.SuppliesOutpost) + produced - eaten;
		SetProperty(Prop.SuppliesOutpost, Mathf.Max(0, supplies));
		if (supplies < 0) AddProperty(Prop.MoraleOutpost, -1);
		if (game.calendar.GetDayStamp() >= nextOutpostEventDay)
		{
			nextOutpostEventDay = game.calendar.GetDayStamp() + Game.GetRandomIncludeMax(5, 10);
			AddProperty(Prop.MoneyOutpost, GetProperty(Prop.TotalWorkforceOutpost) / 100);
		}
	}
	#endregion

	#region Movement
	public int GetMove() => GetProperty(Prop.ActMove);
	public int GetMarch() => GetProperty(Prop.ActMarch);
	public int GetMaxMove() => GetProperty(Prop.MaxMove);
	public int GetMaxMarch() => GetProperty(Prop.MaxMarch);
	int GetMovePlusMarch() => GetMove() + GetMarch();

	// Move and March hold what was spent today (0 or less) on top of the maximum.
	public int GetActMoveBase() => GetProperty(Prop.MaxMove) + CountOf(Prop.Move);
	public int GetActMarchBase() => GetProperty(Prop.MaxMarch) + CountOf(Prop.March);
	public int GetMaxMoveBase() => GetCrewMovementBase(false);
	public int GetMaxMarchBase() => GetCrewMovementBase(true);

	// The caravan goes at the pace of its slowest kind of crew; alone it goes at the data's pace.
	int GetCrewMovementBase(bool march)
	{
		int pace = int.MaxValue;
		foreach (Prop prop in PropList.CrewTotal)
		{
			if (CountOf(prop) <= 0) continue;
			Crew crew = Crew.FindByProperty(prop, GetCrewBeastType(prop));
			if (crew) pace = Mathf.Min(pace, march ? crew.marchBase : crew.movementBase);
		}
		if (pace != int.MaxValue) return pace;
		Property property = Property.FindByProp(march ? Prop.MaxMarch : Prop.MaxMove);
		return property ? property.initial : 0;
	}

	// What may be planned: today's points and a full day more.
	public int GetMaxPlanningMovement() => Mathf.Max(0, GetMovePlusMarch()) + GetMaxMove() + GetMaxMarch();

	/// <summary>
	/// Spends movement first, then march.
	/// </summary>
	public void SubtractMovementPoints(int points)
	{
		if (freemove || points <= 0) return;
		int fromMove = Mathf.Min(points, Mathf.Max(0, GetMove()));
		AddProperty(Prop.Move, -fromMove);
		if (points > fromMove) AddProperty(Prop.March, -(points - fromMove));
		InvalidateMovementRange();
	}

	/// <summary>
	/// Settles the day's points against the current maxima, after they may have changed: the
	/// points left stay as they are, or with preferPortion keep their share of the maximum; without
	/// allowOverflow no more than the maximum is left.
	/// </summary>
	public void RefreshMovementPoints(bool preferPortion = false, bool allowOverflow = false)
	{
		SettlePoints(Prop.Move, GetMaxMove(), ref settledMaxMove, preferPortion, allowOverflow);
		SettlePoints(Prop.March, GetMaxMarch(), ref settledMaxMarch, preferPortion, allowOverflow);
		InvalidateMovementRange();
	}

	void SettlePoints(Prop prop, int max, ref int settledMax, bool preferPortion, bool allowOverflow)
	{
		int spent = CountOf(prop);
		if (preferPortion && settledMax > 0 && settledMax != max)
			spent = Mathf.RoundToInt((settledMax + spent) * max / (float)settledMax) - max;
		if (!allowOverflow) spent = Mathf.Min(spent, 0);
		SetProperty(prop, spent);
		settledMax = max;
	}

	// A new day fills the points to the maxima.
	void UpdateMaxMovements(bool refill)
	{
		Property.InvalidateCache();
		if (refill)
		{
			SetProperty(Prop.Move, 0);
			SetProperty(Prop.March, 0);
		}
		settledMaxMove = GetMaxMove();
		settledMaxMarch = GetMaxMarch();
		InvalidateMovementRange();
	}

	public string GetMoveTooltip() => GetPropertyTooltip(Prop.ActMove) + "\n" + GetPropertyTooltip(Prop.MaxMove);
	public string GetMarchTooltip() => GetPropertyTooltip(Prop.ActMarch) + "\n" + GetPropertyTooltip(Prop.MaxMarch);
	public string GetAllMovementTooltip() => GetMoveTooltip() + "\n\n" + GetMarchTooltip();

	/// <summary>
	/// Marks the nodes within a day's planning, within movement and march, and within movement.
	/// </summary>
	void UpdateMovementRange()
	{
		rangesDirty = false;
		if (!curNode) return;
		List<Node> planning = curNode.GetNodesInRange(GetMaxPlanningMovement(), 0, true, true, null, null);
		List<Node> march = curNode.GetNodesInRange(GetMovePlusMarch(), 0, true, true, null, null);
		List<Node> move = curNode.GetNodesInRange(GetMove(), 0, true, true, null, null);
		Node.UpdateMultiRanges(ref planning, ref march, ref move);
		InvalidateUI();
	}

	public List<Node> PathFinding(Node target, bool preferred)
	{
		int movpoints = 0;
		return Node.PathFinding(curNode, target, ref movpoints, GetMaxPlanningMovement(), preferred);
	}

	public void ClearPath()
	{
		foreach (Node node in movePath)
		{
			node.MarkAsPath(false);
			node.UpdateNodeImage();
		}
		for (int i = 1; i < movePath.Count; i++)
		{
			Line line = Node.FindLineByNodes(movePath[i - 1], movePath[i]);
			if (line) line.MarkAsPath(false);
		}
		movePath.Clear();
		InvalidateUI();
	}

	// The last node of a planned path shows as its end.
	public void UpdateEndOfPathNode()
	{
		for (int i = 0; i < movePath.Count; i++)
			if (i == movePath.Count - 1 && movePath.Count > 1) movePath[i].SwapEndOfPathNodeImage(true);
			else movePath[i].UpdateNodeImage();
	}

	public void SaveMovePath() => savedMovePath = new List<Node>(movePath);

	// Takes up the saved route again from where the caravan stands.
	public void LoadMovePath()
	{
		int at = savedMovePath.IndexOf(curNode);
		if (at < 0 || at == savedMovePath.Count - 1) return;
		List<Node> rest = savedMovePath.GetRange(at, savedMovePath.Count - at);
		savedMovePath.Clear();
		rest[rest.Count - 1].Click(rest, false);
		StartMoving();
	}

	/// <summary>
	/// Sets out along the planned path, as far as movement and march reach.
	/// </summary>
	public void StartMoving()
	{
		if (moving || IsEmptyPath()) return;
		if (Game.IsPrologueTutorial() && !Tutorial.status.moveEnabled) return;
		int reach = GetMovePlusMarch(), spent = 0, last = 0;
		for (int i = 1; i < movePath.Count; i++)
		{
			spent += Node.FindLineByNodes(movePath[i - 1], movePath[i]).movpoints;
			if (spent > reach && !freemove) break;
			last = i;
		}
		if (last == 0) return;
		for (int i = movePath.Count - 1; i > last; i--)
		{
			Node.FindLineByNodes(movePath[i - 1], movePath[i]).MarkAsPath(false);
			movePath[i].MarkAsPath(false);
			movePath[i].UpdateNodeImage();
			movePath.RemoveAt(i);
		}
		Node.CloseRadialUI();
		// Scouting's picture of the first node on the way goes with the move.
		game.scouting.MoveToNode(movePath[1]);
		SetTargetNode(movePath[movePath.Count - 1]);
		firstMove = true;
		timeToNextNode = 0f;
		moving = true;
		game.sound.CaravanMoveSfx();
		InvalidateUI();
	}

	// With no node the target is where the caravan stands, whose options then show.
	void SetTargetNode(Node node, bool updateRange = false)
	{
		// A trip ended before its target drops the target's arrival action.
		if (!node && targetNode && targetNode != curNode) targetNode.ScheduledAction = null;
		targetNode = node ? node : curNode;
		if (updateRange) UpdateMovementRange();
	}

	// The line and node being entered are drawn as the active path.
	void UpdateActivePath()
	{
		if (activeLine) activeLine.activePath = false;
		if (activeNode) activeNode.activePath = false;
		activeNode = movePath.Count > 0 ? movePath[0] : null;
		activeLine = activeNode && curNode && activeNode != curNode ? Node.FindLineByNodes(curNode, activeNode) : null;
		if (activeLine) activeLine.activePath = true;
		if (activeNode) activeNode.activePath = true;
		InvalidateUI();
	}

	// The road just taken is no longer part of the planned path.
	void SetCurNode(Node node)
	{
		bool firstVisit = !node.visited, arrived = curNode && curNode != node;
		if (arrived)
		{
			curNode.MarkAsPath(false);
			Line line = Node.FindLineByNodes(curNode, node);
			if (line) line.MarkAsPath(false);
		}
		PlaceAtNode(node);
		if (game.saveGame.IsLoading()) return;
		// The scouting picture is of the new node's neighbours.
		if (arrived) game.scouting.RefreshNeighbour(node);
		if (firstVisit && node.IsPOI()) visitedPOICount++;
		AddLocationToHistory(node);
		// A trip reads the explore event where it stops (StopMoving), after the arrival's roll has
		// taken scouting's picture of the node.
		if (!moving) PullExploreEvent();
	}

	void PlaceAtNode(Node node)
	{
		curNode = node;
		node.visited = true;
		node.MarkAsSeen();
		node.BuildHFChances(false);
		if (!moving) SetTargetNode(null);
		InvalidateMovementRange();
	}

	// The flag moves there once the step's time has passed.
	IEnumerator UpdateNodeImage(Node node, float delay)
	{
		yield return new WaitForSeconds(delay);
		if (activeLine) activeLine.activePath = false;
		node.activePath = false;
		node.UpdateNodeImage();
		UpdateEndOfPathNode();
		InvalidateUI();
	}

	public bool TeleportToNode(Node node)
	{
		if (!node || !node.IsBuilt()) return false;
		Node.CloseRadialUI();
		ClearPath();
		moving = false;
		SetCurNode(node);
		comitatusTargetPosition = node.transform.position;
		UpdatePosition(true);
		game.map.SetCameraPosition(node.transform.position, true);
		UpdateMovementRange();
		return true;
	}

	// To the region's first settlement, or its first node.
	public bool TeleportToRegion(Region region)
	{
		if (!region) return false;
		Node target = null;
		foreach (Node node in region.GetNodes())
			if (node.IsBuilt() && (!target || node.IsSettlement() && !target.IsSettlement())) target = node;
		return TeleportToNode(target);
	}

	public void AddLocationToHistory(Node node, bool force = false)
	{
		if (!node) return;
		int daystamp = game.calendar.GetDayStamp();
		if (force || Node.history.Count == 0 || Node.history[Node.history.Count - 1].node != node)
		{
			Node.history.Add(new NodeHistory(node, daystamp));
			if (node.IsSettlement()) Node.settlementHistory.Add(new NodeHistory(node, daystamp));
		}
		if (node.GetSettlementType() == SettlementType.City && !bigCityHistory.Exists(h => h.Node == node.GetUID()))
			bigCityHistory.Add(new BigCityHistory { Node = node.GetUID(), Day = game.calendar.GetDayCount() });
		Region region = node.GetParentRegion();
		if (region && (Region.history.Count == 0 || Region.history[Region.history.Count - 1].uid != region.GetUID()))
			Region.history.Add(new RegionHistory(region, daystamp));
	}

	/// <summary>
	/// The camera looks at the flag while it travels, otherwise at the middle of the planned path.
	/// </summary>
	Vector3 GetPathBoundaryCenterPosition()
	{
		if (moving || movePath.Count == 0) return comitatusPosition;
		Vector3 p0 = curNode.transform.position;
		float minX = p0.x, maxX = p0.x, minY = p0.y, maxY = p0.y;
		foreach (Node node in movePath)
		{
			Vector3 p = node.transform.position;
			minX = Mathf.Min(minX, p.x); maxX = Mathf.Max(maxX, p.x);
			minY = Mathf.Min(minY, p.y); maxY = Mathf.Max(maxY, p.y);
		}
		return new Vector3((minX + maxX) / 2f, (minY + maxY) / 2f, p0.z);
	}

	// Region music plays again once the loop delay after the last play is over.
	void UpdateNodeMusic() => regionMusic.Update(curNode);

	// An event held for the node the caravan reached starts once it is stopped and nothing covers it.
	void AutoTriggerSelectEvent()
	{
		if (triggerSelectEvent == null || moving || game.IsActiveEvent() || IsOpenMainMenuUI() || IsOpenTutorialUI() && !Tutorial.minimized) return;
		GameEvent gameEvent = triggerSelectEvent;
		triggerSelectEvent = null;
		GameEvent.TriggerNewEvent(gameEvent, eventNode ? eventNode : curNode, EventCallBack);
	}

	// In the prologue, a high priority event waiting on a reached node starts without a roll.
	void CheckForcePickEventOnNode()
	{
		if (moving || curNode == forcePickCheckedNode || game.IsActiveEvent() || triggerSelectEvent != null) return;
		forcePickCheckedNode = curNode;
		GameEvent gameEvent = GameEvent.PickEvent(curNode, EventOccurrence.Daytime, CityEventType.None, EventCategory.Normal, 0, new List<EventFreq> { EventFreq.HighPriority });
		if (gameEvent)
		{
			triggerSelectEvent = gameEvent;
			eventNode = curNode;
		}
	}

	public void EventCallBack()
	{
		InvalidateMovementRange();
		Node.RefreshAll();
	}

	public List<Node> GetMarkerNodes(bool refresh)
	{
		List<Node> nodes = new List<Node>();
		foreach (TaskInstance task in taskHolder.GetTasks())
		{
			JournalMarker marker = task.GetMarker();
			Node node = marker != null ? marker.GetMarkerNode(refresh) : null;
			if (node && !nodes.Contains(node)) nodes.Add(node);
		}
		return nodes;
	}
	#endregion

	#region Flag
	public string GetFlagID() => flagID;

	public Sprite GetFlag()
	{
		if (flagID.StartsWith("dlc")) return Game.LoadSprite("Flags/", flagID);
		Faction faction = Faction.FindByUID(flagID);
		return faction ? faction.GetFlag() : Game.LoadSprite("Flags/", "default");
	}

	public void SetFlagFaction(string factionID)
	{
		flagID = factionID ?? "";
		UpdateFlag();
	}

	public void SetFlagDLC(string id)
	{
		flagID = id ?? "";
		UpdateFlag();
	}

	void UpdateFlag()
	{
		if (comitatusFig) comitatusFig.GetComponent<SpriteRenderer>().sprite = GetFlag();
		InvalidateUI();
	}

	public void ShowFlag(bool show)
	{
		flagVisible = show;
		if (comitatusFig) comitatusFig.SetActive(show);
		if (comitatusShadow) comitatusShadow.SetActive(show);
	}
	#endregion

	#region Chart
	public void OpenChartNode(string nodeID, TaskInstance taskInstance = null, Passenger passenger = null)
	{
		Node node = Node.FindByUID(nodeID);
		if (!node) node = Node.FindByName(nodeID);
		OpenChartUI();
		if (!chartUI) return;
		if (taskInstance != null) chartUI.AddPreviewTaskInstance(taskInstance);
		if (passenger != null) chartUI.AddPreviewPassenger(passenger);
		chartUI.JumpToNode(node, taskInstance != null ? taskInstance.GetUID() : "");
	}

	public void OpenChartRegion(string uid)
	{
		OpenChartUI();
		if (chartUI) chartUI.JumpToRegion(Region.FindByUID(uid));
	}
	#endregion

	#region Morality
	public void RunMoralityAction(ChoiceAttribute attribute)
	{
		List<string> liked, disliked;
		RunMorality(attribute, 1f, out liked, out disliked);
		if (liked.Count > 0) GameLogUI.Add(GameLogType.People, TextTemplate.GetText(TextTemplateType.GameLog, "MoralityLike").Replace("%characters%", String.JoinAnd(liked.ToArray())), "");
		if (disliked.Count > 0) GameLogUI.Add(GameLogType.People, TextTemplate.GetText(TextTemplateType.GameLog, "MoralityDislike").Replace("%characters%", String.JoinAnd(disliked.ToArray())), "");
	}

	/// <summary>
	/// Each companion reacts with the given chance; the text tells who liked and who disliked it.
	/// </summary>
	public string RunMoralityActionNoLog(ChoiceAttribute attribute, float chance = 1f)
	{
		List<string> liked, disliked;
		RunMorality(attribute, chance, out liked, out disliked);
		string text = "";
		if (liked.Count > 0) text += TextTemplate.GetText(TextTemplateType.GameLog, "MoralityLike").Replace("%characters%", String.JoinAnd(liked.ToArray()));
		if (disliked.Count > 0) text += (text.Length > 0 ? "\n" : "") + TextTemplate.GetText(TextTemplateType.GameLog, "MoralityDislike").Replace("%characters%", String.JoinAnd(disliked.ToArray()));
		return text;
	}

	/// <summary>
	/// Altruistic and kind deeds weigh 2 and 1, cruel and malevolent -1 and -2; a companion's
	/// loyalty moves by that weight times its alignment, so good companions like good deeds.
	/// </summary>
	void RunMorality(ChoiceAttribute attribute, float chance, out List<string> liked, out List<string> disliked)
	{
		liked = new List<string>();
		disliked = new List<string>();
		int weight = attribute == ChoiceAttribute.Altruistic ? 2 : attribute == ChoiceAttribute.Kind ? 1 : attribute == ChoiceAttribute.Cruel ? -1 : attribute == ChoiceAttribute.Malevolent ? -2 : 0;
		if (weight == 0) return;
		foreach (GameCharacter gchar in characters)
		{
			if (gchar.character.alignment == 0 || Game.GetFloatRandom() >= chance) continue;
			int change = weight * gchar.character.alignment;
			if (!gchar.AddLoyalty(change)) continue;
			(change > 0 ? liked : disliked).Add(gchar.GameName());
		}
		InvalidateUI();
	}

	// Trading slaves costs the abolitionists' goodwill and weighs as a cruel deed.
	public void SlaveTradeAction(bool sold)
	{
		foreach (Faction faction in Faction.GetAvailableFactions())
			if (faction.IsAbolitionists()) faction.AddReputation(sold ? -1 : -2);
		RunMoralityAction(ChoiceAttribute.Cruel);
	}
	#endregion

	#region Crew buttons
	bool CanSpendActionPoint() => game.camp.IsCamping() || GetMovePlusMarch() >= 1;

	public bool IsButtonLiberateEnabled() => GetProperty(Prop.Slave) > 0 && CanSpendActionPoint();

	public bool IsButtonWhipEnabled()
	{
		if (GetProperty(Prop.Slave) == 0 || !CanSpendActionPoint()) return false;
		int min, max;
		TweakFunctions.GetObedienceForDiscipline(GetProperty(Prop.Slave), out min, out max);
		return max > 0;
	}

	public bool IsButtonBeastButcherEnabled() => GetProperty(Prop.Beast) > 0 && CanSpendActionPoint();
	public bool IsButtonMountButcherEnabled() => GetProperty(Prop.Mount) > 0 && CanSpendActionPoint();
	public bool IsButtonOutriderMinusEnabled() => GetProperty(Prop.Outrider) > 0;

	public bool IsButtonOutriderPlusEnabled(bool fromCrewCombat)
	{
		if (GetProperty(Prop.Fighter) == 0 || GetProperty(Prop.Outrider) >= GetMaxOutrider()) return false;
		return fromCrewCombat || cargo.GetAvailableSlots() > 0;
	}

	public void ButtonLiberate() => OpenCrewQty("LiberateSlaves", Prop.Slave, TweakFunctions.LiberateSlaves);

	public void ButtonWhip() => OpenCrewQty("DisciplineSlaves", Prop.Slave, TweakFunctions.DisciplineSlaves);

	public void ButtonBeastButcher() => OpenCrewQty("ButcherBeasts", Prop.Beast, qty => Butcher(Prop.Beast, qty));

	public void ButtonMountButcher() => OpenCrewQty("ButcherMounts", Prop.Mount, qty => Butcher(Prop.Mount, qty));

	void Butcher(Prop prop, int qty)
	{
		if (IsCargoOverflowIfButcher(prop, qty))
			OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), () => TweakFunctions.Butcher(prop, qty));
		else TweakFunctions.Butcher(prop, qty);
	}

	// How many of the crew the action takes is asked first.
	void OpenCrewQty(string title, Prop prop, Action<int> action)
	{
		OpenMarketQtyUI(() =>
		{
			if (marketQtyUI.IsConfirmed() && marketQtyUI.GetQty() > 0) action(marketQtyUI.GetQty());
			InvalidateUI();
		}, null, title, 1, GetProperty(prop));
	}

	public void ButtonMountMountUp(bool up)
	{
		if (!up)
		{
			RemoveStatus(Property.GetAllMounted());
			return;
		}
		if (IsCargoOverflowIfMountUp())
			OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), () => AddStatus(Property.GetAllMounted()));
		else AddStatus(Property.GetAllMounted());
	}

	public bool IsCargoOverflowIfEquipmentSell(Equipment equipment)
	{
		if (!equipmentHolder.IsMounted(equipment)) return false;
		SaveCargoCrew snapshot = new SaveCargoCrew();
		equipmentHolder.SaveEquipments();
		equipmentHolder.Unmount(equipment, false);
		equipmentHolder.CollectMountedEquipmentsWithEffects();
		bool overflow = IsCargoOverflowNow();
		equipmentHolder.RestoreEquipments();
		equipmentHolder.CollectMountedEquipmentsWithEffects();
		snapshot.Restore();
		return overflow;
	}

	public bool IsCargoOverflowIfEquipmentMountChanged()
	{
		SaveCargoCrew snapshot = new SaveCargoCrew();
		bool overflow = IsCargoOverflowNow();
		snapshot.Restore();
		return overflow;
	}

	bool IsCargoOverflowNow()
	{
		cargo.UpdateSize();
		bool overflow = cargo.needThrowOut;
		cargo.needThrowOut = false;
		cargo.ClearThrowOut();
		return overflow;
	}

	public void EquipmentMountChanged()
	{
		cargo.UpdateSize(true);
		Property.ClampAll();
		InvalidateMovementRange();
	}

	public bool CanRFRoleChange() => freeRF || game.calendar.GetDayStamp() >= nextRFRoleChangeDay;

	public void SetNextRFRoleChangeDay() => nextRFRoleChangeDay = game.calendar.GetDayStamp() + RFRoleChangeDays;

	/// <summary>
	/// The total levels of the Evaluate perk of the leader and the companions, and the highest.
	/// </summary>
	public void GetEvaluatePerkSumMax(out int sum, out int max)
	{
		sum = max = 0;
		Perk perk = Perk.FindByName("Evaluate");
		if (!perk) return;
		List<PerkManager> managers = new List<PerkManager> { game.leader.perks };
		foreach (GameCharacter gchar in characters) managers.Add(gchar.perks);
		foreach (PerkManager manager in managers)
		{
			int level = manager.GetLevel(perk);
			sum += level;
			max = Mathf.Max(max, level);
		}
	}
	#endregion

	/// <summary>
	/// The deputies: which companion holds which caravan role. A role's perk works through the
	/// level its holder has in it.
	/// </summary>
	public class RoleHolder
	{
		List<CaravanRole> roles = new List<CaravanRole>();

		public List<CaravanRole> GetRoles() => roles;
		public int GetCount() => roles.Count;
		public int GetCCCount() => roles.FindAll(r => r.type == RoleType.GuardCaptain || r.type == RoleType.MarauderPrime).Count;
		public bool HasRole(RoleType type) => roles.Exists(r => r.type == type);
		public bool HasRole(Perk perk) => perk && HasRole(perk.ToRole());

		public Character GetCharacter(RoleType type)
		{
			CaravanRole role = roles.Find(r => r.type == type);
			return role != null ? role.character : null;
		}

		public RoleType GetRole(Character character)
		{
			CaravanRole role = roles.Find(r => r.character == character);
			return role != null ? role.type : RoleType.Unknown;
		}

		public bool AddCharacter(string name, RoleType type) => AddCharacter(Character.FindByName(name), type);

		/// <summary>
		/// A companion holds one role and a role one companion; force skips the check that the
		/// companion can hold it.
		/// </summary>
		public bool AddCharacter(Character character, RoleType type, bool force = false)
		{
			if (!character || type == RoleType.Unknown || !game.caravan.HasCharacter(character)) return false;
			GameCharacter gchar = character.GetGameCharacter();
			if (!force && (gchar == null || !gchar.IsRoleAvailable(type))) return false;
			roles.RemoveAll(r => r.character == character || r.type == type);
			roles.Add(new CaravanRole(character, type));
			Changed();
			return true;
		}

		public bool RemoveCharacter(Character character, bool invalidate = true)
		{
			if (roles.RemoveAll(r => r.character == character) == 0) return false;
			if (invalidate) Changed();
			return true;
		}

		public void RemoveAll()
		{
			roles.Clear();
			Property.InvalidateCache();
		}

		public void LoadRoles(List<CaravanRoleSave> saves)
		{
			roles.Clear();
			foreach (CaravanRoleSave save in saves)
			{
				CaravanRole role = new CaravanRole(save);
				if (role.character) roles.Add(role);
			}
			Property.InvalidateCache();
		}

		public List<EffectSource> GetEffectSourcesForProp(Prop prop)
		{
			List<EffectSource> sources = null;
			foreach (CaravanRole role in roles)
			{
				Perk perk = Role.ToPerk(role.type);
				GameCharacter gchar = role.character.GetGameCharacter();
				int level = perk && gchar != null ? gchar.perks.GetLevel(perk) : 0;
				if (level <= 0) continue;
				foreach (Effect effect in perk.effects)
					if (effect.property && effect.property.prop == prop)
					{
						if (sources == null) sources = new List<EffectSource>();
						sources.Add(new EffectSource(effect, perk.GetName(), level));
					}
			}
			return sources;
		}

		void Changed()
		{
			game.caravan.equipmentHolder.ApplySlotUnlocks();
			Property.InvalidateCache();
			Property.ClampAll();
			game.caravan.InvalidateUI();
		}
	}

	/// <summary>
	/// The music of the region the caravan is in, played again after the loop delay.
	/// </summary>
	public class RegionMusic
	{
		public float playAgainMusicTime;
		Region region;

		public void Reset()
		{
			region = null;
			playAgainMusicTime = 0;
		}

		public void Update(Node node)
		{
			Region nodeRegion = node ? node.GetParentRegion() : null;
			if (!nodeRegion) return;
			if (nodeRegion == region && Time.time < playAgainMusicTime) return;
			region = nodeRegion;
			AudioClip clip = Resources.Load<AudioClip>("Music/Regions/" + nodeRegion.GetName());
			game.sound.PlayMusic(clip, false);
			playAgainMusicTime = Time.time + (clip ? clip.length : 0) + game.GetMusicLoopDelayRange();
		}
	}
}
