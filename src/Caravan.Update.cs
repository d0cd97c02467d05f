/*
 * Reads the caravan's per-frame input and state, and formats its money for display. Each frame,
 * Update checks a few guards, runs CheckHotKeys, then handles pending cargo throw-outs, moves the
 * comitatus flag and camera, schedules path movement, and handles the close key. During the
 * prologue tutorial it then opens tutorial steps whose pin callbacks point a cursor at controls.
 * The money helpers split one integer amount into bross, lyrg and changer coins (100, 10 and 1)
 * and build TextMeshPro sprite strings from them. The hero-select helpers keep the heroselects
 * list within the global and per-HeroSelect limits.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using Vagrus.Data;
using Vagrus;
using TMPro;

public partial class Caravan : MonoBehaviour
{	
	/// <summary>
	/// Gates are checked in order, and each early return drops every key checked after it. The bug
	/// report, Help, MainMenu and LoadGame keys still work while the camp fire end tutorial is
	/// shown. Before the game is loaded, only the close-key path to the main menu is left. After
	/// that, hero combat, the end screens, a tutorial waiting for any key, or a selected input
	/// field block all the remaining keys.
	/// </summary>
	private void CheckHotKeys()
	{
		if (!Game.hotKeysEnabled) return; 
		if (Game.IsAllInputDisabled()) return;
		// No hotkey is read while combat is loading or unloading, or while a hero combat is active
		// and still loading.
		if (Game.phase == GamePhase.LoadingCombat || Game.phase == GamePhase.UnloadingCombat ||
			(game.IsActiveHeroCombat() && game.herocombat.IsLoading()))
			return; 

		// send a bug report anytime
		if (Game.GetKeyDownSafe(KeyType.SendBugReport, false))
		{
			Console.KeyLog("SendBugReport");
			game.SendBugReport(); 
		}

		// Help opens the main menu and then asks it to go to the keys menu; mainMenuUI is
		// null-checked because it may not exist yet.
		if (!moving && !IsOpenMainMenuUI() && Game.GetKeyDownSafe(KeyType.Help))
		{
			Console.KeyLog("Help");
			OpenMainMenuUI(false, true);
			if (mainMenuUI) mainMenuUI.WillOpenKeysMenu();
		}

		// special hotkey:
		if (campFireUI && campFireUI.IsEndTutorial()) return;

		// hotkeys
		if (!moving && !IsOpenMainMenuUI() && Game.GetKeyDownSafe(KeyType.MainMenu))
		{
			Console.KeyLog("MainMenu");
			OpenMainMenuUI(false, true);
		}
		if (!moving && !IsOpenMainMenuUI() && Game.GetKeyDownSafe(KeyType.LoadGame))
		{
			Console.KeyLog("LoadGame");
			OpenMainMenuUI(false, true);
			if (mainMenuUI) mainMenuUI.WillOpenLoadMenu();
		}

		// extra hotkeys out of game load
		if (!loaded)
		{
			// Before loading, the close key on the camp fire screen opens the main menu. A
			// selected input field blocks this only while it holds text.
			if (!IsOpenUI(MenuType.MainMenu) && IsOpenUI(MenuType.CampFire) && Game.IsCloseSafe())
				if (!game.IsInputFieldSelected() || game.IsInputFieldEmpty())
				{
					Console.KeyLog("MainMenu");
					OpenMainMenuUI(false, true);
				}
			return; 
		}

		// caravan paused?
		if (game.IsActiveHeroCombat()) return;
		// The game over, win and time limit screens block every caravan hotkey below.
		if (IsOpenGameOverUI() || IsOpenWinGameUI() || IsOpenTimeLimitUI()) return;

		// check tutorial
		// WARNING: IGNORE THIS KEYS
		if (Game.IsAnyTutorial() && Tutorial.IsWaitForHoldAnyKey()
			|| game.IsActiveHeroCombat() || game.IsInputFieldSelected())
			return;

		// If the node cannot be entered as a settlement, the same key falls back to exploring
		// here, but only when exploring is enabled.
		if (!moving && Game.GetKeyDownSafe(KeyType.EnterSettlement))
			if (curNode.ButtonEnterSettlement(true)) Console.KeyLog("EnterSettlement");
			else if (IsExploreEnabled())
			{
				Console.KeyLog("ExploreHere");
				curNode.ButtonExploreHere(true);
			}

		// Hunt/forage works as a toggle and only when CanHF passes. The key is read first, so
		// GetKeyDownSafe is called on every frame that reaches this point.
		if (Game.GetKeyDownSafe(KeyType.HuntForage) && !moving && CanHF())
			if (IsHuntForageUIOpen()) CloseHuntForageUI();
			else OpenHuntForageUI();

		if (!moving && Game.GetKeyDownSafe(KeyType.CampUI))
		{
			Console.KeyLog("Camp");
			curNode.ButtonCampHere(true);
		}
		
		if (!moving && Game.GetKeyDownSafe(KeyType.QuickCamp))
		{
			Console.KeyLog("QuickCamp");
			curNode.ButtonQuickCampHere(true);
		}

		// The book keys toggle their own page. If a different book page is open, it is closed
		// before the requested one opens, so at most one book page is shown.
		if (Game.GetKeyDownSafe(KeyType.CodexUI))
		{
			Console.KeyLog("Codex");
			if (IsOpenBookUI(BookType.Codex)) CloseBookUI();
			else if (IsOpenBookUI(BookType.Any))
			{
				CloseBookUI();
				OpenBookUI(BookType.Codex);
			}
			else OpenBookUI(BookType.Codex);
		}
		
		// The journal uses the same toggle pattern, with BookType.None as its page type.
		if (Game.GetKeyDownSafe(KeyType.JournalUI))
		{
			Console.KeyLog("Journal");
			if (IsOpenBookUI(BookType.None)) CloseBookUI();
			else if (IsOpenBookUI(BookType.Any))
			{
				CloseBookUI();
				OpenBookUI(BookType.None);
			}
			else OpenBookUI(BookType.None);
		}
		
		if (Game.GetKeyDownSafe(KeyType.NotesUI))
		{
			Console.KeyLog("Notes");
			// The notes key does nothing while the chart UI is open.
			if (!IsOpenChartUI())
				if (IsOpenBookUI(BookType.Notes)) CloseBookUI();
				else if (IsOpenBookUI(BookType.Any) && bookUI.bookType != BookType.Notes)
				{
					CloseBookUI();
					OpenBookUI(BookType.Notes);
				}
				else OpenBookUI(BookType.Notes);
		}
		
		// hotkeys
		if (Game.GetKeyDownSafe(KeyType.LeaderUI))
		{
			Console.KeyLog("Leader");
			ToggleUI(MenuType.Leader, false, false);
		}
		
		if (Game.GetKeyDownSafe(KeyType.ChartUI))
		{
			Console.KeyLog("Chart");
			ToggleUI(MenuType.Chart, false, false);
		}
		
		if (Game.GetKeyDownSafe(KeyType.PriceHistoryUI) && Tutorial.status.mapPriceHistoryEnabled)
		{
			Console.KeyLog("PriceHistory");
			ToggleUI(MenuType.PriceHistory);
		}
		
		if (Game.IsScoutingEnabled() && Game.GetKeyDownSafe(KeyType.ScoutUI))
		{
			Console.KeyLog("Scout");
			ToggleUI(MenuType.Scout);
		}

		// A second press closes the sticky caravan UI only when no settlement UI is open and the
		// crew panel is on top. Otherwise it opens the caravan UI on the crew panel, passing
		// whether a settlement UI is open.
		if (Game.GetKeyDownSafe(KeyType.CrewUI))
		{
			Console.KeyLog("Crew");
			if (!BaseUIEx.IsOpenSettlementUI && BaseUIEx.IsOpenCrewUI && crewUI.IsTop()) stickyUI.Close();
			else OpenCaravanUI(BaseUIEx.IsOpenSettlementUI, MenuType.Crew);
		}

		if (Game.GetKeyDownSafe(KeyType.CargoUI))
		{
			Console.KeyLog("Cargo");
			if (!BaseUIEx.IsOpenSettlementUI && BaseUIEx.IsOpenCargoUI && cargoUI.IsTop()) stickyUI.Close();
			else OpenCaravanUI(BaseUIEx.IsOpenSettlementUI, MenuType.Cargo);
		}

		if (Game.GetKeyDownSafe(KeyType.CharUI))
		{
			Console.KeyLog("Companion");
			// Unlike crew, cargo and role, the character panel closes without checking that it is
			// on top.
			if (!BaseUIEx.IsOpenSettlementUI && BaseUIEx.IsOpenCharUI) stickyUI.Close();
			else OpenCaravanUI(BaseUIEx.IsOpenSettlementUI, MenuType.Character);
		}

		if (Game.GetKeyDownSafe(KeyType.RoleUI))
		{
			Console.KeyLog("Role");
			if (!BaseUIEx.IsOpenSettlementUI && BaseUIEx.IsOpenRoleUI && roleUI.IsTop()) stickyUI.Close();
			else OpenCaravanUI(BaseUIEx.IsOpenSettlementUI, MenuType.Role);
		}

		// These keys work only while a settlement UI is open. Mansio, market and faction also need
		// the node to be a settlement with that service enabled. In the prologue tutorial, the
		// matching Tutorial.status flag must be set as well.
		if (BaseUIEx.IsOpenSettlementUI)
		{
			if (Game.GetKeyDownSafe(KeyType.StoryUI))
			{
				Console.KeyLog("Story");
				OpenCaravanUI(true, MenuType.Story);
			}
			
			if (Game.GetKeyDownSafe(KeyType.MansioUI))
				if (!Game.IsPrologueTutorial() || Tutorial.status.mansioEnabled)
				if (game.caravan.curNode.IsMansioEnabled() && game.caravan.curNode.IsSettlement())
				{
					Console.KeyLog("Mansio");
					OpenCaravanUI(true, MenuType.Mansio);
				}

			if (Game.GetKeyDownSafe(KeyType.MarketUI))
				if (!Game.IsPrologueTutorial() || Tutorial.status.marketEnabled)
				if (game.caravan.curNode.IsMarketEnabled() && game.caravan.curNode.IsSettlement())
				{
					Console.KeyLog("Market");
					OpenCaravanUI(true, MenuType.Market);
				}

			if (Game.GetKeyDownSafe(KeyType.FactionUI))
				if (!Game.IsPrologueTutorial() || Tutorial.status.factionEnabled)
				if (game.caravan.curNode.IsFactionEnabled() && game.caravan.curNode.IsSettlement())
				{
					Console.KeyLog("Faction");
					OpenCaravanUI(true, MenuType.Faction);
				}
		}

		// hotkeys 
		if (Game.GetKeyDownSafe(KeyType.NodeTrackToggle))
		{
			Console.KeyLog("NodeTrackToggle");
			game.ToggleNodeTracking();
		}		
	}

	/// <summary>
	/// Hunting/foraging is offered only outside settlements, and in the prologue only once
	/// autoSupplyEnabled is set. It also needs either activity's success plus critSuccess to reach
	/// GeneralSettings.HFRadialThreshold.
	/// </summary>
	public bool CanHF()
	{
		if (curNode.IsSettlement()) return false;
		if (Game.IsPrologueTutorial() && !Tutorial.status.autoSupplyEnabled)
			return false; 

		HFChance hunt = HuntingTweak.CalculateHuntingChances(null);
		HFChance forage = ForagingTweak.CalculateForagingChances();
		// Either hunting or foraging alone reaching the threshold is enough.
		return hunt.criticalTest.success + hunt.criticalTest.critSuccess >= GeneralSettings.HFRadialThreshold ||
			forage.criticalTest.success + forage.criticalTest.critSuccess >= GeneralSettings.HFRadialThreshold; 
	}

	/// <summary>
	/// Nothing runs while a video plays. CheckHotKeys runs even before loading, because it has its
	/// own pre-load branch. Everything after it needs a loaded game and is paused by the main menu
	/// or an active hero combat.
	/// </summary>
	void Update()
	{
		if (game.IsVideoPlaying()) return;

		if (loaded)
		{
			// Once loaded, a missing current node is reported and the whole frame is skipped,
			// hotkeys included.
			if (!curNode)
			{
				Game.Exception("curNode null");
				return;
			}

			UpdateTutorialCursor();
			UpdateNodeMusic();
		}

		CheckHotKeys();
		if (!loaded) return;

		// caravan paused?
		if (IsOpenMainMenuUI()) return;
		if (game.IsActiveHeroCombat()) return;

		// A pending throw-out waits while the crew combat UI is open. After opening it, the flag
		// is cleared so it opens only once.
		if (cargo.needThrowOut)
		{
			if (IsOpenCrewCombatUI()) return;
			OpenThrowOut();
			cargo.ClearThrowOut();
		}

		if (IsCharactersChanged()) RefreshAvailableCharacters();

		// show the caravan's flag (rising)
		UpdatePosition();
		// The camera follows the path boundary centre each frame. After this, a move to the next
		// node is scheduled only when no Invoke is pending on this component, so one step at a
		// time waits timeToNextNode seconds.
		if (game.map != null) game.map.SetCameraPosition(GetPathBoundaryCenterPosition());

		// move to next node (if path)
		if (moving && !IsInvoking()) Invoke("MoveToNextNode", timeToNextNode);

		// close menus (if see the map)
		bool cond1 = !Game.IsPrologueTutorial() || Game.IsPrologueTutorial() && Tutorial.status.stickyCloseEnabled;
		// Each cond is true outside the prologue. Inside it, each cond follows a tutorial flag (or
		// chartUI.closeEnabled) that allows the sticky caravan UI, the leader, perk or chart panel
		// to be closed.
		bool cond2 = !Game.IsPrologueTutorial() || Game.IsPrologueTutorial() && Tutorial.status.leaderCloseEnabled;
		bool cond3 = !Game.IsPrologueTutorial() || Game.IsPrologueTutorial() && Tutorial.status.perkCloseEnabled;
		bool cond4 = !Game.IsPrologueTutorial() || Game.IsPrologueTutorial() && chartUI && chartUI.closeEnabled;
		bool throwoutTop = BaseUIEx.IsOpenThrowOutUI && cargoUI.IsTop();
		// seeMap is true when no dynamic UI is open, or when the throw-out cargo panel is on top.
		// It is also true when one of those four panels is open while its closing is still locked.
		bool seeMap = !(IsOpenAnyDynamicUI() && !throwoutTop && (cond1 || !BaseUIEx.IsOpenCaravanUI)
			&& (cond2 || !IsOpenUI(MenuType.Leader)) && (cond3 || !BaseUIEx.IsOpenPerkUI) && (cond4 || !IsOpenUI(MenuType.Chart)));
		// While the story UI shows a full location, the close key is ignored here.
		bool translated = storyUI != null ? storyUI.IsFullLocation() : false;
		if (!moving && !IsOpenUI(MenuType.MainMenu) && seeMap && !translated)
			if (!cond1 || !BaseUIEx.IsOpenCaravanUI || BaseUIEx.IsOpenThrowOutUI || BaseUIEx.IsOpenSettlementUI)
			if (Game.IsCloseSafe())
			if (!game.IsInputFieldSelected() || game.IsInputFieldEmpty())
			{
				// With no planned path, the close key opens the main menu, unless a node menu is
				// open outside the caravan and settlement UIs. With a path, and if no dynamic UI
				// counts as open, it closes the radial menu and clears the path instead.
				if (IsEmptyPath() && (!Node.IsMenuOpen() || BaseUIEx.IsOpenCaravanUI || BaseUIEx.IsOpenSettlementUI))
				{
					Console.KeyLog("caravan.ESC");
					OpenMainMenuUI(false, true);
				}
				else if (!IsOpenAnyDynamicUI(true))
				{
					Console.KeyLog("caravan.ESC");
					Node.CloseRadialUI();
					ClearPath();
				}
			}

		//
		// EXTRA UI ROUTING
		//
		if (Game.IsPrologueTutorial())
		{
			// Prologue-only routing runs every frame. Each ShowTutorial method returns at once
			// when its tutorial is already registered, so each step opens only once.
			CheckForcePickEventOnNode();

			if (!IsEnoughMovPointsForNearestNode() && !Tutorial.status.silentcamp) ShowTutorialCampActive();
			
			if (IsTutorialRegistered("FirstJournal") && BaseUIEx.IsOpenStoryUI && storyUI.IsTop()) ShowTutorialOpenMarket();

			if (curNode.GetUID() == "nod5n8z3KmLqu035000y") // Buffalo
			{
				// The metal count and the supply property must both reach the prologue leave
				// amounts from MarketTweak before the equipment step is offered.
				bool qtyMetal = cargo.CountGoodsQty(Goods.FindByUID("recHk3MurPB26y3sg"), true, false, false) >= MarketTweak.PrologueMetalLeaveQty;
				bool qtySupply = GetProperty(Prop.Supply) >= MarketTweak.PrologueSupply;
				if (qtyMetal && qtySupply) ShowTutorialEquipment();
				
				// Owning the fixed-UID equipment triggers the second equipment step, and mounting
				// it triggers the market metal step.
				if (equipmentHolder.Find(Equipment.FindByUID("recHULW7KmxoKAk0e"))) ShowTutorialEquipment2();
				if (equipmentHolder.IsMounted(Equipment.FindByUID("recHULW7KmxoKAk0e"))) ShowTutorialMarketMetal();
			}
			
			// While the DeputyPane tutorial is active, assigning the fixed-UID character as
			// Scoutmaster completes it. This unlocks closing the sticky UI and fades out the
			// tutorial panel.
			if (IsTutorialActive("DeputyPane") && role.GetRole(Character.FindByUID("recwzF7ddPAMPsFhh")) == RoleType.Scoutmaster)
			{
				MorwenAssigned();
				tutorialUI.FadeKill();
			}

			// Registering the ScoutingResults tutorial turns on autoSupplyEnabled, which CanHF
			// needs in the prologue.
			if (!Tutorial.status.autoSupplyEnabled && Game.IsPrologueTutorial() && game.caravan.IsTutorialRegistered("ScoutingResults"))
				Tutorial.status.autoSupplyEnabled = true;
			
			if (curNode.GetUID() == "nod1njr3KmLrR035002b") ShowTutorialCongregation(); // Scrap Heap Oasis

			// hacker lines
			if (Journal.FindByUID("pWC3LUjQ9LXjDGvp").IsAvailable())
			{
				// The indexes rely on GetHackLines' fixed order of eight lines. Once the second
				// journal entry is completed, the first line is hidden and the other seven are
				// shown. Before that, only the first line is shown.
				List<Line> lines = GetHackLines();
				if (Journal.FindByUID("Lxp3LUjwvLXjDGw2").IsCompleted())
				{
					lines[0].SetHidden(true);
					lines[1].SetHidden(false);
					lines[2].SetHidden(false);
					lines[3].SetHidden(false);
					lines[4].SetHidden(false);
					lines[5].SetHidden(false);
					lines[6].SetHidden(false);
					lines[7].SetHidden(false);
				}
				else lines[0].SetHidden(false);
			}
		}

		AutoEnterScrapheap();
		if (Game.IsPrologueTutorial()) AutoShowAgos4();
		AutoTriggerSelectEvent();
	}

	/// <summary>
	/// The lines are looked up by name once and then cached in hackLines. A later call returns the
	/// same list, in the same order.
	/// </summary>
	List<Line> GetHackLines()
	{
		if (hackLines.Count > 0) return hackLines;
		hackLines.Add(Line.FindByName("Line Node UNADUD - Node UVUGEF"));
		hackLines.Add(Line.FindByName("Line Node ACEDOK - Node UNADUD"));
		hackLines.Add(Line.FindByName("Line Node HUFAKE - Node ACEDOK"));
		hackLines.Add(Line.FindByName("Line PilgrimExterminate - Node HUFAKE"));
		hackLines.Add(Line.FindByName("Line PilgrimExterminate - RONDAL980"));
		hackLines.Add(Line.FindByName("Line RONDAL980 - CIERRA840"));
		hackLines.Add(Line.FindByName("Line CIERRA840 - Node HUZIZA"));
		hackLines.Add(Line.FindByName("Line Node NILONE - Node HUZIZA"));
		return hackLines;
	}

	void MorwenAssigned()
	{
		Tutorial.status.stickyCloseEnabled = true;
	}

	/// <summary>
	/// Pin callbacks are given to OpenTutorialUI with a step number. Each first closes the panels
	/// that could cover the target. Here pin 1 points the cursor at the current node, offset by -50
	/// on both axes.
	/// </summary>
	void TutorialCampActivePin(int pin)
	{
		List<MenuType> mtList = new List<MenuType>();
		mtList.Add(MenuType.Codex); mtList.Add(MenuType.Journal); mtList.Add(MenuType.Chart); mtList.Add(MenuType.Caravan);
		CloseUIs(mtList);

		if (pin == 1) ShowTutorialCursor(curNode.gameObject, -50f, -50f, true);
	}

	/// <summary>
	/// Sets campEnabled only on the first, registering call.
	/// </summary>
	void ShowTutorialCampActive()
	{
		Tutorial t = Tutorial.FindByName("CampActive");
		if (t.IsRegistered()) return;

		OpenTutorialUI(t, null, TutorialCampActivePin);
		Tutorial.status.campEnabled = true;
	}

	/// <summary>
	/// Pins 1 and 2 open the market and stop if it did not open. They then point the cursor at the
	/// buy button for metal or for supplies. Pin 3 points at the supplies text, but only while the
	/// caravan UI is open.
	/// </summary>
	void TutorialMarketPin(int pin)
	{
		List<MenuType> mtList = new List<MenuType>();
		mtList.Add(MenuType.Codex); mtList.Add(MenuType.Journal); mtList.Add(MenuType.Chart);
		CloseUIs(mtList);

		if (pin == 1)
		{
			OpenUI(MenuType.Market);
			if (!BaseUIEx.IsOpenMarketUI) return;
			GameObject metalButton = marketUI.FindProductBuyButton(Goods.FindByUID("recHk3MurPB26y3sg"));
			ShowTutorialCursor(metalButton);
		}
		else if (pin == 2)
		{
			OpenUI(MenuType.Market);
			if (!BaseUIEx.IsOpenMarketUI) return;
			GameObject suppliesButton = marketUI.FindProductBuyButton(Goods.GetSupply());
			ShowTutorialCursor(suppliesButton);
		}
		else if (pin == 3)
		{
			if (BaseUIEx.IsOpenCaravanUI) ShowTutorialCursor(stickyUI.suppliesText.gameObject, -90f, -50f);
		}
	}

	public void ShowTutorialMarket()
	{
		Tutorial t = Tutorial.FindByName("Market");
		if (t.IsRegistered()) return;

		OpenTutorialUI(t, null, TutorialMarketPin);
	}

	/// <summary>
	/// Pin 1 points at the market's equipment tab. Pin 2 switches the market to equipment first, so
	/// that the fixed-UID item's buy button can be found.
	/// </summary>
	void TutorialEquipmentPin(int pin)
	{
		List<MenuType> mtList = new List<MenuType>();
		mtList.Add(MenuType.Codex); mtList.Add(MenuType.Journal); mtList.Add(MenuType.Chart);
		CloseUIs(mtList);

		if (pin == 1)
		{
			OpenUI(MenuType.Market);
			if (!BaseUIEx.IsOpenMarketUI) return;
			ShowTutorialCursor(marketUI.btnEquipments.gameObject);
		}
		else if (pin == 2)
		{
			OpenUI(MenuType.Market);
			if (BaseUIEx.IsOpenMarketUI)
			{
				marketUI.ButtonEquipment();
				GameObject equipmentButton = marketUI.FindProductBuyButton(Equipment.FindByUID("recHULW7KmxoKAk0e"));
				ShowTutorialCursor(equipmentButton);
			}
		}
	}

	void ShowTutorialEquipment()
	{
		Tutorial t = Tutorial.FindByName("Equipment");
		if (t.IsRegistered()) return;

		OpenTutorialUI(t, null, TutorialEquipmentPin);
		Tutorial.status.equipmentMarketEnabled = true;
	}

	/// <summary>
	/// This callback does not open the cargo UI itself. It only points at the equipment box (pin 1)
	/// or the harness mount slot (pin 2) if cargo is already open.
	/// </summary>
	void TutorialEquipment2Pin(int pin)
	{
		List<MenuType> mtList = new List<MenuType>();
		mtList.Add(MenuType.Codex); mtList.Add(MenuType.Journal); mtList.Add(MenuType.Chart);
		CloseUIs(mtList);

		if (pin == 1)
		{
			if (!BaseUIEx.IsOpenCargoUI) return;
			GameObject boxButton = cargoUI.FindEquipmentBox(Equipment.FindByUID("recHULW7KmxoKAk0e"));
			ShowTutorialCursor(boxButton);
		}
		else if (pin == 2)
		{
			if (!BaseUIEx.IsOpenCargoUI) return;
			ShowTutorialCursor(cargoUI.FindEquipmentMountBox(EquipmentCategory.Harnesses));
		}
	}

	void ShowTutorialEquipment2()
	{
		Tutorial t = Tutorial.FindByName("Equipment2");
		if (t.IsRegistered()) return;

		OpenTutorialUI(t, null, TutorialEquipment2Pin);
		Tutorial.status.equipmentMountEnabled = true;
	}

	/// <summary>
	/// Pin 1 points at the settlement close button, paired with leaveEnabled being set when this
	/// step opens.
	/// </summary>
	void TutorialMarketMetalPin(int pin)
	{
		List<MenuType> mtList = new List<MenuType>();
		mtList.Add(MenuType.Codex); mtList.Add(MenuType.Journal); mtList.Add(MenuType.Chart);
		CloseUIs(mtList);

		if (pin == 1)
			if (BaseUIEx.IsOpenSettlementUI)
				ShowTutorialCursor(BaseUIEx.Instance.SettlementCloseButton.gameObject);
	}

	void ShowTutorialMarketMetal()
	{
		Tutorial t = Tutorial.FindByName("MarketMetal");
		if (t.IsRegistered()) return;

		OpenTutorialUI(t, null, TutorialMarketMetalPin);
		Tutorial.status.leaveEnabled = true;
	}

	// controll comitatus flag's position and flowing (if see the caravan)
	void UpdatePosition(bool instant=false)
	{
		// The target rise is reset every frame and only set again while moving, so the flag drops
		// back once the caravan stops. instant snaps to the target and clears the current rise.
		if (!curNode) return;
		comitatusTargetRising = Vector3.zero;

		if (instant)
		{
			comitatusPosition = comitatusTargetPosition;
			comitatusRising = Vector3.zero;
		}
		else
		{
			if (moving) comitatusTargetRising = new Vector3(0, VisualTweak.ComitatusFlagMoveRising);

			// MoveTowards is scaled by deltaTime, so ComitatusFlagMoveSpeed is in world units per
			// second and the flag never overshoots the target.
			comitatusPosition = Vector3.MoveTowards(comitatusPosition, comitatusTargetPosition,
				VisualTweak.ComitatusFlagMoveSpeed * Time.deltaTime);

			comitatusRising = Game.SmoothVector(comitatusRising, comitatusTargetRising, 0.07f);
		}

		// flow controll
		float h = VisualTweak.ComitatusFlagFloatingHeight * Mathf.Sin(VisualTweak.ComitatusFlagFloatingFreq * Time.time);
		Vector3 flow = new Vector3(0, h);
		Vector3 rflow = new Vector3(-h, -h);

		if (comitatusFig)
		{
			// The shadow follows only the base position, so rising while moving lifts the figure
			// away from its shadow. Both are moved only when comitatusFig exists.
			comitatusFig.transform.position = comitatusPosition + comitatusRising + flow;
			comitatusShadow.transform.position = comitatusPosition + rflow;
		}
	}

	/// <summary>
	/// The coin enum's integer value becomes the TextMeshPro sprite index.
	/// </summary>
	public string GetMoneySprite(TextSprite ts, int value, string color = "")
	{
		return GetMoneySprite(ts, value.ToString(), color);
	}
	public string GetMoneySprite(TextSprite ts, string value, string color = "")
	{
		// A colour wraps only the amount, not the sprite, giving "<sprite=N>
		// <color=C>value</color>". An empty colour string means no colour tag.
		if (color.Length > 0) return "<sprite=" + ((int) ts) + "> " + "<color=" + color + ">" + value + "</color>";
		return "<sprite=" + ((int) ts) + "> " + value;
	}
	public string GetMoneySprite(TextSprite ts)
	{
		return "<sprite=" + ((int) ts) + ">";
	}
	
	/// <summary>
	/// Rounds to the nearest ten, with changers dropped: 1234 gives 1230. Mathf.RoundToInt sends
	/// halves to the even integer, so 125 gives 120 and 135 gives 140.
	/// </summary>
	public static int GetRoundedMoneyNoChanger(int value) => Mathf.RoundToInt(value / 10f) * 10;
	public static int GetRoundedMoneyNoChanger(float value) => Mathf.RoundToInt(value / 10f) * 10;

	/// <summary>
	/// A single-coin amount is shown in that coin. Mixed amounts are shown in one coin chosen by
	/// size, and the remainder is truncated: 55 gives 55 changer, 555 gives 55 lyrg, and 1234 gives
	/// 12 bross.
	/// </summary>
	public string FormatMoneySingle(int value)
	{
		MoneyToCurrency(out int changer, out int lyrg, out int bross, value);
		if (changer != 0 && lyrg == 0 && bross == 0) return GetMoneySprite(TextSprite.Changer, changer);
		if (lyrg != 0 && changer == 0 && bross == 0) return GetMoneySprite(TextSprite.Lyrg, lyrg);
		if (bross != 0 && changer == 0 && lyrg == 0) return GetMoneySprite(TextSprite.Bross, bross);
		if (value < 100) return GetMoneySprite(TextSprite.Changer, value);
		if (value < 1000) return GetMoneySprite(TextSprite.Lyrg, value / 10);
		return GetMoneySprite(TextSprite.Bross, value / 100);
	}

	/// <summary>
	/// A single-digit bross with changers, or any amount without bross, goes through the
	/// lyrg-changer form, with the bross folded into lyrg. The other bross amounts use the
	/// lyrg-bross form only when changer is zero.
	/// </summary>
	public string FormatMoneyTwoCoins(int _money = int.MaxValue, int digits = 2)
	{
		// When bross has more than one digit and changer is not zero, no branch builds text, and
		// the result is an empty string.
		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		string bs = bross.ToString();
		string _lyrg = "";
		if (bross == 0) _lyrg += FormatMoneyNoBross(_money);
		else if (changer > 0 && bross >= 0 && bs.Length <= 1)
		{
			MoneyToCurrency(out int changer2, out int lyrg2, _money);
			// Folding bross into lyrg uses the two-coin split: 305 gives 30 lyrg and 5 changer,
			// with the lyrg amount padded to three characters. In single-coin mode the whole
			// amount is shown in changers instead.
			_lyrg += singlecoin ? FormatMoneyNoBross(_money) : GetMoneySprite(TextSprite.Lyrg, lyrg2.ToString().PadRight(3)) + GetMoneySprite(TextSprite.Changer, changer2);
		}
		else if (changer == 0) _lyrg += FormatMoneyLyrgBross(_money);
		else Debug.Log("To many digits");
		return _lyrg.Trim();
	}

	/// <summary>
	/// Changers are ignored. Because _lyrg starts empty, showLeadZero shows the bross sprite even
	/// at zero, and showZero then adds lyrg. Both numbers are padded with trailing spaces to digits
	/// characters.
	/// </summary>
	public string FormatMoneyLyrgBross(int _money = int.MaxValue, bool showZero = true, bool showLeadZero = true, int digits = 2)
	{
		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		string ls = lyrg.ToString();
		string bs = bross.ToString();
		string _lyrg = "";
		while (bs.Length < digits) bs += " ";
		while (ls.Length < digits) ls += " ";
		if (bross != 0 || (showZero && _lyrg.Length > 0 || (showLeadZero && _lyrg.Length == 0))) _lyrg += GetMoneySprite(TextSprite.Bross, bs);
		if (lyrg != 0 || (showZero && _lyrg.Length > 0 || (showLeadZero && _lyrg.Length == 0))) _lyrg += GetMoneySprite(TextSprite.Lyrg, ls);
		return _lyrg.Trim();
	}

	public string FormatMoney(int _money = int.MaxValue, bool showZero = true, bool showLeadZero = true, int digits = 3, string color = "")
	{
		// In single-coin mode, the whole amount is shown as changers, with no split. int.MaxValue
		// means the caravan's own money.
		if (singlecoin)
		{
			string val = _money == int.MaxValue ? GetMoney().ToString() : _money.ToString();
			return GetMoneySprite(TextSprite.Changer, val, color);
		}

		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		string cs = changer.ToString();
		string ls = lyrg.ToString();
		string bs = bross.ToString();
		string _lyrg = "";
		while (cs.Length < digits) cs += " ";
		while (ls.Length < digits) ls += " ";
		while (bs.Length < digits) bs += " ";
		// The text is built from bross to changer. A zero coin is shown as the first part when
		// showLeadZero is set, or after an earlier part when showZero is set.
		if (bross != 0 || (showZero && _lyrg.Length > 0 || (showLeadZero && _lyrg.Length == 0))) _lyrg += GetMoneySprite(TextSprite.Bross, bs, color);
		if (lyrg != 0 || (showZero && _lyrg.Length > 0 || (showLeadZero && _lyrg.Length == 0))) _lyrg += GetMoneySprite(TextSprite.Lyrg, ls, color);
		// Changer is also added whenever nothing else was shown, whatever showLeadZero is, so 0
		// with both flags off still gives one changer sprite.
		if (changer != 0 || (showZero && _lyrg.Length > 0 || _lyrg.Length == 0)) _lyrg += GetMoneySprite(TextSprite.Changer, cs, color);
		return _lyrg.Trim();
	}

	/// <summary>
	/// Shows lyrg and changer only. Any positive bross logs an error and returns an empty string,
	/// so amounts of 100 and above cannot be shown this way.
	/// </summary>
	public string FormatMoneyNoBross(int _money = int.MaxValue, int digits = 3)
	{
		if (singlecoin)
		{
			string val = _money == int.MaxValue ? GetMoney().ToString() : _money.ToString();
			return GetMoneySprite(TextSprite.Changer, val);
		}

		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		if (bross > 0)
		{
			Debug.LogError("2 digits money overflow (bross > 0)");
			return "";
		}

		string cs = changer.ToString();
		string ls = lyrg.ToString();
		string _lyrg = "";
		while (cs.Length < digits) cs += " ";
		while (ls.Length < digits) ls += " ";
		_lyrg += GetMoneySprite(TextSprite.Lyrg, ls);
		_lyrg += GetMoneySprite(TextSprite.Changer, cs);
		return _lyrg.Trim();
	}

	// translation function out of changers
	public string FormatMoneyText(int _money=int.MaxValue, bool forceSign = false)
	{
		// Zero coins are left out, so 0 gives an empty string. With forceSign, each number goes
		// through String.Sign instead of ToString.
		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		string _lyrg = "";
		string bs = forceSign ? String.Sign(bross) : bross.ToString();
		string ls = forceSign ? String.Sign(lyrg) : lyrg.ToString();
		string cs = forceSign ? String.Sign(changer) : changer.ToString();
		if (bross != 0) _lyrg += bs + " Bross ";
		if (lyrg != 0) _lyrg += ls + " Lyrg ";
		if (changer != 0) _lyrg += cs + " Changer ";
		return _lyrg.Trim();
	}

	/// <summary>
	/// Unlike FormatMoneyText, every coin is written even when zero: 57 gives "0 Bross 5 Lyrg 7
	/// Changer".
	/// </summary>
	public string DevFormatMoney(int _money=int.MaxValue)
	{
		MoneyToCurrency(out int changer, out int lyrg, out int bross, _money);
		string _lyrg = "";
		_lyrg += bross.ToString() + " Bross ";
		_lyrg += lyrg.ToString() + " Lyrg ";
		_lyrg += changer.ToString() + " Changer ";
		return _lyrg.Trim();
	}

	// a method to transfer money
	public void AddMoney(int val, bool sfx=true)
	{
		AddProperty(Prop.Money, val);
		// The coin sound plays only for a non-zero change.
		if (sfx && val != 0) game.sound.CoinSfx();
	}

	// the inverse money translation function
	public void MoneyToCurrency(out int changer, out int lyrg, out int bross, int _money=int.MaxValue)
	{
		// int.MaxValue is a marker for the caravan's current money, so that exact amount cannot be
		// split directly.
		int money =_money==int.MaxValue ? GetMoney() : _money;
		// The split works on the absolute value, and the sign is then applied to every coin. -1234
		// gives -12 bross, -3 lyrg and -4 changer.
		int sign = money >= 0 ? 1 : -1;
		money = money * sign;
		bross = money / 100;
		money = money - 100 * bross;
		lyrg = money / 10;
		money = money - 10 * lyrg;
		changer = money;
		bross = bross * sign;
		lyrg = lyrg * sign;
		changer = changer * sign;
	}

	/// <summary>
	/// This is the two-coin split, where all hundreds stay in lyrg: 1234 gives 123 lyrg and 4
	/// changer.
	/// </summary>
	public void MoneyToCurrency(out int changer, out int lyrg, int _money=int.MaxValue)
	{
		int money = _money == int.MaxValue ? GetMoney() : _money;
		int sign = money >= 0 ? 1 : -1;
		money = money * sign;
		lyrg = money / 10;
		money = money - 10 * lyrg;
		changer = money;
		lyrg = lyrg * sign;
		changer = changer * sign;
	}

	// translation plain getters
	public string FormatMove() => "" + GetMove() + "/" + GetMaxMove();
	/// <summary>
	/// Move is shown as current/max. March is shown the same way, in VisualTweak.Red.
	/// </summary>
	public string FormatMarch() => "<color=" + VisualTweak.Red + ">" + GetMarch() + "/" + GetMaxMarch() + "</color>";
	public string FormatMoveMarch() => FormatMove() + "   " + FormatMarch();

	// retrieve money amount
	public int GetMoney()
	{
		return GetProperty(Prop.Money);
	}

	// retrieve characters list
	public List<GameCharacter> GetCharacters(bool onlyHeroSelect = false, bool fromCC = false)
	{
		// During crew combat with fromCC, the list is rebuilt from the player side's units,
		// skipping units without a game character.
		if (fromCC && game.crewCombat.IsRunning())
		{
			List<GameCharacter> retval = new List<GameCharacter>();
			foreach (CharacterUnit u in game.crewCombat.GetCharacterUnits(CrewSide.Player))
			{
				GameCharacter g = u.character.GetGameCharacter();
				if (g != null) retval.Add(g);
			}
			return retval;
		}

		// These return the stored lists, not copies. The hero-select list is used only when it is
		// not empty, otherwise all characters are returned.
		if (onlyHeroSelect && heroselects.Count > 0) return heroselects; 
		return characters;
	}
	
	// for CC only
	public bool HasHeroSelect() => heroselects.Count > 0;
	
	public bool IsCharacterHeroselect(Character character)
	{
		if (character == null) return false;
		return IsCharacterHeroselect(character.GetGameCharacter());
	}
	/// <summary>
	/// Matching is by reference against each stored GameCharacter.
	/// </summary>
	public bool IsCharacterHeroselect(GameCharacter _gchar)
	{
		if (_gchar == null) return false;
		foreach (GameCharacter gchar in heroselects)
			if (gchar == _gchar) return true;
		return false;
	}

	public Character GetRandomCompanion()
	{
		List<Character> list = new List<Character>();
		foreach (GameCharacter gchar in GetCharacters(true, false))
			if (!gchar.character.IsCollection()) list.Add(gchar.character);
		if (list.Count == 0) return null;
		// Collection characters are left out. With no candidates, null is returned before any
		// random draw.
		int r = Game.GetRandom(0, list.Count);
		return list[r];
	}

	// CC
	public int GetDepoyableCompanions()
	{
		// Counts from the hero-select list when it has entries, otherwise from all characters.
		int count = 0; 
		foreach (GameCharacter gchar in GetCharacters(true))
			if (gchar.IsDeployable()) count += 1;
		return count; 
	}

	public bool CanContinueHeroSelect(HeroSelect heroSelect)
	{
		// The selection must fit the HeroSelect's min/max count, contain every included character,
		// and contain none of the excluded ones.
		if (heroselects.Count < heroSelect.min) return false;
		if (heroselects.Count > heroSelect.max) return false;

		foreach (Character character in heroSelect.include)
			if (!HasCharacter(character, true)) return false;
		foreach (Character character in heroSelect.exclude)
			if (HasCharacter(character, true)) return false;
		return true; 
	}

	public bool CanHeroSelect(Character character, HeroSelect heroSelect=null)
	{
		// A candidate must be an owned player character that is not already selected. It must also
		// fit under both the global MaxHeroSelect and this HeroSelect's max, and not be on its
		// exclude list.
		if (!HasCharacter(character, false)) return false;
		
		GameCharacter _gchar = character.GetGameCharacter();
		if (_gchar == null) return false;
		if (!_gchar.player) return false; 

		if (heroselects.Count >= GeneralSettings.MaxHeroSelect) return false;
		foreach (GameCharacter gchar in heroselects) 
			if (gchar == _gchar) return false;

		if (heroSelect != null)
		{
			if (heroselects.Count >= heroSelect.max) return false;
			foreach (Character _character in heroSelect.exclude) 
				if (_character == character) return false;
		}

		return true; 
	}

	public bool CanHeroDeselect(Character character, HeroSelect heroSelect=null)
	{
		// ensure in HeroSelects
		if (character.GetGameCharacter() == null) return false;

		// Characters on the HeroSelect's include list cannot be deselected. Without a HeroSelect,
		// any character with a game character can be.
		if (heroSelect != null)
		{
			// can't deselect included characters
			foreach (Character _character in heroSelect.include) 
				if (_character == character) return false;
		}

		return true; 
	}

	public bool AddHeroSelect(Character character)
	{
		// No HeroSelect is passed, so only the global limit, ownership and duplicate checks apply
		// here.
		if (!CanHeroSelect(character)) return false;
		heroselects.Add(character.GetGameCharacter()); 
		return true; 
	}
}
