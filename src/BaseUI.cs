/*
 * Base behaviour for the caravan's tabbed panels: three left tabs (crew, cargo, role) and up to
 * four settlement tabs on the right (story, market, mansio, faction), each recognised only by its
 * prefab's name. A static order counter and base order, shared by every panel, drive canvas
 * sorting. Tab clicks and the leave key only act while the counter sits exactly numCanvas above
 * the base, so any GetIncrementOrder call made after that blocks them. FindBaseComponents wires
 * the tab button; a click then runs ButtonTab for tutorial and sound handling, then SelectTab,
 * which marks the panel on top and picks a companion left tab.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System;
using TMPro;
using Vagrus.Data;
using Vagrus;

public class BaseUI : MonoBehaviour
{
    //for all UIs
    public static Game game;

    //Prefab
    protected GameObject prefab;
    //Instance
    public GameObject instance;
    public Canvas canvas;
    public Tooltip tooltip;
    protected GameObject holder;
    public Button buttonTab;
    protected GameObject disabledTab;
    protected Image background;
    //Order
    public static int order = 100;
    protected bool ontop;
    protected static int baseorder;
    /// <summary>
    /// KillCaravan gives back this many orders, and IsTop expects order to be exactly this far
    /// above baseorder.
    /// </summary>
    public const int numCanvas = 20;
    public static int BaseOrder
    {
        get
        {
            return baseorder;
        }
    }
    /// <summary>
    /// These fixed orders sit above the stacked panels; 32767 is the largest sorting order a Unity
    /// canvas accepts, so tooltips draw over everything, with the tutorial just below them and the
    /// game log below that.
    /// </summary>
    public static int GetDragOrder()
    {
        return 30000;
    }
    
    public static int GetGameLogOrder()//internal
    {
        return 32765;
    }
    public static int GetTutorialOrder()
    {
        return 32766;
    }
    public static int GetTooltipOrder()//internal
    {
        return 32767;
    }
    
    public static int GetIncrementOrder(int add = 1)
    {
        int prevOrder = order;
        order += add;
        return prevOrder;
    }
    public static void DecreaseOrder(int sub = 1)
    {
        order -= sub;
    }
    
    public bool IsMouseOver()
    {
        return game.IsMouseOverUI(instance);
    }
    public static int GetOrder() 
    { 
        return order; 
    }
    
    public static int GetBaseOrder() 
    { 
        return baseorder; 
    }
    private static List<Canvas> leftTabs = new List<Canvas>();
    private static List<Canvas> rightTabs = new List<Canvas>();
    /// <summary>
    /// The open flag makes repeat calls do nothing until KillCaravan clears it. Left tabs get
    /// baseorder + 11 to 13 and settlement tabs + 6 to 9, so every left panel draws over every
    /// settlement panel; among the left ones, role (13) is above crew (12), which is above cargo
    /// (11). Settlement panels the caravan lacks are skipped.
    /// </summary>
    public static void InitCaravan()
    {
        if (open)
            return;
        open = true;
        leftTabs.Clear();
        rightTabs.Clear();

        leftTabs.Add(game.caravan.crewUI.canvas);
        leftTabs.Add(game.caravan.cargoUI.canvas);
        leftTabs.Add(game.caravan.roleUI.canvas);
        
        if (game.caravan.storyUI)
            rightTabs.Add(game.caravan.storyUI.canvas);
        if (game.caravan.marketUI)
            rightTabs.Add(game.caravan.marketUI.canvas);
        if (game.caravan.mansioUI)
            rightTabs.Add(game.caravan.mansioUI.canvas);
        if (game.caravan.factionUI)
            rightTabs.Add(game.caravan.factionUI.canvas);
        
        game.caravan.crewUI.canvas.sortingOrder = baseorder + 12;
        game.caravan.cargoUI.canvas.sortingOrder = baseorder + 11;
        game.caravan.roleUI.canvas.sortingOrder = baseorder + 13;
        
        if (game.caravan.storyUI)
            game.caravan.storyUI.canvas.sortingOrder = baseorder + 6;
        if (game.caravan.marketUI)
            game.caravan.marketUI.canvas.sortingOrder = baseorder + 7;
        if (game.caravan.mansioUI)
            game.caravan.mansioUI.canvas.sortingOrder = baseorder + 8;
        if (game.caravan.factionUI)
            game.caravan.factionUI.canvas.sortingOrder = baseorder + 9;
    }
    public static bool open = false;
    /// <summary>
    /// Only acts after InitCaravan; it lowers the shared counter by numCanvas, e.g. from 120 back
    /// to 100.
    /// </summary>
    public static void KillCaravan()
    {
        if (!open)
            return;
        open = false;
        DecreaseOrder(numCanvas);
    }

    /// <summary>
    /// Only settlement panels listen for the LeaveSettlement key, and they ignore it while a
    /// tutorial waits for any key to be held.
    /// </summary>
    protected void UpdateTab()
    {
        disabledTab.SetActive(false);
        bool waitingForAnyKey = Game.IsAnyTutorial() && Tutorial.IsWaitForHoldAnyKey();
        bool show = IsMansioUI() || IsStoryUI() || IsMarketUI() || IsFactionUI();
        if (show)
        {
            if (Game.GetKeyDownSafe(KeyType.LeaveSettlement) && !waitingForAnyKey)
            {
                Console.KeyLog("LeaveSettlement");
                ButtonCloseSettlement();
            }
        }
        if (show)
            WarningUI.UpdateWarning();
    }
    
    public void Kill()
    {
        Debug.Log("Kill");
        Tooltip.ActivatePage("sticky", false);
        Tooltip.ActivatePage("market", false);
        Tooltip.ActivatePage("faction", false);
        Tooltip.ActivatePage("story", false);
        Tooltip.ActivatePage("mansio", false);
        Tooltip.ActivatePage("crew", false);
        Tooltip.ActivatePage("cargo", false);
        Tooltip.ActivatePage("role", false);
        Tooltip.ActivatePage("character", false);

        game.caravan.InvalidateUI();
    }
    
    /// <summary>
    /// Expects Holder/Back with BtnTab and DisabledTab children; Transform.Find returns null for a
    /// missing child, so another hierarchy fails here. Each call adds another click listener.
    /// </summary>
    public void FindBaseComponents(int canvasSortOrder = -1)
    {
        canvas = instance.GetComponent<Canvas>();
        holder = instance.transform.Find("Holder").gameObject;
        GameObject back = holder.transform.Find("Back").gameObject;
        background = back.GetComponent<Image>();
        buttonTab = back.transform.Find("BtnTab").gameObject.GetComponent<Button>();
        disabledTab = back.transform.Find("DisabledTab").gameObject;
        buttonTab.onClick.AddListener(
            delegate
            {
                ButtonTab();
            }
            );
        // Back-image pixels with alpha below 0.5 don't catch raycasts, so clicks on its
        // transparent parts pass through.
        background.alphaHitTestMinimumThreshold = 0.5f;
    }

    protected virtual void FindComponents()
    {
    }
    /// <summary>
    /// Any name outside the four settlement panels counts as left.
    /// </summary>
    private bool IsLeftTab()
    {
        return (IsStoryUI() || IsMarketUI() || IsMansioUI() || IsFactionUI()) == false;
    }

    private bool IsStoryUI()
    {
        return prefab.name == "StoryUI";
    }

    private bool IsMarketUI()
    {
        return prefab.name == "MarketUI";
    }
    private bool IsFactionUI()
    {
        return prefab.name== "FactionUI";
    }

    private bool IsMansioUI()
    {
        return prefab.name == "MansioUI";
    }
    private bool IsCrewUI()
    {
        return prefab.name == "CrewUI";
    }

    private bool IsCargoUI()
    {
        return prefab.name == "CargoUI";
    }
  
    [Obsolete("CharUI is being phased out")]
    private bool IsCharUI()
    {
        return prefab.name == "CharUI2";
    }

    private bool IsRoleUI()
    {
        return prefab.name == "RoleUI";
    }

    /// <summary>
    /// Acts on all three left panels, whichever panel calls it; hiding also drops their ontop
    /// flags.
    /// </summary>
    public void ShowLeftTabs(bool show)
    {
        if (!show)
        {
            game.caravan.crewUI.ontop = false;
            game.caravan.cargoUI.ontop = false;
            game.caravan.roleUI.ontop = false;
        }

        game.caravan.crewUI.holder.SetActive(show);
        game.caravan.cargoUI.holder.SetActive(show);
        game.caravan.roleUI.holder.SetActive(show);
    }
    public void ShowSticky(bool show)
    {
        game.caravan.stickyUI.holder.SetActive(show);
    }

    /// <summary>
    /// Clears ontop across the caller's group, then sets it on the caller alone. The role flag is
    /// read before the reset, so leaving role for crew or cargo applies slot unlocks. Cargo
    /// refreshes equipment categories, and story refreshes city events, before being marked on top.
    /// </summary>
    public void SetActiveTab()
    {
        bool ceo = game.caravan.roleUI.ontop;
        if (IsLeftTab())
        {
            game.caravan.crewUI.ontop = false;
            game.caravan.cargoUI.ontop = false;
            game.caravan.roleUI.ontop = false;

            //even if not held before, since it's officer ui. safe
            game.caravan.roleUI.TabInit();
            if (ceo && !IsRoleUI()) //if last time mouse is currently on ceoUI portrait or visual (under opened crewUI or cargoUI)
                                    //do equipment updates accordingly.
                game.caravan.equipmentHolder.ApplySlotUnlocks();
            if (IsCrewUI())
                game.caravan.crewUI.ontop = true;
            else if (IsCargoUI())
            {
                game.caravan.cargoUI.UpdateActiveEquipmentCategoriesAll(); //update inventory 
                game.caravan.cargoUI.ontop = true;
            }
            else if (IsRoleUI())
                game.caravan.roleUI.ontop = true;
        }
        else
        {
            game.caravan.storyUI.ontop = false;
            game.caravan.marketUI.ontop = false;
            game.caravan.mansioUI.ontop = false;
            game.caravan.factionUI.ontop = false;
            if (IsStoryUI())
            {
                game.caravan.UpdateAvailableCityEvents();
                game.caravan.storyUI.ontop = true;
            }
            else if (IsMarketUI())
                game.caravan.marketUI.ontop = true;
            else if (IsMansioUI())
                game.caravan.mansioUI.ontop = true;
            else if (IsFactionUI())
                game.caravan.factionUI.ontop = true;
        }
    }
    private bool IsStoryEnabled()
    {
        return Game.game.caravan.curNode.IsStoryEnabled();
    }

    private bool IsMarketEnabled()
    {
        return Game.game.caravan.curNode.IsMarketEnabled();
    }

    private bool IsMansioEnabled()
    {
        return Game.game.caravan.curNode.IsMansioEnabled();
    }
    private bool IsFactionEnabled()
    {
        return Game.game.caravan.curNode.IsFactionEnabled();
    }
    /// <summary>
    /// Settlement tabs follow the current node's flags and left tabs the caravan's; a name matching
    /// none of the seven counts as enabled.
    /// </summary>
    private bool IsTabEnabled()
    {
        if (IsStoryUI() && !IsStoryEnabled())
            return false;
        if (IsMarketUI() && !IsMarketEnabled())
            return false;
        if (IsMansioUI() && !IsMansioEnabled())
            return false;
        if (IsFactionUI() && !IsFactionEnabled())
            return false;
        if (!game.caravan.IsEnabledCrewUI() && IsCrewUI())
            return false;
        if (!game.caravan.IsEnabledCargoUI() && IsCargoUI())
            return false;
        if (!game.caravan.IsEnabledRoleUI() && IsRoleUI())
            return false;
        return true;
    }

    /// <summary>
    /// Stops the sound loop of every settlement panel but this one before starting this one's, so
    /// going from market to story leaves only the story loop playing; left tabs stop all four loops
    /// and play the paper sound.
    /// </summary>
    private void ButtonTab()
    {
        if (!IsTop())
            return;
        if (!IsTabEnabled())
            return;
        if (Game.IsPrologueTutorial())
        {
            if (IsMarketUI())
            {
                game.caravan.ShowTutorialMarket();
            }
            else
            {
                if (game.caravan.tutorialUI)
                    game.caravan.tutorialUI.Minimize();
            }
        }

        /////sound/////
        if (IsCrewUI() || IsRoleUI() || IsCargoUI())
        {
            game.sound.PaperSfx();
        }
        if (!IsMarketUI())
            game.sound.StopMarketUISFx();
        if (!IsMansioUI())
            game.sound.StopMansioUISFx();
        if (!IsStoryUI())
            game.sound.StopStoryUISFx();
        if (!IsFactionUI())
            game.sound.StopFactionUISfx();

        if (IsMarketUI()) game.sound.MarketUISFx(); 
        else if(IsMansioUI()) game.sound.MansioUISFx(); 
        else if(IsStoryUI()) game.sound.StoryUISFx(); 
            else if(IsFactionUI()) game.sound.FactionUISfx(); 
        SelectTab();
    }

    /// <summary>
    /// Invalidates the caravan UI even when the tab proves disabled. Story hides the left tabs; any
    /// other tab shows them. Market selects the first of cargo, crew and role that the tutorial
    /// status enables, mansio selects crew, and faction selects cargo.
    /// </summary>
    public virtual void SelectTab()
    {
        game.caravan.InvalidateUI();
        if (!IsTabEnabled())
            return;
        SetActiveTab();
        bool enable = true;
        if (BaseUIEx.IsOpenSettlementUI)
            enable = false;
        if (game.caravan.cargoUI && game.caravan.cargoUI.throwOutMode)
            enable = false;
        game.caravan.stickyUI.buttonClose.Enable(enable);
        if (Game.IsPrologueTutorial())
        {
            if (IsCrewUI())
                game.caravan.ShowTutorialCrew();
            if (IsMansioUI())
            {
                game.caravan.ShowTutorialMansioPane();
                Tutorial.status.marketEnabled = true;
            }
            if (IsRoleUI())
                game.caravan.ShowTutorialDeputyPane();
            
        }
        //Vanilla mode tutorial.
        if (Game.IsVanillaTutorial())
        {
            if (IsFactionUI())
                game.caravan.ShowTutorialFactionPane();
        }
        if (IsStoryUI())
        {
            ShowLeftTabs(false);
            ShowSticky(true);
        }
        else
        {
            ShowLeftTabs(true);
            ShowSticky(true);
            if (IsMarketUI())
            {
                if (Tutorial.status.cargoEnabled)
                    game.caravan.cargoUI.SetActiveTab();
                else if (Tutorial.status.crewEnabled)
                    game.caravan.crewUI.SetActiveTab();
                else if (Tutorial.status.roleEnabled)
                    game.caravan.roleUI.SetActiveTab();
            }
            else if (IsMansioUI())
                game.caravan.crewUI.SetActiveTab();
            else if (IsFactionUI())
                game.caravan.cargoUI.SetActiveTab();
        }
    }

    
    private void LeaveEventCallBack()
    {
        if (game.caravan.staySettlementFromEvent)
            return;
        game.caravan.LeaveSettlement(false);
    }

    /// <summary>
    /// When a leave event is picked, the leave waits for that event's callback, and that callback
    /// still respects staySettlementFromEvent.
    /// </summary>
    private bool GetLeaveEvent()
    {
        GameEvent e = GameEvent.PickEvent(game.caravan.curNode, EventOccurrence.City, CityEventType.Leave, EventCategory.Normal);
        if (e)
        {
            GameEvent.TriggerNewEvent(e, game.caravan.curNode, delegate
            {
                LeaveEventCallBack();
            });
            return true;
        }
        return false;
    }

    /// <summary>
    /// With baseorder 100 this is true only while order is 120.
    /// </summary>
    private bool IsTop()
    {
        return order - numCanvas == baseorder;
    }

    /// <summary>
    /// In the prologue, leaving stays blocked until the tutorial allows it. The sound plays before
    /// any leave event is looked for, so it plays even when an event delays the leave.
    /// </summary>
    private void ButtonCloseSettlement()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.leaveEnabled)
            return;
        if (!IsTop())
            return;
        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("MarketMetal"))
            game.caravan.tutorialUI.FadeKill();
        Console.ClickLog("settlement.Leave");
        
        game.sound.LeaveSettlementSfx();
        if (!GetLeaveEvent())
            LeaveEventCallBack();
    }
}
