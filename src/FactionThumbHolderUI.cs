/*
 * Builds a scrollable grid of faction thumbnails, four per row, placing each available faction in
 * the cell whose 1-based row-major index equals its order. The constructor instantiates one prefab
 * per placed faction under Mask/Content and wraps it in a FactionThumbUI whose clicks go through
 * Click to the supplied callback. It then sizes a Scroller to the lowest row that holds a
 * thumbnail. Update drives the scroller and every thumbnail, and Destroy frees the instances and
 * the scroller.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FactionThumbHolderUI
{
    GameObject root;
    GameObject holder;

    List<FactionThumbUI> thumbs;
    List<GameObject> thumbInstances;

    const float verticalGap = 400;
    const float horizontalGap = 360;
    const int columns = 4;

    Tooltip tooltip;

    Canvas canvas;
    Scroller scroller;

    Action<Faction> clickMethod;

    public FactionThumbHolderUI(
        string ui,
        GameObject root,
        GameObject holder,
        Tooltip tooltip,
        Action<Faction> clickMethod)
    {
        this.root = root;
        this.holder = holder;
        this.tooltip = tooltip;
        this.canvas = root.GetComponent<Canvas>();
        this.clickMethod = clickMethod;

        // Set up the scroller
        GameObject mask = holder.transform.Find("Mask").gameObject;
        GameObject content = holder.transform.Find("Mask/Content").gameObject;

        GameObject prefab = Resources.Load("Leader/Prefab/FactionThumb") as GameObject;

        thumbs = new List<FactionThumbUI>();
        thumbInstances = new List<GameObject>();

        // Rows come from the whole pool's count, not the available list: a pool of 8 gives 1 + 8 /
        // 4 = 3 rows, which are cells for orders 1 to 12, so a faction whose order falls outside
        // that range is never placed.
        int maxOrder = Faction.GetPool(false).Count;
        int rows = 1 + (maxOrder / columns);

        List<Faction> factions = new List<Faction>();
        foreach (Faction faction in Faction.GetAvailableFactions())
            factions.Add(faction);

        int maxRow = 0;
        List<int> usedOrders = new List<int>();

        for (int row = 0; row < rows; row++)
        {
            for (int column = 0; column < columns; column++)
            {
                float y = row * verticalGap;
                float x = column * horizontalGap;
                // Example: row 1, column 2 gives order 7 at x = 720, y = 400; empty cells still
                // keep their gap.
                int order = 1 + (row * columns + column);
                Faction faction = FindFactionByOrder(factions, order);
                if (faction)
                {
                    if (usedOrders.Contains(order))
                    {
                        Debug.LogError("Duplicated faction order: " + order);
                        continue;
                    }
                    usedOrders.Add(order);
                    // Rows are visited in increasing order, so this ends as the lowest row holding
                    // a thumbnail.
                    maxRow = row;

                    GameObject instance = GameObject.Instantiate(prefab);
                    instance.transform.SetParent(content.transform);
                    instance.transform.localPosition = new Vector3(x, -y, 0);
                    instance.transform.localScale = Vector3.one;
                    thumbInstances.Add(instance);

                    // Passing Click rather than the callback itself means a null callback is
                    // simply ignored on click.
                    FactionThumbUI thumb = new FactionThumbUI(ui, faction, instance, tooltip, Click);

                    thumbs.Add(thumb);
                }
            }
        }

        // With thumbnails on rows 0 and 1, maxRow is 1 and the scroll height is 2 * 400 = 800.
        float hh = (maxRow + 1) * verticalGap;

        // Set up the scroller
        scroller = new Scroller(canvas, mask, -1, 150f, 0.04f);
        scroller.Initialize();
        scroller.UpdateHeight(hh);
        scroller.ScrollToTop(true);
    }

    Faction FindFactionByOrder(List<Faction> factions, int order)
    {       
        foreach (Faction faction in factions)
            if (faction.GetOrder() == order)
                return faction;

        return null;        
    }

    void Click(Faction faction)
    {
        if (clickMethod != null)
            clickMethod(faction);
    }

    public void Update()
    {
        scroller.Update();
        foreach (FactionThumbUI thumb in thumbs)
            thumb.Update();

        Game.game.caravan.IsNeedRefresh();
    }

    public void Destroy()
    {
        foreach (GameObject instance in thumbInstances)
            GameObject.Destroy(instance);
        thumbInstances.Clear();
        thumbs.Clear();

        scroller.Destroy();
    }
}
