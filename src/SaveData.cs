/*
 * Holds the data of one saved game: version, playtime, mode flags, day counters, the caravan's
 * contents and crew, the map and its history, event and tutorial state, and UI helper settings.
 * Most of it is public fields of save-record types or lists of them. The constructor fills only
 * the version, file, playtime and timestamp, plus the store user id when playtime is 0. Every
 * other field keeps its language default until code elsewhere assigns it.
 */
using System.Collections.Generic;

public class SaveData
{
    public int version;
    public string build;
    public int timestamp;
    public int playtime;

    public bool prologue;
    public bool final;
    public bool tutorial;
    public bool demo;

    public string flagFactionID = "";
    public string file;
    public bool isAutoSave;

    public bool logAchievementLoss;

    public string storeUserID;

    /// <summary>
    /// The constructor creates no lists, so this field, like every List and array field here, is
    /// null until it is assigned; a reader that enumerates it needs it filled first.
    /// </summary>
    public List<int> requiredDLCs;

    public bool easyMode;
    public bool noAchievementMode;
    public bool reachMaxDaysPass;

    /// <summary>
    /// Day-based values are stored as plain int day counts, next to the current daystamp.
    /// </summary>
    public int daystamp;
    public int startdaystamp;
    public int finaldaystamp;
    public int openCampCount;
    public int encourageCanActiveDay;
    public int traverseCanActiveDay;

    public bool autoSaveOnly;

    public bool sergorodOn;
    public bool ahskulOn;
    public bool balurkaalOn;

    /// <summary>
    /// The current node is stored as a string, whereas the lastRead fields further down hold object
    /// references.
    /// </summary>
    public string node;

    public int daysWithoutEvent;
    public int daysWithoutCrewCombat;

    public int nextRFRoleChangeDay;

    public int nextOutputEventDay;

    public int visitedPOICount;

    public List<BigCityHistory> bigCityHistories;

    public int newsExchanged;

    public List<PropInstanceSave> properties;
    public List<PropertyStatusSave> propertyStatusList;
    public List<GoodsSave> goods;
    public List<EquipmentSave> equipments;

    public int charIndex;
    public List<CargoSlotSave> cargoSlots;
    public List<ItemSlotSave> itemSlots;
    public List<EquipmentSlotSave> equipmentSlots;
    public List<EquipmentMountSlotSave> equipmentMounts;
    public List<PassengerSlotSave> passengerSlots;
    public int containerTempUID;
    public List<ContainerTempSave> containerTempSaves;
    public List<TaskInstanceSave> taskInstances;
    public int passengersCompleted;

    public List<RumorSave> rumors;
    public List<PassengerSave> passengers;
    public List<MercenaryTaskFlavorTextSave> flavorTexts;
    public int gearuid;
    public List<GearSlotSave> gearSlots;
    public List<GearMountSlotSave> gearMounts;

    public BeastType beastType;

    /// <summary>
    /// Crew and enemies share the GameCharacterSave record type and are told apart only by the list
    /// that holds them.
    /// </summary>
    public List<GameCharacterSave> characters;
    public List<GameCharacterSave> enemies;
    public List<CaravanRoleSave> roles;
    /// <summary>
    /// Leader perks use PerkEntryOldSave, while the two perk lists after it use PerkEntrySave, so
    /// the two sets are stored as different record types.
    /// </summary>
    public List<PerkEntryOldSave> leaderPerks;
    public List<PerkEntrySave> vagrusPerks;
    public List<PerkEntrySave> comitatusPerks;
    public int journalActiveOrderCounter;
    public int journalModifyOrderCounter;
    public List<JournalSave> journals;

    public List<CodexEntrySave> codexes;

    public List<RegionSave> regions;
    public List<NodeSave> nodes;
    public List<LineSave> lines;
    public List<FactionSave> factions;
    public List<NewsSave> news;
    public List<GameLogRowSave> gameLogRows;
    public List<Note> notes;
    public List<RegionHistory> regionHistory;
    /// <summary>
    /// Node and settlement histories share NodeHistorySave and differ only in which list holds
    /// them.
    /// </summary>
    public List<NodeHistorySave> nodeHistory;
    public List<NodeHistorySave> settlementHistory;
    public List<SettlementMarket> settlementMarkets;
    public List<TradeHistoryOld> tradeHistoryList;
    public List<MansioProduct> lastMansioProducts;

    public List<AchievementSave> achievements;

    public CampSave camp;
    public List<ScoutNodeSave> scoutNodes;
    public ChartStatusSave chartStatus;
    /// <summary>
    /// This is an array rather than a List, so its length is fixed once it is assigned.
    /// </summary>
    public SavedCombatFormation[] savedCombatFormations;

    /// <summary>
    /// These last-read fields hold runtime objects (CodexEntry, Journal, News, Rumor, TaskInstance)
    /// rather than save records like the lists above.
    /// </summary>
    public CodexEntry lastReadCodex;
    public Journal lastReadObjective;
    public Journal lastReadQuality;

    public News lastReadNews;

    public Rumor lastReadRumor;

    public TaskInstance lastReadTask;

    public int tradeRefreshEnabledDay;
    public int mercenaryRefreshEnabledDay;

    public int explorerRefreshEnabledDay;

    public string leaderName;
    public CallingType callingType;
    public BackgroundType backgroundType;
    public AmbitionType ambitionType;
    public RaceType raceType;
    public int faceId;

    /// <summary>
    /// eventRecords and eventHistory hold the same record type in two separate lists.
    /// </summary>
    public List<EventHistorySave> eventRecords;
    public List<EventHistorySave> eventHistory;
    public List<StepHistorySave> stepHistory;
    public List<ChoiceHistorySave> choiceHistory;

    public List<TriggerCountSave> triggerCounts;
    public List<StepTriggerCountSave> stepTriggerCounts;
    public List<ChoiceTriggerCountSave> choiceTriggerCounts;

    public List<EventVar> eventVars;
    public List<ScheduledEventActionSave> scheduledEventActionSaves;

    public bool settlement;
    public bool camping;

    // helper settings
    public SortingOrder sortingOrder;
    public RewardFilter rewardFilter;
    public LeaderTab leaderTab;
    public GoodsCatGroup goodsCatGroup;
    public bool differencePrices;
    public bool stackPrice;

    public bool collectionMode;
    public int collectionIdx;

    public SettlementSortBy settlementSortBy;

    public List<string> customSettlements;

    // Tutorials
    public List<TutorialHistorySave> tutorialHistory;
    public TutorialStatus tutorialStatus;
    public bool shouldStartFirstTutorial;

    public float cameraZoom;

    /// <summary>
    /// All three parameters are optional, so new SaveData() gives version 0 and playtime 0. The
    /// timestamp comes from Game.GetUnixTime on every construction, so it records when this object
    /// was built, not when the game began. storeUserID is fetched only when playtime is 0; with
    /// playtime 90, for example, it stays null.
    /// </summary>
    public SaveData(int version = 0, string file = "", int playtime = 0)
    {
        this.version = version;
        this.file = file;

        this.timestamp = Game.GetUnixTime();
        this.playtime = playtime;

        if (playtime == 0)
            storeUserID = Game.GetStoreUserID();
    }
}
