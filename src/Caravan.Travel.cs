/*
 * Runs the caravan's step-by-step travel across map nodes, picks a daytime event at each node it
 * reaches, and drives the prologue tutorials that halt movement along the way. Each MoveToNextNode
 * call advances curNode to the head of movePath and sets the animation time for that hop. On every
 * hop after the first, it asks PickEvent, then _PickEvent, then ChooseEvent for an event. A chosen
 * event is parked in selectEvent and only handed to triggerSelectEvent on the following call.
 * Halting code saves the path before StopMoving, which clears the target and clicks the current
 * node. Route-line colouring and UI-stacking checks read the same moving, curNode and
 * movement-point state.
 */
using UnityEngine;
using Galaxy.Api;
using Vagrus;
using Vagrus.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public partial class Caravan : MonoBehaviour
{
    /// <summary>
    /// Stays true for a short grace window after stopping: StopMoving sets stopFlagMovingTime to
    /// now plus 0.25 s, so a stop at time 10.0 still reports moving until 10.25.
    /// </summary>
    public bool IsMoving()
    {
        return moving || (Time.time < stopFlagMovingTime);
    }

    /// <summary>
    /// Delegates to EventTweak with the current node's event density and the count of days since
    /// the last normal event.
    /// </summary>
    public void GetEventChanceRange(out int min, out int max)
    {
        EventTweak.GetEventChanceRange(
                curNode.GetEventDensity(), daysWithoutEvent,
                out min, out max);
    }

    /// <summary>
    /// Task chance depends on both counters: normal-event density and dry spell, plus crew-combat
    /// density and dry spell.
    /// </summary>
    public void GetTaskChanceRange(out int min, out int max)
    {
        EventTweak.GetTaskChanceRange(
                curNode.GetEventDensity(), daysWithoutEvent,
                curNode.GetCrewCombatDensity(), daysWithoutCrewCombat,
                out min, out max);
    }

    public void GetCrewCombatChanceRange(out int min, out int max)
    {
        EventTweak.GetCrewCombatChanceRange(
                curNode.GetCrewCombatDensity(), daysWithoutCrewCombat,
                out min, out max);
    }

    public int GetEventChance()
    {
        // Disabled day events force a zero chance regardless of node density or how long the
        // caravan has gone without events.
        if (dayeventsDisabled) {
            return 0;
        }

        return EventTweak.GetEventChance(
                curNode.GetEventDensity(), daysWithoutEvent);
    }

    public int GetTaskChance()
    {
        if (dayeventsDisabled) {
            return 0;
        }

        return EventTweak.GetTaskChance(
                curNode.GetEventDensity(), daysWithoutEvent,
                curNode.GetCrewCombatDensity(), daysWithoutCrewCombat);
    }

    public int GetCrewCombatChance()
    {
        if (dayeventsDisabled) {
            return 0;
        }

        return EventTweak.GetCrewCombatChance(
                curNode.GetCrewCombatDensity(), daysWithoutCrewCombat);
    }

    /// <summary>
    /// Scouting can override the pick. With no scout record, this is a plain pick. With a record
    /// that carries an event, that event is returned without rolling. With a record but no event, a
    /// fresh pick is kept only if it is any-priority, and anything else yields null.
    /// </summary>
    public GameEvent PickEvent(
            Node node,
            List<EventFreq> freqFilter = null,
            bool fromExplore = false,
            int eventChance = -1,
            int ccChance = -1,
            int taskChance = -1)
    {
        ScoutNode scoutNode = game.scouting.PullScoutNode(node);
        if(scoutNode == null)
        {
            return _PickEvent(node, freqFilter, fromExplore, eventChance, ccChance, taskChance);
        }

        if (scoutNode.gameEvent)
        {
            return scoutNode.gameEvent;
        }

        GameEvent pickedEvent = _PickEvent(node, freqFilter, fromExplore, eventChance, ccChance, taskChance);
        if (pickedEvent && pickedEvent.IsAnyPriority())
        {
            return pickedEvent;
        }
        return null;
    }

    /// <summary>
    /// Filters the three category candidates, then resolves them in three tiers. Any-priority wins
    /// in task, normal, crew-combat order. Preferred wins next in task, crew-combat, normal order.
    /// Otherwise a task wins, and a crew-combat and a normal event compete on a Game.Test(50) roll.
    /// </summary>
    GameEvent ChooseEvent(
            Node node,
            GameEvent _normalEvent, GameEvent _ccEvent, GameEvent _taskEvent)
    {
        GameEvent normalEvent = _normalEvent;
        GameEvent ccEvent = _ccEvent;
        GameEvent taskEvent = _taskEvent;

        // Random normal events are dropped when day events are disabled or the node has story
        // enabled; non-random normal events survive either condition.
        if ((dayeventsDisabled || node.IsStoryEnabled()) &&
                normalEvent != null && normalEvent.IsRandom()) {
            normalEvent = null;
        }

        // Crew-combat candidates are discarded entirely when crew combat is globally disabled,
        // even priority ones.
        if (!CrewCombat.IsEnabled()) {
            ccEvent = null;
        }

        // Any Priority
        if (taskEvent != null && taskEvent.IsAnyPriority()) {
            return taskEvent;
        }
        if (normalEvent != null && normalEvent.IsAnyPriority()) {
            return normalEvent;
        }
        if (ccEvent != null && ccEvent.IsAnyPriority()) {
            return ccEvent;
        }

        // Preferred
        if (taskEvent != null && taskEvent.IsPreferred()) {
            return taskEvent;
        }
        if (ccEvent != null && ccEvent.IsPreferred()) {
            return ccEvent;
        }
        if (normalEvent != null && normalEvent.IsPreferred()) {
            return normalEvent;
        }

        // Otherwise
        if (taskEvent != null) {
            // A plain task beats plain normal and crew-combat events outright, without a roll.
            return taskEvent;
        }
        if (ccEvent != null && normalEvent != null) {
            if (Game.Test(50)) {
                return ccEvent;
            }
            return normalEvent;
        }
        if (ccEvent != null) {
            return ccEvent;
        }
        if (normalEvent != null) {
            return normalEvent;
        }

        return null;
    }

    /// <summary>
    /// A value of -1 for any chance means the caravan computes it from its own state. Any other
    /// value, including 0, is passed through unchanged. All three categories are rolled on every
    /// call, even though ChooseEvent keeps at most one.
    /// </summary>
    GameEvent _PickEvent(
            Node node,
            List<EventFreq> freqFilter,
            bool fromExplore,
            int _eventChance = -1,
            int _ccChance = -1,
            int _taskChance = -1)
    {
        int eventChance
            = (_eventChance == -1) ? GetEventChance() : _eventChance;
        int ccChance
            = (_ccChance == -1) ? GetCrewCombatChance() : _ccChance;
        int taskChance
            = (_taskChance == -1) ? GetTaskChance() : _taskChance;

        // Each category is picked independently from the same node and filter, so several may come
        // back non-null and ChooseEvent arbitrates.
        GameEvent normalEvent
            = GameEvent.PickEvent(
                    node,
                    EventOccurrence.Daytime,
                    CityEventType.None, EventCategory.Normal,
                    eventChance,
                    freqFilter, false, fromExplore);
        GameEvent taskEvent
            = GameEvent.PickEvent(
                    node,
                    EventOccurrence.Daytime,
                    CityEventType.None, EventCategory.Task,
                    taskChance,
                    freqFilter, false, fromExplore);
        GameEvent ccEvent
            = GameEvent.PickEvent(
                    node,
                    EventOccurrence.Daytime,
                    CityEventType.None, EventCategory.CrewCombat,
                    ccChance,
                    freqFilter, false, fromExplore);

        return ChooseEvent(node, normalEvent, ccEvent, taskEvent);
    }

    /// <summary>
    /// Called once per hop. The first call of a journey skips the stop checks and event rolls and
    /// uses a fixed short hop time. Later calls first handle an event parked by the previous hop,
    /// then arrival at the target, then an external stop.
    /// </summary>
    void MoveToNextNode()
    {
        GameEvent _selectEvent;

        if(firstMove == false) {
            // Select event?
            if(selectEvent != null) {
                SaveMovePath();
                StopMoving();
                triggerSelectEvent = selectEvent;
                selectEvent = null;
                targetNode.ScheduledAction = null; 
                return;
            } 

            // Arrival at the target: recompute reachable range, stop, then run any scheduled
            // action after a delay via the coroutine.
            if(curNode == targetNode) {
                // Last move
                UpdateMovementRange();
                StopMoving();

                if(targetNode.ScheduledAction != null) {
                    StartCoroutine(RunScheduledAction());
                }
                return;
            } else {
                // Something else called StopMoving mid-journey; curNode has already been reached,
                // so nothing more is done this call.
                if(!moving) {
                    // Caravan stoped during the move 
                    return;
                }
            }
        }

        UpdateActivePath();

        // Advances to the head of movePath. The head is removed at the end of this call only while
        // more than one entry remains, so movePath[0] stays valid for the next call.
        SetCurNode(movePath[0]);

        if(firstMove) {
            // Non-first hops take time proportional to distance from the previous node's position.
            // For example, 3 world units at a flag speed of 6 gives 0.5 s. comitatusTargetPosition
            // is updated afterwards so the next hop measures from this node.
            timeToNextNode = 0.25f;
        } else {
            // Animate transition between nodes
            float distance = Vector3.Distance(comitatusTargetPosition, curNode.transform.position);
            timeToNextNode = distance / VisualTweak.ComitatusFlagMoveSpeed;
        }
        StartCoroutine(UpdateNodeImage(curNode, timeToNextNode));
        comitatusTargetPosition = curNode.transform.position; 

        bool canSpendMovementPoints = true;
        _selectEvent = null;
        // Events are never rolled on the first hop of a journey, only on nodes entered afterwards.
        if(firstMove == false) {

            // Select event chance
            _selectEvent = PickEvent(curNode);

            if(_selectEvent) {

                if(_selectEvent.IsNormalEvent() || _selectEvent.IsTask()) {

                    // Only non-priority events reset the dry-spell counters. Priority and
                    // high-priority events leave the counters growing, so the random chance keeps
                    // rising after them.
                    if(_selectEvent.freq != EventFreq.HighPriority
                            && _selectEvent.freq != EventFreq.Priority) {
                        daysWithoutEvent = 0;
                    }
                } else if(_selectEvent.IsCrewCombat()) {

                    if(_selectEvent.freq != EventFreq.HighPriority
                            && _selectEvent.freq != EventFreq.Priority) {
                        daysWithoutCrewCombat = 0;
                    }
                }

                // The event is held only if the caravan is still moving. Holding it also skips
                // spending movement points for this hop, because the journey ends here on the next
                // call.
                if(moving) {
                    selectEvent = _selectEvent;
                    eventNode = curNode;

                    canSpendMovementPoints = false;
                }
            }
        }

        // Prologue tutorials are tied to specific node UIDs and are not shown while a save is
        // loading. Each Show method returns true when it halted the caravan, which also waives
        // this hop's movement cost.
        if(Game.IsPrologueTutorial() && !game.saveGame.IsLoading()) {
            if(curNode.GetUID() == "nodDdMe3KmLqu035000V") {
                // Show tutorial in the second node (not postpone it any further)
                if(ShowTutorialMapCrew()) {
                    canSpendMovementPoints = false;
                }
            } else if(curNode.GetUID() == "nodaNEA3KmLqu035000j") {
                if(ShowTutorialMapChart()) {
                    canSpendMovementPoints = false;
                }
            } else if(curNode.GetUID() == "nodwX8o3KmLrP035002M") {
                if(ShowTutorialForcedMarch()) {
                    canSpendMovementPoints = false;
                }
            } else if(curNode.GetUID() == "nodrPu63L9Yxcd31f00A") {
                if(ShowTutorialEnterSettlement()) {
                    canSpendMovementPoints = false;
                }
            } else if(curNode.GetUID() == "nod5n8z3KmLqu035000y") {
                if(ShowTutorialScrapheap()) {
                    canSpendMovementPoints = false;
                }
            }
        }

        if(canSpendMovementPoints) {
            // The cost is computed with argument 2 on movePath before its head is removed.
            SubtractMovementPoints(Node.GetPathMovePoints(movePath, 2));
        }

        // Cleared only after the first hop's bookkeeping, so every later call takes the stop-check
        // and event-roll branches.
        firstMove = false;

        if(movePath.Count == 1) {
            return;
        }

        movePath.RemoveAt(0);
    }
    
    /// <summary>
    /// Captures and clears the scheduled action before waiting, so nothing else sees it pending
    /// during the delay. The 0.35 s wait uses real time, so it is not affected by Time.timeScale.
    /// </summary>
    IEnumerator RunScheduledAction()
    {
        Action action = targetNode.ScheduledAction;
        targetNode.ScheduledAction = null;

        yield return new WaitForSecondsRealtime(0.35f);
        action();
    }

    /// <summary>
    /// Fires at most once per tutorial status: the flag is set before scheduling. Invoke looks up
    /// ScrapHeapEnterSettlement by its name string, so renaming that method would break the delayed
    /// call without a compile error.
    /// </summary>
    bool ShowTutorialScrapheap()
    {
        if (Tutorial.status.scrapHeapEnterSettlement == false) {
            Tutorial.status.scrapHeapEnterSettlement = true;
            Invoke("ScrapHeapEnterSettlement", 1.0f);

            SaveMovePath();
            StopMoving();
            return true;
        }
        return false;
    }

    /// <summary>
    /// Pin callbacks first close every open UI except the listed menus. Then, for pin 1, the cursor
    /// points at the first story row, but only if the story UI is open.
    /// </summary>
    void TutorialScrapheapPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            if (BaseUIEx.IsOpenStoryUI) {
                ShowTutorialCursor(storyUI.storyRows[0], 0, -100.0f);
            }
        }
    }

    /// <summary>
    /// Only raises a flag; AutoEnterScrapheap acts on it when it is next called.
    /// </summary>
    void ScrapHeapEnterSettlement()
    {
        autoEnterScrapheap = true;
    }

    /// <summary>
    /// The flag is cleared only after every guard passes: flag set, current node present, matching
    /// UID and caravan UI enabled for Story. A blocked attempt is retried on a later call rather
    /// than lost.
    /// </summary>
    void AutoEnterScrapheap()
    {
        if (!autoEnterScrapheap || !curNode || (curNode.GetUID() != "nod5n8z3KmLqu035000y")) {
            return;
        }

        if (!IsEnabledCaravanUI(false, MenuType.Story)) {
            return;
        }

        autoEnterScrapheap = false;

        EnterSettlement();

        // The settlement is entered even if the Scrapheap tutorial is already registered; only the
        // tutorial popup is skipped.
        Tutorial tutorial = Tutorial.FindByName("Scrapheap");
        if (tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, null, TutorialScrapheapPin);
    }

    /// <summary>
    /// Returns false when already registered, so the hop spends movement points normally. Otherwise
    /// it enables forced march and assigns a chief handler. It then refreshes movement points with
    /// overflow allowed, so march can be used at once, and halts.
    /// </summary>
    bool ShowTutorialForcedMarch()
    {
        Tutorial tutorial = Tutorial.FindByName("ForcedMarch");
        if(tutorial.IsRegistered()) {
            return false;
        }

        OpenTutorialUI(tutorial);

        Tutorial.status.marchEnabled = true;
        role.AddCharacter(Character.FindByUID("recjJ0jIPl4e6aI81"), RoleType.ChiefHandler, true);
        RefreshMovementPoints(preferPortion: false, allowOverflow: true);

        SaveMovePath();
        StopMoving();
        return true;
    }

    /// <summary>
    /// Deferred in two phases. This only sets the flag, and AutoShowAgos4 shows the tutorial once
    /// no main menu is open.
    /// </summary>
    void ShowTutorialCongregation()
    {
        Tutorial tutorial = Tutorial.FindByName("Agos4");
        if(tutorial.IsRegistered()) {
            return;
        }

        showTutorialCongregation = true;
    }

    /// <summary>
    /// Registration is rechecked when the tutorial is actually shown, because it may have
    /// registered since the flag was set. ShowEvent is passed as the callback to redisplay the
    /// active event's UI.
    /// </summary>
    void AutoShowAgos4()
    {
        if (!showTutorialCongregation) {
            return;
        }
        if (IsOpenMainMenuUI()) {
            return;
        }
        showTutorialCongregation = false;

        Tutorial tutorial = Tutorial.FindByName("Agos4");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, ShowEvent);

        SaveMovePath();
        StopMoving();
    }

    /// <summary>
    /// Pin 1 selects the current node by clicking it, then points the cursor at the node's right
    /// radial button.
    /// </summary>
    void TutorialEnterSettlementPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        excludeMenus.Add(MenuType.Leader);
        excludeMenus.Add(MenuType.Caravan);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            curNode.Click();
            ShowTutorialCursor(Node.GetTutorialRightRadialButton(), 9, 0, true);
        }
    }

    /// <summary>
    /// Restricts the prologue to entering the settlement by enabling enter and mansio and disabling
    /// camp and move. Unlike the other halting tutorials, StopMoving is called only if the caravan
    /// is actually moving.
    /// </summary>
    bool ShowTutorialEnterSettlement()
    {
        Tutorial tutorial = Tutorial.FindByName("EnterSettlement");
        if(tutorial.IsRegistered()) {
            return false;
        }

        Tutorial.status.enterSettlementEnabled = true;
        Tutorial.status.mansioEnabled = true;
        Tutorial.status.campEnabled = false;
        Tutorial.status.moveEnabled = false;
        OpenTutorialUI(tutorial, null, TutorialEnterSettlementPin);

        SaveMovePath();
        if(moving) {
            StopMoving();
        }

        return true;
    }

    /// <summary>
    /// Does nothing when there is no active event.
    /// </summary>
    void ShowEvent()
    {
        GameEvent gameEvent = Game.GetActiveEvent();
        if(gameEvent != null) {
            gameEvent.eventUI.Show(true);
        }
    }

    /// <summary>
    /// Pin 1 points at the mini caravan panel, and only when that panel is open.
    /// </summary>
    void TutorialOpenCrewPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            if (IsOpenMiniCaravanUI()) {
                ShowTutorialCursor(miniCaravanUI.holder.gameObject, 210, -100);
            }
        }
    }

    /// <summary>
    /// Passes LoadMovePath as the callback so the path saved here can be resumed afterwards.
    /// SaveMovePath must come before StopMoving, which clears the target node.
    /// </summary>
    bool ShowTutorialMapCrew()
    {
        Tutorial tutorial = Tutorial.FindByName("OpenCrew");
        if(tutorial.IsRegistered()) {
            return false;
        }
        OpenTutorialUI(tutorial, LoadMovePath, TutorialOpenCrewPin);

        Tutorial.status.silentcamp = false;
        Tutorial.status.enterSettlementEnabled = true;
        Tutorial.status.crewEnabled = true;
        Tutorial.status.cargoEnabled = false;
        Tutorial.status.nodeActionsEnabled = false;
        SaveMovePath();
        StopMoving();
        return true;
    }

    /// <summary>
    /// Chains into MansioPane2 through the callback. leaveEnabled is set here and again in
    /// MansioPane2, so it holds even if the second part is already registered.
    /// </summary>
    public void ShowTutorialMansioPane()
    {
        Tutorial tutorial = Tutorial.FindByName("MansioPane");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, ShowTutorialMansioPane2);

        Tutorial.status.leaveEnabled = true;
    }

    public void ShowTutorialFactionPane()
    {
        Tutorial tutorial = Tutorial.FindByName("SettlementFactionTab");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    public void ShowTutorialMarketFactionOffers()
    {
        Tutorial tutorial = Tutorial.FindByName("MarketFactionOffers");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    /// <summary>
    /// Unlocks leaving, news and rumors together.
    /// </summary>
    void ShowTutorialMansioPane2()
    {
        Tutorial tutorial = Tutorial.FindByName("MansioPane2");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);

        Tutorial.status.leaveEnabled = true;
        Tutorial.status.newsEnabled = true;
        Tutorial.status.rumorEnabled = true;
    }

    public void ShowTutorialRumorTab()
    {
        Tutorial tutorial = Tutorial.FindByName("RumorTab");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    public void ShowTutorialNewsTab()
    {
        Tutorial tutorial = Tutorial.FindByName("NewsTab");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    /// <summary>
    /// Pin 1 opens the character menu itself and points at its right button once it is open.
    /// </summary>
    void TutorialCharacterPanePin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        excludeMenus.Add(MenuType.Leader);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            OpenUI(MenuType.Character);
            if (BaseUIEx.IsOpenCharUI) {
                ShowTutorialCursor(CharUI2.GetTutorialRightButton());
            }
        }
    }

    /// <summary>
    /// Resets charIndex to 0 before opening, then locks the leader, sticky close, perks, crew and
    /// cargo controls for the lesson.
    /// </summary>
    public void ShowTutorialCharacter()
    {
        Tutorial tutorial = Tutorial.FindByName("CharacterPane");
        if(tutorial.IsRegistered()) {
            return;
        }

        charIndex = 0;

        OpenTutorialUI(tutorial, null, TutorialCharacterPanePin);

        Tutorial.status.mapLeaderEnabled = false;
        Tutorial.status.stickyCloseEnabled = false;
        Tutorial.status.charPerkEnabled = false;
        Tutorial.status.crewEnabled = false;
        Tutorial.status.cargoEnabled = false;
    }

    /// <summary>
    /// The pin number is passed straight through to select which character element the cursor
    /// targets.
    /// </summary>
    void TutorialCharacterGearPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        excludeMenus.Add(MenuType.Leader);
        CloseUIs(excludeMenus);

        ShowTutorialCursor(CharUI2.GetTutorialTargetCharacter(pin));
    }

    public void ShowTutorialGear()
    {
        Tutorial tutorial = Tutorial.FindByName("CharacterGear");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, null, TutorialCharacterGearPin);
    }

    /// <summary>
    /// The cursor is shown only while the perk UI is open; other pins just close the surrounding
    /// menus.
    /// </summary>
    void TutorialCharacterPerksPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        excludeMenus.Add(MenuType.Leader);
        CloseUIs(excludeMenus);

        Character character = Character.FindByUID("recwzF7ddPAMPsFhh");
        if (BaseUIEx.IsOpenPerkUI) {
            ShowTutorialCursor(CharUI2.GetTutorialTargetPerk(pin));
        }
    }

    /// <summary>
    /// Enables perks but blocks closing the perk pane, and lifts the leader restriction.
    /// </summary>
    public void ShowTutorialPerks()
    {
        Tutorial tutorial = Tutorial.FindByName("CharacterPerks");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, null, TutorialCharacterPerksPin);

        Tutorial.status.charPerkEnabled = true;
        Tutorial.status.perkCloseEnabled = false;
        Tutorial.status.crewEnabled = false;
        Tutorial.status.cargoEnabled = false;
        Tutorial.status.leaderRestricted = false;
    }

    /// <summary>
    /// Crew lessons chain CrewPane, then CrewPane2, then CrewPane3. Each step returns early when
    /// registered, so a registered middle step also stops the chain before the third.
    /// </summary>
    public void ShowTutorialCrew()
    {
        Tutorial tutorial = Tutorial.FindByName("CrewPane");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, ShowTutorialCrew2);
        Tutorial.status.nodeActionsEnabled = true;
        Tutorial.status.stickyCloseEnabled = false;
    }

    void ShowTutorialCrew2()
    {
        Tutorial tutorial = Tutorial.FindByName("CrewPane2");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, ShowTutorialCrew3);
    }

    /// <summary>
    /// Pin 1 opens the crew menu and targets the outrider plus button, returning if the menu failed
    /// to open. Pin 2 targets the sticky close button while the caravan UI is open.
    /// </summary>
    void TutorialCrewPane3Pin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            OpenUI(MenuType.Crew);
            if (!BaseUIEx.IsOpenCrewUI) {
                return;
            }
            ShowTutorialCursor(crewUI.btnOutriderPlus.gameObject);
        } else if (pin == 2) {
            if (BaseUIEx.IsOpenCaravanUI) {
                ShowTutorialCursor(stickyUI.buttonClose.gameObject);
            }
        }
    }

    void ShowTutorialCrew3()
    {
        Tutorial tutorial = Tutorial.FindByName("CrewPane3");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, null, TutorialCrewPane3Pin);
    }

    /// <summary>
    /// Unlike most pins, the caravan menu stays open here; pin 1 points at the map chart's child
    /// named Button when the chart is visible.
    /// </summary>
    void TutorialMapChartPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        excludeMenus.Add(MenuType.Caravan);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            if (game.map.IsMapChartVisible()) {
                ShowTutorialCursor(game.map.mapChart.transform.Find("Button").gameObject, -250.0f);
            }
        }
    }

    /// <summary>
    /// Menus are closed before the registration check, so they close even when the tutorial is
    /// already registered and movement continues. Otherwise the map chart is shown and node actions
    /// are locked.
    /// </summary>
    bool ShowTutorialMapChart()
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Chart);
        CloseUIs(excludeMenus);

        Tutorial tutorial = Tutorial.FindByName("MapChart");
        if(tutorial.IsRegistered()) {
            return false;
        }

        OpenTutorialUI(tutorial, LoadMovePath, TutorialMapChartPin);
        game.map.ShowMapChart(true);

        Tutorial.status.nodeActionsEnabled = false;

        SaveMovePath();
        StopMoving();
        return true;
    }

    /// <summary>
    /// Pin 1 both points the cursor at a fixed node's POI and scrolls the chart to that node.
    /// </summary>
    void TutorialFirstChartPin(int pin)
    {
        List<MenuType> excludeMenus = new List<MenuType>();
        excludeMenus.Add(MenuType.Codex);
        excludeMenus.Add(MenuType.Journal);
        excludeMenus.Add(MenuType.Caravan);
        CloseUIs(excludeMenus);

        if (pin == 1) {
            if (IsOpenChartUI()) {
                ShowTutorialCursor(chartUI.FindPOIObject(Node.FindByUID("nodrPu63L9Yxcd31f00A")));
                chartUI.JumpToNode(Node.FindByUID("nodrPu63L9Yxcd31f00A"), "");
            }
        }
    }

    /// <summary>
    /// Prevents closing the chart during the lesson, when a chart UI exists.
    /// </summary>
    void ShowTutorialFirstChart()
    {
        Tutorial tutorial = Tutorial.FindByName("FirstChart");
        if(tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial, null, TutorialFirstChartPin);

        if(chartUI) {
            chartUI.closeEnabled = false;
        }
    }

    /// <summary>
    /// Returns early only when the tutorial exists and is registered.
    /// </summary>
    void ShowTutorialDaytimeAcquireSupplies()
    {
        Tutorial tutorial = Tutorial.FindByName("DaytimeAcquireSupplies");
        if(tutorial != null && tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    void ShowTutorialMarchQuickCamp()
    {
        Tutorial tutorial = Tutorial.FindByName("MarchQuickCamp");
        if(tutorial != null && tutorial.IsRegistered()) {
            return;
        }

        OpenTutorialUI(tutorial);
    }

    /// <summary>
    /// Sets a 0.25 s window that IsMoving still reports as moving. The explore event is pulled
    /// after the target is cleared.
    /// </summary>
    void StopMoving()
    {
        moving = false;

        stopFlagMovingTime = Time.time + 0.25f;
        // to show last node option buttons
        SetTargetNode(null);
        PullExploreEvent();

        // At the end of the path, we get event for entering into the settlement and opening chart
        // That´s why we need to check node before executing click
        if(targetNode.ScheduledAction == null ||
                (Game.IsPrologueTutorial() &&
                 curNode.GetUID() == "nodrPu63L9Yxcd31f00A")) {
            curNode.Click();
        }
    }

    /// <summary>
    /// Compares remaining points with the cheapest neighbouring step. For example, 3 points against
    /// a nearest cost of 4 gives false.
    /// </summary>
    bool IsEnoughMovPointsForNearestNode()
    {
        int nearestMovPoints = curNode.GetNearestMovPoints();

        return GetMove() >= nearestMovPoints;
    }

    /// <summary>
    /// Scout flags override everything. Otherwise, while moving, colours are blended 10% toward
    /// their target on each call so lines fade in. When stationary they snap at once. The priority
    /// order is active path, part of path, movement range, planning range, visited, then hidden.
    /// </summary>
    public void UpdateRouteColor(SpriteRenderer renderer, SpriteRenderer shadowRenderer, bool activePath, bool partOfPath, int movDistanceOnPath, bool insidePlanningRange, bool insideMarchMovementRange, bool insideMovementRange, bool visited, Node node, Line line)
    {
        float intensity = VisualTweak.DefaultLineOpacity;

        if(game.scouting.IsVisibleFlags())
        {
            ScoutNode scoutNode = null;
            if (line)
                scoutNode = game.scouting.GetScoutNode(line.node1) ?? game.scouting.GetScoutNode(line.node2);
            else if (node)
                scoutNode = game.scouting.GetScoutNode(node);

            // Lone nodes always qualify; lines qualify only when one of their ends is the current
            // node.
            if (scoutNode != null && (!line || (line && (line.node1 == curNode || line.node2 == curNode))))
            {
                // Scout nodes with zero scouts fall through to the normal colouring.
                if(scoutNode.scouts > 0)
                {
                    renderer.color = Game.ColorOpacity(scoutNode.flagColor, VisualTweak.ScoutLineOpacity);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.ColorOpacity(scoutShadowColor, VisualTweak.ScoutLineOpacity);
                    return;
                }
            }
        }
        
        if(moving)
        {
            float smooth = 0.10f;

            if(activePath)
            {
                renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(activeLineColor, intensity), smooth);
                if (shadowRenderer)
                    shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Game.ColorOpacity(shadowColor, intensity), smooth);
            }
            else if(partOfPath)
            {
                // Path segments fall into three bands. For example, with GetMove 4 and
                // GetMovePlusMarch 6, a distance of 3 is partOfPath, 5 is overMove, and 7 is
                // planning with no shadow. The current node's segment always counts as in range.
                if(movDistanceOnPath <= GetMove() || node == curNode) // on move path
                {
                    renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(partOfPathColor, intensity), smooth);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Game.ColorOpacity(shadowColor, intensity), smooth);
                }
                else if(movDistanceOnPath <= GetMovePlusMarch()) // over the move distance to end of path
                {
                    renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(overMovePathColor, intensity), smooth);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Game.ColorOpacity(shadowColor, intensity), smooth);
                }
                else // after over the move shadow
                {
                    renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(planningPathColor, intensity), smooth);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Color.clear, smooth);
                }
            }
            else if(insideMovementRange) // inside the movement range outside path
            {
                // While moving, lines in movement range use the fog colour with no shadow, whereas
                // the stationary branch uses the normal colour with a shadow.
                renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(fogLineColor, intensity), smooth);
                if (shadowRenderer)
                    shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Color.clear, smooth);
            }
            else if(insidePlanningRange) // inside the planning range outsite path
            {
                renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(farLineColor, intensity), smooth);
                if (shadowRenderer)
                    shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Color.clear, smooth);
            }
            else if(visited) //visited
            {
                renderer.color = Game.SmoothColor(renderer.color, Game.ColorOpacity(fogLineColor, intensity), smooth);
                if (shadowRenderer)
                    shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Color.clear, smooth);
            }
            else // not visited
            {
                renderer.color = Game.SmoothColor(renderer.color, Color.clear, smooth);
                if (shadowRenderer)
                    shadowRenderer.color = Game.SmoothColor(shadowRenderer.color, Color.clear, smooth);
            }
        }
        else
        {
            // The stationary branch keeps the moving branch's band thresholds but assigns colours
            // immediately instead of blending.
            if(activePath) // should be always under the cursor
            {
                renderer.color = Game.ColorOpacity(activeLineColor, intensity);
                if (shadowRenderer)
                    shadowRenderer.color = Game.ColorOpacity(shadowColor, intensity);
            }
            else if(partOfPath) // should be always under the cursor
            {
                if(movDistanceOnPath <= GetMove() || node == curNode)
                {
                    renderer.color = Game.ColorOpacity(partOfPathColor, intensity);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.ColorOpacity(shadowColor, intensity);
                }
                else if(movDistanceOnPath <= GetMovePlusMarch())
                {
                    renderer.color = Game.ColorOpacity(overMovePathColor, intensity);
                    if (shadowRenderer)
                        shadowRenderer.color = Game.ColorOpacity(shadowColor, intensity);
                }
                else
                {
                    renderer.color = Game.ColorOpacity(planningPathColor, intensity);
                    if (shadowRenderer)
                        shadowRenderer.color = Color.clear;
                }
            }
            else if(insideMovementRange)
            {
                renderer.color = Game.ColorOpacity(normalLineColor, intensity);
                if (shadowRenderer)
                    shadowRenderer.color = Game.ColorOpacity(shadowColor, intensity);
            }
            else if(insidePlanningRange)
            {
                renderer.color = Game.ColorOpacity(farLineColor, intensity);
                if (shadowRenderer)
                    shadowRenderer.color = Color.clear;
            }
            else if(visited)
            {
                renderer.color = Game.ColorOpacity(fogLineColor, intensity);
                if (shadowRenderer)
                    shadowRenderer.color = Color.clear;
            }
            else
            {
                renderer.color = Color.clear;
                if (shadowRenderer)
                    shadowRenderer.color = Color.clear;
            }
        }
    }

    /// <summary>
    /// Any open dynamic UI makes the caravan not top. With checkMouseOver, hovering the mini
    /// caravan panel or the map's chart, codex, journal or leader panel does too.
    /// </summary>
    public bool IsTop(bool checkMouseOver = false)
    {
        if(IsOpenAnyDynamicUI(true)) {
            return false;
        }

        if(checkMouseOver) {
            if(miniCaravanUI && miniCaravanUI.IsMouseOver()) {
                return false;
            }
            if(game.IsMouseOverUI(game.map.mapChart)) {
                return false;
            }
            if(game.IsMouseOverUI(game.map.mapCodex)) {
                return false;
            }
            if(game.IsMouseOverUI(game.map.mapJournal)) {
                return false;
            }
            if(game.IsMouseOverUI(game.map.mapLeader)) {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Trace slot 0 holds BaseUI.order, and each UI store takes the next slot. Slots up to 63 are
    /// then removed, so stale lines from a longer earlier list disappear. For example, 5 stores
    /// fill slots 0 to 5 and clear 6 to 63.
    /// </summary>
    public void ShowUIDebugInfo()
    {
        List<UIStore> uiStores = GetAllUI(false);

        int traceIndex = 0;
        Trace.Set(traceIndex++, "BaseUI.order", BaseUI.order.ToString());

        foreach(UIStore uiStore in uiStores) {
            Trace.Set(traceIndex++, uiStore.menuType.ToString(), uiStore.order.ToString());
        }

        for(; traceIndex < 64; ++traceIndex) {
            Trace.Remove(traceIndex);
        }
    }
}
