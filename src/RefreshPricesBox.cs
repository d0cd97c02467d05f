/*
 * Runs a scrollable popup listing market price refresh rows for one node, grouped by faction. Show
 * with a node rebuilds the list: old rows are destroyed, factions are sorted by name, and each
 * info tier gets a row only when the node's last known price day is older than its staleness
 * window. Rows come from a prefab loaded once into a static field and are stacked downward at a
 * fixed height inside the scroller content. Update drives the scroller, closes the box on Escape
 * and forwards caravan refreshes to the rows.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;

public class RefreshPricesBox
{
    /// <summary>
    /// Shared by every box instance, so the prefab is loaded at most once.
    /// </summary>
    static GameObject refreshPricesRowPrefab;
    /// <summary>
    /// Local-unit height used both to offset each row and, multiplied by the canvas scale factor,
    /// to size the scroll content.
    /// </summary>
    const float rowHeight = 150;

    ChartUI chartui;
    GameObject instance;
    List<RefreshPricesRow> refreshPricesRows = new List<RefreshPricesRow>();
    Tooltip tooltip;
    Canvas canvas;
    Canvas parentCanvas;
    bool visible;
    Scroller scroller;
    GameObject factionMask;
    GameObject factionHolder;
    ButtonUI buttonClose;

    public RefreshPricesBox(ChartUI chartui, Canvas parentCanvas, GameObject instance, Tooltip tooltip)
    {
        this.chartui = chartui;
        this.instance = instance;
        this.tooltip = tooltip;
        this.parentCanvas = parentCanvas;

        canvas = instance.GetComponent<Canvas>();

        if(!refreshPricesRowPrefab) refreshPricesRowPrefab = Resources.Load<GameObject>("Chart/Prefab/RefreshPricesRow");

        // UI Management
        GameObject holder = instance.transform.Find("Holder").gameObject;
        GameObject back = holder.transform.Find("Back").gameObject;

        buttonClose = back.transform.Find("ButtonClose").GetComponent<ButtonUI>();
        buttonClose.SetClickMethod(ClickClose);
        buttonClose.InitializeTooltip("refreshpricebox", true);

        factionMask = back.transform.Find("FactionMask").gameObject;
        factionHolder = back.transform.Find("FactionMask/Content").gameObject;

        // Scroller
        scroller = new Scroller(canvas, factionMask, -1, rowHeight, 0.04f);
        scroller.Initialize();

        // The list is still empty here, so these calls only leave the box hidden until Show is
        // called with a node.
        DestroyRefreshPricesRows();
        Show(false);
    }

    public void DestroyRefreshPricesRows()
    {
        foreach(RefreshPricesRow refreshPricesRow in refreshPricesRows)
        {
            refreshPricesRow.Destroy();
        }
        refreshPricesRows.Clear();
    }

    void BuildRefreshPricesRow(Node node)
    {
        // Clearing first means repeated Show calls replace rows instead of stacking them.
        DestroyRefreshPricesRows();

        int idx = 0;
        List<Faction> factions = node.GetMarketPriceFactionList();
        int lastDay = node.GetLastKnownMarketPriceDay();
        int currentDay = Game.game.calendar.GetDayCount();

        int distance = Game.game.caravan.curNode.GetMovementDistanceFrom(node);
        // Example: if MovementPointPerDays plus two is 10, a distance of 36 gives 3.6, rounded to
        // 4 days; any result above 10 is capped at 10.
        int distanceDays = Mathf.Min(10, Mathf.RoundToInt(distance / (float)(MarketTweak.MovementPointPerDays + 2)));
        factions.Sort((a, b) => a.GetName().CompareTo(b.GetName()));
        foreach (Faction faction in factions)
        {
            int maxTier = faction.GetMarketInfoTier();
            // Reset for each faction, so a tier-2 override never leaks into the next faction.
            int tierDays = distanceDays;
            for (int tier = 1; tier <= maxTier; ++tier)
            {
                // Tier 2 rows use a fixed 2-day staleness window and are skipped when the distance
                // window is already that short; the override carries into every later tier of
                // this faction.
                if (tier == 2)
                {
                    if (tierDays <= 2)
                        continue;
                    tierDays = 2;
                }
                // Example: with lastDay 5, currentDay 8 and tierDays 2, the age of 3 exceeds 2 and
                // a row is built; an age of 2 is skipped.
                if (currentDay - lastDay <= tierDays)
                {
                    continue;
                }
                RefreshPricesRow refreshPricesRow = CreateRefreshPricesRow(faction, node, tier, tierDays, idx);
                refreshPricesRows.Add(refreshPricesRow);
                // idx counts only rows actually built, so skipped tiers leave no gaps in the
                // layout.
                ++idx;
            }
        }

        scroller.ScrollToTop();
        // With no rows the content height is zero.
        scroller.UpdateHeight(idx * rowHeight * chartui.canvas.scaleFactor);
    }

    RefreshPricesRow CreateRefreshPricesRow(Faction faction, Node node, int tier, int tierdays, int idx)
    {
        GameObject cloned = GameObject.Instantiate(refreshPricesRowPrefab);
        GameObject holder = cloned.transform.Find("Holder").gameObject;

        // Position and scale are reset after parenting so the prefab sits exactly at its row
        // offset under the content holder.
        cloned.transform.SetParent(factionHolder.transform);
        // Example: idx 3 puts the row at y = -450.
        cloned.transform.localPosition = new Vector3(0, -idx * rowHeight, 0);
        cloned.transform.localScale = Vector3.one;

        RefreshPricesRow refreshPricesRow = new RefreshPricesRow(chartui, this, cloned, holder, tooltip, faction, idx);

        refreshPricesRow.SetNode(node);
        refreshPricesRow.SetLevel(tier);
        refreshPricesRow.SetDays(tierdays);

        refreshPricesRow.SetReputation();

        return refreshPricesRow;
    }

    void ClickClose()
    {
        Show(false);
    }

    /// <summary>
    /// Rows are rebuilt only when showing with a non-null node; showing without one keeps the
    /// previous rows, and hiding leaves them alive.
    /// </summary>
    public void Show(bool show, Node node = null)
    {
        visible = show;

        if (show && node)
        {
            BuildRefreshPricesRow(node);
        }
        instance.SetActive(show);
    }

    public bool IsVisible()
    {
        return visible;
    }

    bool IsCloseButtonVisible()
    {
        return true;
    }

    bool IsCloseButtonEnabled()
    {
        if (!IsTop()) return false;
        return true;
    }

    bool IsTop()
    {
        return true; 
    }

    void UpdateButtons()
    {
        buttonClose.Visible(IsCloseButtonVisible());
        buttonClose.Enable(IsCloseButtonEnabled());
    }

    public void Update()
    {
        // Runs even while hidden, so the close button state is current whenever the box reopens.
        if (Game.game.caravan.IsNeedRefresh())  // Called once each time the caravan is refreshed
            UpdateButtons();

        if (!IsVisible()) return;
        if (!IsTop()) return;

        scroller.Update();

        // Check for ESC
        if (Game.IsEscapeSafe(true, true))
        {
            Console.KeyLog("refreshpricesbox.ESC");
            // Returning here skips row updates on the frame the box closes.
            ClickClose();
            return;
        }
        if (!Game.game.caravan.IsNeedRefresh()) return;
        // Rows update only on frames where the caravan reports a pending refresh.
        foreach (RefreshPricesRow refreshPricesRow in refreshPricesRows)
        {
            refreshPricesRow.Update();
        }
    }
}
