/*
 * Runs the faction panel for the caravan's current settlement, listing tasks and rewards under
 * three categories: Available, Active and Rewards. Awake loads prefabs and tier sprites, finds
 * child components, picks the first category and builds the rows. Each Show method sets the
 * category, then FillTasks or FillRewards destroys the old rows and instantiates new ones under
 * the scroll content. Refresh, called every frame from Update, updates buttons and tooltips while
 * the caravan reports a pending refresh. Clicks act on the clicked task or tier row and rebuild
 * through RefreshTasks. Sorting order, reward filter and refresh cooldown days are static, so they
 * persist across panel instances.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FactionUI : BaseUI
{ 
    /// <summary>
    /// Row prefabs are loaded once per instance in LoadResources and instantiated for every task,
    /// faction and tier row.
    /// </summary>
    GameObject                          taskRowPrefab;
    GameObject                          factionRowPrefab;
    GameObject                          factionTierPrefab;
    /// <summary>
    /// Shows the number of currently claimable rewards; it is only active in the Rewards category.
    /// </summary>
    TextMeshProUGUI                     rewardDescription;

    /// <summary>
    /// Static, so the chosen order persists when the panel is reopened; ButtonSortAvailable cycles
    /// it and FillTasks passes it to the node's available task query.
    /// </summary>
    public static SortingOrder          sortingOrder = SortingOrder.FactionName;
    /// <summary>
    /// Static; cycled by ButtonFilterRewards and read both by CreateFactionBox and by
    /// GetFactionActiveRewardCount, which must apply the same hiding rules.
    /// </summary>
    public static RewardFilter          rewardFilter = RewardFilter.All;

    /// <summary>
    /// Static sprite caches shared by every instance, indexed by tier from 0 to Faction.MaxTier
    /// inclusive; filled only while empty.
    /// </summary>
    static List<Sprite> tierIcons = new List<Sprite>();
    static List<Sprite> tierDoneIcons = new List<Sprite>();

    /// <summary>
    /// Scroll content that parents every task and faction row; its children are positioned by
    /// negative vertical offsets.
    /// </summary>
    public GameObject                   taskHolder;
    /// <summary>
    /// The masked viewport, used both by the Scroller and by the mouse hit test in
    /// CheckDestinationClick.
    /// </summary>
    GameObject                          taskMask;
    TextMeshProUGUI                     titleText;
    TextMeshProUGUI                     typeText;
    GameObject                          locationGO;

    /// <summary>
    /// These lists own the instantiated row objects; DestroyTasks and DestroyFactions destroy and
    /// clear them before each rebuild.
    /// </summary>
    List<TaskBox>                       taskBoxes = new List<TaskBox>();
    List<FactionBox>                    factionBoxes = new List<FactionBox>();
    /// <summary>
    /// Tier rows live inside faction rows but are tracked in their own flat list, so ClaimClick and
    /// UpdateRewardBoxes can reach them without going through faction boxes.
    /// </summary>
    List<FactionTierBox>                tierBoxes = new List<FactionTierBox>();
    /// <summary>
    /// Holds the clicked row so the confirmation callbacks ContinueTake and ContinueGiveUp, which
    /// run after a message box closes, act on the same task.
    /// </summary>
    TaskBox                             taskBoxClick;

    public Toggle                       btnAvailable;
    public Toggle                       btnActive;
    public Toggle                       btnRewards;
    public TextMeshProUGUI              btnAvailableText;
    public TextMeshProUGUI              btnActiveText;
    public TextMeshProUGUI              btnRewardsText;
    GameObject                          filterFrame;
    ButtonUI                            btnAllFilter;
    ButtonUI                            btnTradeFilter;
    ButtonUI                            btnMercenaryFilter;
    ButtonUI                            btnExplorerFilter;
    ButtonUI                            btnTradeRefresh;
    ButtonUI                            btnMercenaryRefresh;
    ButtonUI                            btnExplorerRefresh;
    ButtonUI                            btnSortAvailable;
    ButtonUI                            btnFilterRewards;

    /// <summary>
    /// Day stamps before which each refresh button stays disabled; 0 means no refresh has been
    /// done, and the cooldown checks skip a zero value.
    /// </summary>
    public static int                   tradeRefreshEnabledDay = 0;
    public static int                   mercenaryRefreshEnabledDay = 0;
    public static int                   explorerRefreshEnabledDay = 0;

    // Scroller
    Scroller                            scroller;

    /// <summary>
    /// Task rows sit at -row * 180, so the scroll height is the row count times 180.
    /// </summary>
    const float rowHeight = 180f;
    /// <summary>
    /// Each reward tier row adds 110 to its faction row's inner offset.
    /// </summary>
    const float tierHeight = 110f;
    /// <summary>
    /// Extra space added after each faction's tier rows; with 3 visible tiers a faction row takes 3
    /// * 110 + 180 = 510.
    /// </summary>
    const float factionGap = 180f;

    /// <summary>
    /// Chooses which list FillTasks builds, which row actions apply and which filter buttons show;
    /// each Show method sets it before rebuilding.
    /// </summary>
    FactionCategory category;
    /// <summary>
    /// TaskType.None means no type filter; the filter buttons set it by casting their int parameter
    /// back to TaskType.
    /// </summary>
    TaskType taskFilter = TaskType.None;

    TaskInstance                        taskInstancePreview;

    void Awake()
    {
        // Resources come first because the prefab fields are needed before any row is built.
        LoadResources();

        instance = base.gameObject;
        // The panel starts fully transparent; Update sets alpha to 1, so it becomes visible only
        // from the first frame update.
        instance.GetComponent<CanvasGroup>().alpha = 0;
        canvas = instance.GetComponent<Canvas>();

        tooltip = base.gameObject.AddComponent<Tooltip>();
        tooltip.InstanceTransform.localScale = Vector3.one;

        // FindComponents builds the Scroller with canvas, so canvas must already be assigned here.
        FindBaseComponents();
        FindComponents();

        // Opens on the Active tab when any active task can be turned in, otherwise on Available;
        // the Show method also rebuilds the rows.
        if (game.caravan.taskHolder.HasTurnInTask())
            ShowActive();
        else
            ShowAvailable();

        Refresh();
        FillTasks();
    }

    void LoadResources()
    {
        prefab = Resources.Load("Settlement/Prefab/FactionUI") as GameObject;
        taskRowPrefab = Resources.Load("UI/Prefab/TaskRow") as GameObject;
        factionRowPrefab = Resources.Load("UI/Prefab/FactionRow") as GameObject;
        factionTierPrefab = Resources.Load("UI/Prefab/TierRow") as GameObject;

        // The lists hold MaxTier + 1 sprites each; if MaxTier were 3, this loads tier-0 to tier-3
        // and tier-done-0 to tier-done-3.
        if (tierIcons.Count == 0)
            for (int tier = 0; tier <= Faction.MaxTier; tier++)
                tierIcons.Add(Game.LoadSprite("Leader/Faction/tier/", "tier-"+tier, true));

        if (tierDoneIcons.Count == 0)
            for (int tier = 0; tier <= Faction.MaxTier; tier++)
                tierDoneIcons.Add(Game.LoadSprite("Leader/Faction/tierdone/", "tier-done-" + tier, true));
    }

    /// <summary>
    /// Re-evaluates the starting tab whenever the panel's tab is selected, and starts the faction
    /// sound that OnDisable stops.
    /// </summary>
    public override void SelectTab()
    {
        base.SelectTab();

        // Unlike Awake, this check honours the current type filter, so a filtered view only jumps
        // to Active when a matching task can be turned in; the loop stops at the first match.
        bool turnInTask = false;
        foreach (TaskInstance task in game.caravan.taskHolder.GetActiveTasks())
            if (taskFilter == TaskType.None || taskFilter == task.taskType)
                if (task.CanTurnIn())
                {
                    turnInTask = true;
                    break;
                }

        if (turnInTask)
            ShowActive();
        else
            ShowAvailable();
        game.sound.FactionUISfx();
    }

    private void OnDisable()
    {
        game.sound.StopFactionUISfx();
    }

    /// <summary>
    /// Called by the four filter buttons with the int value of a TaskType; the rebuild scrolls to
    /// the top so the filtered list starts at its first row.
    /// </summary>
    void                ToggleTaskFilter(int idx)
    {
        taskFilter = (TaskType)idx;
        FillTasks(true);
    }

    protected override void FindComponents()
    {
        // All paths are relative to the Back child of holder; a missing child makes Find return
        // null and the following access throw.
        GameObject back = holder.transform.Find("Back").gameObject;

        titleText = back.transform.Find("Title").gameObject.GetComponent<TextMeshProUGUI>();
        typeText = back.transform.Find("Type").gameObject.GetComponent<TextMeshProUGUI>();
        locationGO = back.transform.Find("LocationMask/Location").gameObject;
        taskMask = back.transform.Find("TaskMask").gameObject;
        taskHolder = back.transform.Find("TaskMask/Content").gameObject;
        // The Scroller wraps the TaskMask viewport; FillTasks and FillRewards later set its
        // content height.
        scroller = new Scroller(canvas, taskMask, -1, 150f, 0.04f, null);
        scroller.Initialize();

        btnAvailable = back.transform.Find("Category/BtnAvailable").GetComponent<Toggle>();
        btnActive = back.transform.Find("Category/BtnActive").GetComponent<Toggle>();
        btnRewards = back.transform.Find("Category/BtnRewards").GetComponent<Toggle>();

        btnAvailableText = btnAvailable.GetComponentInChildren<TextMeshProUGUI>();
        btnActiveText = btnActive.GetComponentInChildren<TextMeshProUGUI>();
        btnRewardsText = btnRewards.GetComponentInChildren<TextMeshProUGUI>();

        // These listeners also fire when a Show method sets isOn in code, and they fire with false
        // for the toggle being switched off, which the handlers ignore.
        btnAvailable.onValueChanged.AddListener(ButtonAvailable);
        btnActive.onValueChanged.AddListener(ButtonActive);
        btnRewards.onValueChanged.AddListener(ButtonRewards);

        GameObject filterHolderGO = back.transform.Find("Filter").gameObject;
        
        filterFrame = filterHolderGO.transform.Find("Frame").gameObject;
        // All four type filter buttons use toggle mode under the same "tradefilter" group name;
        // All starts selected, matching the initial TaskType.None filter.
        btnAllFilter = filterHolderGO.transform.Find("ButtonAllFilter").GetComponent<ButtonUI>();
        btnAllFilter.SetToggleMode(true, "tradefilter");
        btnAllFilter.SetClickMethod(ToggleTaskFilter, (int)TaskType.None);
        btnAllFilter.InitializeTooltip("faction");
        btnAllFilter.Select(true);

        btnMercenaryFilter = filterHolderGO.transform.Find("ButtonMercenaryFilter").GetComponent<ButtonUI>();
        btnMercenaryFilter.SetToggleMode(true, "tradefilter");
        btnMercenaryFilter.SetClickMethod(ToggleTaskFilter, (int)TaskType.Mercenary);
        btnMercenaryFilter.InitializeTooltip("faction");

        btnTradeFilter = filterHolderGO.transform.Find("ButtonTradeFilter").GetComponent<ButtonUI>();
        btnTradeFilter.SetToggleMode(true, "tradefilter");
        btnTradeFilter.SetClickMethod(ToggleTaskFilter, (int)TaskType.Trade);
        btnTradeFilter.InitializeTooltip("faction");

        btnExplorerFilter = filterHolderGO.transform.Find("ButtonExplorerFilter").GetComponent<ButtonUI>();
        btnExplorerFilter.SetToggleMode(true, "tradefilter");
        btnExplorerFilter.SetClickMethod(ToggleTaskFilter, (int)TaskType.Exploration);
        btnExplorerFilter.InitializeTooltip("faction");

        // The refresh buttons are plain click buttons; their enabled state and tooltips are set by
        // RefreshFilterButtons and UpdateButtons.
        btnMercenaryRefresh = filterHolderGO.transform.Find("ButtonMercenaryRefresh").GetComponent<ButtonUI>();
        btnMercenaryRefresh.SetClickMethod(ButtonMercenaryRefresh);
        btnMercenaryRefresh.InitializeTooltip("faction");

        btnTradeRefresh = filterHolderGO.transform.Find("ButtonTradeRefresh").GetComponent<ButtonUI>();
        btnTradeRefresh.SetClickMethod(ButtonTradeRefresh);
        btnTradeRefresh.InitializeTooltip("faction");

        btnExplorerRefresh = filterHolderGO.transform.Find("ButtonExplorerRefresh").GetComponent<ButtonUI>();
        btnExplorerRefresh.SetClickMethod(ButtonExplorerRefresh);
        btnExplorerRefresh.InitializeTooltip("faction");

        btnSortAvailable = filterHolderGO.transform.Find("ButtonSort").GetComponent<ButtonUI>();
        btnSortAvailable.SetClickMethod(ButtonSortAvailable);
        btnSortAvailable.InitializeTooltip("faction");
        btnSortAvailable.UpdateTooltip(Tooltip.GetDescription("FactionSortButton"));

        btnFilterRewards = filterHolderGO.transform.Find("ButtonRewardSort").GetComponent<ButtonUI>();
        btnFilterRewards.SetClickMethod(ButtonFilterRewards);
        btnFilterRewards.InitializeTooltip("faction");
        btnFilterRewards.UpdateTooltip(Tooltip.GetDescription("FactionRewardFilterButton"));

        rewardDescription = back.transform.Find("Category/RewardDescription").GetComponent<TextMeshProUGUI>();
    }

    // Tasks

    TaskInstance CreateDebtInstance(Faction faction)
    {
        // A debt row is a TaskInstance built with the "debt" key and the faction, so the task list
        // can show a Pay button for that faction's debt.
        TaskInstance taskInstance = new TaskInstance("debt", faction);

        return taskInstance;
    }

    /// <summary>
    /// Collects one debt row for every available faction that has presence at the current node and
    /// a debt above zero.
    /// </summary>
    List<TaskInstance> CreateDebtTaskInstances()
    {
        List<TaskInstance> list = new List<TaskInstance>();

        foreach (Faction faction in Faction.GetAvailableFactions())
            if (game.caravan.curNode.HasFactionPresence(faction))
                if (faction.GetDebt() > 0)
                    list.Add(CreateDebtInstance(faction));

        // Sorted by display name with string.CompareTo, which is a culture-aware comparison.
        list.Sort(delegate (TaskInstance a, TaskInstance b) {
            return a.GetName().CompareTo(b.GetName());
        });

        return list;
    }

    /// <summary>
    /// Builds the Rewards view: factions present at the node with at least one reward claimable
    /// right now come first, then the rest, each group sorted by name.
    /// </summary>
    void FillRewards()
    {
        DestroyTasks();
        DestroyFactions();
        List<Faction>                      _claimable = new List<Faction>();
        List<Faction> _unclaimable = new List<Faction>();
        foreach (Faction _faction in Faction.GetAvailableFactions())
        {
            if (game.caravan.curNode.HasFactionPresence(_faction)){
                // With onlyVisible false this counts rewards that are unclaimed and have no
                // blocking reason, ignoring the reward filter.
                if (GetFactionActiveRewardCount(_faction,false) > 0)
                    _claimable.Add(_faction);
                else
                    _unclaimable.Add(_faction);
            }
        }

        _claimable.Sort(delegate (Faction _a, Faction _b) {
            return _a.GetName(false).CompareTo(_b.GetName(false));
        });

        _unclaimable.Sort(delegate (Faction _a, Faction _b) {
            return _a.GetName(false).CompareTo(_b.GetName(false));
        });

        _claimable.AddRange(_unclaimable);

        // _voffset accumulates faction row heights for the scroll height; _rowcount gives every
        // tier row a number unique across all factions, used for claim clicks and tooltip links.
        float _voffset = 0;
        int _rowcount = 0;

        foreach (Faction _faction in _claimable)
        {
            // CreateFactionBox returns null, without adding any offset, when the reward filter
            // hides every reward of that faction.
            FactionBox _box = CreateFactionBox(_faction, ref _voffset, ref _rowcount);
            if (_box != null)
                factionBoxes.Add(_box);
        }

        // Two factions with 3 and 2 visible tiers give 3 * 110 + 180 = 510 and then 510 + 2 * 110
        // + 180 = 910.
        scroller.UpdateHeight(_voffset);
        Refresh();
    }

    /// <summary>
    /// Rebuilds task rows for the current category; in the Rewards category nothing is added, so it
    /// only clears the rows.
    /// </summary>
    void FillTasks(bool scrollToTop = false)
    {
        DestroyTasks();
        DestroyFactions();

        List<TaskInstance> taskInstances = new List<TaskInstance>();
        List<TaskInstance> turnInTasks = new List<TaskInstance>();
        List<TaskInstance> giveUpTasks = new List<TaskInstance>();
        List<TaskInstance> payDebtTasks = new List<TaskInstance>();

        // return debts along with faction tasks
        if (category == FactionCategory.Available)
            taskInstances.AddRange(CreateDebtTaskInstances());

        if (category == FactionCategory.Available)
            taskInstances.AddRange(game.caravan.curNode.GetAvailTaskInstances(sortingOrder, taskFilter));
        else if (category == FactionCategory.Active)
        {
            // Active tasks are grouped into those that can be turned in, those that can be given
            // up, and the rest, keeping each group's original order.
            foreach (TaskInstance task in game.caravan.taskHolder.GetActiveTasks())
                if (taskFilter == TaskType.None || taskFilter == task.taskType)
                {
                    if (task.CanTurnIn())
                        turnInTasks.Add(task);
                    else if (task.CanGiveUp())
                        giveUpTasks.Add(task);
                    else
                        payDebtTasks.Add(task);
                }
            taskInstances.AddRange(turnInTasks);
            taskInstances.AddRange(giveUpTasks);
            taskInstances.AddRange(payDebtTasks);
        }

        // The index i becomes each row's id for clicks, tooltip links and destination links;
        // prevTask lets the first non-debt row after the debt rows show a shadow separator.
        int i = 0;
        TaskInstance prevTask = null;
        foreach (TaskInstance taskInstance in taskInstances)
        {
            taskBoxes.Add(CreateTaskBox(i, taskInstance, prevTask));
            prevTask = taskInstance;
            i++;
        }

        // Four rows give a content height of 4 * 180 = 720.
        scroller.UpdateHeight(i * rowHeight * 1f);
        if (scrollToTop)
            scroller.ScrollToTop(true);

        Refresh();
    }

    void DestroyTasks()
    {
        // Destroy takes effect at the end of the frame, but the list is cleared at once so row
        // lookups only see the new boxes.
        foreach (TaskBox taskBox in taskBoxes)
            Destroy(taskBox.instanceGO);
        taskBoxes.Clear();
    }

    void DestroyFactions()
    {
        // Tier rows are children of faction rows, but they are still destroyed explicitly before
        // both lists are cleared.
        foreach (FactionTierBox tierBox in tierBoxes)
            Destroy(tierBox.instanceGO);
        foreach (FactionBox factionBox in factionBoxes)
            Destroy(factionBox.instanceGO);
        factionBoxes.Clear();
        tierBoxes.Clear();
    }

    /// <summary>
    /// Linear search over the reason list; returns true on the first equal entry.
    /// </summary>
    bool HasClaimReason(List<ClaimReason> claimReasons, ClaimReason findReason){
        foreach(ClaimReason claimReason in claimReasons)
            if(claimReason == findReason)
                return true;
        return false;
    }

    /// <summary>
    /// With the claim enabled the tooltip reads as a reclaim for a status already claimed, or as a
    /// plain claim when no reason blocks it.
    /// </summary>
    string GetButtonClaimTooltip(List<ClaimReason> claimReasons, FactionTierBox tierBox, bool claimedStatus, bool claimEnabled)
    {
        string desc = "";

        if (claimEnabled)
        {
            if (claimedStatus)
            {
                desc = Tooltip.GetDescription("RewardReclaimButton");
            }
            else
            {
                if (claimReasons.Count == 0)
                {
                    desc = Tooltip.GetDescription("RewardClaimButton");
                }
            }
        }
        else
        {
            // For a disabled claim, one line is appended for each matching reason;
            // PhysicalAlreadyClaimed and StatusActive add no text.
            int currentLevel = game.caravan.curNode.GetFactionLevel(tierBox.faction);
            int reputation = tierBox.faction.GetReputation();
            int factiontier = tierBox.faction.GetTier();
            int minResponationForTier = TweakFunctions.GetMinimumReputationForTier(tierBox.tier);

            if (HasClaimReason(claimReasons, ClaimReason.StatusNotAvailable))
                desc += "Not yet available\n";
            if (HasClaimReason(claimReasons, ClaimReason.TierLevel))
            {
                // Same sprite tag that GetDescription uses next to the reputation value.
                string desc2 = "<sprite=\"icon_collector\" index=24>";
                // For a faction at tier 1, a tier 3 row, reputation 40 and a minimum of 100, this
                // adds "Insufficient Standing with Faction (1/3)" followed by the sprite and
                // "(40/100)".
                desc += "Insufficient Standing with Faction (" + factiontier + "/" + tierBox.tier + ") "+desc2+"(" + reputation + "/" + minResponationForTier+")\n";
            }
            if (HasClaimReason(claimReasons, ClaimReason.FactionLevel))
                desc += "Insufficient Faction Presence in Settlement (" + currentLevel + "/" + tierBox.tier + ")\n";
            if (HasClaimReason(claimReasons, ClaimReason.StatusAutoRemoveLogic))
                desc += "A higher tier version of this status has been claimed already\n";
        }
        return desc;
    }

    string GetButtonTakeActiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";

        // Only trade tasks get text: route and deadline, a per-unit charge for missing cargo when
        // a goods list exists, and the late-delivery rule.
        if (taskInstance.tradeTask)
        {
            desc += "Take ";
            desc += taskInstance.FormatGoodsList();
            desc += " to " + taskInstance.destNode.GetName();
            desc += " in " + taskInstance.GetInitialExpireDays() + " days.\n\n";

            if (taskInstance.goodsList != null)
            {
                desc += "<b><color=" + Tooltip.orange + ">Missing Cargo Penalty</color></b>\n";
                desc += "<i><color=" + Tooltip.gray + ">You have to pay for missing cargo upon delivery:</color></i>\n";
                foreach (GoodsQty good in taskInstance.goodsList)
                    desc += game.caravan.FormatMoney(good.GetValue()) + " per missing " + good.GetName() + " unit\n";
                desc += "\n";
            }

            desc += "<b><color=" + Tooltip.red + ">Failed Delivery Compensation</color></b>\n";
            desc += "<i><color=" + Tooltip.gray + ">If not delivered in </color>" + taskInstance.GetLateDeliveryDays()+ "<color=" + Tooltip.gray + "> days, the whole cargo is deemed lost and has to be reimbursed.</color></i>";
        }

        return desc;
    }

    /// <summary>
    /// Each failing condition is appended on its own, so several reasons can show at once when Take
    /// is disabled.
    /// </summary>
    string GetButtonTakeInctiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";

        int reputationLevel = taskInstance.GetLevel();
        int factionLevel = taskInstance.faction.GetTier();
        int debt = taskInstance.faction.GetDebt();

        // A task of level 2 from a faction at tier 1 adds "(1/2)".
        if (factionLevel < reputationLevel)
            desc += "Reputation tier lower than Task level (" + factionLevel + "/" + reputationLevel + ")\n";
        if (debt > 0)
            desc += "Faction debt need to be payed before taking on a new task from " + taskInstance.faction.GetName(false);
        if (taskInstance.HasConflictingTask())
            desc += "Conflicting active task from Opponent or Adversary faction\n";

        if (taskInstance.tradeTask)
        {
            // Cargo space is compared in stacks: 4 free slots for a 5-stack task adds "(4/5)".
            int requiredSpace = taskInstance.GetStackCount();
            int emptySpace = game.caravan.cargo.GetFreeSlots();
            if (emptySpace < requiredSpace)
                desc += "Not enough free cargo space (" + emptySpace+ "/" + requiredSpace + ")\n";
        }

        // Same per-faction cap that CanTake checks; with 3 active tasks and a maximum of 3 the
        // line is added.
        int _cTasksAvail = game.caravan.taskHolder.CountActiveFactionTasks( taskInstance.faction );
        int _cTasksMax = TaskTweak.MaxActiveTasksForFaction( taskInstance.faction );

        if (_cTasksAvail >= _cTasksMax)
            desc += "Reached/Exceeded maxiumum active tasks with " + taskInstance.faction.GetName(false) + ". (" + _cTasksAvail + "/" + _cTasksMax + ")";

        return desc;
    }

    string GetButtonTurnInActiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";
        return desc;
    }

    string GetButtonGiveUpActiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";
        return desc;
    }

    string GetButtonGiveUpInactiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";
        return desc;
    }

    string GetButtonPayDebtActiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";
        // Shows the faction's current debt, formatted by the caravan.
        desc += "Pay debt "+game.caravan.FormatMoney(taskInstance.faction.GetDebt()) + "\n";
        return desc;
    }

    string GetButtonPayDebtInactiveTooltip(TaskInstance taskInstance)
    {
        string desc = "";
        // Fixed text, used when the debt cannot be paid.
        desc += "Not enough money\n";
        desc += "Tasks unavailable until debt is paid\n";
        return desc;
    }

    /// <summary>
    /// tier must be within 0 to MaxTier, the range the icon caches were filled with; done picks the
    /// completed variant.
    /// </summary>
    Sprite GetTierIcon(int tier, bool done)
    {
        if (done)
            return tierDoneIcons[tier];
        else
            return tierIcons[tier];
    }

    /// <summary>
    /// Unpacks a tier row into the full check; a row holds either a container or a status.
    /// </summary>
    List<ClaimReason> IsClaimButtonEnabled(FactionTierBox tierBox)
    {
        return IsClaimButtonEnabled(tierBox.tier, tierBox.faction, tierBox.container, tierBox.status);
    }

    /// <summary>
    /// Returns every reason that blocks claiming this reward at this tier; an empty list means it
    /// can be claimed.
    /// </summary>
    List<ClaimReason> IsClaimButtonEnabled(int tier, Faction faction, Container container, Property status)
    {
        List<ClaimReason>         claimReasons = new List<ClaimReason>();

        // Presence at the node is checked for containers, and for statuses only until they are
        // claimed, so reclaiming a claimed status skips it; a tier 3 reward at presence level 2
        // adds FactionLevel.
        if (container || !faction.IsClaimed(tier, status))
            if (game.caravan.curNode.GetFactionLevel(faction) < tier)
                claimReasons.Add(ClaimReason.FactionLevel);

        // The faction's own tier must reach the reward's tier.
        if (faction.GetTier() < tier)
            claimReasons.Add(ClaimReason.TierLevel);

        if(container)
            if (faction.IsClaimed(tier, container))
                claimReasons.Add(ClaimReason.PhysicalAlreadyClaimed);

        // Statuses can be blocked three ways: not available, removed by their own auto-remove
        // logic, or already active on the caravan.
        if(status)
        {
            if(!status.IsAvailable())
                claimReasons.Add(ClaimReason.StatusNotAvailable);

            if(status.CheckAutoRemove(DependencyScope.Always))
                claimReasons.Add(ClaimReason.StatusAutoRemoveLogic);

            if (game.caravan.HasStatus(status)){
                claimReasons.Add(ClaimReason.StatusActive);
            }
        }

        return claimReasons;
    }

    /// <summary>
    /// Recomputes the state of each tier row; a row is claimable when its container is unclaimed
    /// and its status is not active, and its button is enabled only when nothing blocks it as well.
    /// </summary>
    void UpdateRewardBoxes()
    {
        int _claimableCount = 0;

        foreach (FactionTierBox tierBox in tierBoxes)
        {
            List<ClaimReason> claimReasons = IsClaimButtonEnabled(tierBox);

            bool claimed = tierBox.faction.IsClaimed(tierBox.tier, tierBox.container);
            bool claimedStatus = tierBox.faction.IsClaimed(tierBox.tier, tierBox.status);
            bool activeStatus = game.caravan.HasStatus(tierBox.status);
            bool claimable = !claimed && !activeStatus;
            bool claimButtonEnabled = claimable && claimReasons.Count == 0;
            // The done icon marks a row as completed when it is claimed or can be claimed right
            // now.
            bool completed = claimed || claimButtonEnabled;

            // Rich-text alpha "#ff" draws unclaimable rows' descriptions at full opacity and "#80"
            // at about half, matching the 1 or 0.5 grayscale of the icon.
            string desc2 = claimable ? "#ff" : "#80";
            float grayscale = claimable ? 1f : 0.5f;

            if(claimButtonEnabled){
                _claimableCount++;
            }

            tierBox.btnClaim.Visible(claimable);
            // The button is enabled only while the panel is on top, so overlays in front block
            // claiming.
            tierBox.btnClaim.Enable(OnTop() && claimButtonEnabled);
            tierBox.btnClaim.UpdateTooltip(GetButtonClaimTooltip(claimReasons, tierBox, claimedStatus, claimButtonEnabled));

            tierBox.btnClaim.SetTitle(claimedStatus ? "Reclaim":"Claim");
            tierBox.claimedText.gameObject.SetActive(!claimable);
            tierBox.descriptionText.text = "<alpha="+desc2 + ">" + tierBox.description;

            Game.UpdateSprite(tierBox.tierIcon, GetTierIcon(tierBox.tier, completed), false, false, grayscale);
        }
        // Counts only tier rows that exist under the current filter; outside the Rewards category
        // tierBoxes is empty and the count is 0, but the text is hidden there. A count of 1 reads
        // "1 faction reward available".
        rewardDescription.text = "<b>"+_claimableCount +"</b> faction " + (_claimableCount == 1 ? "reward " : "rewards ") + "available";
    }

    /// <summary>
    /// Updates the enabled state and tooltip of each row's single action button according to the
    /// category and the row's task.
    /// </summary>
    void UpdateTaskBoxes()
    {
        foreach (TaskBox taskBox in taskBoxes)
        {
            if (category == FactionCategory.Available)
            {
                if (taskBox.taskInstance.IsDebtTask())
                {
                    var canPayDebt = CanPayDebt(taskBox.taskInstance);
                    taskBox.button.Enable(OnTop() && canPayDebt);
                    if (canPayDebt)
                        taskBox.button.UpdateTooltip(GetButtonPayDebtActiveTooltip(taskBox.taskInstance));
                    else
                        taskBox.button.UpdateTooltip(GetButtonPayDebtInactiveTooltip(taskBox.taskInstance));
                }
                else
                {
                    var canTake = CanTake(taskBox.taskInstance);
                    taskBox.button.Enable(OnTop() && canTake);
                    if (canTake)
                        taskBox.button.UpdateTooltip(GetButtonTakeActiveTooltip(taskBox.taskInstance));
                    else
                        taskBox.button.UpdateTooltip(GetButtonTakeInctiveTooltip(taskBox.taskInstance));
                }
            }
            else if (category == FactionCategory.Active)
            {
                // Rows that can be turned in rebuild their description, so payment, penalty and
                // days shown reflect current values.
                if (CanTurnIn(taskBox.taskInstance))
                {
                    taskBox.button.Enable(OnTop());
                    taskBox.description.text = GetDescription(taskBox.row, taskBox.taskInstance);
                    taskBox.button.UpdateTooltip(GetButtonTurnInActiveTooltip(taskBox.taskInstance));
                }
                else
                {
                    var canGiveUp = CanGiveUp(taskBox.taskInstance);
                    taskBox.button.Enable(OnTop() && canGiveUp);
                    if (canGiveUp)
                        taskBox.button.UpdateTooltip(GetButtonGiveUpActiveTooltip(taskBox.taskInstance));
                    else
                        taskBox.button.UpdateTooltip(GetButtonGiveUpInactiveTooltip(taskBox.taskInstance));
                }
            }
        }
    }

    /// <summary>
    /// Clears tooltip sources and rows, then destroys only this component, not its GameObject.
    /// </summary>
    public void KillUI()
    {
        if(tooltip)
            tooltip.ClearSourceTextList();
        DestroyTasks();
        DestroyFactions();
        Destroy(this);
    }
    
    /// <summary>
    /// Builds a row's rich text: title, location link with days and cargo or passengers, then net
    /// payment and reputation.
    /// </summary>
    string GetDescription(int row, TaskInstance taskInstance)
    {
        string desc = "";
        string gold = VisualTweak.Gold;

        // Debt rows show the faction name, a notice and the debt amount instead of task details.
        if (taskInstance.IsDebtTask())
        {
            desc += "<color=" + VisualTweak.Red + "><b>Pay Debt - " + taskInstance.faction.GetName(false) + "</b></color>\n";
            desc += "Tasks unavailable until debt is paid\n";
            desc += "<b><color=" + gold + ">Debt</color></b> " + game.caravan.FormatMoney(taskInstance.faction.GetDebt(), false, false);
        }
        else
        {
            bool jobCompleted = false;

            if (taskInstance.IsMercenaryTask())
            {
                MercenaryTaskType type = taskInstance.mercenaryTask.type;
                // For these mercenary task types, the PrepReady status marks the job as done,
                // which switches the location shown to the destination.
                if (type == MercenaryTaskType.Deliver || type == MercenaryTaskType.Guard || type == MercenaryTaskType.MilitaryEscort || type == MercenaryTaskType.PassengerTransport)
                    if (taskInstance.GetStatus() == TaskStatus.PrepReady)
                        jobCompleted = true;
            }

            Node dNode = taskInstance.GetDestinationNode();
            // The marker node is used unless the task has a destination and its job is done; "?"
            // shows when neither node exists.
            Node nearMarker = (dNode && jobCompleted) ? null : taskInstance.GetMarkerNode(taskInstance.IsMercenaryTask());

            string dTitle = "?";
            if (nearMarker)
                dTitle = String.UppercaseFirst(nearMarker.GetLocationName(true));
            else if (dNode)
                dTitle = dNode.GetLocationName();

            int date = 0;
            // Active rows count the remaining days, Available rows the initial deadline; Rewards
            // leaves date at 0.
            switch (category)
            {
                case FactionCategory.Active:
                    date = taskInstance.GetExpireDays();
                    break;
                case FactionCategory.Available:
                    date = taskInstance.GetInitialExpireDays();
                    break;
                case FactionCategory.Rewards:
                    break;
            }

            // A date of 0 or less shows "Today"; 1 gives "<b>1</b> day" and 3 gives "<b>3</b>
            // days".
            string dateText = date > 0 ? "<b>"+date+"</b> day" + (date == 1 ? "" : "s") : "Today";
            // Available rows show base payment with no penalty; other rows subtract the actual
            // penalty from the actual payment.
            int grossPay = category == FactionCategory.Available ? taskInstance.GetPayment() : taskInstance.GetActualPayment();
            int taskPenalty = category == FactionCategory.Available ? 0 : taskInstance.GetActualPenalty();
            int taskNet = grossPay - taskPenalty;

            string payment = "";
            // Pay 100 and penalty 30 show "Reward" 70; pay 20 and penalty 50 give -30, shown as
            // "Penalty -" with 30.
            if (taskNet == 0)
                payment = "No payment";
            else if (taskNet > 0)
                payment = "<b><color=" + gold + ">Reward</color></b> "+ game.caravan.FormatMoney(taskNet, false, false);
            else
                payment ="<b><color=" + VisualTweak.Red + ">Penalty -</color></b>" +game.caravan.FormatMoney(-taskNet, false, false);

            // This value is the task's stack count; the icon before it switches when the task
            // carries contraband.
            int contraband = taskInstance.GetStackCount();
            bool hasContraband = taskInstance.HasContraband();
            // Missing cargo is only checked outside the Available category.
            bool missingUnits = category != FactionCategory.Available ? taskInstance.GetMissingCargoUnits() > 0 : false;
            int reputation = category == FactionCategory.Available ? taskInstance.GetFactionReputation() : taskInstance.GetActualReputationReward();

            string locationIconTag = "<sprite=\"icon_collector\" index=17>";
            string dayIconTag = "<sprite=\"icon_collector\" index=22>";
            string cargoIconTag = "<sprite=\"icon_collector\" index=26>";
            string missingCargoIconTag = "<sprite=\"icon_collector\" index=30>";
            string repIconTag = "<sprite=\"icon_collector\" index=24>";
            string passengerIconTag = "<sprite=\"icon_collector\" index=43>";

            string rowDaysAndGoods = "";
            if (taskInstance.IsTradeTask())
            {
                string unitText = "";

                if (category == FactionCategory.Active && missingUnits)
                    unitText = "<color=" + VisualTweak.Red + "><i>" + missingCargoIconTag + "missing cargo</i></color>";
                else
                    unitText = "<i>" + dayIconTag + dateText + " " + (hasContraband == false ? cargoIconTag : missingCargoIconTag) + contraband + "</i>";

                rowDaysAndGoods = unitText;
            }
            else if (taskInstance.IsMercenaryTask())
            {
                int passengerCount = taskInstance.passengersTarget;

                rowDaysAndGoods = "<i>" + dayIconTag + dateText + " </i>";
                // The passenger count is added only when above zero and the date text is shorter
                // than 25 characters; "<b>12</b> days" has 14, so it is added.
                if (passengerCount > 0)
                    if(dateText.Length < 25)
                      rowDaysAndGoods = rowDaysAndGoods + "<i>" + passengerIconTag + passengerCount + "</i>";
            }

            // The location link carries the row and a node UID, or "none" when there is no node.
            string iconURL = nearMarker != null ? nearMarker.GetUID() : dNode != null ? dNode.GetUID() : "none";

            desc += "<b>" + taskInstance.FormatTitle(Game.IsTest(), Game.IsTest()) + "</b>\n";
            // CheckDestinationClick splits this link id on '_' and acts only on exactly three
            // parts, so a UID containing '_' opens no chart.
            desc += "<link=dest_" + row + "_" + iconURL + ">" + locationIconTag + "<i>" + dTitle + "</i></link> " + rowDaysAndGoods + "\n";
            desc += payment;
            desc += ", " + repIconTag + "<b>" + reputation + "</b>";
        }

        return desc;
    }

    /// <summary>
    /// Available rows get Pay or Take, Active rows Turn In or Give Up; the Rewards category leaves
    /// "?".
    /// </summary>
    string GetButtonTitle(TaskInstance taskInstance)
    {
        string desc = "?";
        if (category == FactionCategory.Available)
            if (taskInstance.IsDebtTask())
                desc = "Pay";
            else
                desc = "Take";
        else if (category == FactionCategory.Active)
        {
            if (CanTurnIn(taskInstance))
                desc = "Turn In";
            else
                desc = "Give Up";
        }
        return desc;
    }

    /// <summary>
    /// Debt rows show no tier; a level of 0, or a task without a faction, shows a sprite tag, and
    /// level 3 shows "III".
    /// </summary>
    string GetTier(TaskInstance taskInstance)
    {
        if (taskInstance.IsDebtTask()) return "";
        int taskLevel = 0;
        if (taskInstance.faction)
            taskLevel = taskInstance.GetLevel();

        if (taskLevel == 0)
            return "<sprite=\"icon_collector\" index=23>";
        return "" + String.ToRoman(taskLevel);
    }

    /// <summary>
    /// Places a tier row at -tieroffset inside the faction's tier holder, then advances tieroffset
    /// by 110 and rowcount by 1 through the refs so the caller's next row follows.
    /// </summary>
    FactionTierBox  CreateTierBox(int tier, Faction faction, ref int rowcount, GameObject tierHolder, string description, string tooltiptext, ref float tieroffset)
    {
        GameObject _instance = GameObject.Instantiate(factionTierPrefab);
        GameObject _holder = _instance.transform.Find("Holder").gameObject;
        GameObject _tooltipRT = _instance.transform.Find("TooltipRect").gameObject;

        _instance.transform.SetParent(tierHolder.transform);
        _instance.transform.localPosition = new Vector3(0, -tieroffset, 0);
        _instance.transform.localScale = Vector3.one;

        FactionTierBox tierBox = new FactionTierBox();

        tierBox.instanceGO = _instance;
        tierBox.tier = tier;
        // The rowcount is the row's id: ClaimClick finds the row by it, and the tooltip link is
        // "tier_row_" plus it; the third tier row of a faction sits at y = -220.
        tierBox.rowcount = rowcount;
        tierBox.faction = faction;

        tierBox.tierIcon = _holder.transform.Find("TierIcon").GetComponent<Image>();
        tierBox.description = description;
        tierBox.descriptionText = _holder.transform.Find("Description").GetComponent<TextMeshProUGUI>();
        tierBox.claimedText = _holder.transform.Find("Claimed").GetComponent<TextMeshProUGUI>();
        tierBox.claimedText.text = "<color=" + VisualTweak.Green + ">Claimed</color>";
        tierBox.btnClaim = _holder.transform.Find("BtnClaim").GetComponent<ButtonUI>();
        tierBox.btnClaim.SetClickMethod(ClaimClick, rowcount);
        tierBox.btnClaim.InitializeTooltip("faction");

        tierBox.tooltiplink = "tier_row_" + rowcount;
        tooltip.AddLink("faction", tierBox.tooltiplink, tooltiptext, _instance, _tooltipRT);

        tieroffset += tierHeight;
        rowcount++;

        return tierBox;
    }

    /// <summary>
    /// Walks tiers 1 to MaxTier, skipping tier 0, and checks every container and status reward of
    /// each tier.
    /// </summary>
    int GetFactionActiveRewardCount(Faction faction, bool onlyVisible)
    {
        int _count = 0;

        for (int tier = 1; tier <= Faction.MaxTier; tier++)
        {
            foreach (FactionReward reward in faction.GetRewards(tier))
            {
                foreach (Container container in reward.GetContainers())
                {
                    List<ClaimReason> claimReasons = IsClaimButtonEnabled(tier, faction, container, null);
                    bool claimed = faction.IsClaimed(tier, container);

                    // With onlyVisible true this counts the rows CreateFactionBox would build
                    // under the current reward filter; these conditions must match the ones there,
                    // or a faction row could be built with no tiers or skipped while it has some.
                    if (onlyVisible)
                    {
                        if (!(rewardFilter == RewardFilter.HideClaimed && claimed) && !(rewardFilter == RewardFilter.HideInactive && (claimed || claimReasons.Count > 0)))
                            _count++;
                    }
                    else if (!claimed && claimReasons.Count == 0)
                        _count++;
                }
                foreach (Property status in reward.GetStatuses())
                {
                    List<ClaimReason> claimReasons = IsClaimButtonEnabled(tier, faction, null, status);
                    // A status counts as claimed only while it is also active on the caravan, so a
                    // claimed status that is no longer active is counted again.
                    bool claimed = faction.IsClaimed(tier, status) && game.caravan.HasStatus(status);

                    if (onlyVisible)
                    {
                        if (!(rewardFilter == RewardFilter.HideClaimed && claimed) && !(rewardFilter == RewardFilter.HideInactive && (claimed || claimReasons.Count > 0)))
                            _count++;
                    }
                    else if (!claimed && claimReasons.Count == 0)
                        _count++;
                }
            }
        }
        return _count;
    }

    /// <summary>
    /// Appends the faction tier as a Roman numeral of its absolute value, green when reputation is
    /// zero or above and red when negative; reputation -50 at tier -2 gives a red "II".
    /// </summary>
    string FormatFactionName(Faction faction)
    {
        string factionTierText = "";

        if (VisualTweak.ShowFactionTier)
        {
            int faction_rep = faction.GetReputation();
            int faction_tier = Mathf.Abs(faction.GetTier());
            int repOps = (faction_rep < 0 ? -1 : 1);

            string faction_color = (repOps == 1 ? VisualTweak.Green : VisualTweak.Red);
            factionTierText = " <color="+faction_color+">" + String.ToRoman(faction_tier) + "</color>";
        }

        
        return faction.GetName(false) + factionTierText;
    }

    /// <summary>
    /// Returns null without instantiating anything when no reward of the faction is visible, so the
    /// caller's offset and row count stay unchanged.
    /// </summary>
    FactionBox CreateFactionBox(Faction faction, ref float voffset, ref int rowcount)
    {
        if (GetFactionActiveRewardCount(faction, true) == 0)
            return null;

        GameObject _instance = GameObject.Instantiate(factionRowPrefab);
        GameObject _holder = _instance.transform.Find("Holder").gameObject;
        GameObject _tooltipRT = _instance.transform.Find("TooltipRect").gameObject;

        _instance.transform.SetParent(taskHolder.transform);
        _instance.transform.localPosition = new Vector3(0, -voffset, 0);
        _instance.transform.localScale = Vector3.one;

        FactionBox factionBox = new FactionBox();

        factionBox.faction = faction;
        factionBox.instanceGO = _instance;

        factionBox.icon = _holder.transform.Find("Icon").GetComponent<Image>();
        factionBox.title = _holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
        factionBox.title.text = FormatFactionName(faction);

        // Creating tiers
        GameObject tierHolderGO = _holder.transform.Find("TierHolder").gameObject;
        float tieroffset = 0f;

        for (int tier = 1; tier <= Faction.MaxTier; tier++)
        {
            // The tier rows are added to the shared tierBoxes list, not to the faction box; hidden
            // rewards are skipped with continue and take no space.
            foreach (FactionReward reward in faction.GetRewards(tier))
            {
                foreach (Container container in reward.GetContainers())
                {
                    List<ClaimReason> claimReasons = IsClaimButtonEnabled(tier, faction, container, null);
                    bool claimed = faction.IsClaimed(tier, container);

                    if (rewardFilter == RewardFilter.HideClaimed && claimed)
                        continue;
                    else if (rewardFilter == RewardFilter.HideInactive && (claimed || claimReasons.Count > 0))
                        continue;

                    FactionTierBox tierBox = CreateTierBox(tier, faction, ref rowcount, tierHolderGO, container.GetDescription(), container.GetTooltip(), ref tieroffset);

                    tierBox.container = container;
                    tierBoxes.Add(tierBox);
                }
                foreach (Property status in reward.GetStatuses())
                {
                    List<ClaimReason> claimReasons = IsClaimButtonEnabled(tier, faction, null, status);
                    bool claimed = faction.IsClaimed(tier, status) && game.caravan.HasStatus(status);

                    if (rewardFilter == RewardFilter.HideClaimed && claimed)
                        continue;
                    else if (rewardFilter == RewardFilter.HideInactive && (claimed || claimReasons.Count > 0))
                        continue;

                    FactionTierBox tierBox = CreateTierBox(tier, faction, ref rowcount, tierHolderGO, status.GetTitle(false), status.GetStatusTooltip(true, false), ref tieroffset);

                    tierBox.status = status;
                    tierBoxes.Add(tierBox);
                }
            }
        }

        // The faction's total height is its tier rows plus the fixed gap, which moves the next
        // faction row down.
        voffset += tieroffset + factionGap;

        Game.UpdateSprite(factionBox.icon, faction.GetIcon(), false, false, 1);

        // The lambda captures this faction, so each row's faction button opens its own faction.
        _holder.transform.Find("ButtonFaction").GetComponent<Button>().onClick.AddListener(() => {
            ClickFaction(faction);
        });

        factionBox.tooltiplink = "faction"+faction.GetUID();
        tooltip.AddLink("faction", factionBox.tooltiplink, faction.GetDescription(), _instance, _tooltipRT);

        return factionBox;
    }

    /// <summary>
    /// Returns 0, meaning no bottom icon, for rows without a task and for passenger tasks;
    /// otherwise the index comes from TaskTweak and the tooltip name is discarded.
    /// </summary>
    int GetFactionBottomIconIndex(TaskBox taskBox){
        if (taskBox.taskInstance == null)
            return 0;
        else if (taskBox.taskInstance.IsPassengerTask())
            return 0;
        
        string tooltipName = "";
        return TaskTweak.GetFactionBottomIconIndex( taskBox.taskInstance, out tooltipName, false );
    }
    
    /// <summary>
    /// Places a task row at -row * 180, so row 2 sits at y = -360, and fills its icon, text, tier
    /// and button.
    /// </summary>
    TaskBox         CreateTaskBox(int row, TaskInstance taskInstance, TaskInstance prevTaskInstance)
    {
        GameObject instance = GameObject.Instantiate(taskRowPrefab);
        GameObject holder = instance.transform.Find("Holder").gameObject;
        GameObject tooltipRT = instance.transform.Find("TooltipRect").gameObject;

        instance.transform.SetParent(taskHolder.transform);
        instance.transform.localPosition = new Vector3(0, -row * rowHeight, 0);
        instance.transform.localScale = Vector3.one;

        TaskBox taskBox = new TaskBox();

        taskBox.row = row;
        taskBox.instanceGO = instance;
        taskBox.taskInstance = taskInstance;

        taskBox.shadow = holder.transform.Find("Shadow").gameObject;
        taskBox.icon = holder.transform.Find("Icon").GetComponent<Image>();
        taskBox.tier = holder.transform.Find("Tier").GetComponent<TextMeshProUGUI>();
        taskBox.bottomIcon = holder.transform.Find("BottomIcon").GetComponent<TextMeshProUGUI>();
        taskBox.description = holder.transform.Find("Description").GetComponent<TextMeshProUGUI>();

        // The shadow is shown only on the first non-debt row right after a debt row, separating
        // debts from tasks.
        taskBox.shadow.SetActive(prevTaskInstance != null && prevTaskInstance.IsDebtTask() && !taskInstance.IsDebtTask());

        // Represent Faction Type With Icon
        Game.UpdateSprite(taskBox.icon, taskInstance.GetFactionIcon(), false, false, 1);
        taskBox.description.text = GetDescription(row, taskInstance);
        taskBox.tier.text = GetTier(taskInstance);

        int bottomIconIndex = GetFactionBottomIconIndex(taskBox);
        
        // The bottom icon is a sprite tag built from the index; it is left empty for index 0 and
        // for debt rows.
        taskBox.bottomIcon.text = bottomIconIndex != 0 && !taskInstance.IsDebtTask() ? "<sprite=\"icon_collector\" index=" + bottomIconIndex + ">" : "";

        taskBox.button = holder.transform.Find("Button").GetComponent<ButtonUI>();
        // The row index is the click parameter, resolved back to this box by GetTaskBoxByRow in
        // TaskClick.
        taskBox.button.SetClickMethod(TaskClick, row);
        taskBox.button.SetTitle(GetButtonTitle(taskInstance));
        taskBox.button.InitializeTooltip("faction");

        holder.transform.Find("ButtonFaction").GetComponent<Button>().onClick.AddListener(() => {
            ClickFaction(taskInstance.faction);
        });

        taskBox.tooltiplink = "task" + row;
        tooltip.AddLink("faction", taskBox.tooltiplink, taskInstance.FormatTooltip(), instance, tooltipRT);

        return taskBox;
    }

    /// <summary>
    /// Linear search by row id; returns null when no current row has that id.
    /// </summary>
    TaskBox GetTaskBoxByRow(int row)
    {
        foreach(TaskBox taskBox in taskBoxes)
            if(taskBox.row == row)
                return taskBox;
        return null;
    }

    /// <summary>
    /// Same lookup returning the task; CheckDestinationClick passes its result, which can be null,
    /// on to the chart.
    /// </summary>
    TaskInstance GetTaskInstaceByRow(int row)
    {
        foreach (TaskBox taskBox in taskBoxes)
            if (taskBox.row == row)
                return taskBox.taskInstance;
        return null;
    }

    bool CanGiveUp(TaskInstance taskInstance)
    {
        if (!taskInstance.CanGiveUp())
            return false;

        return true;
    }

    bool CanTurnIn(TaskInstance taskInstance)
    {
        if (!taskInstance.CanTurnIn())
            return false;

        return true;
    }

    bool CanPayDebt(TaskInstance taskInstance)
    {
        if (!taskInstance.CanPayDebt())
            return false;

        return true;
    }

    /// <summary>
    /// Adds two checks to the task's own rule: the per-faction active task cap, so 3 active tasks
    /// with a cap of 3 block it, and free cargo slots for tasks with a goods list, so 5 stacks with
    /// 4 free slots block it.
    /// </summary>
    bool CanTake(TaskInstance taskInstance)
    {
        if (!taskInstance.CanTake())
            return false;

        if (game.caravan.taskHolder.CountActiveFactionTasks(taskInstance.faction) >= TaskTweak.MaxActiveTasksForFaction(taskInstance.faction))
            return false;

        if (taskInstance.goodsList != null)
            if (taskInstance.GetStackCount() > game.caravan.cargo.GetFreeSlots())
                return false;

        return true;
    }

    /// <summary>
    /// Opens the leader panel, then the faction's page when the faction has been met, or the
    /// faction list when it has not; it only goes on when leaderUI is set after the open call.
    /// </summary>
    void            ClickFaction(Faction faction)
    {
        if (!OnTop())
            return;

        game.caravan.OpenLeaderUI(false);
        if (game.caravan.leaderUI)
        {
            if (faction.IsMet())
                game.caravan.leaderUI.OpenFaction(faction);
            else
                game.caravan.leaderUI.ClickFactions();
        }
    }

    /// <summary>
    /// Runs the row's action for the current category; every path that changes a task rebuilds the
    /// rows through RefreshTasks.
    /// </summary>
    void            TaskClick(int row)
    {
        if (!OnTop())
            return;

        game.caravan.InvalidateUI();

        taskBoxClick = GetTaskBoxByRow(row);

        switch (category)
        {
            case FactionCategory.Available:

                // Paying a debt rebuilds with refreshAvailable true, so the node refreshes its
                // available tasks before the list is built again.
                if (taskBoxClick.taskInstance.IsDebtTask())
                {
                    taskBoxClick.taskInstance.PayDebt();
                    RefreshTasks(true);
                }
                else if (CanTake(taskBoxClick.taskInstance))
                {
                    // Contraband tasks need confirmation first; ContinueTake runs on confirm and
                    // checks CanTake again.
                    if (taskBoxClick.taskInstance.HasContraband())
                        game.caravan.OpenBigMessageBoxUI("", TextTemplate.GetText(TextTemplateType.General, "TakeContrabandWarning", true), () => { ContinueTake(); });
                    else
                    {
                        taskBoxClick.taskInstance.Take();
                        RefreshTasks(true);
                    }
                }
                break;
            case FactionCategory.Active:

                if (CanTurnIn(taskBoxClick.taskInstance))
                {
                    taskBoxClick.taskInstance.TurnIn();
                    RefreshTasks(false);
                }
                else if (CanGiveUp(taskBoxClick.taskInstance))
                {
                    // The warning text has its %reputation% and %money% placeholders replaced with
                    // this task's penalties before the confirmation opens.
                    string btext = TextTemplate.GetText(TextTemplateType.General, "GiveUpWarning", true);
                    String.Replace(ref btext, "%reputation%", taskBoxClick.taskInstance.GetReputationPenalty(true));
                    String.Replace(ref btext, "%money%", taskBoxClick.taskInstance.GetTotalPenalty());
                    game.caravan.OpenMessageBoxUI(btext, () => { ContinueGiveUp(); });
                    break;
                }
                break;
            case FactionCategory.Rewards:
                RefreshTasks(false);
                break;
        }
    }

    /// <summary>
    /// Matches the rowcount given to the row by CreateTierBox; returns null when no current row has
    /// it.
    /// </summary>
    FactionTierBox  FindTierBox(int rowcount)
    {
        foreach(FactionTierBox tierBox in tierBoxes)
            if(tierBox.rowcount == rowcount)
                return tierBox;
        return null;
    }

    /// <summary>
    /// A click whose row is no longer in the list logs a warning and claims nothing.
    /// </summary>
    void ClaimClick(int rowcount)
    {
        FactionTierBox claimedTier = FindTierBox(rowcount);
        if(claimedTier == null){
            Debug.LogWarning("Cannot found claim row: " + rowcount);
            return;
        }
        claimedTier.Claim();
    }


    void            ContinueTake()
    {
        // duplicate validation if inventory state changed
        if (!CanTake(taskBoxClick.taskInstance))
            return;

        taskBoxClick.taskInstance.Take();
        RefreshTasks(true);
    }

    /// <summary>
    /// Runs after the give-up confirmation and checks again, since state may have changed while the
    /// message box was open.
    /// </summary>
    void ContinueGiveUp()
    {
        if (!CanGiveUp(taskBoxClick.taskInstance))
            return;

        taskBoxClick.taskInstance.GiveUp();
        RefreshTasks(false);
    }
    
    // event listeners

    public void                ButtonAvailable(bool isOn)
    {
        if (!OnTop() || !isOn)
            return;
        Console.ClickLog("faction.ButtonAvailable");
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        scroller.ScrollToTop(true);
        ShowAvailable();
        RefreshFilterButtons();
    }

    public void                ButtonActive(bool isOn)
    {
        if (!OnTop() || !isOn)
            return;
        Console.ClickLog("faction.ButtonActive");
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        scroller.ScrollToTop(true);
        ShowActive();
        RefreshFilterButtons();
    }

    void ButtonRewards(bool isOn)
    {
        if (!OnTop() || !isOn)
            return;
        Console.ClickLog("faction.ButtonRewards");
        game.caravan.InvalidateUI();
        game.sound.ClickSfx();
        scroller.ScrollToTop(true);
        ShowRewards();
        RefreshFilterButtons();
    }

    /// <summary>
    /// Filter and refresh button visibility and enabled state all derive from the current category;
    /// a refresh button is enabled only when its check returns Available.
    /// </summary>
    void RefreshFilterButtons()
    {
        filterFrame.SetActive(IsFilterFrameVisible());
        btnAllFilter.Visible(IsAllFilterButtonVisible());
        btnMercenaryFilter.Visible(IsMercenaryFilterButtonVisible());
        btnTradeFilter.Visible(IsTradeFilterButtonVisible());
        btnExplorerFilter.Visible(IsExplorerFilterButtonVisible());
        btnTradeRefresh.Visible(IsTradeRefreshButtonVisible());
        btnMercenaryRefresh.Visible(IsMercenaryRefreshButtonVisible());
        btnExplorerRefresh.Visible(IsExplorerRefreshButtonVisible());
        btnAllFilter.Enable(IsAllFilterButtonEnabled());
        btnMercenaryFilter.Enable(IsMercenaryFilterButtonEnabled());
        btnTradeFilter.Enable(IsTradeFilterButtonEnabled());
        btnExplorerFilter.Enable(IsExplorerFilterButtonEnabled());
        btnTradeRefresh.Enable(IsTradeRefreshButtonEnabled() == RefreshReason.Available);
        btnMercenaryRefresh.Enable(IsMercenaryRefreshButtonEnabled() == RefreshReason.Available);
        btnExplorerRefresh.Enable(IsExplorerRefreshButtonEnabled() == RefreshReason.Available);
    }

    void ButtonAllFilter()
    {

    }

    /// <summary>
    /// Checks again, deducts the Resourcefulness cost, starts the cooldown, has the node generate
    /// new trade tasks and rebuilds the list; on day 40 with a 7-day frequency, refresh is enabled
    /// again from day 47.
    /// </summary>
    void ButtonTradeRefresh()
    {
        if (IsTradeRefreshButtonEnabled() != RefreshReason.Available)
            return;
        Console.ClickLog("faction.ButtonTradeRefresh");
        int tradeRATaskPointsCost = FactionTweak.GetTradeTaskRefreshRFCost();
        game.caravan.AddProperty(Prop.Resourcefulness, -tradeRATaskPointsCost, false);
        tradeRefreshEnabledDay = game.calendar.GetDayStamp() + FactionTweak.GetTradeRefreshFreqDays();
        game.caravan.curNode.GenerateNewTasks(TaskType.Trade, false);
        FillTasks();
        RefreshFilterButtons();
    }

    void ButtonMercenaryRefresh()
    {
        if (IsMercenaryRefreshButtonEnabled() != RefreshReason.Available)
            return;
        Console.ClickLog("faction.ButtonMercenaryRefresh");
        int mercenaryRATaskPointsCost = FactionTweak.GetMercenaryTaskRefreshRFCost();
        game.caravan.AddProperty(Prop.Resourcefulness, -mercenaryRATaskPointsCost, false);
        mercenaryRefreshEnabledDay = game.calendar.GetDayStamp() + FactionTweak.GetMercenaryRefreshFreqDays();
        game.caravan.curNode.GenerateNewTasks(TaskType.Mercenary, false);
        FillTasks();
        RefreshFilterButtons();
    }

    void ButtonExplorerRefresh()
    {
        if (IsExplorerRefreshButtonEnabled() != RefreshReason.Available)
            return;
        Console.ClickLog("faction.ButtonExplorerRefresh");
        int explorerRATaskPointsCost = FactionTweak.GetExplorerTaskRefreshRFCost();
        game.caravan.AddProperty(Prop.Resourcefulness, -explorerRATaskPointsCost, false);
        explorerRefreshEnabledDay = game.calendar.GetDayStamp() + FactionTweak.GetExplorerRefreshFreqDays();
        game.caravan.curNode.GenerateNewTasks(TaskType.Exploration, false);
        FillTasks();
        RefreshFilterButtons();
    }

    /// <summary>
    /// Builds each refresh button's active tooltip, with %rf% and %freq% filled in, and an inactive
    /// tooltip chosen by the reason the button is disabled.
    /// </summary>
    void UpdateButtons()
    {
        var canRefreshTrade = IsTradeRefreshButtonEnabled();
        var canRefreshMercenary = IsMercenaryRefreshButtonEnabled();
        var canRefreshExplorer = IsExplorerRefreshButtonEnabled();

        string descriptionAvailableTasks = Tooltip.GetDescription("FactionTradeRefreshButton");

        descriptionAvailableTasks = descriptionAvailableTasks.Replace("%rf%", FactionTweak.GetTradeTaskRefreshRFCost().ToString());
        descriptionAvailableTasks = descriptionAvailableTasks.Replace("%freq%", FactionTweak.GetTradeRefreshFreqDays().ToString());

        string inactiveAvailableTasksDesc = "";
        if (canRefreshTrade == RefreshReason.Perk)
            inactiveAvailableTasksDesc = Tooltip.GetDescription("FactionRefreshDisabledButton");
        else if (canRefreshTrade == RefreshReason.RFCost)
            inactiveAvailableTasksDesc = Tooltip.GetDescription("FactionTradeRefreshDisabledRFButton");
        else if (canRefreshTrade != RefreshReason.Available)
        {
            inactiveAvailableTasksDesc = Tooltip.GetDescription("FactionTradeRefreshDisabledButton");
            inactiveAvailableTasksDesc = inactiveAvailableTasksDesc.Replace("%freq%", FactionTweak.GetTradeRefreshFreqDays().ToString());
            inactiveAvailableTasksDesc = inactiveAvailableTasksDesc.Replace("%remainingdays%", GetTradeRefreshRemainingDays().ToString());
        }

        string descriptionMercenaryTasks = Tooltip.GetDescription("FactionMercenaryRefreshButton");
        descriptionMercenaryTasks = descriptionMercenaryTasks.Replace("%rf%", FactionTweak.GetMercenaryTaskRefreshRFCost().ToString());
        descriptionMercenaryTasks = descriptionMercenaryTasks.Replace("%freq%", FactionTweak.GetMercenaryRefreshFreqDays().ToString());

        string inactiveMercenaryAvailableTasksDesc = "";
        if (canRefreshMercenary == RefreshReason.Perk)
            inactiveMercenaryAvailableTasksDesc = Tooltip.GetDescription("FactionRefreshDisabledButton");
        else if (canRefreshMercenary == RefreshReason.RFCost)
            inactiveMercenaryAvailableTasksDesc = Tooltip.GetDescription("FactionMercenaryRefreshDisabledRFButton");
        else if (canRefreshMercenary != RefreshReason.Available)
        {
            inactiveMercenaryAvailableTasksDesc = Tooltip.GetDescription("FactionMercenaryRefreshDisabledButton");
            inactiveMercenaryAvailableTasksDesc = inactiveMercenaryAvailableTasksDesc.Replace("%freq%", FactionTweak.GetMercenaryRefreshFreqDays().ToString());
            inactiveMercenaryAvailableTasksDesc = inactiveMercenaryAvailableTasksDesc.Replace("%remainingdays%", GetMercenaryRefreshRemainingDays().ToString());
        }

        string descriptionExplorerTasks = Tooltip.GetDescription("FactionExplorerRefreshButton");
        descriptionExplorerTasks = descriptionExplorerTasks.Replace("%rf%", FactionTweak.GetExplorerTaskRefreshRFCost().ToString());
        descriptionExplorerTasks = descriptionExplorerTasks.Replace("%freq%", FactionTweak.GetExplorerRefreshFreqDays().ToString());

        string inactiveExplorerAvailableTasksDesc = "";
        if (canRefreshExplorer == RefreshReason.Perk)
            inactiveExplorerAvailableTasksDesc = Tooltip.GetDescription("FactionRefreshDisabledButton");
        else if (canRefreshExplorer == RefreshReason.RFCost)
            inactiveExplorerAvailableTasksDesc = Tooltip.GetDescription("FactionExplorerRefreshDisabledRFButton");
        else if (canRefreshExplorer != RefreshReason.Available)
        {
            inactiveExplorerAvailableTasksDesc = Tooltip.GetDescription("FactionExplorerRefreshDisabledButton");
            inactiveExplorerAvailableTasksDesc = inactiveExplorerAvailableTasksDesc.Replace("%freq%", FactionTweak.GetExplorerRefreshFreqDays().ToString());
            inactiveExplorerAvailableTasksDesc = inactiveExplorerAvailableTasksDesc.Replace("%remainingdays%", GetExplorerRefreshRemainingDays().ToString());
        }

        btnAllFilter.UpdateTooltip(Tooltip.GetDescription("FactionAllFilterButton"));
        btnAllFilter.UpdateInactiveTooltip(Tooltip.GetDescription("FactionAllFilterDisabledButton"));
        btnMercenaryFilter.UpdateTooltip(Tooltip.GetDescription("FactionMercenaryFilterButton"));
        btnMercenaryFilter.UpdateInactiveTooltip(Tooltip.GetDescription("FactionMercenaryFilterDisabledButton"));
        btnTradeFilter.UpdateTooltip(Tooltip.GetDescription("FactionTradeFilterButton"));
        btnTradeFilter.UpdateInactiveTooltip(Tooltip.GetDescription("FactionTradeFilterDisabledButton"));
        btnExplorerFilter.UpdateTooltip(Tooltip.GetDescription("FactionExplorerFilterButton"));
        btnExplorerFilter.UpdateInactiveTooltip(Tooltip.GetDescription("FactionExplorerFilterDisabledButton"));
        btnTradeRefresh.UpdateTooltip(descriptionAvailableTasks);
        btnTradeRefresh.UpdateInactiveTooltip(inactiveAvailableTasksDesc);
        btnMercenaryRefresh.UpdateTooltip(descriptionMercenaryTasks);
        btnMercenaryRefresh.UpdateInactiveTooltip(inactiveMercenaryAvailableTasksDesc);
        btnExplorerRefresh.UpdateTooltip(descriptionExplorerTasks);
        btnExplorerRefresh.UpdateInactiveTooltip(inactiveExplorerAvailableTasksDesc);
    }

    /// <summary>
    /// The filter frame and type filter buttons show only in the Available and Active categories.
    /// </summary>
    bool IsFilterFrameVisible(){
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    bool IsAllFilterButtonVisible()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    bool IsMercenaryFilterButtonVisible()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    bool IsTradeFilterButtonVisible()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    bool IsExplorerFilterButtonVisible()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    bool IsAllFilterButtonEnabled()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }
    
    bool IsMercenaryFilterButtonEnabled()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }
    
    bool IsTradeFilterButtonEnabled()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        return true;
    }

    /// <summary>
    /// The explorer filter is also disabled when TaskTweak.ExplorationTasks is off.
    /// </summary>
    bool IsExplorerFilterButtonEnabled()
    {
        if (category != FactionCategory.Available && category != FactionCategory.Active)
            return false;
        if(!TaskTweak.ExplorationTasks)
            return false;
        return true;
    }

    /// <summary>
    /// The refresh buttons show only in the Available category.
    /// </summary>
    bool IsTradeRefreshButtonVisible()
    {
        if (category != FactionCategory.Available)
            return false;
        return true;
    }

    bool IsMercenaryRefreshButtonVisible()
    {
        if (category != FactionCategory.Available)
            return false;
        return true;
    }

    bool IsExplorerRefreshButtonVisible()
    {
        if (category != FactionCategory.Available)
            return false;
        return true;
    }

    /// <summary>
    /// The first failing check sets the reason, and UpdateButtons picks tooltip text from it, so
    /// reordering these checks changes which message players see.
    /// </summary>
    RefreshReason IsTradeRefreshButtonEnabled()
    {
        if (!TaskTweak.TradeTasks)
            return RefreshReason.NotImplemented;
        if (!OnTop())
            return RefreshReason.Unknown;
        if (!game.leader.HasPerk(Perk.GetExploit(), 1))
            return RefreshReason.Perk;
        // A stored day of 0 means no cooldown; otherwise refresh stays blocked until the day stamp
        // reaches the stored day.
        if (game.calendar.GetDayStamp() < tradeRefreshEnabledDay && tradeRefreshEnabledDay > 0)
            return RefreshReason.Freq;
        if (game.caravan.GetProperty(Prop.Resourcefulness) < FactionTweak.GetTradeTaskRefreshRFCost() )
            return RefreshReason.RFCost;

        return RefreshReason.Available;
    }

    RefreshReason IsMercenaryRefreshButtonEnabled()
    {
        if (!TaskTweak.MercenaryTasks)
            return RefreshReason.NotImplemented;
        if (!OnTop())
            return RefreshReason.Unknown;
        if (!game.leader.HasPerk(Perk.GetExploit(), 1))
            return RefreshReason.Perk;
        if (game.calendar.GetDayStamp() < mercenaryRefreshEnabledDay && mercenaryRefreshEnabledDay > 0)
            return RefreshReason.Freq;
        if (game.caravan.GetProperty(Prop.Resourcefulness) < FactionTweak.GetMercenaryTaskRefreshRFCost() )
            return RefreshReason.RFCost;

        return RefreshReason.Available;
    }

    RefreshReason IsExplorerRefreshButtonEnabled()
    {
        if (!TaskTweak.ExplorationTasks)
            return RefreshReason.NotImplemented;
        if (!OnTop())
            return RefreshReason.Unknown;
        if (!game.leader.HasPerk(Perk.GetExploit(), 1))
            return RefreshReason.Perk;
        if (game.calendar.GetDayStamp() < explorerRefreshEnabledDay && explorerRefreshEnabledDay > 0)
            return RefreshReason.Freq;
        if (game.caravan.GetProperty(Prop.Resourcefulness) < FactionTweak.GetExplorerTaskRefreshRFCost() )
            return RefreshReason.RFCost;

        return RefreshReason.Available;
    }

    /// <summary>
    /// Days left in the cooldown, clamped at 0: day 44 with a stored day of 47 gives 3, and day 50
    /// gives 0.
    /// </summary>
    int GetTradeRefreshRemainingDays()
    {
        int remaining = tradeRefreshEnabledDay - game.calendar.GetDayStamp();
        if (remaining < 0)
            remaining = 0;

        return remaining;
    }

    int GetMercenaryRefreshRemainingDays()
    {
        int remaining = mercenaryRefreshEnabledDay - game.calendar.GetDayStamp();
        if (remaining < 0)
            remaining = 0;

        return remaining;
    }

    int GetExplorerRefreshRemainingDays()
    {
        int remaining = explorerRefreshEnabledDay - game.calendar.GetDayStamp();
        if (remaining < 0)
            remaining = 0;

        return remaining;
    }

    /// <summary>
    /// In the Available category this cycles None, FactionName, TaskLevel, Relevant and back to
    /// None, then rebuilds; in other categories it only logs the order.
    /// </summary>
    void ButtonSortAvailable()
    {
        if (!OnTop())
            return;
        game.caravan.InvalidateUI();
        if (category == FactionCategory.Available)
        {
            if (sortingOrder == SortingOrder.None)
                sortingOrder = SortingOrder.FactionName;
            else if (sortingOrder == SortingOrder.FactionName)
                sortingOrder = SortingOrder.TaskLevel;
            else if (sortingOrder == SortingOrder.TaskLevel)
                sortingOrder = SortingOrder.Relevant;
            else if (sortingOrder == SortingOrder.Relevant)
                sortingOrder = SortingOrder.None;

            ShowAvailable();
        }
        Console.ClickLog("faction.ButtonSortAvailable " + sortingOrder.ToString());
    }

    /// <summary>
    /// In the Rewards category this cycles All, HideClaimed, HideInactive and back to All, then
    /// scrolls to the top and rebuilds the rewards.
    /// </summary>
    void ButtonFilterRewards()
    {
        if (!OnTop())
            return;
        game.caravan.InvalidateUI();
        if (category == FactionCategory.Rewards)
        {
            if (rewardFilter == RewardFilter.All)
                rewardFilter = RewardFilter.HideClaimed;
            else if (rewardFilter == RewardFilter.HideClaimed)
                rewardFilter = RewardFilter.HideInactive;
            else if (rewardFilter == RewardFilter.HideInactive)
                rewardFilter = RewardFilter.All;

            scroller.ScrollToTop(true);
            ShowRewards();
        }
        Console.ClickLog("faction.ButtonFilterRewards " + rewardFilter.ToString());
    }

    /// <summary>
    /// Rebuilds the current category; refreshAvailable first has the node refresh its available
    /// tasks of every type.
    /// </summary>
    public void RefreshTasks(bool refreshAvailable = false)
    {
        if (refreshAvailable)
            game.caravan.curNode.RefreshAvailTasks(TaskType.None, false);

        if (category == FactionCategory.Available)
            ShowAvailable();
        else if (category == FactionCategory.Active)
            ShowActive();
        else if (category == FactionCategory.Rewards)
            ShowRewards();
    }
    
    /// <summary>
    /// The category is set before FillTasks because FillTasks reads it to choose the list.
    /// </summary>
    void            ShowAvailable()
    {
        category = FactionCategory.Available;

        btnSortAvailable.Visible(true);
        btnFilterRewards.Visible(false);

        rewardDescription.gameObject.SetActive(false);

        FillTasks();

        // Setting isOn raises onValueChanged; when on top, ButtonAvailable then calls
        // ShowAvailable once more, where the isOn check stops any further calls.
        if (!btnAvailable.isOn)
            btnAvailable.isOn = true;
    }

    void            ShowActive()
    {
        category = FactionCategory.Active;

        btnSortAvailable.Visible(false);
        btnFilterRewards.Visible(false);

        rewardDescription.gameObject.SetActive(false);

        FillTasks();

        if (!btnActive.isOn)
            btnActive.isOn = true;
    }

    void ShowRewards()
    {
        category = FactionCategory.Rewards;

        btnSortAvailable.Visible(false);
        btnFilterRewards.Visible(true);

        rewardDescription.gameObject.SetActive(true);

        FillRewards();

        if (!btnRewards.isOn)
            btnRewards.isOn = true;
    }

    /// <summary>
    /// Fills the header from the node; it uses fields set by FindComponents, so it has to run after
    /// Awake.
    /// </summary>
    public void Init(Node node)
    {
        titleText.text = node.GetName();
        typeText.text = node.FormatPOIType();

        locationGO.GetComponent<Image>().sprite = node.LoadRegionImageAsset(true);
    }

    /// <summary>
    /// The panel counts as on top when the base UI reports it on top and neither the console nor
    /// the bug report is open; OnTop wraps this and gates every click and button state.
    /// </summary>
    public bool             IsTop()
    {
        return BaseUIEx.IsTop() && !Console.open && !BugReport.open;
    }

    /// <summary>
    /// Makes the panel visible from its first update, then runs tab logic, enables the faction
    /// tooltip page only while on top and refreshes each frame.
    /// </summary>
    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1;

        UpdateTab();

        Tooltip.ActivatePage("faction", OnTop());

        Refresh();
    }

    public bool             OnTop()
    {
        return IsTop();
    }

    /// <summary>
    /// Runs on a left click over the task viewport; the first row whose description has a hovered
    /// link decides the result.
    /// </summary>
    void CheckDestinationClick(){
        if (!Game.IsMouseOverObjectRect(canvas, taskMask)) return;
        foreach (TaskBox taskBox in taskBoxes){
            var linkID = RichText.GetHoverLink(taskBox.description);
            if(linkID.Length > 0){
                // A link such as "dest_2_abc" gives row 2 and UID "abc"; if the row number fails
                // to parse, TryParse leaves 0 and row 0's task is used.
                var linkData = linkID.Split('_');
                if(linkData.Length == 3){
                    if(linkData[0] == "dest"){
                        var _uid = linkData[2];
                        var _row = 0;
                        int.TryParse(linkData[1],out _row);
                        var taskInstance = GetTaskInstaceByRow(_row);
                        game.sound.ClickSfx();
                        game.caravan.OpenChartNode(_uid,taskInstance);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Button tooltips and filter states update whenever the caravan reports a pending refresh,
    /// even while covered; row states, destination clicks and scrolling only run while the panel is
    /// on top.
    /// </summary>
    void Refresh()
    {
        if (game.caravan.IsNeedRefresh())
        {
            UpdateButtons();
            RefreshFilterButtons();
        }

        if (OnTop())
        {
            if (game.caravan.IsNeedRefresh())
            {
                UpdateTaskBoxes();
                UpdateRewardBoxes();
            }

            if (Input.GetMouseButtonDown(0) && game.IsMouseOverUI(instance)) CheckDestinationClick();

            scroller.Update();
        }
    }
}
