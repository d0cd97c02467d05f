/*
 * Builds and drives a price comparison window: one row per tradeable goods item, one column per
 * settlement, with controls for sorting, paging, category filtering and price display. The
 * constructor finds every button and header in the prefab hierarchy, selects each one from the
 * static option fields, builds the goods rows and starts hidden. The option fields are static, so
 * choices such as sort order, display mode and the custom settlement grid carry over to the next
 * instance and can be saved and loaded. Column 0 shows a fixed first settlement. In sorted mode
 * the other columns page through a sorted list of reachable settlements; in collection mode every
 * column reads a slot of the chosen custom collection. Update rebuilds the settlement columns and
 * button states only when the caravan asks for a refresh, then handles scrolling and Escape while
 * the window is visible and on top.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Steamworks;

// PriceHistoryBox
public class PriceHistoryBox
{
    /// <summary>
    /// Kept equal to customSettlementCount: the collection buttons are found in the prefab, not
    /// counted from here.
    /// </summary>
    const int collectionCount = 5;
    /// <summary>
    /// Sets both sides of the custom grid: customSettlementCount collections of
    /// customSettlementCount slots each, so a saved grid holds 25 entries.
    /// </summary>
    const int customSettlementCount = 5;
    /// <summary>
    /// How far each arrow click moves the settlement columns, and how many columns from the end the
    /// right arrow stops.
    /// </summary>
    const int stepSettlementCount = 4;
    /// <summary>
    /// Vertical spacing of goods rows; also used to size the scroll area, so 12 rows give 2340
    /// units.
    /// </summary>
    const float rowHeight = 195.0f;
    /// <summary>
    /// Shift applied to the first column in sorted mode so the column header lines up with the
    /// extra settlement header; collection mode uses 0.
    /// </summary>
    const float firstColumnOffsetAdjust = -60.0f;

    /// <summary>
    /// Owner of this window; closing calls into it, and it also holds the refresh prices box
    /// checked by IsTop.
    /// </summary>
    ChartUI chartui;
    GameObject instance;
    Tooltip tooltip;
    Canvas canvas;
    Canvas parentCanvas;
    /// <summary>
    /// Mirrors the active state of instance; Show and Toggle must keep the two in step.
    /// </summary>
    bool visible;

    Scroller scroller;

    GameObject historyMask;
    GameObject historyHolder;

    ButtonUI buttonClose;
    ButtonUI buttonMinimize;

    ButtonUI buttonLeftArrow;
    ButtonUI buttonRightArrow;

    GameObject headerCustom;
    GameObject headerSortBy;
    GameObject headerCollection;
    GameObject headerDisplayPrice;
    ButtonUI buttonSorted;
    ButtonUI buttonCustom;

    ButtonUI buttonDistance;
    ButtonUI buttonDate;
    ButtonUI buttonName;

    ButtonUI buttonFull;
    ButtonUI buttonDifference;

	ButtonUI buttonStack;

	ButtonUI buttonCatAll;
    ButtonUI buttonCatCraft;
    ButtonUI buttonCatFood;
    ButtonUI buttonCatMetal;
    ButtonUI buttonCatRaw;

    /// <summary>
    /// Holds only the collection buttons that exist in the prefab, up to 16; button i selects
    /// collectionIdx i - 1.
    /// </summary>
    List<ButtonUI> buttonCollections;

    /// <summary>
    /// Header 0 is the fixed first settlement column; the rest follow the paged settlement list in
    /// order.
    /// </summary>
    List<PriceHistoryColumnHeader> columnHeaders;

    /// <summary>
    /// Settlement for column 0 in sorted mode; it is left out of settlementList so it never shows
    /// twice.
    /// </summary>
    Node firstRowSettlement;

    /// <summary>
    /// Index into settlementList of the settlement shown in column 1; column c shows
    /// settlementList[leftSettlementIdx + c - 1].
    /// </summary>
    int leftSettlementIdx;

    List<PriceHistoryRow> priceHistoryRows = new List<PriceHistoryRow>();
    /// <summary>
    /// Rebuilt by UpdateSettlementList in sorted mode only; collection mode leaves the last list in
    /// place.
    /// </summary>
    List<Node> settlementList = new List<Node>();

    // Static variables
    public static List<List<Node>> customSettlements = new List<List<Node>>();
    /// <summary>
    /// Zero-based index of the active custom collection, used as the first index of
    /// customSettlements.
    /// </summary>
    public static int collectionIdx = 0;
    /// <summary>
    /// False shows the sorted, paged settlements; true shows the active custom collection.
    /// </summary>
    public static bool collectionMode = false;
    public static SettlementSortBy settlementSortBy = SettlementSortBy.Distance;
    public static bool differencePrices = false;
	public static bool stackPrice = false;
    public static GoodsCatGroup goodsCatGroup = GoodsCatGroup.All;

    // Static objects
    static GameObject priceHistoryRowPrefab;

    /// <summary>
    /// Reads the static option fields to preselect every toggle, so construction restores the last
    /// state. The order matters: columnHeaders and scroller must exist before
    /// BuildPriceHistoryRows, which calls UpdateAdjust on the first header and scrolls the
    /// scroller.
    /// </summary>
    public PriceHistoryBox(ChartUI chartui, Canvas parentCanvas, GameObject instance, Tooltip tooltip)
    {
        this.chartui = chartui;
        this.instance = instance;
        this.tooltip = tooltip;
        this.parentCanvas = parentCanvas;

        this.canvas = instance.GetComponent<Canvas>();

        // Keeps a grid that is already filled, for example one loaded from a save, and only
        // creates an empty 5 by 5 grid when none exists.
        ResetCustomSettlements();

        // The row prefab is loaded once and cached in a static field for all instances.
        if (!priceHistoryRowPrefab) priceHistoryRowPrefab = Resources.Load<GameObject>("Chart/Prefab/PriceHistoryRow");

        GameObject back = instance.transform.Find("Holder").gameObject.transform.Find("Back").gameObject;

        this.buttonClose = back.transform.Find("ButtonClose").GetComponent<ButtonUI>();
        this.buttonClose.SetClickMethod(ClickClose);
        this.buttonClose.InitializeTooltip("pricehistory", true);

        this.buttonMinimize = back.transform.Find("ButtonMinimize").GetComponent<ButtonUI>();
        this.buttonMinimize.SetClickMethod(ClickMinimize);

        this.buttonLeftArrow = back.transform.Find("ButtonLeftArrow").GetComponent<ButtonUI>();
        this.buttonLeftArrow.SetClickMethod(ClickLeft);
        this.buttonLeftArrow.InitializeTooltip("pricehistory", true);

        this.buttonRightArrow = back.transform.Find("ButtonRightArrow").GetComponent<ButtonUI>();
        this.buttonRightArrow.SetClickMethod(ClickRight);
        this.buttonRightArrow.InitializeTooltip("pricehistory", true);

        this.headerCustom = back.transform.Find("HeaderCustom").gameObject;
        this.headerSortBy = back.transform.Find("HeaderSortBy").gameObject;
        this.headerCollection = back.transform.Find("HeaderCollection").gameObject;
        this.headerDisplayPrice = back.transform.Find("HeaderDisplayPrice").gameObject;

        this.buttonSorted = headerCustom.transform.Find("ButtonSorted").GetComponent<ButtonUI>();
        this.buttonSorted.SetToggleMode(true, "CustomGroup");
        // Sends 1 for the sorted view; ToggleCustomGroup treats any other value as collection
        // mode.
        this.buttonSorted.SetClickMethod(ToggleCustomGroup, 1);
        this.buttonSorted.InitializeTooltip("pricehistory", true);
        this.buttonSorted.UpdateTooltip(Tooltip.GetDescription("PriceHistorySortedButton"));
        this.buttonSorted.Select(!PriceHistoryBox.collectionMode);

        this.buttonCustom = headerCustom.transform.Find("ButtonCustom").GetComponent<ButtonUI>();
        this.buttonCustom.SetToggleMode(true, "CustomGroup");
        this.buttonCustom.SetClickMethod(ToggleCustomGroup, 2);
        this.buttonCustom.InitializeTooltip("pricehistory", true);
        this.buttonCustom.UpdateTooltip(Tooltip.GetDescription("PriceHistoryCustomButton"));
        this.buttonCustom.Select(PriceHistoryBox.collectionMode);

        this.buttonDistance = headerSortBy.transform.Find("ButtonDistance").GetComponent<ButtonUI>();
        this.buttonDistance.SetToggleMode(true, "SortByGroup");
        this.buttonDistance.SetClickMethod(ToggleSortByGroup, 0);
        this.buttonDistance.InitializeTooltip("pricehistory", true);
        this.buttonDistance.UpdateTooltip(Tooltip.GetDescription("PriceHistoryDistanceButton"));
        this.buttonDistance.Select(PriceHistoryBox.settlementSortBy == SettlementSortBy.Distance);

        this.buttonDate = headerSortBy.transform.Find("ButtonDate").GetComponent<ButtonUI>();
        this.buttonDate.SetToggleMode(true, "SortByGroup");
        this.buttonDate.SetClickMethod(ToggleSortByGroup, 1);
        this.buttonDate.InitializeTooltip("pricehistory", true);
        this.buttonDate.UpdateTooltip(Tooltip.GetDescription("PriceHistoryPriceDateButton"));
        this.buttonDate.Select(PriceHistoryBox.settlementSortBy == SettlementSortBy.PriceDate);

        this.buttonName = headerSortBy.transform.Find("ButtonName").GetComponent<ButtonUI>();
        this.buttonName.SetToggleMode(true, "SortByGroup");
        this.buttonName.SetClickMethod(ToggleSortByGroup, 2);
        this.buttonName.InitializeTooltip("pricehistory", true);
        this.buttonName.UpdateTooltip(Tooltip.GetDescription("PriceHistoryNameButton"));
        this.buttonName.Select(PriceHistoryBox.settlementSortBy == SettlementSortBy.Name);

        this.buttonCollections = new List<ButtonUI>();
        // Stops at the first missing ButtonCollectionN, so the prefab decides how many collection
        // buttons exist, at most 16.
        for (int i = 1; i <= 16; i++)
        {
            if (!headerCollection.transform.Find("ButtonCollection" + i.ToString())) break;

            ButtonUI button = headerCollection.transform.Find("ButtonCollection" + i.ToString()).GetComponent<ButtonUI>();
            button.SetToggleMode(true, "CollectionGroup");
            button.SetClickMethod(ToggleCollectionGroup, i);
            button.InitializeTooltip("pricehistory", true);
            button.UpdateTooltip("Collection " + i.ToString());
            // Buttons are numbered from 1 and collectionIdx from 0, so button 1 is selected when
            // collectionIdx is 0.
            button.Select(i == PriceHistoryBox.collectionIdx + 1);

            this.buttonCollections.Add(button);
        }

        this.buttonFull = headerDisplayPrice.transform.Find("ButtonFull").GetComponent<ButtonUI>();
        this.buttonFull.SetToggleMode(true, "DisplayPriceGroup");
        this.buttonFull.SetClickMethod(ToggleDisplayPriceGroup, 1);
        this.buttonFull.InitializeTooltip("pricehistory", true);
        this.buttonFull.UpdateTooltip(Tooltip.GetDescription("PriceHistoryFullButton"));
        this.buttonFull.Select(!PriceHistoryBox.differencePrices);

        this.buttonDifference = headerDisplayPrice.transform.Find("ButtonDifference").GetComponent<ButtonUI>();
        this.buttonDifference.SetToggleMode(true, "DisplayPriceGroup");
        this.buttonDifference.SetClickMethod(ToggleDisplayPriceGroup, 2);
        this.buttonDifference.InitializeTooltip("pricehistory", true);
        this.buttonDifference.UpdateTooltip(Tooltip.GetDescription("PriceHistoryDifferenceButton"));
        this.buttonDifference.Select(PriceHistoryBox.differencePrices);

		this.buttonStack = headerDisplayPrice.transform.Find("ButtonStack").GetComponent<ButtonUI>();
		// Toggles alone, with no group, so it flips its own state rather than swapping with
		// another button.
		this.buttonStack.SetToggleMode(true);
		this.buttonStack.SetClickMethod(ToggleStack);
		this.buttonStack.InitializeTooltip("pricehistory", true);
		this.buttonStack.UpdateTooltip( Tooltip.GetDescription("PriceHistoryStackButton"));
		this.buttonStack.Select(PriceHistoryBox.stackPrice);
        
        this.columnHeaders = new List<PriceHistoryColumnHeader>();
        // Like the collection buttons, headers Col1Header to Col10Header are taken in order until
        // one is missing. Header i is built with the number i.
        for (int i = 1; i <= 10; i++)
        {
            if (!back.transform.Find("Col" + i.ToString() + "Header")) break;

            GameObject holder = back.transform.Find("Col" + i.ToString() + "Header/Holder").gameObject;

            PriceHistoryColumnHeader pch = new PriceHistoryColumnHeader(this, instance, holder, tooltip, i);
            this.columnHeaders.Add(pch);
        }

        GameObject goodsFilter = back.transform.Find("GoodsFilter").gameObject;

        this.buttonCatAll = goodsFilter.transform.Find("ButtonCatAll").GetComponent<ButtonUI>();
        buttonCatAll.SetToggleMode(true, "CatFilter");
        // The enum value is passed as the click argument and cast back in ToggleCatFilter, so each
        // button maps to its own GoodsCatGroup.
        buttonCatAll.SetClickMethod(ToggleCatFilter, (int)GoodsCatGroup.All);
        buttonCatAll.InitializeTooltip("pricehistory", true);
        buttonCatAll.UpdateTooltip(Tooltip.GetDescription("MarketAllButton"));
        buttonCatAll.Select(PriceHistoryBox.goodsCatGroup == GoodsCatGroup.All);

        this.buttonCatFood = goodsFilter.transform.Find("ButtonCatFood").GetComponent<ButtonUI>();
        buttonCatFood.SetToggleMode(true, "CatFilter");
        buttonCatFood.SetClickMethod(ToggleCatFilter, (int)GoodsCatGroup.Foods);
        buttonCatFood.InitializeTooltip("pricehistory", true);
        buttonCatFood.UpdateTooltip(Tooltip.GetDescription("MarketFoodButton"));
        buttonCatFood.Select(PriceHistoryBox.goodsCatGroup == GoodsCatGroup.Foods);

        this.buttonCatRaw = goodsFilter.transform.Find("ButtonCatRaw").GetComponent<ButtonUI>();
        buttonCatRaw.SetToggleMode(true, "CatFilter");
        buttonCatRaw.SetClickMethod(ToggleCatFilter, (int)GoodsCatGroup.Raw);
        buttonCatRaw.InitializeTooltip("pricehistory", true);
        buttonCatRaw.UpdateTooltip(Tooltip.GetDescription("MarketRawButton"));
        buttonCatRaw.Select(PriceHistoryBox.goodsCatGroup == GoodsCatGroup.Raw);

        this.buttonCatMetal = goodsFilter.transform.Find("ButtonCatMetal").GetComponent<ButtonUI>();
        buttonCatMetal.SetToggleMode(true, "CatFilter");
        buttonCatMetal.SetClickMethod(ToggleCatFilter, (int)GoodsCatGroup.Metals);
        buttonCatMetal.InitializeTooltip("pricehistory", true);
        buttonCatMetal.UpdateTooltip(Tooltip.GetDescription("MarketMetalButton"));
        buttonCatMetal.Select(PriceHistoryBox.goodsCatGroup == GoodsCatGroup.Metals);

        this.buttonCatCraft = goodsFilter.transform.Find("ButtonCatCraft").GetComponent<ButtonUI>();
        buttonCatCraft.SetToggleMode(true, "CatFilter");
        buttonCatCraft.SetClickMethod(ToggleCatFilter, (int)GoodsCatGroup.Crafted);
        buttonCatCraft.InitializeTooltip("pricehistory", true);
        buttonCatCraft.UpdateTooltip(Tooltip.GetDescription("MarketCraftButton"));
        buttonCatCraft.Select(PriceHistoryBox.goodsCatGroup == GoodsCatGroup.Crafted);
        
        // Runs after all five category buttons exist, because it selects one of them.
        UpdateFilterButtons();

        this.historyMask = back.transform.Find("HistoryMask").gameObject;
        this.historyHolder = back.transform.Find("HistoryMask/Content").gameObject;

        // Created before the rows are built, because BuildPriceHistoryRows scrolls it to the top
        // and sets its content height.
        this.scroller = new Scroller(canvas, historyMask, -1, 150, .04f, null);
        this.scroller.Initialize();

        // Column 0 starts at the settlement the caravan is in or near; leftSettlementIdx 0 shows
        // the start of the sorted list.
        this.firstRowSettlement = GetFirstRowSettlement();
        this.leftSettlementIdx = 0;

        BuildPriceHistoryRows();

        // The window starts hidden; Toggle or Show(true) opens it.
        Show(false);
    }

    /// <summary>
    /// Picks the settlement for column 0 from GetAvailableSettlements. Returns null when that list
    /// is empty.
    /// </summary>
    Node GetFirstRowSettlement()
    {
        // Get any settlement
        List<Node> settlements = GetAvailableSettlements();

        // Get the closest settlement
        Node minDistanceSettlement = null;
        // Start value for the closest search, so a settlement further away than this is never
        // picked.
        float minDistance = 1000000000.0f;

        // Checked in order of preference: the settlement the caravan stands on, then the one it is
        // near, then the closest by movement distance.
        Node curNode = Game.game.caravan.curNode;

        // If the player is at one of the settlements, use that one
        foreach (Node node in settlements)
            if (curNode == node) return node;
        
        // First try finding a settlement that is near us
        foreach (Node node in settlements)
            if (curNode.nearSettlement.node == node) return node;

        // Else, use the closest settlement
        foreach (Node node in settlements)
        {
            // Strict less-than keeps the first settlement found when two are the same distance
            // away.
            float distance = curNode.GetMovementDistanceFrom(node);
            if (distance < minDistance)
            {
                minDistance = distance;
                minDistanceSettlement = node;
            }
        }

        return minDistanceSettlement;
    }

    // Custom settlement functions
    public static void ResetCustomSettlements(bool force = false)
    {
        // Don't do anything if we already have settlements
        if (PriceHistoryBox.customSettlements.Count > 0 && !force) return;

        // With force set, any existing grid is replaced, which clears every slot to null.
        PriceHistoryBox.customSettlements = new List<List<Node>>();
        for (int i = 0; i < customSettlementCount; i++)
        {
            PriceHistoryBox.customSettlements.Add(new List<Node>());
            for (int j = 0; j < customSettlementCount; j++) PriceHistoryBox.customSettlements[i].Add(null);
        }
    }

    /// <summary>
    /// Restores the grid from the row-major UID list written by SaveCustomSettlements. It resets
    /// first, so null or wrongly sized input leaves an empty grid instead of a partial one.
    /// </summary>
    public static void LoadCustomSettlements(List<string> uids)
    {
        PriceHistoryBox.ResetCustomSettlements(true);

        // Safety check
        if (uids == null) return;
        // Exactly 25 entries are needed; k runs over them in the same row-major order used for
        // saving.
        if (uids.Count != customSettlementCount * customSettlementCount) return;

        int k = 0;
        for (int i = 0; i < customSettlementCount; i++)
            for (int j = 0; j < customSettlementCount; j++)
                PriceHistoryBox.customSettlements[i][j] = Node.FindByUID(uids[k++]);
    }

    /// <summary>
    /// Stores a saved category filter; Unknown falls back to All so UpdateFilterButtons always has
    /// a button to select.
    /// </summary>
    public static void LoadGoodsCatGroup(GoodsCatGroup _goodsCatGroup)
    {
        PriceHistoryBox.goodsCatGroup = _goodsCatGroup;

        // Disallow option 0
        if (PriceHistoryBox.goodsCatGroup == GoodsCatGroup.Unknown) PriceHistoryBox.goodsCatGroup = GoodsCatGroup.All;

    }

    /// <summary>
    /// Writes one entry per slot in row-major order, 25 in all. Empty slots still get an entry, so
    /// positions line up and LoadCustomSettlements accepts the list's size.
    /// </summary>
    public static List<string> SaveCustomSettlements()
    {
        List<string> uids = new List<string>();

        foreach (var customSettlement in PriceHistoryBox.customSettlements)
            foreach (Node node in customSettlement) uids.Add(node ? node.GetUID() : "");

        return uids;
    }

    public static void ResetFilters()
    {
        goodsCatGroup = GoodsCatGroup.All;
    }

    /// <summary>
    /// Selects the button for the current category; a value with no case selects nothing.
    /// </summary>
    void UpdateFilterButtons()
    {
        switch (PriceHistoryBox.goodsCatGroup)
        {
            case GoodsCatGroup.All:
                buttonCatAll.Select(true);
                break;

            case GoodsCatGroup.Crafted:
                buttonCatCraft.Select(true);
                break;

            case GoodsCatGroup.Foods:
                buttonCatFood.Select(true);
                break;

            case GoodsCatGroup.Metals:
                buttonCatMetal.Select(true);
                break;

            case GoodsCatGroup.Raw:
                buttonCatRaw.Select(true);
                break;
        }
    }

    /// <summary>
    /// The category decides which goods get rows, so a change rebuilds every row.
    /// </summary>
    void ToggleCatFilter(int filter)
    {
        PriceHistoryBox.goodsCatGroup = (GoodsCatGroup)filter;

        Console.ClickLog("pricehistory.ToggleCatFilter(" + PriceHistoryBox.goodsCatGroup + ")");

        this.BuildPriceHistoryRows();
    }

    /// <summary>
    /// Instantiates one row and stacks it below the previous one: idx 3 sits at y = -585.
    /// </summary>
    PriceHistoryRow CreatePriceHistoryRow(Goods goods, int idx)
    {
        GameObject instance = GameObject.Instantiate(priceHistoryRowPrefab);
        GameObject holder = instance.transform.Find("Holder").gameObject;

        // The row is parented first, so the position and scale that follow are in the content
        // holder's local space.
        instance.transform.SetParent(historyHolder.transform);
        instance.transform.localPosition = new Vector3(0, -idx * rowHeight, 0);
        instance.transform.localScale = Vector3.one;

        PriceHistoryRow pr = new PriceHistoryRow(this.chartui, this, instance, holder, this.tooltip, goods, idx);

        return pr;
    }

    /// <summary>
    /// Each row destroys its own objects; the list is then cleared so no destroyed row is updated
    /// again.
    /// </summary>
    public void DestroyPriceHistoryRows()
    {
        foreach (PriceHistoryRow pr in this.priceHistoryRows) pr.Destroy();
        this.priceHistoryRows.Clear();
    }

    /// <summary>
    /// Rebuilds every row from scratch: random goods are dropped, the rest sorted by name, then
    /// filtered by category.
    /// </summary>
    void BuildPriceHistoryRows()
    {
        this.DestroyPriceHistoryRows();
        
        int idx = 0;

        List<Goods> goodsPool = new List<Goods>();
		foreach (Goods goods in Goods.GetPool(false)) if (!goods.IsRandom()) goodsPool.Add(goods);
		goodsPool.Sort((a, b) => a.GetName().CompareTo(b.GetName()));

        foreach (Goods goods in goodsPool)
        {
            // Filtered goods do not advance idx, so rows stay packed with no gaps.
            if (goodsCatGroup != GoodsCatGroup.All && goods.GetCategoryGroup() != goodsCatGroup) continue;

            PriceHistoryRow pr = this.CreatePriceHistoryRow(goods, idx++);
            this.priceHistoryRows.Add(pr);
        }

        // Needed because new rows start unshifted; this applies the current first column offset to
        // them.
        UpdateAdjust();

        scroller.ScrollToTop(true);
        // Content height follows the number of rows actually built, so the scroll range shrinks
        // with the filter.
        scroller.UpdateHeight(idx * rowHeight);
    }

    void ClickClose()
    {
        // Closes the whole chart through its owner, not just this box; Escape in Update uses the
        // same path.
        chartui.Kill();
    }

    void ClickMinimize()
    {
        // Only hides the box; fields and static options stay as they are for the next Show or
        // Toggle.
        Show(false);
    }

    void ClickLeft()
    {
        StepSettlements(-stepSettlementCount);
    }

    void ClickRight()
    {
        StepSettlements(stepSettlementCount);
    }

    /// <summary>
    /// Only sets the mode and the column offset. Headers, columns and buttons change on the next
    /// refresh through UpdateMatrix and UpdateButtons.
    /// </summary>
    void ToggleCustomGroup(int idx)
    {
        PriceHistoryBox.collectionMode = (idx == 1 ? false : true);

        UpdateAdjust();
    }

    void UpdateAdjust()
    {
        // So, in custom/collection mode, there is no settlement header to shift. However we don't want the header to move, so we need to shift the header.
        // Ugly, but without larger scale refactoring this is the only way until we have an other way to shift the header
        float adjust = PriceHistoryBox.collectionMode ? 0.0f : firstColumnOffsetAdjust;

        columnHeaders[0].AdjustPosition(adjust);
        foreach (PriceHistoryRow pr in priceHistoryRows) pr.priceHistoryColumns[0].AdjustPosition(adjust);
    }

    /// <summary>
    /// The Distance, Date and Name buttons pass 0, 1 and 2, cast straight to SettlementSortBy.
    /// Paging goes back to the start because the new order changes which settlements follow column
    /// 0.
    /// </summary>
    void ToggleSortByGroup(int idx)
    {
        PriceHistoryBox.settlementSortBy = (SettlementSortBy)idx;
        leftSettlementIdx = 0;
    }

    /// <summary>
    /// Button 1 shows full prices and button 2 shows differences; IsDifferencePrices reports the
    /// choice.
    /// </summary>
    void ToggleDisplayPriceGroup(int idx)
    {
        PriceHistoryBox.differencePrices = (idx == 2);
    }
	/// <summary>
	/// Flips the stack option and swaps the tooltip to name the current mode.
	/// </summary>
	void ToggleStack()
	{
		PriceHistoryBox.stackPrice = !PriceHistoryBox.stackPrice;
		if (PriceHistoryBox.stackPrice)
		{
			this.buttonStack.UpdateTooltip( Tooltip.GetDescription("PriceHistoryStackButton"));
		}
		else
		{
			this.buttonStack.UpdateTooltip( Tooltip.GetDescription("PriceHistoryPieceButton"));
		}
	}

    /// <summary>
    /// Converts the 1-based button number to a 0-based collectionIdx.
    /// </summary>
    void ToggleCollectionGroup(int collection)
    {
        PriceHistoryBox.collectionIdx = (collection - 1);
    }

    public bool IsDifferencePrices()
    {
        return PriceHistoryBox.differencePrices;
    }

	public bool IsStackPrice()
    {
		return PriceHistoryBox.stackPrice;
	}

    /// <summary>
    /// Sets the flag and the active state together so IsVisible matches what is on screen.
    /// </summary>
    public void Show(bool show)
    {
        this.visible = show;
        this.instance.SetActive(show);
    }

    public void Toggle()
    {
        this.visible = !this.visible;
        this.instance.SetActive(this.visible);
    }

    public bool IsCollectionMode()
    {
        return PriceHistoryBox.collectionMode;
    }

    public bool IsVisible()
    {
        return this.visible;
    }

    // Actual button visiblity/enabled/disabled codes that can be different from buttons being visible on not
    bool IsCustomGroupVisible() { return true; }
    bool IsSortByGroupVisible() { return true; }
    bool IsDisplayPriceGroupVisible() { return true; }
	bool IsButtonStackVisible() { return true; }
	bool IsCloseButtonVisible() { return true; }
    /// <summary>
    /// The arrows page settlementList, which collection mode does not use, so they are hidden
    /// there.
    /// </summary>
    bool IsLeftArrowVisible() { if (PriceHistoryBox.collectionMode) return false; return true; }
    bool IsRightArrowVisible() { if (PriceHistoryBox.collectionMode) return false; return true; }
    bool IsMinimizeButtonVisible() { return true; }

    bool IsCustomGroupEnabled() { if (!IsTop()) return false; return true; }
    bool IsSortByGroupEnabled() { if (!IsTop()) return false; return true; }
    bool IsDisplayPriceGroupEnabled() { if (!IsTop()) return false; return true; }
	bool IsButtonStackEnabled() { if (!IsTop()) return false; return true; }
	bool IsCloseButtonEnabled() { if (!IsTop()) return false; return true; }
    /// <summary>
    /// Disabled at the first page, where stepping left would go below index 0.
    /// </summary>
    bool IsLeftArrowEnabled() { if (!IsTop()) return false; if (PriceHistoryBox.collectionMode) return false; if (leftSettlementIdx == 0) return false; return true; }
    /// <summary>
    /// Disabled once fewer than four settlements are left: with 10 settlements, leftSettlementIdx 6
    /// or more disables it.
    /// </summary>
    bool IsRightArrowEnabled() { if (!IsTop()) return false; if (PriceHistoryBox.collectionMode) return false; if (leftSettlementIdx >= settlementList.Count - stepSettlementCount) return false; return true; }
    bool IsMinimizeButtonEnabled() { if (!IsTop()) return false; return true; }

    bool IsCargoFilterEnabled() { if (!IsTop()) return false; return true; }
    bool IsCargoFilterVisible() { return true; }

    /// <summary>
    /// The box counts as on top only while the refresh prices box is hidden and this canvas sorts
    /// just below BaseUI.order. Every Enabled check and Update's input handling depend on this.
    /// </summary>
    public bool IsTop()
    {
        if (chartui.refreshPricesBox.IsVisible()) return false;
        if (visible) return (canvas.sortingOrder == BaseUI.order - 1);
        return false;
    }

    /// <summary>
    /// Sort-by and collection headers are shown one at a time depending on the mode. Enabled states
    /// are then worked out from IsTop and the paging position.
    /// </summary>
    void UpdateButtons()
    {
        this.headerCustom.SetActive(true);
        this.headerSortBy.SetActive(!PriceHistoryBox.collectionMode);
        this.headerCollection.SetActive(PriceHistoryBox.collectionMode);
        this.headerDisplayPrice.SetActive(true);

        this.buttonSorted.Visible(IsCustomGroupVisible());
        this.buttonCustom.Visible(IsCustomGroupVisible());
        this.buttonDistance.Visible(IsSortByGroupVisible());
        this.buttonDate.Visible(IsSortByGroupVisible());
        this.buttonName.Visible(IsSortByGroupVisible());
        this.buttonFull.Visible(IsDisplayPriceGroupVisible());
        this.buttonDifference.Visible(IsDisplayPriceGroupVisible());
		this.buttonStack.Visible(IsButtonStackVisible());

		this.buttonClose.Visible(IsCloseButtonVisible());
        this.buttonLeftArrow.Visible(IsLeftArrowVisible());
        this.buttonRightArrow.Visible(IsRightArrowVisible());
        this.buttonMinimize.Visible(IsMinimizeButtonVisible());

        this.buttonCatAll.Visible(IsCargoFilterVisible());
        this.buttonCatCraft.Visible(IsCargoFilterVisible());
        this.buttonCatFood.Visible(IsCargoFilterVisible());
        this.buttonCatMetal.Visible(IsCargoFilterVisible());
        this.buttonCatRaw.Visible(IsCargoFilterVisible());

        this.buttonSorted.Enable(IsCustomGroupEnabled());
        this.buttonCustom.Enable(IsCustomGroupEnabled());
        this.buttonDistance.Enable(IsSortByGroupEnabled());
        this.buttonDate.Enable(IsSortByGroupEnabled());
        this.buttonName.Enable(IsSortByGroupEnabled());
        this.buttonFull.Enable(IsDisplayPriceGroupEnabled());
        this.buttonDifference.Enable(IsDisplayPriceGroupEnabled());
		this.buttonStack.Enable(IsButtonStackEnabled());
		this.buttonClose.Enable(IsCloseButtonEnabled());
        this.buttonLeftArrow.Enable(IsLeftArrowEnabled());
        this.buttonRightArrow.Enable(IsRightArrowEnabled());
        this.buttonMinimize.Enable(IsMinimizeButtonEnabled());

        this.buttonCatAll.Enable(IsCargoFilterEnabled());
        this.buttonCatCraft.Enable(IsCargoFilterEnabled());
        this.buttonCatFood.Enable(IsCargoFilterEnabled());
        this.buttonCatMetal.Enable(IsCargoFilterEnabled());
        this.buttonCatRaw.Enable(IsCargoFilterEnabled());
    }

    /// <summary>
    /// Lists settlements that are built, accessible, have a market and have a known price day; test
    /// games skip the price day check. The exclude node is left out so column 0 is not repeated.
    /// </summary>
    public List<Node> GetAvailableSettlements(Node exclude = null)
    {
        List<Node> nodes = new List<Node>();
        foreach (Node node in Node.GetPool())
            if (node.IsBuilt() &&
                        node.IsSettlement() &&
                        Game.build.TestAccess(node.access) &&
                        node.IsMarketEnabled() &&
                        node != exclude)
                if (node.GetLastKnownMarketPriceDay() != 0 || Game.IsTest())
                    nodes.Add(node);

        return nodes;
    }

    void UpdateSettlementList()
    {
        // Collection mode keeps the old list, so leftSettlementIdx still points into it when
        // sorted mode comes back.
        if (PriceHistoryBox.collectionMode) return;

        this.settlementList = GetAvailableSettlements(this.firstRowSettlement);
        
        switch (PriceHistoryBox.settlementSortBy)
        {
            case SettlementSortBy.Distance:
                // Not in collection mode here, so column 0 is firstRowSettlement and distances are
                // measured from it.
                Node node0 = GetSettlementForColumn(0);
                settlementList.Sort((a, b) => a.GetMovementDistanceFrom(node0).CompareTo(b.GetMovementDistanceFrom(node0)));
                break;

            case SettlementSortBy.Name:
                settlementList.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
                break;

            case SettlementSortBy.PriceDate:
                // b is compared to a, so the most recent price day comes first.
                settlementList.Sort((a, b) => b.GetLastKnownMarketPriceDay().CompareTo(a.GetLastKnownMarketPriceDay()));
                break;
        }
    }

    /// <summary>
    /// With skipCollection set, collection mode is ignored and the sorted layout is used. Column c
    /// above 0 maps to settlementList[leftSettlementIdx + c - 1]: leftSettlementIdx 4 and column 3
    /// give index 6.
    /// </summary>
    public Node GetSettlementForColumn(int column, bool skipCollection = false)
    {
        // We don't have Settlements if in collection mode
        if (PriceHistoryBox.collectionMode && !skipCollection) return this.GetCustomSettlement(column);
        
        // If the collumn is 0 then we are sitting at our column
        if (column == 0) return this.firstRowSettlement;

        // Otherwwise, this should exist in the settlement list, else we return null
        int idx = this.leftSettlementIdx + (column - 1);

        // Columns past the end of the list return null.
        if (idx >= this.settlementList.Count) return null;

        return this.settlementList[idx];
    }

    /// <summary>
    /// Ignored in collection mode, where the column settlements come from the custom grid.
    /// </summary>
    public void SetFirstRowSettlement(Node node)
    {
        if (PriceHistoryBox.collectionMode) return;
        this.firstRowSettlement = node;
    }

    // Custom Settlement functions
    public Node GetCustomSettlement(int column)
    {
        // Returns the stored slot if set. An empty slot is filled from the sorted layout's
        // settlement for that column and saved into the grid.
        Node node = PriceHistoryBox.customSettlements[PriceHistoryBox.collectionIdx][column];
        if (node) return node;

        // skipCollection stops GetSettlementForColumn from calling back into this method.
        node = GetSettlementForColumn(column, true);
        // Saves only in collection mode; if the fallback is null the slot stays empty and is
        // filled on a later call.
        this.SetCustomSettlement(node, column);
        
        return node;
    }

    public void SetCustomSettlement(Node node, int column)
    {
        if (!PriceHistoryBox.collectionMode) return;

        PriceHistoryBox.customSettlements[PriceHistoryBox.collectionIdx][column] = node;
    }

    /// <summary>
    /// Moves the first paged column by offset, then keeps leftSettlementIdx inside the list.
    /// </summary>
    void StepSettlements(int offset)
    {
        if (PriceHistoryBox.collectionMode) return;
        
        // Step up or down the settlement list, but stay within bounds

        this.leftSettlementIdx += offset;

        if (this.leftSettlementIdx < 0) this.leftSettlementIdx = 0;

        // For a right step of 4 with 10 settlements, 4 + 4 = 8 is at least 6, so the index becomes
        // 6 and the last four settlements show.
        if (this.leftSettlementIdx >= this.settlementList.Count - offset) this.leftSettlementIdx = this.settlementList.Count - offset;
    }

    /// <summary>
    /// Refreshes the settlement list first, then gives header i the settlement for column i and
    /// updates it, then updates every row.
    /// </summary>
    void UpdateMatrix()
    {
        this.UpdateSettlementList();

        int idx = 0;
        Node node = null;
        
        foreach (PriceHistoryColumnHeader pch in this.columnHeaders)
        {
            node = GetSettlementForColumn(idx);

            pch.SetSettlement(node);
            pch.Update();

            idx++;
        }

        foreach (PriceHistoryRow pr in this.priceHistoryRows) pr.Update();
    }

    /// <summary>
    /// Rebuilds the matrix and button states whenever the caravan asks for a refresh, even when
    /// hidden, so the window is current when it opens. Scrolling and Escape are handled only when
    /// it is visible and on top.
    /// </summary>
    public void Update()
    {
        if (Game.game.caravan.IsNeedRefresh())
        {
            this.UpdateMatrix();
            this.UpdateButtons();
        }

        if (!IsVisible()) return;
        
        if (!IsTop()) return;

        this.scroller.Update();

        // Escape closes the whole chart; returning right away skips anything after the close.
        if (Game.IsEscapeSafe())
        {
            Console.KeyLog("pricehistory.ESC");
            this.ClickClose();
            return;
        }
    }
}
