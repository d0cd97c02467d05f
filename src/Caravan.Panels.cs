/*
 * Opens and closes the caravan's UI panels and drives the tutorial steps that point at them. Each
 * panel is a component added to this GameObject (the camp panel is instantiated from a prefab) and
 * kept in a field. An Open method returns when that field is already set or its IsEnabled gate
 * refuses; otherwise it calls InvalidateUI, then creates and initializes the panel. The matching
 * Close method kills the panel, clears the field and usually invalidates again. Tutorials follow
 * one shape: find by name, return if registered, open the tutorial UI with a pin callback, set
 * Tutorial.status flags; each pin callback clears covering menus and places the pulsing tutorial
 * cursor.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.Collections.Generic;
using Rand = System.Random;
using Fibon = System.Tuple<int,int>;
using Fibonn = System.Tuple<int,int,int>;

public partial class Caravan : MonoBehaviour {
	#region Tutorials
	/// <summary>
	/// Pin callback for the deputy pane tutorial; the tutorial UI passes the step number. It clears
	/// the Codex, Journal, Chart and Leader panels, opens Role, and then checks again after the
	/// call, returning without a cursor if Role is still closed. Pin 1 points at one fixed
	/// character's circle. Pin 2 points at the slot tagged with the Scoutmaster role's name.
	/// </summary>
	void TutorialDeputyPanePin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		menuList.Add(MenuType.Leader);
		CloseUIs(menuList);

		if(!BaseUIEx.IsOpenRoleUI) OpenUI(MenuType.Role);

		if(!BaseUIEx.IsOpenRoleUI) return;
		if(pin == 1) ShowTutorialCursor(CompanionCircle.GetCharacterCircle(Character.FindByUID("recwzF7ddPAMPsFhh")).gameObject);
		else if(pin == 2) ShowTutorialCursor(CompanionCircle.GetSlotCircleByTag(RoleType.Scoutmaster.ToString()).gameObject);
	}

	public void ShowTutorialDeputyPane() {
		// Closes whatever tutorial is showing unless it is DeputyPane or one of the three scouting
		// tutorials; if DeputyPane is not yet registered, OpenTutorialUI below closes the previous
		// panel itself.
		if(!IsTutorialActive("DeputyPane") && !IsTutorialActive("ScoutingActive") && !IsTutorialActive("Scouting") && !IsTutorialActive("ScoutingResults")) CloseTutorialUI();

		Tutorial tutorial = Tutorial.FindByName("DeputyPane");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial, null, TutorialDeputyPanePin);
		// Status flags are set after OpenTutorialUI, so they change even when that call declines
		// to show a panel.
		Tutorial.status.stickyCloseEnabled = false;
	}

	public void ShowTutorialScoutingActive() {
		Tutorial tutorial = Tutorial.FindByName("ScoutingActive");
		// Skipped when already registered, when the Scout property reads zero, or when the current
		// node is a settlement.
		if(tutorial.IsRegistered() || GetProperty(Prop.Scout, true) == 0 || curNode.IsSettlement()) return;

		OpenTutorialUI(tutorial, null, TutorialScoutingActivePin);
		Tutorial.status.scoutEnabled = true;
	}

	void ShowTutorialScouting() {
		Tutorial tutorial = Tutorial.FindByName("Scouting");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial, null, TutorialScoutingPin);
	}

	public void ShowTutorialScoutingResults() {
		Tutorial tutorial = Tutorial.FindByName("ScoutingResults");
		if(tutorial.IsRegistered()) return;

		Tutorial.status.campCancelEnabled = true;
		OpenTutorialUI(tutorial);
	}

	/// <summary>
	/// Pin 1 points at the current map node in world space. Pin 2 clicks that node first and then
	/// points 90 canvas units below it. Listing Caravan makes CloseUIs close a top Crew, Cargo,
	/// Role or Character panel.
	/// </summary>
	void TutorialScoutingActivePin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		menuList.Add(MenuType.Caravan);
		CloseUIs(menuList);

		if(pin == 1) ShowTutorialCursor(curNode.gameObject, 0, 0, true);
		if(pin == 2) {
			curNode.Click(null);
			ShowTutorialCursor(curNode.gameObject, 0, -90, true);
		}
	}

	void TutorialScoutingPin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		menuList.Add(MenuType.Caravan);
		CloseUIs(menuList);

		// The send button is only targeted while the scout panel exists; otherwise this step shows
		// no cursor.
		if(pin == 1 && scoutUI) ShowTutorialCursor(scoutUI.buttonSend.gameObject);
	}

	void TutorialOpenMarketPin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		CloseUIs(menuList);

		// The market button is reached through BaseUIEx and only while the settlement panel is
		// open.
		if(pin == 1 && BaseUIEx.IsOpenSettlementUI) ShowTutorialCursor(BaseUIEx.Instance.TutorialMarketButton);
	}

	void ShowTutorialOpenMarket() {
		Tutorial tutorial = Tutorial.FindByName("OpenMarket");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial, null, TutorialOpenMarketPin);
		Tutorial.status.marketEnabled = true;
		Tutorial.status.cargoEnabled = true;
	}

	void TutorialLeader1Pin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		menuList.Add(MenuType.Caravan);
		CloseUIs(menuList);

		// Pin 1 targets the Leadership button for the same perk that ShowTutorialLeader1 removes
		// from the leader; pin 2 targets the confirm button. Both need the leader panel open.
		if(pin == 1) {
			if(!IsOpenLeaderUI()) return;
			ShowTutorialCursor(leaderUI.GetPerkButton(PerkType.Leadership, Perk.FindByUID("recitURstYuWpGZrT")));
		} else if(pin == 2 && IsOpenLeaderUI()) ShowTutorialCursor(leaderUI.buttonConfirm.gameObject);
	}
	
	void ShowTutorialLeader1() {
		Tutorial tutorial = Tutorial.FindByName("Leader1");
		if(tutorial.IsRegistered()) return;

		// Insight is set to 12 and this perk is taken out of the leader's perks before the
		// tutorial opens, so the button pin 1 points at is for a perk the leader does not hold.
		SetProperty(Prop.Insight, 12);
		game.leader.perks.Remove(Perk.FindByUID("recitURstYuWpGZrT"));

		OpenTutorialUI(tutorial, null, TutorialLeader1Pin);
		Tutorial.status.nodeActionsEnabled = true;
		Tutorial.status.nodeClickable = true;
		Tutorial.status.leaderRestricted = true;
		Tutorial.status.leaderAllDisabled = false;
	}

	void TutorialLeader2Pin(int pin) {
		List<MenuType> menuList = new List<MenuType>();
		menuList.Add(MenuType.Codex);
		menuList.Add(MenuType.Journal);
		menuList.Add(MenuType.Chart);
		menuList.Add(MenuType.Caravan);
		CloseUIs(menuList);

		// Pin 1 points at the leader panel's character button, only while that panel is open.
		if(pin == 1 && IsOpenLeaderUI()) ShowTutorialCursor(leaderUI.buttonCharacter.gameObject);
	}
	
	public void ShowTutorialLeader2() {
		Tutorial tutorial = Tutorial.FindByName("Leader2");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial, null, TutorialLeader2Pin);
		Tutorial.status.charEnabled = true;
		Tutorial.status.miniCaravanEnabled = false;
	}

	public void ShowTutorialLeaderFactions() {
		Tutorial tutorial = Tutorial.FindByName("LeaderUIFactionTab");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial);
	}

	public void ShowTutorialLeaderFactionDetails() {
		Tutorial tutorial = Tutorial.FindByName("LeaderUIFactionView");
		if(tutorial.IsRegistered()) return;

		OpenTutorialUI(tutorial);
	}
	#endregion Tutorials

	/// <summary>
	/// With checktop true the book is closed only when it is the topmost UI; the codex, objective
	/// and task openers pass true.
	/// </summary>
	public void CloseBookUI(bool checktop = false) {
		if(bookUI) {
			if(checktop && !bookUI.IsTop()) return;
			bookUI.Kill();
			bookUI = null;

			InvalidateUI();
		}
	}

	#region Chart UI
	public void OpenChartUI(bool fromConsole = false, bool openHistory = false) {
		if(chartUI) return;
		if(!IsEnabledChartUI(fromConsole)) return;
		// A visible tutorial is minimized, not closed, before the chart opens; fromConsole only
		// feeds the gate check.
		if(Game.IsAnyTutorial() && tutorialUI) tutorialUI.Minimize();

		InvalidateUI();
		chartUI = gameObject.AddComponent(typeof(ChartUI)) as ChartUI;
		chartUI.Initialize(openHistory);

		game.map.ShowMapChart(false);

		// In the prologue tutorial, opening the chart triggers the first-chart tutorial step.
		if(Game.IsPrologueTutorial()) ShowTutorialFirstChart();
	}

	void CloseChartUI(bool checktop = false) {
		if(chartUI) {
			if(checktop && !chartUI.IsTop()) return;
			chartUI.Kill();
			chartUI = null;
		}
	}
	#endregion Chart UI
	#region Scout UI
	void OpenScoutUI(bool fromConsole = false) {
		if(scoutUI) return;
		if(!IsEnabledScoutUI(fromConsole)) return;

		InvalidateUI();
		scoutUI = gameObject.AddComponent(typeof(ScoutUI)) as ScoutUI;
		scoutUI.Initialize();
		// The Scouting tutorial is opened after scoutUI is assigned, which TutorialScoutingPin
		// needs because it targets scoutUI.buttonSend.
		if(Game.IsPrologueTutorial()) ShowTutorialScouting();
	}

	void CloseScoutUI(bool checktop = false) {
		if(scoutUI) {
			if(checktop && !scoutUI.IsTop()) return;
			scoutUI.Kill();
			scoutUI = null;
		}
	}
	#endregion Scout UI
	#region Journal/Codex UI
	
	/// <summary>
	/// Reuses an open book of the same type; a book of another type is closed first, with the
	/// topmost check, and a Codex book is opened if none remains. Objective and task entries follow
	/// the same steps.
	/// </summary>
	public void OpenCodex(CodexEntry codex) {
		if(bookUI && bookUI.bookType != BookType.Codex) CloseBookUI(true);
		if(!bookUI) OpenBookUI(BookType.Codex);
		bookUI.Open(codex);
	}

	public void OpenObjective(Journal journal) {
		// Only objective-type journal entries open; any other journal type is ignored.
		if(journal.type != JournalType.Objective) return;

		if(bookUI && bookUI.bookType != BookType.Objective) CloseBookUI(true);
		if(!bookUI) OpenBookUI(BookType.Objective);
		bookUI.Open(journal);
	}

	public void OpenPassenger(Passenger passenger) {
		// Shows the task that carries this passenger; nothing happens when taskHolder finds none.
		TaskInstance taskInstance = taskHolder.FindByPassenger(passenger);
		if(taskInstance != null) OpenTask(taskInstance);
	}

	public void OpenTask(TaskInstance taskInstance) {
		if(bookUI && bookUI.bookType != BookType.Task) CloseBookUI(true);
		if(!bookUI) OpenBookUI(BookType.Task);
		bookUI.Open(taskInstance);
	}

	public void OpenBookUI(BookType bookType = BookType.None, bool fromConsole = false, System.Action callback = null) {
		// The Codex type goes through the codex gate; every other type, including the default
		// None, goes through the journal gate.
		if(bookType == BookType.Codex && !IsEnabledCodexUI(fromConsole)) return;
		if(bookType != BookType.Codex && !IsEnabledJournalUI(fromConsole)) return;
		if(Game.IsAnyTutorial() && tutorialUI) tutorialUI.Minimize();

		// Any open book is closed, when topmost, before the new BookUI is added; callback is
		// handed to its Initialize.
		CloseBookUI(true);
		InvalidateUI();

		bookUI = gameObject.AddComponent(typeof(BookUI)) as BookUI;
		bookUI.Initialize(callback, bookType);

		if(bookType == BookType.Codex)	game.map.ShowMapCodex(false);
		else							game.map.ShowMapJournal(false);

		// In the prologue tutorial, the first-codex or first-journal step follows, chosen by the
		// same Codex test as the map call.
		if(Game.IsPrologueTutorial()) { 
			if(bookType == BookType.Codex) ShowTutorialFirstCodex();
			else ShowTutorialFirstJournal();
		}
	}

	#endregion Journal/Codex UI
	#region CampFire UI
	void OpenCampFireUI(bool fromConsole = false) {
		if(campFireUI) return;
		if(!IsEnabledCampFireUI(fromConsole)) return;

		InvalidateUI();
		// CampFireUI is added without an Initialize call.
		campFireUI = gameObject.AddComponent(typeof(CampFireUI)) as CampFireUI;
	}

	void CloseCampFireUI(bool checktop = false) {
		if(campFireUI) {
			if(checktop && !campFireUI.IsTop()) return;
			campFireUI.Kill();
			campFireUI = null;

			InvalidateUI();
		}
	}
	#endregion CampFire UI
	#region GameOver/WinGame UI

	/// <summary>
	/// These gates always return true, so the end-of-game panels are only held back by their own
	/// open field.
	/// </summary>
	bool IsEnabledGameOverUI() { return true; }
	bool IsEnabledWinGameUI() { return true; }
	bool IsEnabledTimeLimitUI() { return true; }
	bool IsEnabledHeroSelectUI() { return true; }

	public void OpenTimeLimitUI() {
		if(timeLimitUI) return;
		if(!IsEnabledTimeLimitUI()) return;

		// Unlike game over and win, the time-limit panel stores the open UI state with SaveAllUI
		// before closing everything.
		SaveAllUI(false);
		CloseAllUI(true);
		InvalidateUI();

		timeLimitUI = gameObject.AddComponent(typeof(TimeLimitUI)) as TimeLimitUI;
		timeLimitUI.Initialize();
	}

	public void OpenGameOverUI() {
		if(gameOverUI) return;
		if(!IsEnabledGameOverUI()) return;

		// Game over and win close all UI without saving it first.
		CloseAllUI(true, true);
		InvalidateUI();

		gameOverUI = gameObject.AddComponent(typeof(GameOverUI)) as GameOverUI;
		gameOverUI.Initialize();
	}

	void CloseGameOverUI(bool checktop = false) {
		if(gameOverUI) {
			if(checktop && !gameOverUI.IsTop()) return;
			gameOverUI.Kill();
			gameOverUI = null;

			InvalidateUI();
		}
	}

	public void OpenWinGameUI() {
		if(winGameUI) return;
		if(!IsEnabledWinGameUI()) return;

		CloseAllUI(true, true);
		InvalidateUI();

		winGameUI = gameObject.AddComponent(typeof(WinGameUI)) as WinGameUI;
		winGameUI.Initialize();
	}

	void CloseWinGameUI(bool checktop = false) {
		if(winGameUI) {
			if(checktop && !winGameUI.IsTop()) return;
			winGameUI.Kill();
			winGameUI = null;

			InvalidateUI();
		}
	}
	
	void CloseTimeLimitUI(bool checktop = false) {
		if(timeLimitUI) {
			if(checktop && !timeLimitUI.IsTop()) return;
			timeLimitUI.Kill();
			timeLimitUI = null;

			InvalidateUI();
		}
	}
	#endregion GameOver UI
	#region Camp UI

	public void OpenCampUI(	bool fromConsole = false, bool restore = false, 
							int _openCampCount = 0, bool skipBegin = false, bool fromEvent = false, bool skipReset = false)
	{
		// && binds tighter than ||, so this returns when a camp panel is open, or when the camp
		// shadow exists, is unlocked and is still animating; a locked shadow never blocks.
		if(campUI || game.map.campShadow && !game.map.campShadow.GetLockState() && game.map.campShadow.IsAnimationRunning) return;
		if(!IsEnabledCampUI(fromConsole)) return;
		if(Game.IsAnyTutorial() && tutorialUI) tutorialUI.Minimize();

		InvalidateUI();

		// A positive argument replaces openCampCount, which CloseCampUI counts down; 0 keeps the
		// current count.
		if(_openCampCount > 0) openCampCount = _openCampCount;

		string excuse;
		// Settlement mode needs the settlement panel open and the camp to allow a settlement camp;
		// otherwise General is used. An open hunt/forage panel is closed either way.
		CampMode campMode = (BaseUIEx.IsOpenSettlementUI && game.camp.IsSettlementCampEnabled(out excuse)) ? CampMode.Settlement : CampMode.General;
		if(IsHuntForageUIOpen()) CloseHuntForageUI();
		if(campMode == CampMode.Settlement) {
			game.map.StartNightEffect();
			if(game.map.campShadow) game.map.campShadow.LockState(false);

			campUI = ((GameObject)Instantiate(CampUIPrefab)).GetComponent<CampUI>();
			campUI.Initialize(campMode, restore ? campUISave : null, skipBegin, fromEvent, skipReset);
			if(Game.IsPrologueTutorial() && Node.IsVisited("noddmtx3L9Yy2d31f00C")) ShowTutorialDeputyPaneActive();
		} else {
			// A locked shadow is how CloseCampUI chains into another camp session. The shadow is
			// unlocked and the panel reopened without starting a new night effect.
			if(game.map.campShadow && game.map.campShadow.GetLockState()) {
				game.map.campShadow.LockState(false);

				campUI = ((GameObject)Instantiate(CampUIPrefab)).GetComponent<CampUI>();
				campUI.Initialize(campMode, restore ? campUISave : null, skipBegin, fromEvent, skipReset);
				if(Game.IsPrologueTutorial() && Node.IsVisited("noddmtx3L9Yy2d31f00C")) ShowTutorialDeputyPaneActive();
				return;
			}

			// Without a locked shadow, general mode starts the night effect just as settlement
			// mode does.
			game.map.StartNightEffect();
			if(game.map.campShadow) game.map.campShadow.LockState(false);

			campUI = ((GameObject)Instantiate(CampUIPrefab)).GetComponent<CampUI>();
			campUI.Initialize(campMode, restore ? campUISave : null, skipBegin, fromEvent, skipReset);
			if(Game.IsPrologueTutorial() && Node.IsVisited("noddmtx3L9Yy2d31f00C")) ShowTutorialDeputyPaneActive();
		}
	}

	/// <summary>
	/// Takes the same open guard and gate as OpenCampUI but creates no CampUI. It forces General
	/// mode and runs camp.QuickCamp with the saved camp UI state inside the night effect's
	/// callback, then ends the effect.
	/// </summary>
	public void QuickCamp() {
		if(campUI || game.map.campShadow && !game.map.campShadow.GetLockState() && game.map.campShadow.IsAnimationRunning) return;
		if(!IsEnabledCampUI(false)) return;

		game.camp.campMode = CampMode.General;
		game.map.StartNightEffect(() => {
			game.camp.QuickCamp(campUISave);
			game.map.EndNightEffect(null, false);
		} );
	}

	/// <summary>
	/// Each close uses up one from openCampCount and reopens camp while it stays positive, passing
	/// skipReset true and CampUI.multiDaysFromEvent as fromEvent. With a count of 3: the first
	/// close locks the shadow and leaves 2, and the reopen takes the locked branch. The second
	/// close does the same and leaves 1. The third close does not lock, leaves 0 and does not
	/// reopen.
	/// </summary>
	void CloseCampUI(bool checktop = false) {
		if(campUI) {
			if(checktop && !campUI.IsTop()) return;
			// The shadow is locked before Kill so the chained OpenCampUI takes its locked-shadow
			// branch.
			if(openCampCount > 1) game.map.campShadow.LockState(true);
			campUI.Kill(false);
			campUI = null;
			openCampCount--;

			InvalidateUI();
			if(openCampCount > 0) OpenCampUI(false, false, 0, false, CampUI.multiDaysFromEvent, true);
		}
	}
	#endregion Camp UI
	#region CrewCombat UI
	public void OpenCrewCombatUI(bool fromConsole = false) {
		if(crewCombatUI) return;
		if(!IsEnabledCrewCombatUI(fromConsole)) return;

		if(Game.IsAnyTutorial() && tutorialUI) tutorialUI.Minimize();

		InvalidateUI();
		crewCombatUI = gameObject.AddComponent(typeof(CrewCombatUI)) as CrewCombatUI;
		crewCombatUI.Initialize();
	}

	/// <summary>
	/// Unlike the other Close methods, withCallback comes first here; it is forwarded to Kill.
	/// </summary>
	public void CloseCrewCombatUI(bool withCallback = true, bool checktop = false) {
		if(crewCombatUI) {
			if(checktop && !crewCombatUI.IsTop()) return;
			crewCombatUI.Kill(withCallback);
			crewCombatUI = null;

			InvalidateUI();
		}
	}
	#endregion CrewCombat UI
	#region Tutorial UI

	public bool IsTutorialActive(string name) {
		// False when no tutorial panel exists; otherwise the panel decides whether the named
		// tutorial is visible.
		if(tutorialUI) return tutorialUI.IsVisible(name);
		return false;
	}

	public bool IsTutorialRegistered(string name) {
		Tutorial tutorial = Tutorial.FindByName(name);
		// An unknown name reads as not registered, and registering an unknown name does nothing.
		if(tutorial) return tutorial.IsRegistered();
		return false;
	}

	public void RegisterTutorial(string name) {
		Tutorial tutorial = Tutorial.FindByName(name);
		if(tutorial) tutorial.Register();
	}

	public void OpenTutorialUI(Tutorial tutorial, Action callback = null, Action<int> pincallback = null) {
		// Outside the prologue, with open-world tutorials turned off in the public settings, only
		// narration tutorials open.
		if(!Game.IsPrologue() && !game.settings.pubSettings.enableOpenWorldTutorials && tutorial.type != TutorialType.Narration) return;
		// The previous tutorial is closed, with its callback, before the gate check, so a refused
		// open still removes the old panel.
		if(tutorialUI) CloseTutorialUI();

		if(!IsEnabledTutorialUI()) return;

		InvalidateUI();
		tutorialUI = gameObject.AddComponent(typeof(TutorialUI)) as TutorialUI;
		tutorialUI.Initialize(tutorial, callback, pincallback, 0.6f);
	}

	public Tutorial GetOpenTutorial() {
		if(tutorialUI) return tutorialUI.tutorial;
		return null;
	}

	/// <summary>
	/// Closing the tutorial also destroys any tutorial cursor.
	/// </summary>
	public void CloseTutorialUI(bool withCallback = true) {
		if(tutorialUI) {
			tutorialUI.Kill(withCallback);
			tutorialUI = null;

			HideTutorialCursor();
		}
	}

	/// <summary>
	/// Runs from UpdateTutorialCursor. With a target set and no main menu, a left click hides the
	/// cursor, except a click in the same frame that showed it. With no target, or with the main
	/// menu open, it is hidden at once. Neither case applies while the tutorial is minimized.
	/// </summary>
	public void AutoHideTutorialCursor() {
		if(!tutorialCursor.instance) return;
		if(tutorialCursor.parent && !IsOpenMainMenuUI()) {
			if(Time.frameCount != tutorialCursor.showFrameCount && Input.GetMouseButtonDown(0) && !Tutorial.minimized) HideTutorialCursor();
		} else if(!Tutorial.minimized) HideTutorialCursor();
	}

	/// <summary>
	/// Only the cursor instance is destroyed; parent, offset and timing fields keep their values
	/// until the next show.
	/// </summary>
	public void HideTutorialCursor() {
		if(tutorialCursor.instance != null) {
			Destroy(tutorialCursor.instance);
			tutorialCursor.instance = null;
		}
	}
	#endregion Tutorial UI
	#region UI Ghost
	/// <summary>
	/// Reads the topmost UI again on every pass and closes it if listed, so stacked panels come off
	/// from the top down. The loop stops early when nothing is open; otherwise the 16-pass cap ends
	/// it, also when the top panel is not listed. A Caravan entry stands for Crew, Cargo, Role and
	/// Character; closing one of those opens the mini caravan unless openMiniCaravan is false.
	/// </summary>
	public void CloseUIs(List<MenuType> menuList, bool openMiniCaravan = true) {
		for(int i = 0; i < 16; i++) {
			MenuType menu = GetTopUI();
			if(menu == MenuType.Unknown) break;

			foreach(MenuType close in menuList) {
				if(close == MenuType.Caravan) {
					switch(menu) {
						case MenuType.Crew:
						case MenuType.Cargo:
						case MenuType.Role:
						case MenuType.Character:
						break;
						// This continue moves to the next menuList entry, since continue applies
						// to the enclosing foreach, not the switch.
						default: continue;
					}

					CloseUI(menu);
					if(openMiniCaravan) OpenMiniCaravanUI();
				} else if(close == menu) CloseUI(menu);
			}
		}
	}
	#endregion UI Ghost
	#region Tutorial UI
	/// <summary>
	/// Any existing cursor is removed first; a null parent then leaves no cursor. The new instance
	/// starts transparent, and showFrame makes it visible two frames later.
	/// </summary>
	public void ShowTutorialCursor(GameObject parent, float xoffset = 0, float yoffset = 0, bool world = false) {
		HideTutorialCursor();
		if(!parent) return;

		tutorialCursor.showFrameCount = Time.frameCount;
		tutorialCursor.startTime = Time.time;
		tutorialCursor.parent = parent;
		tutorialCursor.world = world;
		tutorialCursor.offset = new Vector2(xoffset, yoffset);
		tutorialCursor.instance = (GameObject)Instantiate(Resources.Load("UI/Prefab/TutorialCursor"));
		tutorialCursor.instance.GetComponent<CanvasGroup>().alpha = 0;
		tutorialCursor.showFrame = Time.frameCount + 2;
		tutorialCursor.canvas = tutorialCursor.instance.GetComponent<Canvas>();
		// 32767 is the largest sortingOrder Unity accepts, placing the cursor canvas above
		// canvases with lower order.
		tutorialCursor.canvas.sortingOrder = 32767;

		// One update runs at once so the holder is positioned in the frame the cursor is created.
		UpdateTutorialCursor();
	}

	void UpdateTutorialCursor() {
		AutoHideTutorialCursor();
		if(!tutorialCursor.instance) return;

		if(Time.frameCount >= tutorialCursor.showFrame) tutorialCursor.instance.GetComponent<CanvasGroup>().alpha = 1;

		// The cursor scale pulses between 0.75 and 1.25, one full cycle every 2π/4, about 1.57
		// seconds.
		float scale = 1 + 0.25f * Mathf.Sin(4 * Time.time);
		float alpha = 1;

		GameObject holder = tutorialCursor.instance.transform.Find("Holder").gameObject;
		Image cursor = holder.transform.Find("Cursor").GetComponent<Image>();

		// World targets are projected through the main camera. UI targets use their transform
		// position as the screen position directly.
		Vector2 loc = tutorialCursor.world ? Camera.main.WorldToScreenPoint(tutorialCursor.parent.transform.position) : tutorialCursor.parent.transform.position;
		// The offset is in canvas units and is multiplied by the canvas scale factor; (0, -90) at
		// a scale factor of 1.5 moves the cursor 135 pixels down.
		loc += tutorialCursor.canvas.scaleFactor * tutorialCursor.offset;

		holder.transform.position = loc;
		cursor.color = new Color(cursor.color.r, cursor.color.g, cursor.color.b, alpha);
		cursor.gameObject.transform.localScale = new Vector3(scale, scale, scale);
	}
	#endregion Tutorial UI
	#region Modals

	public bool IsOpenMarketQtyUI() { return marketQtyUI; }
	/// <summary>
	/// Any of the four dialog kinds counts as an open message box.
	/// </summary>
	public bool IsOpenMessageBoxUI() { return messageBoxUI || bigMessageBoxUI || vagrusMessageBoxUI || hfResultUI; }

	public void OpenMarketQtyUI(GoodsDrag goodsDrag, System.Action callback, CargoAction cargoAction) {
		if(marketQtyUI) return;
		if(!IsEnabledMarketQtyUI()) return;

		InvalidateUI();
		marketQtyUI = gameObject.AddComponent(typeof(MarketQtyUI)) as MarketQtyUI;
		marketQtyUI.Initialize(goodsDrag, callback, cargoAction);
	}

	/// <summary>
	/// The second overload is a generic quantity picker bounded by minqty and maxqty, reporting
	/// changes through updateQtyCall instead of a goods drag.
	/// </summary>
	public void OpenMarketQtyUI(System.Action callback, System.Action<int> updateQtyCall, string titleTemplate, int minqty, int maxqty) {
		if(marketQtyUI) return;
		if(!IsEnabledMarketQtyUI()) return;

		InvalidateUI();
		marketQtyUI = gameObject.AddComponent(typeof(MarketQtyUI)) as MarketQtyUI;
		marketQtyUI.Initialize(callback, updateQtyCall, titleTemplate, minqty, maxqty);
	}
	
	void CloseMarketQtyUI(bool withCallback) {
		if(marketQtyUI) {
			marketQtyUI.Kill(withCallback);
			marketQtyUI = null;
			
			InvalidateUI();
		}		
	}

	public void OpenMessageBoxUI(string message, System.Action callbackConfirm = null, System.Action callbackCancel = null, string bodyColor = "") {
		// A plain box and a big box block each other, since either field being set stops both
		// openers; the Vagrus and HF result boxes check only their own field.
		if(messageBoxUI || bigMessageBoxUI) return;
		if(!IsEnabledMessageBoxUI()) return;

		InvalidateUI();
		messageBoxUI = gameObject.AddComponent(typeof(MessageBoxUI)) as MessageBoxUI;
		messageBoxUI.Initialize(message, callbackConfirm, callbackCancel, bodyColor);
	}

	public void OpenVagrusMessageBoxUI(string message, string confirmtitle, string canceltitle, System.Action callbackConfirm = null, System.Action callbackCancel = null) {
		if(vagrusMessageBoxUI) return;
		if(!IsEnabledVagrusMessageBoxUI()) return;

		InvalidateUI();
		vagrusMessageBoxUI = gameObject.AddComponent(typeof(VagrusMessageBoxUI)) as VagrusMessageBoxUI;
		vagrusMessageBoxUI.Initialize(message, confirmtitle, canceltitle, callbackConfirm, callbackCancel);
	}

	public void OpenBigMessageBoxUI(string header, string body, System.Action callbackConfirm = null, System.Action callbackCancel = null, string headerColor = "", string bodyColor = "") {
		if(messageBoxUI || bigMessageBoxUI) return;
		if(!IsEnabledMessageBoxUI()) return;

		InvalidateUI();
		bigMessageBoxUI = gameObject.AddComponent(typeof(BigMessageBoxUI)) as BigMessageBoxUI;
		bigMessageBoxUI.Initialize(header, body, callbackConfirm, callbackCancel, headerColor, bodyColor);
	}

	public void OpenHFResultUI(System.Action callbackConfirm = null) {
		if(hfResultUI) return;
		if(!IsEnabledHFResultUI()) return;

		InvalidateUI();
		hfResultUI = gameObject.AddComponent(typeof(HFResultUI)) as HFResultUI;
		hfResultUI.Initialize(callbackConfirm);
	}
	
	/// <summary>
	/// Every one of the four dialogs that is open is killed with the same withCallback,
	/// invalidating after each.
	/// </summary>
	void CloseMessageBoxUI(bool withCallback = true) {
		if(messageBoxUI) {
			messageBoxUI.Kill(withCallback);
			messageBoxUI = null;
			
			InvalidateUI();
		}
		if(bigMessageBoxUI) {
			bigMessageBoxUI.Kill(withCallback);
			bigMessageBoxUI = null;
			
			InvalidateUI();
		}
		if(vagrusMessageBoxUI) {
			vagrusMessageBoxUI.Kill(withCallback);
			vagrusMessageBoxUI = null;

			InvalidateUI();
		}
		if(hfResultUI) {
			hfResultUI.Kill(withCallback);
			hfResultUI = null;
			
			InvalidateUI();
		}
	}
	#endregion Modals
	#region MainMenu UI
	/// <summary>
	/// Has no gate check; the camp shadow is paused, if present, before the menu is added.
	/// </summary>
	public void OpenMainMenuUI(bool fromstart = false, bool menuEase = true) {
		if(mainMenuUI) return;

		InvalidateUI();
		if(game.map.campShadow) game.map.campShadow.Pause(true);

		mainMenuUI = gameObject.AddComponent(typeof(MainMenuUI)) as MainMenuUI;
		mainMenuUI.Initialize(fromstart, menuEase);
	}

	void CloseMainMenuUI(bool checktop = false) {
		if(mainMenuUI) {
			if(checktop && !mainMenuUI.IsTop()) return;
			mainMenuUI.Kill();
			mainMenuUI = null;

			InvalidateUI();
		}
	}
	#endregion MainMenu UI
	#region Vagrus Creation UI
	public void OpenVagrusCreationUI(bool fromConsole = false, System.Action callback = null) {
		if(vagrusCreationUI) return;
		if(!IsEnabledVagrusCreationUI(fromConsole)) return;

		InvalidateUI();
		// Creation state is reset before the panel exists: status effect sources are cleared, the
		// property cache is invalidated and a fresh VirtualVagrus is made.
		statusEffectSrcD.Clear();
		Property.InvalidateCache();
		virtualVagrus = new VirtualVagrus();
		// The kill callback is stored statically on VagrusCreationUI before AddComponent, and is
		// dropped when opened from the console.
		VagrusCreationUI.SetKillCallback(fromConsole ? null : callback);
		vagrusCreationUI = gameObject.AddComponent(typeof(VagrusCreationUI)) as VagrusCreationUI;
	}

	void CloseVagrusCreationUI(bool checktop = false) {
		if(vagrusCreationUI) {
			if(checktop && !vagrusCreationUI.IsTop()) return;
			vagrusCreationUI.Kill(true);
			vagrusCreationUI = null;

			InvalidateUI();
		}
	}
	#endregion Vagrus Creation
}
