/*
 * Partial Caravan MonoBehaviour code that runs tutorial steps, reports arriving and expiring
 * passengers, decides whether each UI panel may open, and opens, closes and shows the UI
 * components it keeps in fields. Opening the caravan UI takes two passes. OpenCaravanUI checks the
 * gate and picks a sort order, then starts DelayedShow. One frame later DelayedShow calls
 * OpenCaravanUI again with restore set, which builds and shows the panels. Throw-out mode saves
 * the open UIs and the cargo, closes everything and opens the cargo view. CloseThrowOut restores
 * those UIs and runs throwOutCallback. Most tutorial methods look up a tutorial by name, return if
 * it is registered, open it and then change Tutorial.status flags.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Vagrus.Data;

public partial class Caravan : MonoBehaviour 
{	
    /// <summary>
    /// Picks the starting tutorial by difficulty mode and opens it only when it exists and is not
    /// yet registered, so a registered tutorial is never shown again.
    /// </summary>
    public void ShowVanillaTutorial()
    {
        Tutorial tutorial = Tutorial.FindByName(Game.IsEasyMode() ? "VanillaStartingDissonanceMode" : "VanillaStartingWastelandMode");
        if (tutorial == null || tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial);
    }

    /// <summary>
    /// Looks up an event by its fixed UID and triggers it at the caravan's current node; if the
    /// lookup yields nothing usable, nothing happens.
    /// </summary>
    public void StartTorZagAgos()
    {
        GameEvent ev = AirTableItem<GameEvent>.FindByUID("Yfg3MKphxENyQMpX");
        if (ev) GameEvent.TriggerNewEvent(ev, curNode);
    }

    /// <summary>
    /// Joins the airtable UIDs of all characters in list order, so the same characters in a
    /// different order give a different string; an empty list gives "".
    /// </summary>
    string GetCharactersHash()
    {
        string arg = "";
        foreach (GameCharacter ch in characters) arg += ch.character.airtableUID;
        return arg;
    }

    /// <summary>
    /// Compares the current string with the cached charhash and stores the new one, so it reports a
    /// given change once: the first call after a roster change returns true and the next returns
    /// false.
    /// </summary>
    bool IsCharactersChanged()
    {
        string hash = GetCharactersHash();
        if (charhash == hash) return false;
        charhash = hash;
        return true;
    }

    /// <summary>
    /// Invalidates the UI and then tells whichever of the role, mini caravan and hero select panels
    /// exist that the characters changed.
    /// </summary>
    public void RefreshAvailableCharacters()
    {
        InvalidateUI();
        if (roleUI) roleUI.CharactersChanged();
        if (miniCaravanUI) miniCaravanUI.CharactersChanged();
        if (heroSelectUI) heroSelectUI.CharactersChanged();
    }

    /// <summary>
    /// Closes the codex, journal, chart and leader views first, so that on pin 1 nothing covers the
    /// settlement's mansio button when the cursor is pointed at it.
    /// </summary>
    void TutorialMansioActivePin(int pin)
    {
        List<MenuType> closeui = new List<MenuType>();
        closeui.Add(MenuType.Codex);
        closeui.Add(MenuType.Journal);
        closeui.Add(MenuType.Chart);
        closeui.Add(MenuType.Leader);
        CloseUIs(closeui, true);
        if (pin == 1 && BaseUIEx.IsOpenSettlementUI)
            ShowTutorialCursor(BaseUIEx.Instance.TutorialMansioButton, 0, 0);
    }

    /// <summary>
    /// Opens the tutorial with its pin method and then sets the flags: leaving and the market are
    /// disabled, while camping, moving, moving back and price history are enabled. It hides one
    /// named line and turns on the map's price history.
    /// </summary>
    void ShowTutorialMansioActive()
    {
        Tutorial tutorial = Tutorial.FindByName("MansioActive");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, null, TutorialMansioActivePin);
        Tutorial.status.leaveEnabled = false;
        Tutorial.status.campEnabled = true;
        Tutorial.status.moveEnabled = true;
        Tutorial.status.mapPriceHistoryEnabled = true;
        Tutorial.status.marketEnabled = false;
        Tutorial.status.moveBackEnabled = true;
        Line.FindByName("Line Node OBUTOR - Node AJAHUF").SetHidden(true, true);
        game.map.ShowPriceHistory(true);
    }

    /// <summary>
    /// Passes ShowTutorialLeaderActive as the second argument to OpenTutorialUI, then turns off
    /// node actions and node clicks while this step is up.
    /// </summary>
    public void ShowTutorialEndOfCongregation()
    {
        Tutorial tutorial = Tutorial.FindByName("Agos5");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, ShowTutorialLeaderActive);
        Tutorial.status.nodeActionsEnabled = false;
        Tutorial.status.nodeClickable = false;        
    }

    /// <summary>
    /// Sets checkPoint8Saved before saving, so checkpoint 8 is written once. The save happens even
    /// when the Agos9 tutorial is already registered, because the save comes before the
    /// registration check.
    /// </summary>
    public void ShowTutorialAboFinalCamp()
    {
        if (!Tutorial.status.checkPoint8Saved)
        {
            Tutorial.status.checkPoint8Saved = true;
            game.saveGame.Save(SaveGame.GetCheckpointFile(8));
        }
        Tutorial tutorial = Tutorial.FindByName("Agos9");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial);
    }

    /// <summary>
    /// Same pattern as the mansio pin, but it closes the caravan view instead of the leader. On pin
    /// 1 it points at the map leader's "Image" child, and only while the map leader is visible.
    /// </summary>
    void TutorialLeaderActivePin(int pin)
    {
        List<MenuType> closeui = new List<MenuType>();
        closeui.Add(MenuType.Codex);
        closeui.Add(MenuType.Journal);
        closeui.Add(MenuType.Chart);
        closeui.Add(MenuType.Caravan);
        CloseUIs(closeui, true);        
        if (pin == 1 && game.map.IsMapLeaderVisible())
            ShowTutorialCursor(game.map.mapLeader.transform.Find("Image").gameObject, 0, 0);
    }

    /// <summary>
    /// Shows the map leader and disables closing the leader view, so the player cannot leave this
    /// step by closing it.
    /// </summary>
    void ShowTutorialLeaderActive()
    {
        Tutorial tutorial = Tutorial.FindByName("LeaderActive");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, null, TutorialLeaderActivePin);
        game.map.ShowMapLeader(true);
        Tutorial.status.leaderCloseEnabled = false;
    }

    public bool IsOpenHelpScreen()
    {
        return helpInstance != null;
    }

    /// <summary>
    /// Destroys the help instance and clears the field, so IsOpenHelpScreen reports false
    /// afterwards; it does nothing when no help is open.
    /// </summary>
    void CloseHelpScreen()
    {
        if (helpInstance)
        {
            Destroy(helpInstance);
            helpInstance = null;
        }
    }

    /// <summary>
    /// A second call closes the help screen. Otherwise it loads the help prefab and sets its canvas
    /// order to 32767, the largest 16-bit signed value, so it draws above canvases with lower
    /// orders.
    /// </summary>
    void ToggleHelpScreen()
    {
        if (IsOpenHelpScreen())
        {
            CloseHelpScreen();
            return;
        }
        helpInstance = Instantiate(Resources.Load("UI/Prefab/Help") as GameObject);
        helpInstance.GetComponent<Canvas>().sortingOrder = 32767;
    }

    /// <summary>
    /// Gathers three lines by name and unhides them in one Line.SetHidden call.
    /// </summary>
    public void UnhideDevenLinesHACK()
    {
        List<Line> lines = new List<Line>();
        lines.Add(Line.FindByName("Line JERAD556 - NANCY343"));
        lines.Add(Line.FindByName("Line Node UGOBED - YOSELIN465"));
        lines.Add(Line.FindByName("Line Node ACOVOM - Node ICUNEC"));
        Line.SetHidden(lines, false);
    }

    /// <summary>
    /// Resets faction levels at the Crystal node according to journal state. The two journal checks
    /// run in order, so if both qualify the second one wins: the second faction gets 3 and the
    /// first gets 0. The Salum override needs both of the last two journals completed.
    /// </summary>
    public void RebuildFactionPresenceHack()
    {
        Journal journal = AirTableItem<Journal>.FindByUID("WJu3MxCApoZSwjtm");
        if (journal && journal.IsAvailable() && journal.GetQuality() > 0)
        {
            Faction.FindByUID("recdOz37GyvKVwWUP").OverrideLocationLevel(Node.FindByName("Crystal"), 3);
            Faction.FindByUID("recNGDEWucEfHuFam").OverrideLocationLevel(Node.FindByName("Crystal"), 0);
        }
        journal = AirTableItem<Journal>.FindByUID("hVy3MxCH2oZSwjtn");
        if (journal && journal.IsAvailable() && journal.GetQuality() > 0)
        {
            Faction.FindByUID("recdOz37GyvKVwWUP").OverrideLocationLevel(Node.FindByName("Crystal"), 0);
            Faction.FindByUID("recNGDEWucEfHuFam").OverrideLocationLevel(Node.FindByName("Crystal"), 3);
        }
        journal = AirTableItem<Journal>.FindByUID("aL33SMDHsaGWyMGw");
        Journal otherJournal = AirTableItem<Journal>.FindByUID("jp43SMCLEaGWyMGs");
        if (journal && journal.IsCompleted() && otherJournal && otherJournal.IsCompleted())
            Faction.FindByUID("rec9qVlgo8eghEmpi").OverrideLocationLevel(Node.FindByName("Salum"), 3);
    }

    /// <summary>
    /// Builds one message listing all arrived passengers. The alternate title is used only when
    /// every arrived passenger has alternateDisembark set.
    /// </summary>
    void CheckArrivedPassengers()
    {
        List<Passenger> arrived = Passenger.GetArrivedPassengers();
        if (arrived.Count == 0) return;
        bool alternate = true;
        foreach (Passenger passenger in arrived) if (!passenger.alternateDisembark) alternate = false;
        string title = TextTemplate.GetText(TextTemplateType.General, alternate ? "PassengersArrivedAlternate" : "PassengersArrived", true);
        string text = "";
        foreach (Passenger passenger in arrived)
        {
            string line = TextTemplate.GetText(TextTemplateType.General, "PassengersArrivedLine", true);
            int payment = passenger.GetPayment();
            int tip = passenger.GetTip();
            // Works out the tip as a rounded percentage of the payment, with a zero payment giving
            // 0%. For example, a payment of 200 with a tip of 30 gives 15, and the line shows the
            // 230 total followed by "(15% tip)".
            int tipPercent = payment == 0 ? 0 : Mathf.RoundToInt((float)tip / (float)payment * 100f);
            string repuIcon = "<sprite=\"icon_collector\" index=24>";
            String.Replace(ref line, "%delivername%", passenger.GetDeliverName(true, false));
            String.Replace(ref line, "%payment%", FormatMoney(payment + tip, false, false, 3, "") + (tip > 0 ? " (" + tipPercent.ToString() + "% tip)" : ""));
            // The reputation clause is added only when the rolled reputation is positive;
            // otherwise the placeholder is replaced with an empty string.
            String.Replace(ref line, "%repu%", passenger.reputation.GetRandomInt() > 0 ? "and " + repuIcon + passenger.reputation.GetRandomInt().ToString() + " with " + passenger.faction.GetName(false) : "");
            text = text + line + "\n";
        }
        // Both message box callbacks are ArrivedPassengerClose and the close button is disabled,
        // so the box can only be dismissed through a path that counts and removes the passengers.
        OpenBigMessageBoxUI(title, text, ArrivedPassengerClose, ArrivedPassengerClose, "", "");
        if (bigMessageBoxUI) bigMessageBoxUI.EnableClose(false);
    }

    /// <summary>
    /// Adds one to the completed-passenger counter for each dismissed arrival box, not for each
    /// passenger, then lets the arrived passengers leave.
    /// </summary>
    void ArrivedPassengerClose()
    {
        TaskHolder.passengersCompleted++;
        Passenger.LeavePassengers();
    }

    /// <summary>
    /// Expired passengers are reported first. Arrivals are shown straight away only when nothing
    /// expired; otherwise ExpirePassengerClose shows them after the expiry box closes, so the two
    /// boxes appear one after the other.
    /// </summary>
    void CheckPassengers()
    {
        List<Passenger> expired = Passenger.GetExpiredPassengers();
        if (expired.Count == 0)
        {
            CheckArrivedPassengers();
            return;
        }
        string title = TextTemplate.GetText(TextTemplateType.General, "PassengersExpired", true);
        string text = "";
        foreach (Passenger passenger in expired)
        {
            string line = TextTemplate.GetText(TextTemplateType.General, "PassengersExpiredLine", true);
            String.Replace(ref line, "%delivername%", passenger.GetDeliverName(true, false));
            String.Replace(ref line, "%expires%", passenger.GetExpires());
            text = text + line + "\n";
        }
        OpenBigMessageBoxUI(title, text, ExpirePassengerClose, ExpirePassengerClose, "", "");
        if (bigMessageBoxUI) bigMessageBoxUI.EnableClose(false);
    }

    /// <summary>
    /// Expires the passengers before checking arrivals, so the arrival check runs once the expired
    /// passengers have been handled.
    /// </summary>
    void ExpirePassengerClose()
    {
        Passenger.ExpirePassengers();
        CheckArrivedPassengers();
    }

    /// <summary>
    /// Marks the caravan as in a settlement and requests the Story menu, then runs the passenger
    /// checks. During the prologue tutorial, arriving at one specific node also starts the mansio
    /// step.
    /// </summary>
    public void OpenSettlement()
    {
        insettlement = true;
        OpenCaravanUI(true, MenuType.Story, false, false, -1);
        CheckPassengers();
        if (Game.IsPrologueTutorial() && curNode.GetUID() == "nodrPu63L9Yxcd31f00A") ShowTutorialMansioActive();
    }

    /// <summary>
    /// Crew, character and role panels are blocked while cargo is in throw-out mode. In the
    /// prologue tutorial each one also needs its own status flag.
    /// </summary>
    public bool IsEnabledCrewUI()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.crewEnabled) return false;
        if (cargoUI && cargoUI.throwOutMode) return false;
        return true;
    }

    public bool IsEnabledCargoUI()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.cargoEnabled) return false;
        return true;
    }

    public bool IsEnabledCharUI()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.charEnabled) return false;
        if (cargoUI && cargoUI.throwOutMode) return false;
        return true;
    }

    public bool IsEnabledRoleUI()
    {
        if (Game.IsPrologueTutorial() && !Tutorial.status.roleEnabled) return false;
        if (cargoUI && cargoUI.throwOutMode) return false;
        return true;
    }

    /// <summary>
    /// Blocks the caravan UI during an event unless throw-out is active, and while an end screen or
    /// crew combat is open. Movement, bug report, console and main menu checks are skipped while a
    /// save is loading.
    /// </summary>
    bool IsEnabledCaravanUI(bool fromConsole = false, MenuType menuType = MenuType.Unknown)
    {
        if (game.IsActiveEvent() && throwOut == null) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (IsOpenCrewCombatUI()) return false;
        if (!game.saveGame.IsLoading())
        {
            if (IsMoving()) return false;
            if (game.bugReport && BugReport.open) return false;
            if (!fromConsole && Console.open) return false;
            if (IsOpenMainMenuUI()) return false;
        }
        if (BaseUIEx.IsOpenCaravanUI && game.IsActiveEvent()) return false;
        // In any tutorial each menu type needs its status flags. Market, faction and mansio are
        // also allowed without their flag when the current node is a settlement with that feature
        // enabled.
        if (Game.IsAnyTutorial())
        {
            if (menuType == MenuType.Crew && (!Tutorial.status.crewEnabled || !Tutorial.status.miniCaravanEnabled)) return false;
            if (menuType == MenuType.Character && (!Tutorial.status.charEnabled || !Tutorial.status.miniCaravanEnabled)) return false;
            if (menuType == MenuType.Role && (!Tutorial.status.roleEnabled || !Tutorial.status.miniCaravanEnabled || !Tutorial.status.miniRoleEnabled)) return false;
            if (menuType == MenuType.Cargo && (!Tutorial.status.cargoEnabled || !Tutorial.status.miniCaravanEnabled)) return false;
            if (menuType == MenuType.Story && !Tutorial.status.storyEnabled) return false;
            if (menuType == MenuType.Market && !Tutorial.status.marketEnabled && (!game.caravan.curNode.IsMarketEnabled() || !game.caravan.curNode.IsSettlement())) return false;
            if (menuType == MenuType.Faction && !Tutorial.status.factionEnabled && (!game.caravan.curNode.IsFactionEnabled() || !game.caravan.curNode.IsSettlement())) return false;
            if (menuType == MenuType.Mansio && !Tutorial.status.mansioEnabled && (!game.caravan.curNode.IsMansioEnabled() || !game.caravan.curNode.IsSettlement())) return false;
        }
        return true;
    }

    /// <summary>
    /// The codex, chart, scout, journal, leader, camp and perk gates share the movement, end
    /// screen, bug report, console and main menu checks; only their last checks differ.
    /// </summary>
    bool IsEnabledCodexUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        if (Game.IsPrologueTutorial() && !Tutorial.status.mapCodexEnabled) return false;
        return true;
    }

    bool IsEnabledChartUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        if (Game.IsPrologueTutorial() && !Tutorial.status.mapChartEnabled) return false;
        return true;
    }

    bool IsEnabledScoutUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        // Scout cannot open while any dynamic UI is open; that check appears in no other gate
        // here.
        if (IsOpenAnyDynamicUI(true)) return false;
        return true;
    }

    bool IsEnabledJournalUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        if (Game.IsPrologueTutorial() && !Tutorial.status.mapJournalEnabled) return false;
        return true;
    }

    bool IsEnabledLeaderUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (IsOpenCrewCombatUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        // Unlike the other map panels, the leader view is also blocked during an active event.
        if (game.IsActiveEvent()) return false;
        if (Game.IsPrologueTutorial() && !Tutorial.status.mapLeaderEnabled) return false;
        return true;
    }

    bool IsEnabledCampUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (IsOpenCrewCombatUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        if (Game.IsPrologueTutorial() && !Tutorial.status.campEnabled) return false;
        return true;
    }

    bool IsEnabledCrewCombatUI(bool fromConsole = false)
    {
        return true;
    }

    /// <summary>
    /// The tutorial UI opens only when the console is closed and some tutorial is running.
    /// </summary>
    bool IsEnabledTutorialUI()
    {
        if (Console.open) return false;
        if (!Game.IsAnyTutorial()) return false;
        return true;
    }

    bool IsEnabledMarketQtyUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        return true;
    }

    bool IsEnabledMessageBoxUI(bool fromConsole = false)
    {
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        return true;
    }

    bool IsEnabledVagrusMessageBoxUI(bool fromConsole = false)
    {
        if (!fromConsole && Console.open) return false;
        return true;
    }

    /// <summary>
    /// Also blocked once the camp reports the end of the tutorial.
    /// </summary>
    bool IsEnabledHFResultUI(bool fromConsole = false)
    {
        if (!fromConsole && Console.open) return false;
        if (game.camp.IsTutorialEnd()) return false;
        return true;
    }

    bool IsEnabledPerkUI(bool fromConsole = false)
    {
        if (IsMoving()) return false;
        if (IsOpenGameOverUI()) return false;
        if (IsOpenWinGameUI()) return false;
        if (IsOpenTimeLimitUI()) return false;
        if (game.bugReport && BugReport.open) return false;
        if (!fromConsole && Console.open) return false;
        if (IsOpenMainMenuUI()) return false;
        return true;
    }

    bool IsEnabledCampFireUI(bool fromConsole = false)
    {
        return true;
    }

    bool IsEnabledVagrusCreationUI(bool fromConsole = false)
    {
        return true;
    }

    /// <summary>
    /// Keeps a single game log. A second call returns early, and in the prologue tutorial it waits
    /// for gameLogEnabled.
    /// </summary>
    public void OpenGameLogUI()
    {
        if (gameLogUI) return;
        if (Game.IsPrologueTutorial() && !Tutorial.status.gameLogEnabled) return;

        gameLogUI = (Instantiate(GameLogPrefab)).GetComponent<GameLogUI>();
    }
    public void CloseGameLogUI()
    {
        if (gameLogUI)
        {
            gameLogUI.Kill();
            gameLogUI = null;
        }    
    }

    /// <summary>
    /// Closes any existing calendar first, so a repeated call replaces the component instead of
    /// adding a second one.
    /// </summary>
    public void OpenCalendarUI()
    {        
        CloseCalendarUI();
        calendarUI = gameObject.AddComponent(typeof(CalendarUI)) as CalendarUI;
        calendarUI.Initialize();
    }
	private void CloseCalendarUI()
	{
        if (calendarUI)
        {
            calendarUI.Kill();
            calendarUI = null;
        }
	}

    /// <summary>
    /// Order matters here. The caravan, settlement and mini caravan open-state is recorded, and the
    /// open UI list is copied into storedUIs, before CloseAllUI clears them. The active event UI is
    /// hidden rather than closed. Only then is the cargo view opened in throw-out mode.
    /// </summary>
    public void OpenThrowOut()
    {
        CargoUI.PrepareThrowOut();
        cargo.UpdateSupplyBasedOnCargo();
        throwOut = new ThrowOut();
        throwOut.wasCaravanOpen = BaseUIEx.IsOpenCaravanUI;
        throwOut.wasSettlementOpen = BaseUIEx.IsOpenSettlementUI;
        throwOut.wasMiniCaravanOpen = IsOpenMiniCaravanUI();
        storedUIs.Clear();
        storedUIs.AddRange(GetAllUI(false));
        if (IsOpenCampUI()) game.map.campShadow.LockState(true);
        GameEvent ev = Game.GetActiveEvent();
        if (ev) ev.eventUI.Show(false, true);
        SaveAllUI(false);
        CloseAllUI(false, false);
        OpenCaravanUI(false, MenuType.Cargo, cargo.throwOutFromConsole);
        cargoUI.StartThrowOut();
        // Saves the cargo state after throw-out starts, building a new CargoSlot from each slot,
        // along with the current supply, as the starting point of this throw-out.
        throwOut.initialSlots = new List<CargoSlot>();
        foreach (CargoSlot slot in cargo.GetSlots()) throwOut.initialSlots.Add(new CargoSlot(slot));
        throwOut.initialSupply = GetProperty(Prop.Supply, true);
    }
    /// <summary>
    /// Undoes OpenThrowOut. It ends throw-out, closes the caravan UI and reloads the saved UIs. The
    /// event UI is re-shown only when the throw-out was not started by the user.
    /// </summary>
    public void CloseThrowOut()
    {
        game.caravan.cargoUI.EndThrowOut();
		CloseCaravanUI(false);
        LoadAllUI();
        storedUIs.Clear();
        if (!CargoUI.ThrowOutWasUserInitiated)
        {
            GameEvent ev = Game.GetActiveEvent();
            if (ev)
            {
                ev.eventUI.Show(true, true);
                // While camping, the camp canvas is placed one below the base order and the event
                // canvases just below that, so their layering is rebuilt after the reload.
                if (game.camp.IsCamping() && game.caravan.campUI != null)
                {
                    game.caravan.campUI.canvas.sortingOrder = BaseUI.order - 1;
                    ev.eventUI.canvas.sortingOrder = BaseUI.order - ev.eventUI.numCanvas;
                }
            }
        }
        CargoUI.ThrowOutWasUserInitiated = false;
        // Reads wasMiniCaravanOpen before throwOut is cleared. The callback is then run once and
        // cleared.
        if (throwOut != null && throwOut.wasMiniCaravanOpen) OpenMiniCaravanUI();
        throwOut = null;
        if (throwOutCallback != null)
        {
            throwOutCallback();
            throwOutCallback = null;
        }
    }

    /// <summary>
    /// Waits one frame, applies the forced sort order unless it is -1, and calls OpenCaravanUI with
    /// restore set so the gate is skipped. A pending throw-out is then started and cleared. The
    /// tutorial autosave is written unless save119 is set.
    /// </summary>
    IEnumerator DelayedShow(bool openSettlement, MenuType menuType, bool fromConsole, int forcedOrder)
    {
        yield return null;
        if (forcedOrder != -1) BaseUI.order = forcedOrder;
        OpenCaravanUI(openSettlement, menuType, fromConsole, true, -1);
        if (cargo.needThrowOut) { OpenThrowOut(); cargo.ClearThrowOut(); }
        if (!Tutorial.status.save119) game.saveGame.Save(Tutorial.autosaveTutorialCaravanUI);
        game.WatchTutorial();
    }

    /// <summary>
    /// Without restore, the gate is checked, competing views are closed and the opening is deferred
    /// to DelayedShow. A new order, 20 above the current one, is taken only when the caravan UI is
    /// closed or not on top; otherwise -1 keeps the existing order.
    /// </summary>
    public void OpenCaravanUI(bool openSettlement = true, MenuType menuType = MenuType.Unknown, bool fromConsole = false, bool restore = false, int restoredOrder = -1)
    {
        if (!restore && !IsEnabledCaravanUI(fromConsole, menuType)) return;
        CloseMiniCaravanUI();
        if (IsOpenBookUI(BookType.Any)) CloseBookUI(false);
        if (ChartUI.instance != null) chartUI.Kill();
        if (leaderUI != null) leaderUI.Kill();
        InvalidateUI();
        if (!restore)
        {
            int order = -1;
            if (!BaseUIEx.IsOpenCaravanUI || !BaseUIEx.IsTop()) order = BaseUI.GetIncrementOrder(20);
            StartCoroutine(DelayedShow(openSettlement, menuType, fromConsole, order));
            return;
        }
        // The base UI is built only on first open. Settlement panels are initialized only when
        // opening a settlement, after resources are generated and tasks are updated, so the panels
        // see current node data.
        if (!BaseUIEx.IsOpenCaravanUI)
        {
            if (Game.IsAnyTutorial()) if (tutorialUI) tutorialUI.Minimize();            
            BaseUIEx.Initialize(game, openSettlement);
            if (openSettlement)
            {
                MarketUI.ResetFilters();
                curNode.GenerateResources(false, true);
                taskHolder.Update();
                storyUI.Init(curNode, cityEvents);
                mansioUI.Init(curNode);
                marketUI.Init(curNode);
                factionUI.Init(curNode);
            }
            BaseUI.InitCaravan();
        }
        BaseUIEx.Show(menuType, openSettlement, -1);
    }
    /// <summary>
    /// With checktop set, a sticky UI that refuses to close blocks the whole call. Otherwise the
    /// caravan UI is killed, the base UI is hidden and its order restored, and the path is
    /// invalidated.
    /// </summary>
    public void CloseCaravanUI(bool checktop = false)
    {
        if (checktop && stickyUI && !stickyUI.IsCloseEnabled()) return;
		BaseUI.KillCaravan ();
		if (BaseUIEx.Instance != null)
		{
			BaseUIEx.Instance.RestoreBaseOrder();
			BaseUIEx.Instance.gameObject.SetActive(false);
		}
        InvalidatePath();
    }

    /// <summary>
    /// Creates the mini caravan component only when none exists.
    /// </summary>
    public void OpenMiniCaravanUI()
    {
        if (miniCaravanUI) return;
        InvalidateUI();
        miniCaravanUI = gameObject.AddComponent(typeof(MiniCaravanUI)) as MiniCaravanUI;
    }
    void CloseMiniCaravanUI()
    {
        if (miniCaravanUI)
        {
            miniCaravanUI.Kill();
            miniCaravanUI = null;        
        }
    }
    public void ShowMiniCaravanUI(bool show)
    {
        if (miniCaravanUI) miniCaravanUI.SetVisible(show);
    }

    public void ShowCalendarUI(bool show)
    {
        if (calendarUI) calendarUI.SetVisible(show);
    }

    void ShowPerkUI(bool show)
    {
        if (perkUI) perkUI.SetVisible(show);
    }

    void ShowMarketQtyUI(bool show)
    {
        if (marketQtyUI) marketQtyUI.SetVisible(show);        
    }

    void ShowMessageBoxUI(bool show)
    {
        if (messageBoxUI) messageBoxUI.SetVisible(show);        
    }

    void ShowTutorialUI(bool show)
    {
        if (tutorialUI) tutorialUI.SetVisible(show);        
    }

    void ShowHeroSelectUI(bool show)
    {
        if (heroSelectUI) heroSelectUI.SetVisible(show);        
    }

    void ShowCrewCombatUI(bool show)
    {
        if (crewCombatUI) crewCombatUI.SetVisible(show);        
    }

    /// <summary>
    /// Shows or hides the UI of the active event, if there is one.
    /// </summary>
    void ShowEventUI(bool show)
    {
        GameEvent ev = Game.GetActiveEvent();
        if (ev) ev.eventUI.Show(show);
    }

    public bool IsEnchanted()
    {
        return HasStatus(Property.GetEnchanted());
    }

    /// <summary>
    /// True when the caravan is enchanted, has the armed-crew enchantment, or has one more status
    /// found by its UID.
    /// </summary>
    public bool IsEnchantedArmedCrew()
    {
        return IsEnchanted() || HasStatus(Property.GetEnchantedArmedCrew()) || HasStatus(Property.FindByUID("recxtr7ychIMG33s1"));
    }

    bool IsOpenMiniCaravanUI()
    {
        return miniCaravanUI != null;
    }

    bool IsOpenCalendarUI()
    {
        return (calendarUI);
    }

    public bool IsOpenLeaderUI()
    {
        return leaderUI != null;
    }

    bool IsOpenCodexUI()
    {
        return (bookUI && bookUI.bookType == BookType.Codex);
    }

    public bool IsOpenChartUI()
    {
        return (chartUI != null);
    }

    bool IsOpenScoutUI()
    {
        return (scoutUI != null);
    }

    bool IsOpenJournalUI()
    {
        return (bookUI && bookUI.bookType != BookType.Codex);
    }   
    /// <summary>
    /// With the default None, this matches any open book other than the codex. Any matches any open
    /// book, and Codex matches only the codex. For example, an open journal gives true for None and
    /// Any, and false for Codex.
    /// </summary>
    public bool IsOpenBookUI(BookType bookType = BookType.None)
    {
        if (bookUI == null) return false;
        if (bookUI.bookType == bookType) return true;
        if (bookType == BookType.Any) return true;
        if (bookType == BookType.None && bookUI.bookType != BookType.Codex) return true;
        if (bookType == BookType.Codex && bookUI.bookType == BookType.Codex) return true;
        return false;
    }

    public bool IsOpenCampFireUI()
    {
        return campFireUI != null;
    }

    public bool IsOpenCampUI()
    {
        return campUI != null;
    }

    public bool IsOpenCrewCombatUI()
    {
        return crewCombatUI != null;
    }

    public bool IsOpenGameOverUI()
    {
        return gameOverUI != null;
    }

    public bool IsOpenWinGameUI()
    {
        return winGameUI != null;
    }

    public bool IsOpenTimeLimitUI()
    {
        return timeLimitUI != null;
    }

    public bool IsOpenHeroSelectUI()
    {
        return heroSelectUI != null;
    }

    public bool IsOpenGameLogUI()
    {
        return (gameLogUI != null);
    }

    public bool IsOpenTutorialUI()
    {
        return (tutorialUI != null);
    }

    public bool IsOpenMainMenuUI()
    {
        return mainMenuUI;
    }

    public bool IsOpenVagrusCreationUI()
    {
        return vagrusCreationUI;
    }

    /// <summary>
    /// Marked obsolete; it just forwards the crew UI state from BaseUIEx.
    /// </summary>
    [Obsolete]
    public bool IsOpenCrewUI()
    {
		return BaseUIEx.IsOpenCrewUI;
    }

    /// <summary>
    /// Keeps a single leader view and obeys its gate. It minimizes the tutorial panel, runs the
    /// prologue leader step, and hides the map leader while the view is open.
    /// </summary>
    public void OpenLeaderUI(bool fromConsole = false)
    {
        if (leaderUI) return;
        if (!IsEnabledLeaderUI(fromConsole)) return;
        if (Game.IsAnyTutorial()) if (tutorialUI) tutorialUI.Minimize();
        InvalidateUI();
        if (Game.IsPrologueTutorial()) ShowTutorialLeader1();
        leaderUI = gameObject.AddComponent(typeof(LeaderUI)) as LeaderUI;
        leaderUI.Initialize();
        game.map.ShowMapLeader(false);
    }
    /// <summary>
    /// With checktop set, the view is closed only when it is on top.
    /// </summary>
    void CloseLeaderUI(bool checktop = false)
    {
        if (leaderUI)
        {
            if (checktop && !leaderUI.IsTop()) return;
            leaderUI.Kill();
            leaderUI = null;
            InvalidateUI();
        }
    }

    /// <summary>
    /// On pin 1 the cursor points at the book's close button, offset 160 along the first offset
    /// argument; the journal pin does the same.
    /// </summary>
    void TutorialCodexPin(int pin)
    {
        if (pin == 1 && bookUI && bookUI.btnClose)
               ShowTutorialCursor(bookUI.btnClose.gameObject, 160, 0);
    }
    void TutorialJournalPin(int pin)
    {
        if (pin == 1 && bookUI && bookUI.btnClose)
               ShowTutorialCursor(bookUI.btnClose.gameObject, 160, 0);
    }

    void ShowTutorialFirstCodex()
    {
        Tutorial tutorial = Tutorial.FindByName("FirstCodex");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, null, TutorialCodexPin);
    }
    void ShowTutorialFirstJournal()
    {
        Tutorial tutorial = Tutorial.FindByName("FirstJournal");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, null, TutorialJournalPin);
    }
    /// <summary>
    /// Closes the covering views. On pin 1 it points at the camp's assign button, only when the
    /// camp UI is open. On pin 2 it points at the mini caravan holder.
    /// </summary>
    void TutorialDeputyPaneActivePin(int pin)
    {
        List<MenuType> closeui = new List<MenuType>();
        closeui.Add(MenuType.Codex);
        closeui.Add(MenuType.Journal);
        closeui.Add(MenuType.Chart);
        closeui.Add(MenuType.Leader);
        closeui.Add(MenuType.Caravan);
        CloseUIs(closeui, true);
        if (pin == 1)
        {
            if (!IsOpenCampUI())
            {
                return;
            }
            ShowTutorialCursor(campUI.companionBox.buttonAssign.gameObject, 0, 0);
        }
        else if (pin == 2 && IsOpenMiniCaravanUI())
            ShowTutorialCursor(miniCaravanUI.holder.gameObject, 130, -320);
    }
    /// <summary>
    /// Turns on the role flags and then closes and reopens the mini caravan, so a fresh instance is
    /// created after the flags change.
    /// </summary>
    void ShowTutorialDeputyPaneActive()
    {
        Tutorial tutorial = Tutorial.FindByName("DeputyPaneActive");
        if (tutorial.IsRegistered()) return;
        OpenTutorialUI(tutorial, null, TutorialDeputyPaneActivePin);
        Tutorial.status.miniRoleEnabled = true;
        Tutorial.status.roleEnabled = true;
        CloseMiniCaravanUI();
        OpenMiniCaravanUI();
    }
}
