/*
 * Routes menu requests, keyed by MenuType, to the per-menu open, close, show and query helpers,
 * and keeps the caravan's player and enemy character rosters. Open, toggle, show and close each
 * call InvalidateUI before they dispatch. The eight side panels (crew, cargo, character and role
 * on the left; story, mansio, market and faction on the right) go through the single caravan panel
 * via OpenCaravanUI and CloseCaravanUI instead of having their own windows. GetAllUI and SaveAllUI
 * snapshot what is open and which map overlays show; LoadAllUI replays the storedUIs field and
 * those saved flags. GetTopUI and IsOpenAnyDynamicUI answer focus questions and treat console, bug
 * report, events and hero combat as blocking.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Vagrus;
using Vagrus.Data;
using Steamworks;
using static UnityEngine.Mathf;
using static GameEvent;

public partial class Caravan : MonoBehaviour
{
	/// <summary>
	/// Each menu with its own canvas is recorded with that canvas's sortingOrder. Every panel
	/// hosted by BaseUIEx gets the shared BaseUI.GetBaseOrder() value instead. Passing exceptCamp
	/// leaves the camp menu out even when it is open. Journal is not among the menus checked here.
	/// </summary>
	public List<UIStore> GetAllUI(bool exceptCamp = false)
	{
		// This local list is returned to the caller and is not written to the storedUIs field that
		// LoadAllUI reads.
		List<UIStore> storedUIs = new List<UIStore>();
		if (IsOpenMiniCaravanUI())
		{
			storedUIs.Add(new UIStore(MenuType.MiniCaravan, miniCaravanUI.canvas.sortingOrder));
		}

		if (IsOpenCalendarUI())
		{
			storedUIs.Add(new UIStore(MenuType.Calendar, calendarUI.canvas.sortingOrder));
		}

		if (IsOpenGameLogUI())
		{
			storedUIs.Add(new UIStore(MenuType.GameLog, gameLogUI.canvas.sortingOrder));
		}

		if (IsOpenCampUI() && !exceptCamp)
		{
			storedUIs.Add(new UIStore(MenuType.Camp, campUI.canvas.sortingOrder));
		}

		if (IsOpenChartUI())
		{
			storedUIs.Add(new UIStore(MenuType.Chart, chartUI.canvas.sortingOrder));
		}

		if (IsOpenCodexUI())
		{
			storedUIs.Add(new UIStore(MenuType.Codex, bookUI.canvas.sortingOrder));
		}

		if (IsOpenLeaderUI())
		{
			storedUIs.Add(new UIStore(MenuType.Leader, leaderUI.canvas.sortingOrder));
		}

		if (IsOpenScoutUI())
		{
			storedUIs.Add(new UIStore(MenuType.Scout, scoutUI.canvas.sortingOrder));
		}

		if (IsOpenGameOverUI())
		{
			storedUIs.Add(new UIStore(MenuType.GameOver, gameOverUI.canvas.sortingOrder));
		}

		if (IsOpenWinGameUI())
		{
			storedUIs.Add(new UIStore(MenuType.WinGame, winGameUI.canvas.sortingOrder));
		}

		if (IsOpenTimeLimitUI())
		{
			storedUIs.Add(new UIStore(MenuType.TimeLimit, timeLimitUI.canvas.sortingOrder));
		}

		if (IsOpenHeroSelectUI())
		{
			storedUIs.Add(new UIStore(MenuType.HeroSelect, heroSelectUI.canvas.sortingOrder));
		}

		if (IsOpenCrewCombatUI())
		{
			storedUIs.Add(new UIStore(MenuType.CrewCombat, crewCombatUI.canvas.sortingOrder));
		}

		if (BaseUIEx.IsOpenCargoUI)
		{
			storedUIs.Add(new UIStore(MenuType.Cargo, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenCharUI)
		{
			storedUIs.Add(new UIStore(MenuType.Character, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenCrewUI)
		{
			storedUIs.Add(new UIStore(MenuType.Crew, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenRoleUI)
		{
			storedUIs.Add(new UIStore(MenuType.Role, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenMansioUI)
		{
			storedUIs.Add(new UIStore(MenuType.Mansio, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenStoryUI)
		{
			storedUIs.Add(new UIStore(MenuType.Story, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenMarketUI)
		{
			storedUIs.Add(new UIStore(MenuType.Market, BaseUI.GetBaseOrder()));
		}

		if (BaseUIEx.IsOpenFactionUI)
		{
			storedUIs.Add(new UIStore(MenuType.Faction, BaseUI.GetBaseOrder()));
		}

		// The sort is ascending, so the bottom-most menu comes first. For example, Calendar at 5,
		// Cargo at base order 10 and Leader at 20 come out as Calendar, Cargo, Leader. Panels that
		// share the base order have no guaranteed relative order, because List.Sort is not stable.
		storedUIs.Sort((a, b) => a.order.CompareTo(b.order));

		return storedUIs;
	}

	/// <summary>
	/// The camp state is captured only while camp is open. The four map overlay flags are always
	/// refreshed so that LoadAllUI can restore them later.
	/// </summary>
	public void SaveAllUI(bool exceptCamp)
	{
		if (IsOpenCampUI())
		{
			campUISave = campUI.Save();
		}

		saveMapLeader = game.map.IsMapLeaderVisible();
		saveMapCodex = game.map.IsMapCodexVisible();
		saveMapJournal = game.map.IsMapJournalVisible();
		saveMapChart = game.map.IsMapChartVisible();
	}

	/// <summary>
	/// Identifies the left group of caravan panels; LoadAllUI uses it to decide which pass reopens
	/// a menu.
	/// </summary>
	public bool IsLeftMenu(MenuType menuType)
	{
		return menuType == MenuType.Crew || 
			menuType == MenuType.Cargo || 
			menuType == MenuType.Role || 
			menuType == MenuType.Character;
	}

	public bool IsRightMenu(MenuType menuType)
	{
		return menuType == MenuType.Mansio || 
			menuType == MenuType.Story || 
			menuType == MenuType.Market || 
			menuType == MenuType.Faction;
	}

	/// <summary>
	/// Restores the map overlays first, then reopens stored menus in two passes. Everything that is
	/// not a left panel is reopened first, and left panels come last. Each reopen passes restore
	/// true and the recorded order.
	/// </summary>
	public void LoadAllUI()
	{
		game.map.ShowMapCodex(saveMapCodex);
		game.map.ShowMapJournal(saveMapJournal);
		game.map.ShowMapChart(saveMapChart);
		// Price history follows the map's current setting rather than a flag saved by SaveAllUI.
		game.map.ShowPriceHistory(Map.IsPriceHistoryEnabled());
		game.map.ShowMapLeader(saveMapLeader);
		foreach (var storedUI in storedUIs)
		{
			if (IsLeftMenu(storedUI.menuType) == false)
			{
				OpenUI(storedUI.menuType, false, true, storedUI.order);
			}
		}

		foreach (var storedUI in storedUIs)
		{
			if (IsLeftMenu(storedUI.menuType) == true)
			{
				OpenUI(storedUI.menuType, false, true, storedUI.order);
			}
		}
	}

	/// <summary>
	/// Hides or reveals a menu without closing it. Each case acts only when that menu is already
	/// open, so showing a closed menu does nothing. Codex and Journal both drive bookUI, so either
	/// one changes the same window. Caravan panels, PriceHistory and other unlisted types are
	/// ignored.
	/// </summary>
	public void ShowUI(MenuType menuType, bool show)
	{
		if (menuType == MenuType.Unknown)
		{
			return;
		}

		// Runs before the switch, so the UI is invalidated even when no case matches or the menu
		// is closed.
		InvalidateUI();
		
		switch (menuType)
		{
			case MenuType.MainMenu:
				if (IsOpenMainMenuUI())
				{
					mainMenuUI.SetVisible(show);
				}
				break;

			case MenuType.CampFire:
				if (IsOpenCampFireUI())
				{
					campFireUI.SetVisible(show);
				}
				break;

			case MenuType.VagrusCreation:
				if (IsOpenVagrusCreationUI())
				{
					vagrusCreationUI.SetVisible(show);
				}
				break;

			case MenuType.GameLog:
				if (IsOpenGameLogUI())
				{
					gameLogUI.SetVisible(show);
				}
				break;

			case MenuType.MiniCaravan:
				if (IsOpenMiniCaravanUI())
				{
					miniCaravanUI.SetVisible(show);
				}
				break;

			case MenuType.Calendar:
				if (IsOpenCalendarUI())
				{
					calendarUI.SetVisible(show);
				}
				break;

			case MenuType.Camp:
				if (IsOpenCampUI())
				{
					campUI.SetVisible(show);
				}
				break;

			case MenuType.GameOver:
				if (IsOpenGameOverUI())
				{
					gameOverUI.SetVisible(show);
				}
				break;

			case MenuType.WinGame:
				if (IsOpenWinGameUI())
				{
					winGameUI.SetVisible(show);
				}
				break;

			case MenuType.TimeLimit:
				if (IsOpenTimeLimitUI())
				{
					timeLimitUI.SetVisible(show);
				}
				break;

			case MenuType.HeroSelect:
				if (IsOpenHeroSelectUI())
				{
					heroSelectUI.SetVisible(show);
				}
				break;

			case MenuType.CrewCombat:
				if (IsOpenCrewCombatUI())
				{
					crewCombatUI.SetVisible(show);
				}
				break;

			case MenuType.Chart:
				if (IsOpenChartUI())
				{
					chartUI.SetVisible(show);
				}
				break;

			case MenuType.Codex:
				if (IsOpenCodexUI())
				{
					bookUI.SetVisible(show);
				}
				break;

			case MenuType.Journal:
				if (IsOpenJournalUI())
				{
					bookUI.SetVisible(show);
				}
				break;

			case MenuType.Leader:
				if (IsOpenLeaderUI())
				{
					leaderUI.SetVisible(show);
				}
				break;

			case MenuType.Scout:
				if (IsOpenScoutUI())
				{
					scoutUI.SetVisible(show);
				}
				break;
		}
	}

	/// <summary>
	/// Closes the menu when it reports open and opens it otherwise. Closing passes true to the
	/// close helpers, whereas CloseUI passes false.
	/// </summary>
	public void ToggleUI(MenuType menuType, bool fromConsole = false, bool restore = false)
	{
		if (menuType == MenuType.Unknown)
		{
			return;
		}

		InvalidateUI();

		// Only the right-panel cases set this flag. Left panels are opened with false here
		// whatever the location, unlike OpenUI, which starts from InSettlement().
		bool inSettlement = false;
		bool fbase = false;

		switch (menuType)
		{
			case MenuType.MainMenu:
				if (IsOpenMainMenuUI()) CloseMainMenuUI(true);
				else OpenMainMenuUI(false, true);
				break;

			case MenuType.CampFire:
				if (IsOpenCampFireUI()) CloseCampFireUI(true);
				else OpenCampFireUI(fromConsole);
				break;

			case MenuType.VagrusCreation:
				if (IsOpenVagrusCreationUI()) CloseVagrusCreationUI(true);
				else OpenVagrusCreationUI(fromConsole);
				break;

			case MenuType.GameLog:
				if (IsOpenGameLogUI()) CloseGameLogUI();
				else OpenGameLogUI();
				break;

			case MenuType.MiniCaravan:
				if (IsOpenMiniCaravanUI()) CloseMiniCaravanUI();
				else OpenMiniCaravanUI();
				break;

			case MenuType.Calendar:
				if (IsOpenCalendarUI()) CloseCalendarUI();
				else OpenCalendarUI();
				break;

			case MenuType.Camp:
				if (IsOpenCampUI()) CloseCampUI(true);
				else
					OpenCampUI(fromConsole, restore);
				break;

			case MenuType.Chart:
				if (IsOpenChartUI()) CloseChartUI(true);
				else
					OpenChartUI(fromConsole);
				break;

			case MenuType.PriceHistory:
				// When the chart is already open, only its price-history view is flipped;
				// otherwise the chart opens with price history requested.
				if (IsOpenChartUI()) chartUI.TogglePriceHistory();
				else OpenChartUI(fromConsole, true);
				break;

			case MenuType.Codex:
				// The Codex case checks for the Codex book type specifically.
				if (IsOpenBookUI(BookType.Codex)) CloseBookUI(true);
				else OpenBookUI(BookType.Codex, fromConsole);
				break;

			case MenuType.Journal:
				// The close check asks IsOpenBookUI with BookType.None, while opening always
				// requests the Objective book.
				if (IsOpenBookUI(BookType.None)) CloseBookUI(true);
				else OpenBookUI(BookType.Objective, fromConsole);
				break;

			case MenuType.Leader:
				if (IsOpenLeaderUI()) CloseLeaderUI(true);
				else OpenLeaderUI(fromConsole);
				break;

			case MenuType.Scout:
				if (IsOpenScoutUI()) CloseScoutUI(true);
				else OpenScoutUI(fromConsole);
				break;

			case MenuType.Crew:
			case MenuType.Cargo:
			case MenuType.Character:
			case MenuType.Role:
				fbase = true;
				break;

			case MenuType.Story:
			case MenuType.Mansio:
			case MenuType.Market:
			case MenuType.Faction:
				inSettlement = true;
				fbase = true;
				break;
		}

		// A toggle on any panel type closes the whole caravan panel when any panel is open,
		// instead of switching tabs. For example, toggling Market while Crew is showing closes the
		// caravan UI.
		if (fbase)
		{
			if (BaseUIEx.IsOpenCaravanUI)
			{
				CloseCaravanUI(true);
			}
			else
			{
				OpenCaravanUI(inSettlement, menuType, fromConsole, restore);
			}
		}
	}

	/// <summary>
	/// Opens the menu without checking whether it is already open. The order value only reaches
	/// OpenCaravanUI; standalone menus ignore it here. The default of -1 is forwarded unchanged.
	/// </summary>
	public void OpenUI(MenuType menuType, bool fromConsole = false, bool restore = false, int order = -1)
	{
		if (menuType == MenuType.Unknown)
		{
			return;
		}

		InvalidateUI();

		// Left panels keep the real settlement state, while right panels force it to true at the
		// case below.
		bool inSettlement = InSettlement();
		bool fbase = false;

		switch (menuType)
		{
			case MenuType.MainMenu:
				OpenMainMenuUI(false, true);
				break;

			case MenuType.CampFire:
				OpenCampFireUI(fromConsole);
				break;

			case MenuType.VagrusCreation:
				OpenVagrusCreationUI(fromConsole);
				break;

			case MenuType.GameLog:
				OpenGameLogUI();
				break;

			case MenuType.MiniCaravan:
				OpenMiniCaravanUI();
				break;

			case MenuType.Calendar:
				OpenCalendarUI();
				break;

			case MenuType.Camp:
				OpenCampUI(fromConsole, restore);
				break;

			case MenuType.GameOver:
				OpenGameOverUI();
				break;

			case MenuType.WinGame:
				OpenWinGameUI();
				break;

			case MenuType.TimeLimit:
				OpenTimeLimitUI();
				break;

			case MenuType.HeroSelect:
				// The hero-select window belongs to the active event's UI, so nothing opens when
				// no event is active.
				if (Game.GetActiveEvent() != null)
				{
					Game.GetActiveEvent().eventUI.OpenHeroSelectUI();
				}
				break;

			case MenuType.CrewCombat:
				OpenCrewCombatUI();
				break;

			case MenuType.Chart:
				OpenChartUI(fromConsole);
				break;

			case MenuType.PriceHistory:
				OpenChartUI(fromConsole, true);
				break;

			case MenuType.Codex:
				OpenBookUI(BookType.Codex, fromConsole);
				break;

			case MenuType.Journal:
				OpenBookUI(BookType.Objective, fromConsole);
				break;

			case MenuType.Leader:
				OpenLeaderUI(fromConsole);
				break;

			case MenuType.Scout:
				OpenScoutUI(fromConsole);
				break;

			case MenuType.Crew:
			case MenuType.Cargo:
			case MenuType.Character:
			case MenuType.Role:
				fbase = true;
				break;

			case MenuType.Story:
			case MenuType.Mansio:
			case MenuType.Market:
			case MenuType.Faction:
				inSettlement = true;
				fbase = true;
				break;
		}

		if (fbase)
		{
			OpenCaravanUI(inSettlement, menuType, fromConsole, restore, order);
		}
	}

	/// <summary>
	/// Returns true at the first blocking condition: console, bug report, active event, hero
	/// combat, perk panel, quantity dialog, message box, help screen, hero select, crew combat or
	/// hunt-forage. After those, one of two lists is checked. With includeCaravan false, the eight
	/// caravan panels are left out. Neither list includes GameLog, Calendar, MiniCaravan or
	/// TimeLimit.
	/// </summary>
	public bool IsOpenAnyDynamicUI(bool includeCaravan = true)
	{
		// The bug report window only counts when game.bugReport is set.
		if (Console.open || (game.bugReport && BugReport.open))
		{
			return true;
		}

		if (game.IsActiveEvent())
		{
			return true;
		}

		if (game.IsActiveHeroCombat())
		{
			return true;
		}

		if (BaseUIEx.IsOpenPerkUI)
			return true;

		if (IsOpenMarketQtyUI())
		{
			return true;
		}

		if (IsOpenMessageBoxUI())
		{
			return true;
		}

		if (IsOpenHelpScreen())
		{
			return true;
		}

		if (IsOpenHeroSelectUI())
		{
			return true;
		}

		if (IsOpenCrewCombatUI())
		{
			return true;
		}

		if (IsHuntForageUIOpen())
		{
			return true;
		}

		if (includeCaravan)
		{
			var uiList = new List<MenuType>();
			uiList.Add(MenuType.Camp);
			uiList.Add(MenuType.CampFire);
			uiList.Add(MenuType.VagrusCreation);
			uiList.Add(MenuType.Cargo);
			uiList.Add(MenuType.Character);
			uiList.Add(MenuType.Chart);
			uiList.Add(MenuType.Codex);
			uiList.Add(MenuType.Crew);
			uiList.Add(MenuType.Journal);
			uiList.Add(MenuType.Leader);
			uiList.Add(MenuType.MainMenu);
			uiList.Add(MenuType.Mansio);
			uiList.Add(MenuType.Market);
			uiList.Add(MenuType.Faction);
			uiList.Add(MenuType.Role);
			uiList.Add(MenuType.Story);
			uiList.Add(MenuType.Scout);
			uiList.Add(MenuType.GameOver);
			uiList.Add(MenuType.WinGame);
			return IsOpenUI(uiList);
		}
		else
		{
			var uiList = new List<MenuType>();
			uiList.Add(MenuType.Camp);
			uiList.Add(MenuType.CampFire);
			uiList.Add(MenuType.VagrusCreation);
			uiList.Add(MenuType.Chart);
			uiList.Add(MenuType.Codex);
			uiList.Add(MenuType.Journal);
			uiList.Add(MenuType.Leader);
			uiList.Add(MenuType.MainMenu);
			uiList.Add(MenuType.Scout);
			uiList.Add(MenuType.GameOver);
			uiList.Add(MenuType.WinGame);
			return IsOpenUI(uiList);
		}
	}

	/// <summary>
	/// Hunt-forage counts as open for as long as the suppliesUI reference compares unequal to null.
	/// </summary>
	public bool IsHuntForageUIOpen()
	{
		return suppliesUI != null;
	}

	/// <summary>
	/// Stops at the first open menu in the list; an empty list yields false.
	/// </summary>
	public bool IsOpenUI(List<MenuType> menuList)
	{
		foreach (var menuType in menuList)
		{
			if (IsOpenUI(menuType))
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Checks each window in a fixed priority, and the first one reporting IsTop wins, so an
	/// earlier entry shadows a later one. Unknown means no menu should take input: console or bug
	/// report, a visible event window, hero combat, the perk panel, or nothing on top. The main
	/// menu is tested before the event check, so it can still win while an event is visible.
	/// </summary>
	public MenuType GetTopUI()
	{
		if (Console.open || (game.bugReport && BugReport.open))
		{
			return MenuType.Unknown;
		}

		if (mainMenuUI && mainMenuUI.IsTop())
		{
			return MenuType.MainMenu;
		}

		GameEvent ev = Game.GetActiveEvent();
		if (ev && ev.eventUI && ev.eventUI.IsVisible())
		{
			return MenuType.Unknown;
		}

		if (game.IsActiveHeroCombat())
		{
			return MenuType.Unknown;
		}

		if (BaseUIEx.IsOpenPerkUI)
			return MenuType.Unknown;

		if (crewUI && crewUI.IsTop())
		{
			return MenuType.Crew;
		}

		if (cargoUI && cargoUI.IsTop())
		{
			return MenuType.Cargo;
		}

		// The character panel has no separate field here, so it uses the shared BaseUIEx top state
		// combined with its open flag.
		if (BaseUIEx.IsTop() && BaseUIEx.IsOpenCharUI)
		{
			return MenuType.Character;
		}

		if (roleUI && roleUI.IsTop())
		{
			return MenuType.Role;
		}

		if (storyUI && storyUI.IsTop())
		{
			return MenuType.Story;
		}

		if (mansioUI && mansioUI.IsTop())
		{
			return MenuType.Mansio;
		}

		if (marketUI && marketUI.IsTop())
		{
			return MenuType.Market;
		}

		if (factionUI && factionUI.IsTop())
		{
			return MenuType.Faction;
		}

		if (leaderUI && leaderUI.IsTop())
		{
			return MenuType.Leader;
		}

		if (bookUI && bookUI.bookType == BookType.Codex && bookUI.IsTop())
		{
			return MenuType.Codex;
		}

		// Any book whose type is not Codex is reported as Journal.
		if (bookUI && bookUI.bookType != BookType.Codex && bookUI.IsTop())
		{
			return MenuType.Journal;
		}

		if (campFireUI && campFireUI.IsTop())
		{
			return MenuType.CampFire;
		}

		if (vagrusCreationUI && vagrusCreationUI.IsTop())
		{
			return MenuType.VagrusCreation;
		}

		if (campUI && campUI.IsTop())
		{
			return MenuType.Camp;
		}

		if (chartUI && chartUI.IsTop())
		{
			return MenuType.Chart;
		}

		if (scoutUI && scoutUI.IsTop())
		{
			return MenuType.Scout;
		}

		if (gameOverUI && gameOverUI.IsTop())
		{
			return MenuType.GameOver;
		}

		if (winGameUI && winGameUI.IsTop())
		{
			return MenuType.WinGame;
		}

		if (timeLimitUI && timeLimitUI.IsTop())
		{
			return MenuType.TimeLimit;
		}

		if (heroSelectUI && heroSelectUI.IsTop())
		{
			return MenuType.HeroSelect;
		}

		if (crewCombatUI && crewCombatUI.IsTop())
		{
			return MenuType.CrewCombat;
		}

		return MenuType.Unknown;
	}

	/// <summary>
	/// Types that have no case, such as Unknown, PriceHistory and Caravan, fall through to false.
	/// </summary>
	public bool IsOpenUI(MenuType menuType)
	{
		switch (menuType)
		{
			case MenuType.MainMenu:
				return IsOpenMainMenuUI();

			case MenuType.CampFire:
				return IsOpenCampFireUI();

			case MenuType.VagrusCreation:
				return IsOpenVagrusCreationUI();

			case MenuType.GameLog:
				return IsOpenGameLogUI();

			case MenuType.Calendar:
				return IsOpenCalendarUI();

			case MenuType.MiniCaravan:
				return IsOpenMiniCaravanUI();

			case MenuType.Camp:
				return IsOpenCampUI();

			case MenuType.GameOver:
				return IsOpenGameOverUI();

			case MenuType.WinGame:
				return IsOpenWinGameUI();

			case MenuType.TimeLimit:
				return IsOpenTimeLimitUI();

			case MenuType.HeroSelect:
				return IsOpenHeroSelectUI();

			case MenuType.CrewCombat:
				return IsOpenCrewCombatUI();

			case MenuType.Chart:
				return IsOpenChartUI();

			case MenuType.Codex:
				return IsOpenCodexUI();

			case MenuType.Journal:
				return IsOpenJournalUI();

			case MenuType.Leader:
				return IsOpenLeaderUI();

			case MenuType.Scout:
				return IsOpenScoutUI();

			case MenuType.Crew:
				return BaseUIEx.IsOpenCrewUI;

			case MenuType.Cargo:
				return BaseUIEx.IsOpenCargoUI;

			case MenuType.Character:
				return BaseUIEx.IsOpenCharUI;

			case MenuType.Role:
				return BaseUIEx.IsOpenRoleUI;

			case MenuType.Mansio:
				return BaseUIEx.IsOpenMansioUI;

			case MenuType.Market:
				return BaseUIEx.IsOpenMarketUI;

			case MenuType.Story:
				return BaseUIEx.IsOpenStoryUI;

			case MenuType.Faction:
				return BaseUIEx.IsOpenFactionUI;
		}

		return false;
	}

	/// <summary>
	/// Does nothing when a supplies UI already exists, so repeated calls do not stack windows.
	/// Otherwise it closes the node radial menu, then instantiates and initialises the prefab. It
	/// shows the daytime supplies tutorial hint in either tutorial mode.
	/// </summary>
	public void OpenHuntForageUI()
	{
		if (suppliesUI == null)
		{
			Node.CloseRadialUI();

			suppliesUI = Instantiate(HuntForageUIPrefab).GetComponent<Vagrus.SuppliesUI>();
			suppliesUI.Initialize();

			if (Game.IsPrologueTutorial() || Game.IsVanillaTutorial())
				ShowTutorialDaytimeAcquireSupplies();
		}
	}

	public void CloseHuntForageUI()
	{
		if (suppliesUI != null)
		{
			suppliesUI.Kill();
		}
	}

	/// <summary>
	/// Closes unconditionally and passes false to the helpers, where ToggleUI passes true.
	/// </summary>
	public void CloseUI(MenuType menuType)
	{
		InvalidateUI();
		
		switch (menuType)
		{
			case MenuType.MainMenu:
				CloseMainMenuUI(false);
				break;

			case MenuType.CampFire:
				CloseCampFireUI(false);
				break;

			case MenuType.VagrusCreation:
				CloseVagrusCreationUI(false);
				break;

			case MenuType.GameLog:
				CloseGameLogUI();
				break;

			case MenuType.MiniCaravan:
				CloseMiniCaravanUI();
				break;

			case MenuType.Calendar:
				CloseCalendarUI();
				break;

			case MenuType.Camp:
				CloseCampUI(false);
				break;

			case MenuType.GameOver:
				CloseGameOverUI(false);
				break;

			case MenuType.WinGame:
				CloseWinGameUI(false);
				break;

			case MenuType.TimeLimit:
				CloseTimeLimitUI(false);
				break;

			case MenuType.HeroSelect:
				if (Game.GetActiveEvent() == null)
				{
					// With no active event there is no hero-select window to close. This returns
					// before the switch ends, but InvalidateUI has already run.
					return;
				}
				Game.GetActiveEvent().eventUI.CloseHeroSelectUI(true, false);
				break;

			case MenuType.CrewCombat:
				CloseCrewCombatUI(true, false);
				break;
			
			case MenuType.Chart:
				CloseChartUI(false);
				break;
			
			case MenuType.Codex:
				CloseBookUI(false);
				break;
			
			case MenuType.Journal:
				CloseBookUI(false);
				break;
			
			case MenuType.Leader:
				CloseLeaderUI(false);
				break;

			case MenuType.Scout:
				CloseScoutUI(false);
				break;

			case MenuType.Crew:
			case MenuType.Cargo:
			case MenuType.Character:
			case MenuType.Role:
			case MenuType.Story:
			case MenuType.Mansio:
			case MenuType.Market:
			case MenuType.Faction:
			// Every panel type, and Caravan itself, closes the entire caravan panel rather than
			// one tab.
			case MenuType.Caravan:
				CloseCaravanUI(false);
				break;
			// PriceHistory has nothing of its own to close here.
			case MenuType.PriceHistory:
				break;
		}
	}

	/// <summary>
	/// Call with false before true. Hiding records whether the BaseUIEx object was active, and
	/// showing restores exactly that state instead of forcing it on. For example, if no panel was
	/// active when hidden, baseUIWasOpen is false and the panel stays inactive when shown.
	/// </summary>
	public void ShowAllUI(bool show)
	{
		ShowMiniCaravanUI(show);
		
		ShowCalendarUI(show);

		if (!show)
		{
			// A missing BaseUIEx instance is recorded as closed, so the later show call has
			// nothing to reactivate.
			if (BaseUIEx.Instance != null)
			{
				baseUIWasOpen = BaseUIEx.Instance.gameObject.activeSelf;
			}
			else
			{
				baseUIWasOpen = false;
			}
		}
		else
		{
			BaseUIEx.Instance?.gameObject.SetActive(baseUIWasOpen);
		}

		ShowPerkUI(show);

		ShowMarketQtyUI(show);

		ShowMessageBoxUI(show);

		ShowTutorialUI(show);

		ShowHeroSelectUI(show);

		ShowCrewCombatUI(show);

		ShowUI(MenuType.Leader, show);

		ShowUI(MenuType.Codex, show);

		ShowUI(MenuType.Journal, show);

		ShowUI(MenuType.CampFire, show);

		ShowUI(MenuType.VagrusCreation, show);

		ShowUI(MenuType.Camp, show);

		ShowUI(MenuType.MainMenu, show);

		ShowUI(MenuType.GameLog, show);

		ShowUI(MenuType.Chart, show);

		ShowUI(MenuType.Scout, show);

		ShowUI(MenuType.GameOver, show);

		ShowUI(MenuType.WinGame, show);

		ShowEventUI(show);
	}

	/// <summary>
	/// alsoPermanents controls whether the mini caravan and calendar close too. alsoEventUI
	/// controls whether every stacked event is ended at the end.
	/// </summary>
	public void CloseAllUI(bool alsoPermanents = true, bool alsoEventUI = true)
	{
		if (alsoPermanents)
		{
			CloseMiniCaravanUI();

			CloseCalendarUI();
		}

		CloseCaravanUI(false);

		CloseMarketQtyUI(false);

		CloseMessageBoxUI(false);

		CloseTutorialUI(false);

		if (Game.GetActiveEvent() != null)
			Game.GetActiveEvent().eventUI.CloseHeroSelectUI(false, false);

		CloseCrewCombatUI(false, false);

		CloseHuntForageUI();

		CloseUI(MenuType.Leader);

		CloseUI(MenuType.Codex);

		CloseUI(MenuType.Journal);

		CloseUI(MenuType.CampFire);

		CloseUI(MenuType.VagrusCreation);

		CloseUI(MenuType.Camp);

		CloseUI(MenuType.MainMenu);

		CloseUI(MenuType.GameLog);

		CloseUI(MenuType.Chart);

		CloseUI(MenuType.Scout);

		CloseUI(MenuType.GameOver);

		CloseUI(MenuType.WinGame);

		if (alsoEventUI)
			CloseEventUI();
	}

	/// <summary>
	/// Walks GameEvent.stack from the top entry down and calls End(false) on each. With all false,
	/// only the top event is ended. If End removes an entry from the stack, going backwards keeps
	/// the lower indices valid.
	/// </summary>
	void CloseEventUI(bool all = true)
	{
		InvalidateUI();
		
		for (var i = GameEvent.stack.Count - 1; i >= 0; i--)
		{
			var evt = GameEvent.stack[i];
			evt.End(false);
			if (all == false)
			{
				break;
			}
		}
	}

	/// <summary>
	/// Works in two phases. While hero combat is active and no kill is pending, the first call sets
	/// the wait flag, asks hero combat to end and returns false. A later call, once combat is gone
	/// or the flag is set, closes all UI and returns true.
	/// </summary>
	public bool Kill()
	{
		if (game.IsActiveHeroCombat() && !game.waitForKillHeroCombat)
		{
			game.waitForKillHeroCombat = true;
			game.herocombat.Kill();
			return false;
		}

		CloseAllUI();

		return true;
	}

	/// <summary>
	/// A null or Unity-destroyed character yields false. The lookup goes through GetCharacters with
	/// the onlyHeroSelect filter, not the raw list.
	/// </summary>
	public bool HasCharacter(Character character, bool onlyHeroSelect = false)
	{
		if (!character)
		{
			return false;
		}

		foreach (var item in GetCharacters(onlyHeroSelect, false))
		{
			if (item.character == character)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Searches only the enemies list.
	/// </summary>
	public bool HasEnemyCharacter(Character character)
	{
		if (!character)
		{
			return false;
		}

		foreach (var item in enemies)
		{
			if (item.character == character)
			{
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Searches player characters before enemies, so if one Character appears in both lists, the
	/// player entry is returned.
	/// </summary>
	public GameCharacter GetGameCharacter(Character character)
	{
		if (!character)
		{
			return null;
		}

		foreach (var item in GetAllCharacters())
		{
			if (item.character == character)
			{
				return item;
			}
		}

		return null;
	}

	/// <summary>
	/// Builds a new list on every call, so adding to or removing from the result does not change
	/// either roster.
	/// </summary>
	public List<GameCharacter> GetAllCharacters()
	{
		List<GameCharacter> characters = new List<GameCharacter>();
		characters.AddRange(this.characters);
		characters.AddRange(this.enemies);
		return characters;
	}

	/// <summary>
	/// If the name lookup yields no character, AddCharacter returns null.
	/// </summary>
	public GameCharacter AddPlayerCharacter(string name)
	{
		return AddPlayerCharacter(Character.FindByName(name));
	}

	public GameCharacter AddPlayerCharacter(Character character, bool initialPerks = true)
	{
		return AddCharacter(character, initialPerks, true);
	}

	public GameCharacter AddEnemyCharacter(Character character, bool initialPerks = true)
	{
		return AddCharacter(character, initialPerks, false);
	}

	public void ReloadStat(GameCharacter gchar)
	{
		gchar.ReloadStats();
	}

	public void ReloadEnemyStats()
	{
		foreach (GameCharacter gchar in enemies)
		{
			ReloadStat(gchar);
		}
	}

	/// <summary>
	/// Returns null for a missing, unavailable or collection character, or when it is already in
	/// the target list. In that case the existing entry is not returned. Duplicates are checked per
	/// list, so one Character can be both a player and an enemy.
	/// </summary>
	GameCharacter AddCharacter(Character character, bool initialPerks, bool player, bool loadCharacter = false)
	{
		if (!character)
		{
			return null;
		}

		if (!character.available)
		{
			return null;
		}

		if (character.IsCollection())
			return null;

		var chars = player ? characters : enemies;

		foreach (var item in chars)
		{
			if (item.character == character)
			{
				return null;
			}
		}

		var gchar = new GameCharacter(character);
		// The Character is linked to its new GameCharacter before portraits update and stats are
		// set.
		character.SetGameCharacter(gchar);
		character.UpdatePortraits();

		// Prowess always starts from the character's starting value; ResetCharacter later refunds
		// against this value.
		gchar.SetProperty(Prop.Prowess, gchar.character.startingProwess);

		if (initialPerks)
			gchar.LoadInitialPerks();

		// Players get permanent-related statuses, except when loadCharacter is set.
		if (player && !loadCharacter)
		{
			UpdatePermanentRelatedStatuses(gchar);
		}

		Property.UpdateStatuses(DependencyScope.Always);

		chars.Add(gchar);

		InvalidateUI();
		Property.ClampAll();

		// The thresholds count only player characters, even when an enemy was just added. Every
		// addition that meets a threshold calls Unlock again. At two or more players one
		// achievement unlocks, at eight another, and at twelve a third.
		if (characters.Count >= 2)
		{
			Achievement.Unlock(Achievement.FindByName("DEMO_ThreeisCompany"));

			if (characters.Count >= 8)
			{
				Achievement.Unlock(Achievement.FindByUID("rec1jnqzOm5lzAd5T"));
			}

			if (characters.Count >= 12)
			{
				Achievement.Unlock(Achievement.FindByUID("recrS3Fdf4Z9N2aw4"));
			}
		}

		return gchar;
	}

	/// <summary>
	/// Forwards beforeVersion18 as the flat-refund flag for every player character. It returns true
	/// regardless of the individual results.
	/// </summary>
	public bool ResetCharacters(bool beforeVersion18 = false)
	{
		foreach (var gchar in characters)
		{
			ResetCharacter(gchar.character, beforeVersion18);
		}
		return true;
	}

	/// <summary>
	/// Returns false for a missing, unavailable or collection character, or one not in the player
	/// list. Otherwise it refunds insight and puts prowess, proficiency, pool perks and skill
	/// levels back to their starting state.
	/// </summary>
	public bool ResetCharacter(Character character, bool oldInsightReturn = false)
	{
		if (!character)
		{
			return false;
		}

		if (!character.available)
		{
			return false;
		}

		if (character.IsCollection()) return false;

		var chars = characters;

		GameCharacter gchar = null;
		// There is no break, so the last match wins; AddCharacter's duplicate check means there is
		// at most one.
		foreach (var item in chars)
		{
			if (item.character == character)
			{
				gchar = item;
			}
		}

		if (gchar == null)
		{
			return false;
		}

		int prowessValue = gchar.GetProperty(Prop.Prowess);
		int startingProwessValue = gchar.character.startingProwess;
		// With oldInsightReturn the refund is a flat 8, so insight 3 becomes 11. Otherwise
		// LeaderTweak computes the refund from the starting and current prowess.
		int cost = oldInsightReturn ? 8 : LeaderTweak.GetProwessCost(startingProwessValue, prowessValue);
		// Insight is read from this caravan but written through game.caravan.
		int insight = GetProperty(Prop.Insight) + cost;

		game.caravan.SetProperty(Prop.Insight, insight, false);
		gchar.SetProperty(Prop.Prowess, startingProwessValue);
		gchar.SetProperty(Prop.Proficiency, 0);

		// Removes every perk in the pool before the initial perks are reloaded below, so only the
		// initial set remains afterwards.
		foreach (var item in Perk.GetPool(false))
		{
			gchar.perks.Remove(item, false);
		}

		foreach (var skill in gchar.GetBaseSkills(false, false))
		{
			// Every base skill goes back to level 1.
			gchar.GetLevelsOfSkill(skill).level = 1;
		}

		gchar.LoadInitialPerks();

		UpdatePermanentRelatedStatuses(gchar);
		Property.UpdateStatuses(DependencyScope.Always);

		InvalidateUI();
		Property.ClampAll();

		return true;
	}

	/// <summary>
	/// A null character yields false. simulate is passed to each stat method and skips
	/// InvalidateUI. value is unused for Health, which applies the health argument instead.
	/// </summary>
	public bool ModifyCharacterStat(GameCharacter gchar, CharacterStat stat, Health health, int value, bool simulate = false)
	{
		if (gchar == null)
		{
			return false;
		}

		if (!simulate)
		{
			InvalidateUI();
		}

		switch (stat)
		{
			case CharacterStat.Vitality:
				if (gchar.AddVitality(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Health:
				// After a successful health update, the result comes from
				// UpdateVitalityFromHealth, which is called with false.
				if (gchar.UpdateHealth(health, true, simulate))
				{
					return gchar.UpdateVitalityFromHealth(false);
				}
				break;

			case CharacterStat.Accuracy:
				if (gchar.AddAccuracy(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Armor:
				if (gchar.AddArmor(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Block:
				if (gchar.AddBlock(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Evade:
				if (gchar.AddEvade(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Initiative:
				if (gchar.AddInitiative(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Power:
				if (gchar.AddPower(value, simulate))
				{
					return true;
				}
				break;

			case CharacterStat.Loyalty:
				if (gchar.AddLoyalty(value, simulate))
				{
					return true;
				}
				break;
		}

		// Reached when a stat method reports failure or the stat has no case. A real call then
		// reports true and a simulation reports false. For example, a simulated AddArmor that
		// fails returns false, while the same failure without simulate returns true.
		return !simulate;
	}
}
