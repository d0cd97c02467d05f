/*
 * Builds and runs the game's main menu and in-game pause menu on a prefab canvas: a column of
 * top-level buttons, each of which opens one panel (continue, new game, load, save, options tabs,
 * credits, extras) inside a shared scrolling content area. Awake loads the prefabs, creates the
 * canvas hidden, caches its child objects and takes a sorting order. The owner must then call
 * Initialize, which picks the start-screen or in-game button set from fromstart and enables
 * buttons from the save list. Each frame, Update handles hotkeys and link clicks, then Refresh
 * animates the background, eases the menu in and runs deferred requests. OpenMenu and CloseMenu
 * share curMenu, and Kill tears everything down.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Diagnostics;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuUI : MonoBehaviour
{
	/// <summary>
	/// Asks the game whether the pointer is over the instantiated canvas, not over the GameObject
	/// this component is attached to.
	/// </summary>
	public bool IsMouseOver() { return game.IsMouseOverUI(instance); }

	/// <summary>
	/// Prepares everything that does not depend on fromstart. Initialize relies on the objects
	/// found here, so it must be called after Awake. The canvas starts at alpha 0 and Update raises
	/// it to 1, so the menu only becomes visible once a frame of updates has run.
	/// </summary>
	void Awake()
	{
		LoadResources();

		instance = Instantiate(prefab) as GameObject;
		instance.GetComponent<CanvasGroup>().alpha = 0f;
		canvas = instance.GetComponent<Canvas>();
		// Takes the next sorting order from BaseUI. Kill gives it back with DecreaseOrder, and
		// IsTop compares against it to tell whether another UI has opened above this one.
		canvas.sortingOrder = BaseUI.GetIncrementOrder();

		FindComponents();
		// initialized is still false at this point, so this first Refresh only places the
		// background layers and the light.
		Refresh();
	}
	/// <summary>
	/// Toggles only the canvas object. This component lives on a different object, so its Update
	/// keeps running while the canvas is hidden.
	/// </summary>
	public void SetVisible(bool show) { instance.SetActive(show); }

	/// <summary>
	/// Loads every prefab by a fixed Resources path. Steam builds get their own extras panel
	/// prefab, and all other builds share the default one.
	/// </summary>
	void LoadResources()
	{
		prefab = Resources.Load("MainMenu/Prefab/MainMenuUI") as GameObject;
		saveGameSlotPrefab = Resources.Load("MainMenu/Prefab/SaveGameSlot") as GameObject;
		gameModePrefab = Resources.Load("MainMenu/Prefab/GameModeSlot") as GameObject;
		creditsPrefab = Resources.Load("MainMenu/Prefab/Credits") as GameObject;
		if (Game.build.IsSteam()) { extrasPrefab = Resources.Load("MainMenu/Prefab/ExtrasSteam") as GameObject; }
		else { extrasPrefab = Resources.Load("MainMenu/Prefab/Extras") as GameObject; }
		saveMenuPrefab = Resources.Load("MainMenu/Prefab/SaveGamePlaceholder") as GameObject;
	}
	/// <summary>
	/// Creates NUM_BUTTON_HOLDERS empty anchors stacked downward under ButtonHolder, 110 apart, so
	/// holder 3 sits at y = -330. The first seven anchors are then filled with buttons in the order
	/// of the Add calls, which makes that order the on-screen order. The method reads fromstart, so
	/// it must run after Initialize has stored it.
	/// </summary>
	void BuildButtons()
	{
		float buttonOffset = 0f;

		List<GameObject> buttonHolders = new List<GameObject>();

		for (int i = 0; i < NUM_BUTTON_HOLDERS; i++)
		{
			GameObject buttonHolder = new GameObject();
			buttonHolder.transform.SetParent(this.buttonHolder.transform);
			buttonHolder.transform.localPosition = new Vector3(0f, buttonOffset, 0f);
			buttonHolder.transform.localScale = Vector3.one;
			buttonOffset -= buttonHolderGap;
			buttonHolders.Add(buttonHolder);
		}

		// j advances once per button, so anchor j hosts the j-th button added and the remaining
		// anchors stay empty.
		int j = 0;

		// The start screen gets Continue, New Game and Extras. In game these are replaced by
		// Resume, Save and Exit to Main Menu. Every button starts enabled, and Initialize then
		// turns off Continue, Load or Save when they cannot be used.
		if (fromstart)
		{
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Continue, ButtonContinue));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.NewGame, ButtonNewGame));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.LoadGame, ButtonLoadGame));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Options, ButtonOptions));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Credits, ButtonCredits));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Extras, ButtonExtras));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.QuitGame, ButtonQuit));

			ButtonEnable(MMButton.Continue, true);
			ButtonEnable(MMButton.NewGame, true);
			ButtonEnable(MMButton.LoadGame, true);
			ButtonEnable(MMButton.Options,  true);
			ButtonEnable(MMButton.Credits, true);
			ButtonEnable(MMButton.Extras, true);
			ButtonEnable(MMButton.QuitGame, true);
		}
		else
		{
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Resume, ButtonResume));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.LoadGame, ButtonLoadGame));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.SaveGame, ButtonSaveGame));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Options, ButtonOptions));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.Credits, ButtonCredits));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.ExitToMainMenu, ButtonExitToMainMenu));
			menuButtons.Add(new MenuButton(canvas, buttonHolders[j++], gameObject, MMButton.QuitGame, ButtonQuit));

			ButtonEnable(MMButton.Resume, true);
			ButtonEnable(MMButton.LoadGame, true);
			ButtonEnable(MMButton.SaveGame, true);
			ButtonEnable(MMButton.Options,  true);
			ButtonEnable(MMButton.Credits, true);
			ButtonEnable(MMButton.ExitToMainMenu, true);
			ButtonEnable(MMButton.QuitGame, true);
		}
	}
	/// <summary>
	/// Caches every child the menu uses by its fixed path in the prefab; a renamed or missing child
	/// makes Find return null, and the member access that follows throws. It also wires the click
	/// handlers, hides every control that belongs only to a panel, records the original positions
	/// used by the ease-in and parallax code, and fills in the instructions text.
	/// </summary>
	void FindComponents()
	{
		menuHolder = instance.transform.Find("MenuHolder").gameObject;
		backHolder = instance.transform.Find("BackHolder").gameObject;
		darkCover = instance.transform.Find("DarkCover").gameObject;
		keybindCover = menuHolder.transform.Find("KeybindCover").gameObject;

		Tooltip.ActivatePage("MainMenu", true);

		buttonHolder = menuHolder.transform.Find("ButtonHolder").gameObject;
		// The ease-in target. Initialize shifts the holder away from this position, and
		// UpdateMenuEase brings it back.
		menuHolderOrigPos = menuHolder.transform.position;

		openMenuTitle = menuHolder.transform.Find("OpenMenuTitle").gameObject.GetComponent<TextMeshProUGUI>();
		openMenuTitle.gameObject.SetActive(false);
		openMenuDescription = menuHolder.transform.Find("OpenMenuDescription").gameObject.GetComponent<TextMeshProUGUI>();
		openMenuDescription.gameObject.SetActive(false);

		buttonPrologue = menuHolder.transform.Find("ButtonPrologue").gameObject.GetComponent<ButtonUI>();
		// The Prologue and Vanilla load filters are toggle buttons under one group name and are
		// shown only on vanilla builds. Each frame, UpdateLoadMenu further limits them to the Load
		// panel.
		buttonPrologue.SetClickMethod(LoadFilterPrologue);
		buttonPrologue.SetToggleMode(true, "loadfilter");
		buttonPrologue.Visible(Game.build.IsVanilla());
		buttonVanilla = menuHolder.transform.Find("ButtonVanilla").gameObject.GetComponent<ButtonUI>();
		buttonVanilla.SetClickMethod(LoadFilterVanilla);
		buttonVanilla.SetToggleMode(true, "loadfilter");
		buttonVanilla.Visible(Game.build.IsVanilla());

		// The Save button confirms the chosen save row. OpenSaveMenu shows it, CloseMenu hides it,
		// and Update refreshes its enabled state every frame.
		buttonSave = menuHolder.transform.Find("ButtonSave").gameObject.GetComponent<ButtonUI>();
		buttonSave.SetClickMethod(ClickSave);
		buttonSave.Visible(false);

		// The five options tabs share the group name optionstab. Each tab's click handler rebuilds
		// the whole content area for that tab through CreateOptionsTab.
		optionsHeader = menuHolder.transform.Find("OptionsHeader").transform;
		optionsHeader.gameObject.SetActive(false);
		Transform optionsButton1 = optionsHeader.Find("ButtonOptionsGeneral");
		buttonOptionsTab1 = optionsButton1.GetComponent<ButtonUI>();
		buttonOptionsTab1.SetClickMethod(OpenOptionsTabGeneral);
		buttonOptionsTab1.SetToggleMode(true, "optionstab");
		buttonOptionsTab1.InitializeTooltip("MainMenu");
		buttonOptionsTab1.UpdateTooltip(Tooltip.GetDescription("OptionsTabGeneral"));
		Transform optionsButton2 = optionsHeader.Find("ButtonOptionsGraphics");
		buttonOptionsTab2 = optionsButton2.GetComponent<ButtonUI>();
		buttonOptionsTab2.SetClickMethod(OpenOptionsTabGraphics);
		buttonOptionsTab2.SetToggleMode(true, "optionstab");
		buttonOptionsTab2.InitializeTooltip("MainMenu");
		buttonOptionsTab2.UpdateTooltip(Tooltip.GetDescription("OptionsTabVideo"));
		Transform optionsButton3 = optionsHeader.Find("ButtonOptionsAudio");
		buttonOptionsTab3 = optionsButton3.GetComponent<ButtonUI>();
		buttonOptionsTab3.SetClickMethod(OpenOptionsTabAudio);
		buttonOptionsTab3.SetToggleMode(true, "optionstab");
		buttonOptionsTab3.InitializeTooltip("MainMenu");
		buttonOptionsTab3.UpdateTooltip(Tooltip.GetDescription("OptionsTabAudio"));
		Transform optionsButton4 = optionsHeader.Find("ButtonOptionsCombat");
		buttonOptionsTab4 = optionsButton4.GetComponent<ButtonUI>();
		buttonOptionsTab4.SetClickMethod(OpenOptionsTabCombat);
		buttonOptionsTab4.SetToggleMode(true, "optionstab");
		buttonOptionsTab4.InitializeTooltip("MainMenu");
		buttonOptionsTab4.UpdateTooltip(Tooltip.GetDescription("OptionsTabCombat"));
		Transform optionsButton5 = optionsHeader.Find("ButtonOptionsKeybindings");
		buttonOptionsTab5 = optionsButton5.GetComponent<ButtonUI>();
		buttonOptionsTab5.SetClickMethod(OpenOptionsTabKeys);
		buttonOptionsTab5.SetToggleMode(true, "optionstab");
		buttonOptionsTab5.InitializeTooltip("MainMenu");
		buttonOptionsTab5.UpdateTooltip(Tooltip.GetDescription("OptionsTabKeybindings"));

		// OpenMenu shows Back for every panel except Continue, and Back simply closes the open
		// panel.
		btnBack = menuHolder.transform.Find("BtnBack").gameObject.GetComponent<Button>();
		btnBack.onClick.AddListener(() => ButtonBack());
		btnBack.gameObject.SetActive(false);

		// Reset Keybindings appears only on the key bindings tab. Every other tab builder hides it
		// again.
		btnResetKeys = menuHolder.transform.Find("ResetKeybindings").GetComponent<Button>();
		btnResetKeys.onClick.AddListener(ResetKeybindings);
		btnResetKeys.gameObject.SetActive(false);

		btnOpenSaveFolder = menuHolder.transform.Find("BtnOpenSaveFolder").GetComponent<Button>();
		btnOpenSaveFolder.onClick.AddListener(() => ButtonOpenSaveFolder());
		btnOpenSaveFolder.gameObject.SetActive(false);

		// Each change of the filter toggle rebuilds the load list. OpenLoadMenu reads isOn
		// directly and skips saves that are not in easy mode.
		btnFilterDissonance = menuHolder.transform.Find("BtnFilterDissonance").GetComponent<Toggle>();
		btnFilterDissonance.onValueChanged.AddListener((value) => ButtonFilterDissonanceSaves(value));
		btnFilterDissonance.gameObject.SetActive(false);

		// Every panel is built under menuContentHolder, which sits inside the masked rect that the
		// Scroller moves. The scroller stays hidden until a panel shows it and sets its height.
		menuContentMask = menuHolder.transform.Find("MenuContentRect").gameObject;
		menuContentHolder = menuHolder.transform.Find("MenuContentRect/Content").gameObject;
		scroller = new Scroller(canvas, menuContentMask, -1, 150f, 0.04f);
		scroller.Initialize();
		scroller.Show(false);

		// These are the parallax layers. Their original y values are kept below, and Refresh
		// recomputes their x every frame.
		menuCloudBack = backHolder.transform.Find("MenuCloudBack").gameObject;
		menuCloudFront = backHolder.transform.Find("MenuCloudFront").gameObject;
		menuDustBack = backHolder.transform.Find("MenuDustBack").gameObject;
		menuDustFront1 = backHolder.transform.Find("MenuDustFront1").gameObject;
		menuDustFront2 = backHolder.transform.Find("MenuDustFront2").gameObject;
		menuFrontLight = backHolder.transform.Find("MenuFrontLight").gameObject.GetComponent<Image>();

		menuCloudBackOrigPos = menuCloudBack.transform.position;
		menuCloudFrontOrigPos = menuCloudFront.transform.position;
		menuDustBackOrigPos = menuDustBack.transform.position;
		menuDustFrontOrigPos1 = menuDustFront1.transform.position;
		menuDustFrontOrigPos2 = menuDustFront2.transform.position;

		instructionsHolder = menuHolder.transform.Find("InstructionsHolder").gameObject;
		wipBlock = instructionsHolder.transform.Find("Text").GetComponent<TextMeshProUGUI>();

		// The instructions text is a template with placeholder tokens that are replaced per build.
		// Demos get %platform% links, and full builds get %roadmap%, %discord% and %version%.
		// Every link id written into the text must have a matching case in CheckLinkClick, or
		// clicking it only plays the sound.
		string wipText = TextTemplate.GetText(TextTemplateType.MainMenu, "WIP");
		if (Game.IsDemo())
		{
			string platform = "";
			if (Game.build.IsSteam()) platform = "<link=steam><color=#d2a14d>Steam</color></link>";
			else if (Game.build.IsGog()) platform = "<link=gog><color=#d2a14d>GOGcom</color></link>";
			else platform = "<link=steam><color=#d2a14d>Steam</color></link> and <link=gog><color=#d2a14d>GOGcom</color></link>. \nCheck out our Roadmap and get your Early Access key via <link=fig><color=#d2a14d>fig.co/vagrus</color></link>";
			String.Replace(ref wipText, "%platform%", platform);
		}
		else
		{
			string roadmap = "";
			if (Game.build.IsSteam()) roadmap = "<link=steamroadmap><b>Development Roadmap on <color=#d2a14d>Steam</color></b></link>.";
			else if (Game.build.IsGog()) roadmap = "<link=gogroadmap><b>Development Roadmap on <color=#d2a14d>GOGcom</color></b></link>.";
			else roadmap = "<b>Development Roadmap on <color=#d2a14d><link=steamroadmap>Steam</link></color>, <color=#d2a14d><link=gogroadmap>GOG</link></color>, and <color=#d2a14d><link=figroadmap>Fig</link></color></b>.";
			String.Replace(ref wipText, "%roadmap%", roadmap);
			String.Replace(ref wipText, "%discord%", "<link=discord><color=#d2a14d>Discord server</color></link>");
			String.Replace(ref wipText, "%version%", "v" + Game.GetVersion());
		}
		wipBlock.text = wipText;
	}
	/// <summary>
	/// Both filter handlers set the static loadMode and rebuild the open list. The same loadMode
	/// later decides which mode DoLoadGameSlot switches the game to before loading.
	/// </summary>
	void LoadFilterPrologue()
	{
		Console.ClickLog("menu.LoadFilterPrologue");
		loadMode = GameMode.Prologue;
		UpdateSaveGameFilter();
	}
	void LoadFilterVanilla()
	{
		Console.ClickLog("menu.LoadFilterVanilla");
		loadMode = GameMode.Vanilla;
		UpdateSaveGameFilter();
	}
	/// <summary>
	/// Rebuilds the open Load or Save panel in place. It reads the scroll position, lets OpenMenu
	/// close and rebuild the panel (which scrolls to the top), then jumps back to the saved
	/// position. It does nothing when any other panel or no panel is open.
	/// </summary>
	void UpdateSaveGameFilter()
	{
		if (curMenu != MMButton.LoadGame && curMenu != MMButton.SaveGame) return;
		float scrollPosition = scroller.GetScrollPosition();
		if (curMenu == MMButton.LoadGame) OpenMenu(MMButton.LoadGame);
		else if (curMenu == MMButton.SaveGame) OpenMenu(MMButton.SaveGame);
		scroller.ScrollToPosition(scrollPosition, true);
	}
	/// <summary>
	/// When the window regains focus, an open save list is rebuilt so it matches the save files on
	/// disk at that moment.
	/// </summary>
	void OnApplicationFocus(bool hasFocus)
	{
		if (!hasFocus) return;
		if (curMenu == MMButton.LoadGame || curMenu == MMButton.SaveGame)
			UpdateSaveGameFilter();
	}

	/// <summary>
	/// The second half of setup, called by the owner after the component exists. It stores
	/// fromstart and menuEase, which BuildButtons, Refresh, Update and Kill read. On the start
	/// screen it starts the menu music; in game it pauses tutorial narration, which Kill resumes.
	/// It then builds the buttons and reads the save list in the current loadMode to decide which
	/// buttons are usable.
	/// </summary>
	public void Initialize(bool fromstart, bool menuEase)
	{
		// Until this flag is set, Refresh skips the ease-in, the scroller, the deferred requests
		// and the hover highlights.
		initialized = true;
		this.fromstart = fromstart;
		this.menuEase = menuEase;
		if (fromstart)
			game.sound.PlayMusic(Resources.Load("Big/Music/Menu/mainmenu") as AudioClip, true);
		else if (game.caravan.IsOpenTutorialUI())
			game.caravan.tutorialUI.PauseNarrationSfx();
		BuildButtons();
		GetSaveGameList(false);

		if (fromstart)
		{
			// Continue needs a save whose required DLCs are all owned, while Load only needs some
			// save in the list. A newer save that needs a missing DLC can therefore leave Continue
			// pointing at an older save.
			SaveGameSlot lastSave = FindLastSave(true);
			ButtonEnable(MMButton.Continue, lastSave != null);
			ButtonEnable(MMButton.LoadGame, IsAnySaveFound());
		}
		else
		{
			ButtonEnable(MMButton.LoadGame, IsAnySaveFound());
			// Save is disabled while the campfire UI is open.
			ButtonEnable(MMButton.SaveGame, IsSaveMenuEnabled());
		}

		// The animated background appears only on the start screen. In game a dark cover is shown
		// behind the menu instead.
		backHolder.SetActive(fromstart);
		darkCover.SetActive(!fromstart);
		if (menuEase)
		{
			// Starts the holder cloudfixoffset (-500) units left of its original x, for example at
			// 460 when the original x is 960. UpdateMenuEase then slides it back.
			menueaseX = cloudfixoffset;
			menuHolder.transform.position = menuHolderOrigPos + new Vector3(menueaseX, 0f, 0f);
		}
	}
	/// <summary>
	/// Replaces saveGameSlots with one slot per header returned by the save system. A mode of
	/// Unknown means the static loadMode is used; testMode and skipAutoSave are passed to GetList
	/// unchanged.
	/// </summary>
	void GetSaveGameList(bool testMode, GameMode _mode = GameMode.Unknown, bool skipAutoSave = false)
	{
		GameMode mode = _mode == GameMode.Unknown ? loadMode : _mode;
		List<SaveHeader> list = game.saveGame.GetList(mode, testMode, skipAutoSave);
		saveGameSlots.Clear();
		foreach (SaveHeader header in list) saveGameSlots.Add(new SaveGameSlot(header));
	}
	/// <summary>
	/// Returns the slot with the greatest timestamp, or null. The comparison is strict and starts
	/// from 0, so a timestamp of 0 never wins, and on a tie the earlier slot in list order is kept:
	/// timestamps 5, 9, 9 give the first 9. With checkForDLC, any slot needing a DLC that
	/// Game.HasDLC reports missing is skipped, so an older playable save can win over a newer
	/// locked one.
	/// </summary>
	SaveGameSlot FindLastSave(bool checkForDLC = false)
	{
		SaveGameSlot foundslot = null;
		int timestamp = 0;
		foreach (SaveGameSlot slot in saveGameSlots)
			if (slot.header.timestamp > timestamp)
			{
				if (checkForDLC && slot.header.requiredDLCs.Where((int dlc) => !Game.HasDLC( (DLCVersion)dlc)).ToList().Count > 0)
				{
					continue;
				}
				timestamp = slot.header.timestamp;
				foundslot = slot;
			}
		return foundslot;
	}
	/// <summary>
	/// Returns the first slot whose header file name matches exactly, or null when none matches.
	/// </summary>
	SaveGameSlot FindSaveGameSlot(string filename)
	{
		foreach (SaveGameSlot slot in saveGameSlots)
			if (slot.header.file == filename)
				return slot;
		return null;
	}
	bool IsAnySaveFound() { return saveGameSlots.Count > 0; }
	bool IsSaveMenuEnabled()
	{
		if (game.caravan.IsOpenCampFireUI()) return false;
		return true;
	}
	/// <summary>
	/// The save list also needs no active event and no running crew combat. When any of these
	/// checks fails, OpenSaveMenu shows a placeholder instead of the list.
	/// </summary>
	bool IsSaveContentEnabled()
	{
		if (!IsSaveMenuEnabled()) return false;
		if (game.IsActiveEvent()) return false;
		if (game.crewCombat.IsRunning()) return false;
		return true;
	}
	/// <summary>
	/// Linear search of menuButtons. It returns null for a button the current set does not contain,
	/// such as Continue in game or Resume on the start screen.
	/// </summary>
	MenuButton GetButton(MMButton mmButton)
	{
		foreach (MenuButton button in menuButtons)
			if (button.mmButton == mmButton)
				return button;
		return null;
	}
	/// <summary>
	/// Buttons missing from the current set are ignored, so Initialize and CloseMenu can name
	/// buttons from either set.
	/// </summary>
	public void ButtonEnable(MMButton mmButton, bool enable)
	{
		MenuButton button = GetButton(mmButton);
		if (button != null) button.button.Enable(enable);
	}
	void ButtonShow(MMButton mmButton, bool show) { GetButton(mmButton).button.Visible(show); }
	/// <summary>
	/// curMenu is None while only the top-level button column is showing.
	/// </summary>
	bool IsMenuOpen() { return curMenu != MMButton.None; }
	/// <summary>
	/// Switches to the panel for mmButton. It closes any open panel, cancels a pending key capture,
	/// hides the button column, and sets the title, description and Back button. curMenu is set
	/// before the panel builder is called, because CreateSaveGameBox reads curMenu to decide
	/// whether a row click loads or selects.
	/// </summary>
	void OpenMenu(MMButton mmButton)
	{
		if (IsMenuOpen()) CloseMenu();
		// A capture left running would keep listening after its rows are destroyed, so it is
		// stopped here before the new panel is built.
		if (currentWaitForKeyCoroutine != null)
		{
			Keybinding.IsListening = false;
			if (keybindCover != null && keybindCover != null) keybindCover.SetActive(false);
			StopCoroutine(currentWaitForKeyCoroutine);
		}

		MenuButton button = GetButton(mmButton);
		ShowAllButtons(false);
		// On vanilla builds the title shows only for New Game; on other builds it is hidden only
		// for Load Game. For example, Options on a non-vanilla build gives !(false || false) =
		// true, so the title is shown.
		openMenuTitle.gameObject.SetActive(!(Game.build.IsVanilla() || mmButton == MMButton.LoadGame) || mmButton == MMButton.NewGame);
		openMenuDescription.gameObject.SetActive(mmButton == MMButton.NewGame);
		// Continue loads immediately, so it gets no Back button.
		btnBack.gameObject.SetActive(mmButton != MMButton.Continue);
		// This reads button.menuName and menuDescription, so mmButton must belong to the current
		// button set.
		openMenuTitle.text = (mmButton == MMButton.NewGame) ? "Select Game Mode" : button.menuName;
		openMenuDescription.text = button.menuDescription;
		btnOpenSaveFolder.gameObject.SetActive(false);
		btnFilterDissonance.gameObject.SetActive(false);
		curMenu = mmButton;

		if (mmButton == MMButton.Continue)
		{
			OpenContinueMenu();
			return;
		}
		else if (mmButton == MMButton.NewGame)
		{
			OpenNewGameMenu();
			return;
		}
		else if (mmButton == MMButton.LoadGame)
		{
			OpenLoadMenu();
			return;
		}
		else if (mmButton == MMButton.Options)
		{
			OpenOptionsMenu();
			return;
		}
		else if (mmButton == MMButton.Credits)
		{
			OpenCreditsMenu();
			return;
		}
		else if (mmButton == MMButton.Extras)
		{
			OpenExtrasMenu();
			return;
		}
		else if (mmButton == MMButton.SaveGame)
			OpenSaveMenu();
	}
	void UpdateGfxLevel() { game.map.UpdateGfxLevel(); }
	/// <summary>
	/// Returns to the button column. It re-checks Continue because saves may have been deleted,
	/// stops a key capture, and hides the controls that belong only to panels. It then destroys
	/// what the current panel created, clears curMenu and the save selection, and does nothing when
	/// no panel is open.
	/// </summary>
	void CloseMenu()
	{
		if (!IsMenuOpen()) return;
		SaveGameSlot lastSave = FindLastSave(true);
		ButtonEnable(MMButton.Continue, lastSave != null);
		if (currentWaitForKeyCoroutine != null)
		{
			Keybinding.IsListening = false;
			if (keybindCover != null) { keybindCover.SetActive(false); }
			StopCoroutine(currentWaitForKeyCoroutine);
		}
		ShowAllButtons(true);
		openMenuTitle.gameObject.SetActive(false);
		openMenuDescription.gameObject.SetActive(false);
		btnBack.gameObject.SetActive(false);
		btnResetKeys.gameObject.SetActive(false);
		scroller.Show(false);
		btnOpenSaveFolder.gameObject.SetActive(false);
		btnFilterDissonance.gameObject.SetActive(false);

		// Each branch undoes what the matching Open method created. The Save panel also owns the
		// new-save row and, in its placeholder case, a separate instance.
		if (curMenu == MMButton.LoadGame)
		{
			foreach (SaveGameSlot slot in saveGameSlots) DestroySaveGameBox(slot);
		}
		else if (curMenu == MMButton.NewGame)
		{
			foreach (GameModeSlot slot in gameModeSlots) DestroyGameModeBox(slot);
		}
		else if (curMenu == MMButton.SaveGame)
		{
			foreach (SaveGameSlot slot in saveGameSlots) DestroySaveGameBox(slot);
			DestroySaveGameBox(emptySlot);
			Destroy(saveMenuInstance);
			saveMenuInstance = null;
		}
		else if (curMenu == MMButton.Options)
		{
			// Graphics level changes reach the map here, when the Options panel closes, rather
			// than on each slider move.
			UpdateGfxLevel();
			optionsHeader.gameObject.SetActive(false);
			foreach (MenuOption mOption in menuOptions) mOption.Kill();
			foreach (Transform optionHolder in menuContentHolder.transform)
				Destroy(optionHolder.gameObject);
		}
		else if (curMenu == MMButton.Credits)
		{
			Destroy(creditsInstance);
			creditsInstance = null;
		}
		else if (curMenu == MMButton.Extras)
		{
			Destroy(extrasInstance);
			extrasInstance = null;
		}
		curMenu = MMButton.None;
		buttonSave.Visible(false);
		saveSlot = null;
		emptySlot = null;
	}
	/// <summary>
	/// Loads the newest save whose DLCs are all owned. If there is none, it does nothing and the
	/// panel stays open without content.
	/// </summary>
	void OpenContinueMenu()
	{
		SaveGameSlot lastSave = FindLastSave(true);
		if (lastSave != null) DoLoadGameSlot(lastSave);
	}
	/// <summary>
	/// Only records the request. Refresh carries it out once the menu is initialized and the
	/// ease-in has finished, using the normal button handler.
	/// </summary>
	public void WillOpenLoadMenu()
	{
		openloadmenu = true;
	}
	public void WillOpenKeysMenu()
	{
		openKeysMenu = true;
	}
	/// <summary>
	/// On vanilla builds, finds out which modes have saves and settles loadMode before the list is
	/// read. Unknown becomes the current game mode, and a mode without saves switches to the other
	/// one: Vanilla with no vanilla saves becomes Prologue. When neither mode has saves, that
	/// switch still happens, both buttons are disabled and neither is selected.
	/// </summary>
	void InitializeVanillaFilterButtons()
	{
		if (!Game.build.IsVanilla()) return;

		hasPrologueSave = game.saveGame.GetList(GameMode.Prologue, true, false).Count > 0;
		hasVanillaSave = game.saveGame.GetList(GameMode.Vanilla, true, false).Count > 0;

		if (loadMode == GameMode.Unknown)
			loadMode = Game.GetMode();
		if (loadMode == GameMode.Vanilla && !hasVanillaSave) loadMode = GameMode.Prologue;
		else if (loadMode == GameMode.Prologue && !hasPrologueSave) loadMode = GameMode.Vanilla;

		buttonPrologue.Enable(hasPrologueSave);
		buttonVanilla.Enable(hasVanillaSave);
		buttonPrologue.Select(hasPrologueSave && loadMode == GameMode.Prologue);
		buttonVanilla.Select(hasVanillaSave && loadMode == GameMode.Vanilla);
	}
	/// <summary>
	/// Builds the two game mode boxes. The index and the row both count from 0, so
	/// CreateGameModeBox picks texts by row and SelectGameMode picks the mode by slotidx for the
	/// same box.
	/// </summary>
	void OpenNewGameMenu()
	{
		int row = 0;
		int buttonIdx = 0;
		gameModeSlots.Clear();

		gameModeSlots.Add(new GameModeSlot(buttonIdx++));

		gameModeSlots.Add(new GameModeSlot(buttonIdx++));

		foreach (GameModeSlot slot in gameModeSlots)
			CreateGameModeBox(slot, row++);

		scroller.Show(true);
		scroller.UpdateHeight(1f);
		scroller.ScrollToTop(true);
	}
	/// <summary>
	/// UpdateLoadMenu and InitializeVanillaFilterButtons run first because the latter may change
	/// the static loadMode that GetSaveGameList reads. Slots are sorted newest first. With the
	/// dissonance filter on, slots without easyMode get neither a box nor a row, so the rows stay
	/// contiguous. The scroll height is the number of shown boxes times slotHeight, so 4 boxes give
	/// 1400.
	/// </summary>
	void OpenLoadMenu()
	{
		UpdateLoadMenu();
		InitializeVanillaFilterButtons();
		GetSaveGameList(true); // test mode
		saveGameSlots.Sort((a, b) => { return b.header.timestamp.CompareTo(a.header.timestamp); });
		int row = 0;
		int count = 0;

		foreach (SaveGameSlot slot in saveGameSlots)
		{
			if (btnFilterDissonance.isOn && !slot.header.easyMode) continue;
			CreateSaveGameBox(slot, row++);
			count++;
		}

		scroller.Show(true);
		scroller.UpdateHeight(count * slotHeight);
		scroller.ScrollToTop(true);
		btnOpenSaveFolder.gameObject.SetActive(true);
	}
	/// <summary>
	/// Opening Options always starts on the general tab, with only the first tab button selected.
	/// </summary>
	void OpenOptionsMenu()
	{
		optionsHeader.gameObject.SetActive(true);
		buttonOptionsTab1.Select(true);
		buttonOptionsTab2.Select(false);
		buttonOptionsTab3.Select(false);
		buttonOptionsTab4.Select(false);
		buttonOptionsTab5.Select(false);
		OpenOptionsTabGeneral();
	}
	/// <summary>
	/// Builds the general tab through CreateOptionsTab, one holder per line. A checkbox and a
	/// slider can share one holder, as they do for tooltip delay and ease speed. The scroll height
	/// is the holder count times 125, minus 30, so the 13 holders here give 1595.
	/// </summary>
	void OpenOptionsTabGeneral()
	{
		const float offsetStart = OptionButtonOffsetStart;
		float buttonOffset = offsetStart;
		btnResetKeys.gameObject.SetActive(false);

		CreateOptionsTab(() =>
		{
			GameObject buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetFontScale, game.GetFontScale(), GeneralSettings.MinFontSize, GeneralSettings.MaxFontSize, "Font Size", true)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, SetTooltipShow, game.IsTooltipShow(), "Tooltip Delay", "Show")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetTooltipDelay, game.GetTooltipDelay(), 0, 100, null, false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleEaseScroll, Game.easeScroll, "Event Ease Speed", "Ease")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetEaseSpeed, game.GetEaseSpeed(), 0, 100, null, false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetScrollSpeed, game.GetScrollSpeed(), 0, 100, "Event Scroll Speed", true)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			// The dropdown index is the stored int itself: 0 None through 3 Event + Settlement.
			menuOptions.Add(new MenuOption(new MenuDropdown(buttonHolder, SetEventIllustrationCamera, game.settings.pubSettings.eventIllustrationCamera, "Event Image Camera", new string[] { "None", "Event", "Settlement", "Event + Settlement" })));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			// Index 0 means eventToggleAll is true. ToggleEventToggleAll converts back with idx ==
			// 0.
			menuOptions.Add(new MenuOption(new MenuDropdown(buttonHolder, ToggleEventToggleAll, game.settings.pubSettings.eventToggleAll ? 0 : 1, "Event Toggles", new string[] { "Toggle All", "Toggle Single Choice" })));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			// The mapping here is the other way round: index 1 means eventScrollPages is true, and
			// ToggleEventScrollButtons reads it back with idx == 1.
			menuOptions.Add(new MenuOption(new MenuDropdown(buttonHolder, ToggleEventScrollButtons, game.settings.pubSettings.eventScrollPages ? 1 : 0, "Event Scroll Buttons", new string[] { "Last choice / Bottom", "Page Up / Page Down" })));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetCameraSpeed, game.GetCameraSpeed(), 0, 100, "Map Follow Speed", true)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleCursor, Game.customCursor, "Custom Cursor")));
			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleNodeTracking, Game.nodeTracking, "Node Tracking")));
			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleInstantMarch, Game.instantMarch, "Automarch")));
			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleQuickCamp, Game.quickCamp, "Quick Camp")));
			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleOpenWorldTutorials, game.settings.pubSettings.enableOpenWorldTutorials, "Open World Tutorials")));
		});

		// childCount counts only the new holders, because CreateOptionsTab detached the old ones
		// whose Destroy has not happened yet.
		float offsetEnd = menuContentHolder.transform.childCount * optionsHolderGap - 30f;
		scroller.Show(true);
		scroller.UpdateHeight(offsetEnd);
		scroller.ScrollToTop(true);
	}
	/// <summary>
	/// Resolution and display mode are stored for the next start, as the label line says; they do
	/// not change the current screen.
	/// </summary>
	void OpenOptionsTabGraphics()
	{
		const float offsetStart = OptionButtonOffsetStart;
		float buttonOffset = offsetStart;
		btnResetKeys.gameObject.SetActive(false);

		CreateOptionsTab(() =>
		{
			GameObject buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuDropdown(buttonHolder, SetResolution, GetResolutionIndex(), "Resolution", GetResolutions())));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuDropdown(buttonHolder, SetFullscreenMode, GetFullScreenModeIndex(), "Display Mode", GetFullscreenModes())));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleVSync, Game.vsyncEnabled, "VSync")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetGfxLevel, game.GetGfxLevel(), GeneralSettings.MinimumGfxLevel, GeneralSettings.MaximumGfxLevel, "Gfx Level", true)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleShowVersion, game.settings.pubSettings.showVersion, "Show Version")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuLabel(buttonHolder, "Changes will take effect after you restart the game.")));
		});

		scroller.Show(true);
		// This tab passes a fixed height of 1 to the scroller instead of measuring its rows.
		scroller.UpdateHeight(1f);
		scroller.ScrollToTop(true);
	}
	/// <summary>
	/// Each Mute checkbox is kept in a field so the matching volume setter can tick it when its
	/// slider reaches 0. Those setters rely on this tab having been built.
	/// </summary>
	void OpenOptionsTabAudio()
	{
		const float offsetStart = OptionButtonOffsetStart;
		float buttonOffset = offsetStart;
		btnResetKeys.gameObject.SetActive(false);

		CreateOptionsTab(() =>
		{
			GameObject buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(masterVolumeOption = new MenuOption(new MenuCheckbox(buttonHolder, gameObject, MuteMaster, game.sound.IsMasterMuted(), "Master Volume", "Mute")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetMasterVolume, game.sound.GetMasterVolume(), 0, 100, null, false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(musicVolumeOption = new MenuOption(new MenuCheckbox(buttonHolder, gameObject, MuteMusic, game.sound.IsMusicMuted(), "Music Volume", "Mute")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetMusicVolume, game.sound.GetMusicVolume(), 0, 100, null, false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(sfxVolumeOption = new MenuOption(new MenuCheckbox(buttonHolder, gameObject, MuteSfx, game.sound.IsSfxMuted(), "Effects Volume", "Mute")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetSfxVolume, game.sound.GetSfxVolume(), 0, 100, null, false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(ambientVolumeOption = new MenuOption(new MenuCheckbox(buttonHolder, gameObject, MuteAmbient, game.sound.IsAmbientMuted(), "Ambience Volume", "Mute")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder, gameObject, SetAmbientVolume, game.sound.GetAmbientVolume(), 0, 100, null, false)));

			GameObject buttonHolder2 = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(narrationVolumeOption = new MenuOption(new MenuCheckbox(buttonHolder2, gameObject, MuteNarration, game.sound.IsNarrationMuted(), "Narration Volume", "Mute")));
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder2, gameObject, SetNarrationVolume, game.sound.GetNarrationVolume(), 0, 100, null, false)));

			GameObject buttonHolder3 = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuSlider(buttonHolder3, gameObject, SetMusicLoopDelay, game.GetMusicLoopDelay(), GeneralSettings.MinimumMusicLoopDelay, GeneralSettings.MaximumMusicLoopDelay, "Music Loop Delay", true)));
		});

		scroller.Show(true);
		scroller.UpdateHeight(1f);
		scroller.ScrollToTop(true);
	}
	void OpenOptionsTabCombat()
	{
		const float offsetStart = OptionButtonOffsetStart;
		float buttonOffset = offsetStart;
		btnResetKeys.gameObject.SetActive(false);

		CreateOptionsTab(() =>
		{
			GameObject buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleCoCAnimation, Game.animationEnabledCoC, "CoC Animations", "", true, "CombatAnimations")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleCrCAnimation, Game.animationEnabledCrC, "CrC Instant Anim", "", true, "CrewCombatAnimations")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleRoundAnnouncement, game.settings.pubSettings.combatRoundAnnouncement, "Display Round")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			// The slider runs from 1 to 5 while the stored clash speed is one higher.
			// ClashSpeedLabelDisplay shows that stored value, so slider position 2 reads 3x.
			MenuOption combatSpeedOption = new MenuOption(new MenuSlider(buttonHolder, gameObject, SetCombatSpeed, GetCombatSpeed(), 1, 5, "Combat Clash Speed", true));
			combatSpeedOption.menuSlider.slider.CustomLabelFunction = ClashSpeedLabelDisplay;
			menuOptions.Add(combatSpeedOption);

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleAutoTarget, game.settings.pubSettings.combatAutoTarget, "Target First Available")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleHideBaseFrames, game.settings.pubSettings.hideBaseFrames, "Hide Base Frames")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleHoverSelect, game.settings.pubSettings.combatHoverSelect, "Hover Selection")));

			buttonHolder = CreateOptionHolder(ref buttonOffset);
			// The box shows Confirm Target, which is the inverse of combatOneClick. ToggleOneClick
			// inverts the box state again when saving it.
			menuOptions.Add(new MenuOption(new MenuCheckbox(buttonHolder, gameObject, ToggleOneClick, !game.settings.pubSettings.combatOneClick, "Confirm Target")));
		});

		scroller.Show(true);
		scroller.UpdateHeight(1f);
		scroller.ScrollToTop(true);
	}
	/// <summary>
	/// Builds the key bindings table with tighter lines. Each holder moves the offset down by 125 ×
	/// 0.7 = 87.5, and the line that ends a group passes an extra 1.5, moving it by 131.25 to open
	/// a gap below that line. Lines built from label strings and false are headers; the others bind
	/// one KeyType through StartKeyListening and SetKeyClear.
	/// </summary>
	void OpenOptionsTabKeys()
	{
		const float offsetStart = 60f;
		float buttonOffset = offsetStart;
		float multiplier = 0.7f;
		float newGroupMultiplier = 1.5f;
		btnResetKeys.gameObject.SetActive(true);

		CreateOptionsTab(() =>
		{
			GameObject buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "General", "Primary", "Secondary", false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Close UI / Open Main menu", KeyType.CloseUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Load Game", KeyType.LoadGame, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Help", KeyType.Help, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Main Menu", KeyType.MainMenu, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Enter / Explore", KeyType.EnterSettlement, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Leave Settlement", KeyType.LeaveSettlement, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Scouting", KeyType.ScoutUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Aquire Supplies", KeyType.HuntForage, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Camp", KeyType.CampUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Quick Camp", KeyType.QuickCamp, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Codex", KeyType.CodexUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Journal", KeyType.JournalUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Notes", KeyType.NotesUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Leader", KeyType.LeaderUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Game Log", KeyType.GameLogUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Chart", KeyType.ChartUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Price History", KeyType.PriceHistoryUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Crew tab", KeyType.CrewUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Companions tab", KeyType.CharUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Cargo tab", KeyType.CargoUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Deputies tab", KeyType.RoleUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Story tab", KeyType.StoryUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Market tab", KeyType.MarketUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Mansio tab", KeyType.MansioUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Factions tab", KeyType.FactionUI, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier * newGroupMultiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Node track toggle", KeyType.NodeTrackToggle, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Chart", "", "", false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Left", KeyType.ChartLeft, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Right", KeyType.ChartRight, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Down", KeyType.ChartDown, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Up", KeyType.ChartUp, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Zoom in", KeyType.ChartZoomIn, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Zoom out", KeyType.ChartZoomOut, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier * newGroupMultiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Mark toggle", KeyType.ChartMarkToggle, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Event", "", "", false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "End", KeyType.EndEvent, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Scroll down", KeyType.EventScrollDown, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier * newGroupMultiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Scroll up", KeyType.EventScrollUp, StartKeyListening, SetKeyClear)));

			if (Game.IsTest())
			{
				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Event Test", "", "", false)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, newGroupMultiplier * multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "End Test", KeyType.EndEventTest, StartKeyListening, SetKeyClear)));
			}

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Combat", "", "", false)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Use skill", KeyType.CombatUseSkill, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Switch target", KeyType.CombatSwitchTarget, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Inspire", KeyType.CombatInspire, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Boost", KeyType.CombatBoost, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Empower", KeyType.CombatEmpower, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Aid", KeyType.CombatAid, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Prepare", KeyType.CombatPrepare, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Forfeit", KeyType.CombatForfeit, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Combat Sheet", KeyType.CombatSheet, StartKeyListening, SetKeyClear)));

			buttonHolder = CreateOptionHolder(ref buttonOffset, (Game.IsTest() ? newGroupMultiplier : 1) * multiplier);
			menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Combat log", KeyType.CombatLog, StartKeyListening, SetKeyClear)));

			if (Game.IsTest())
			{
				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Combat Test", "", "", false)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Cancel", KeyType.CombatCancelTest, StartKeyListening, SetKeyClear)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Pause", KeyType.CombatPauseTest, StartKeyListening, SetKeyClear)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Change fight mode", KeyType.CombatFightModeTest, StartKeyListening, SetKeyClear)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Scale test UI down", KeyType.CombatScaleDownTest, StartKeyListening, SetKeyClear)));

				buttonHolder = CreateOptionHolder(ref buttonOffset, newGroupMultiplier * multiplier);
				menuOptions.Add(new MenuOption(new MenuKeybind(buttonHolder, gameObject, "Scale test UI up", KeyType.CombatScaleUpTest, StartKeyListening, SetKeyClear)));
			}
		});

		// Height from the holder count, with the enlarged gaps counted apart from the plain ones,
		// plus the 60 start offset. A non-test build has 50 holders and 3 enlarged gaps: 47 × 87.5
		// + 3 × 131.25 + 60 = 4566.25.
		float offsetEnd = (menuContentHolder.transform.childCount - (Game.IsTest() ? 5 : 3)) * optionsHolderGap * multiplier + (Game.IsTest() ? 5 : 3) * optionsHolderGap * multiplier * newGroupMultiplier + 60f;
		scroller.Show(true);
		scroller.UpdateHeight(offsetEnd);
		scroller.ScrollToTop(true);
	}

	/// <summary>
	/// Creates an empty anchor under the content holder at y = -buttonOffset, then advances
	/// buttonOffset by optionsHolderGap × gapMultiplier. The multiplier therefore sets the gap
	/// below the new line. Starting from 40, the first line sits at -40 and the next at -165.
	/// </summary>
	GameObject CreateOptionHolder(ref float buttonOffset, float gapMultiplier = 1f)
	{
		GameObject buttonHolder = new GameObject();
		buttonHolder.transform.SetParent(menuContentHolder.transform);
		buttonHolder.transform.localPosition = new Vector3(0f, -buttonOffset, 0f);
		buttonHolder.transform.localScale = Vector3.one;
		buttonOffset += optionsHolderGap * gapMultiplier;
		return buttonHolder;
	}

	/// <summary>
	/// Clears the previous tab before running createControls. Options are killed and their holders
	/// destroyed, then detached, because Unity only destroys at the end of the frame: without
	/// detaching, childCount and the new holders would be mixed with dying objects. createControls
	/// must add its options to menuOptions so the next clear, or CloseMenu, can kill them.
	/// </summary>
	void CreateOptionsTab(Action createControls)
	{
		foreach (MenuOption mOption in menuOptions) mOption.Kill();
		foreach (Transform optionHolder in menuContentHolder.transform) Destroy(optionHolder.gameObject);
		menuContentHolder.transform.DetachChildren();
		menuOptions.Clear();
		createControls();
	}
	/// <summary>
	/// Turns the credits template into two columns, one output line per input line. Text before the
	/// first % goes in the left column, in the highlight colour when there is right-hand text. Text
	/// after it goes in the right column, in white at a 54% indent, and anything after a second %
	/// is dropped. For example, "Music % Composer" puts Music, highlighted, on the left. The result
	/// then goes through FormatText.
	/// </summary>
	string FormatCredits(string text)
	{
		string newText = "";
		foreach (string segment in text.Split(new Char[] { '\n' }))
		{
			var split = segment.Split('%');
			if (split.Length == 0) continue;
			var leftText = split[0].Trim();
			var rightText = split.Length >= 2 ? split[1].Trim() : "";
			newText += "<indent=0>" + (rightText.Length > 0 ? "<color=" + Game.highLightColor + ">" : "") + leftText + "</color></indent>";
			newText += "<indent=54%><color=#ffffff>" + rightText + "</color></indent>";
			newText += "\n";
		}
		return FormatText(newText);
	}
	/// <summary>
	/// Expands two markup characters outside rich-text tags: * toggles a white span at 140% size,
	/// and / toggles italics, with a space after each closing &lt;/i&gt;. Everything between &lt;
	/// and &gt; is copied as is, which keeps the / in closing tags such as &lt;/color&gt; from
	/// toggling italics. For example, *Team* becomes
	/// &lt;color=#ffffff&gt;&lt;size=140%&gt;Team&lt;/size&gt;&lt;/color&gt;.
	/// </summary>
	string FormatText(string text)
	{
		string newText = "";
		Boolean writingCommand = false;
		Boolean writingFont = false;
		Boolean writingItalics = false;
		for (int i = 0; i < text.Length; i++)
		{
			char letter = text[i];
			if (letter == '<') { writingCommand = true; newText += letter; }
			else if (letter == '>') { writingCommand = false; newText += letter; }
			else if (!writingCommand && letter == '*') { newText += (writingFont) ? "</size></color>" : "<color=#ffffff><size=140%>"; writingFont = !writingFont; }
			else if (!writingCommand && letter == '/') { newText += (writingItalics) ? "</i> " : "<i>"; writingItalics = !writingItalics; }
			else newText += letter;
		}
		return newText;
	}
	/// <summary>
	/// Instantiates the credits panel into the content area and fills its text. The scroll height
	/// is the text's preferred height plus 50, read only after the text has been set.
	/// </summary>
	void OpenCreditsMenu() {
		creditsInstance = Instantiate(creditsPrefab) as GameObject;
		GameObject holder = creditsInstance.transform.Find("Holder").gameObject;
		creditsInstance.transform.SetParent(menuContentHolder.transform);
		creditsInstance.transform.localPosition = Vector3.zero;
		creditsInstance.transform.localScale = Vector3.one;
		scroller.Show(true);
		scroller.ScrollToTop(true);
		// credits text
		TextMeshProUGUI credits = holder.transform.Find("Credits").GetComponent<TextMeshProUGUI>();
		credits.text = FormatCredits(TextTemplate.GetText(TextTemplateType.MainMenu, "Credits", false));
		float offsetEnd = credits.preferredHeight + 50f;
		scroller.UpdateHeight(offsetEnd);
	}
	/// <summary>
	/// Closes the caravan UIs, hides the map and hands control to the intro video.
	/// </summary>
	void ReplayIntroVideo()
	{
		Console.ClickLog("menu.ReplayIntroVideo");
		game.caravan.CloseAllUI(true, true);
		game.map.Show(false);
		game.StartIntroVideo();
	}
	/// <summary>
	/// Every link button is optional: Find is checked before GetComponent, and a missing button is
	/// skipped. The site and social buttons are wired on every build, but store buttons depend on
	/// the platform. Steam builds wire only the Steam button, GOG builds only the GOG button, and
	/// every other build wires all store buttons. The scroll height is the holder rect's height.
	/// </summary>
	void OpenExtrasMenu()
	{
		extrasInstance = Instantiate(extrasPrefab) as GameObject;
		GameObject holder = extrasInstance.transform.Find("Holder").gameObject;
		extrasInstance.transform.SetParent(menuContentHolder.transform);
		extrasInstance.transform.localPosition = Vector3.zero;
		extrasInstance.transform.localScale = Vector3.one;
		// replay intro video
		Button introButton = holder.transform.Find("IntroBox") ? holder.transform.Find("IntroBox").GetComponent<Button>() : null;
		if (introButton) introButton.onClick.AddListener(() => ReplayIntroVideo());
		// website
		Button vagrusButton = holder.transform.Find("OfficialSite/VagrusButton") ? holder.transform.Find("OfficialSite/VagrusButton").GetComponent<Button>() : null;
		if (vagrusButton) vagrusButton.onClick.AddListener(() => Application.OpenURL(Game.vagrusURL));
		// social links
		Button facebookButton = holder.transform.Find("SocialButtons/Facebook") ? holder.transform.Find("SocialButtons/Facebook").GetComponent<Button>() : null;
		if (facebookButton) facebookButton.onClick.AddListener(() => Application.OpenURL(Game.facebookURL));
		Button instagramButton = holder.transform.Find("SocialButtons/Instagram") ? holder.transform.Find("SocialButtons/Instagram").GetComponent<Button>() : null;
		if (instagramButton) instagramButton.onClick.AddListener(() => Application.OpenURL(Game.instagramURL));
		Button twitterButton = holder.transform.Find("SocialButtons/Twitter") ? holder.transform.Find("SocialButtons/Twitter").GetComponent<Button>() : null;
		if (twitterButton) twitterButton.onClick.AddListener(() => Application.OpenURL(Game.twitterURL));
		Button discordButton = holder.transform.Find("SocialButtons/Discord") ? holder.transform.Find("SocialButtons/Discord").GetComponent<Button>() : null;
		if (discordButton) discordButton.onClick.AddListener(() => Application.OpenURL(Game.discordURL));
		Button figButton = holder.transform.Find("ComingToFig/FigButton") ? holder.transform.Find("ComingToFig/FigButton").GetComponent<Button>() : null;
		Button gogButton = holder.transform.Find("SocialButtons/Gog") ? holder.transform.Find("SocialButtons/Gog").GetComponent<Button>() : null;
		Button steamButton = holder.transform.Find("SocialButtons/Steam") ? holder.transform.Find("SocialButtons/Steam").GetComponent<Button>() : null;
		Button patreonButton = holder.transform.Find("SocialButtons/Patreon") ? holder.transform.Find("SocialButtons/Patreon").GetComponent<Button>() : null;
		Button itchioButton = holder.transform.Find("GameSiteButtons/Itchio") ? holder.transform.Find("GameSiteButtons/Itchio").GetComponent<Button>() : null;
		Button indiedbButton = holder.transform.Find("GameSiteButtons/Indiedb") ? holder.transform.Find("GameSiteButtons/Indiedb").GetComponent<Button>() : null;
		Button gamejoltButton = holder.transform.Find("GameSiteButtons/Gamejolt") ? holder.transform.Find("GameSiteButtons/Gamejolt").GetComponent<Button>() : null;
		switch (Game.build.GetBuildPlatform())
		{
			case BuildPlatform.Steam:
			case BuildPlatform.SteamAlpha:
			case BuildPlatform.SteamDemo:
				if (steamButton) steamButton.onClick.AddListener(() => Application.OpenURL(Game.steamURL));
				break;
			case BuildPlatform.Gog:
			case BuildPlatform.GogAlpha:
				if (gogButton) gogButton.onClick.AddListener(() => Application.OpenURL(Game.gogURL));
				break;
			default:
				if (figButton) figButton.onClick.AddListener(() => Application.OpenURL(Game.figURL));
				if (gogButton) gogButton.onClick.AddListener(() => Application.OpenURL(Game.gogURL));
				if (steamButton) steamButton.onClick.AddListener(() => Application.OpenURL(Game.steamURL));
				if (patreonButton) patreonButton.onClick.AddListener(() => Application.OpenURL(Game.patreonURL));
				if (itchioButton) itchioButton.onClick.AddListener(() => Application.OpenURL(Game.itchioURL));
				if (indiedbButton) indiedbButton.onClick.AddListener(() => Application.OpenURL(Game.indiedbURL));
				if (gamejoltButton) gamejoltButton.onClick.AddListener(() => Application.OpenURL(Game.gamejoltURL));
				break;
		}

		scroller.Show(true);
		scroller.ScrollToTop(true);
		float offsetEnd = holder.GetComponent<RectTransform>().rect.height;
		scroller.UpdateHeight(offsetEnd);
	}
	/// <summary>
	/// Fills availableResolutions once, on first use, with the screen resolutions whose aspect
	/// ratio is within 0.1 of 16:9, 16:10 or 21:9. For example, 1920×1080 (1.78) is kept and
	/// 1280×1024 (1.25) is dropped. Because the list is cached, the dropdown labels, SetResolution
	/// and GetResolutionIndex all share the same indices.
	/// </summary>
	void InitResolutions()
	{
		if (availableResolutions == null)
		{
			availableResolutions = new List<Resolution>();

			float standard = 16.0f / 9.0f;
			float wide16x10 = 16.0f / 10.0f;
			float ultrawide21x9 = 21.0f / 9.0f;

			for (int i = 0; i < Screen.resolutions.Length; i++)
			{
				float aspectRatio = (float)Screen.resolutions[i].width / (float)Screen.resolutions[i].height;
				if (Mathf.Abs(aspectRatio - standard) < 0.1f
					|| Mathf.Abs(aspectRatio - wide16x10) < 0.1f
					|| Mathf.Abs(aspectRatio - ultrawide21x9) < 0.1f)
					availableResolutions.Add(Screen.resolutions[i]);
			}
		}
	}
	/// <summary>
	/// Stores the chosen resolution, with its refresh rate, for the next start. The screen itself
	/// is not changed now.
	/// </summary>
	void SetResolution(int resolutionIdx)
	{
		InitResolutions();
		game.settings.SetRestartResolution(availableResolutions[resolutionIdx].width, availableResolutions[resolutionIdx].height, availableResolutions[resolutionIdx].refreshRate);
	}
	/// <summary>
	/// Labels take the form width x height @ refresh Hz, for example 1920x1080@60Hz, in the same
	/// order as the cached list.
	/// </summary>
	string[] GetResolutions()
	{
		InitResolutions();

		string[] output = new string[availableResolutions.Count];
		for (int i = 0; i < availableResolutions.Count; i++)
			output[i] = availableResolutions[i].width.ToString() + "x" + availableResolutions[i].height.ToString() + "@" + availableResolutions[i].refreshRate.ToString() + "Hz";

		return output;
	}
	/// <summary>
	/// Finds the stored restart resolution in the list. An exact match of width, height and refresh
	/// rate returns at once; otherwise the last entry matching width and height is used, and 0 when
	/// nothing matches.
	/// </summary>
	int GetResolutionIndex()
	{
		InitResolutions();

		int lastIndex = 0;
		for (int i = 0; i < availableResolutions.Count; i++)
			if (game.settings.pubSettings.restartScreenWidth == availableResolutions[i].width)
				if (game.settings.pubSettings.restartScreenHeight == availableResolutions[i].height)
				{
					if (game.settings.pubSettings.restartScreenRefresh == availableResolutions[i].refreshRate)
						return i;

					lastIndex = i;
				}

		return lastIndex;
	}
	string[] GetFullscreenModes() { return new string[] { "Fullscreen", "Windowed", "Windowed Fullscreen" }; }
	/// <summary>
	/// Maps the dropdown index to a FullScreenMode and stores it for the next start only when it
	/// differs from the current mode. An unknown index leaves the current mode in place, so nothing
	/// is stored.
	/// </summary>
	void SetFullscreenMode(int idx)
	{
		FullScreenMode mode = Screen.fullScreenMode;
		if (idx == 0) mode = FullScreenMode.ExclusiveFullScreen;
		else if (idx == 1) mode = FullScreenMode.Windowed;
		else if (idx == 2) mode = FullScreenMode.FullScreenWindow;
		if (Screen.fullScreenMode != mode) game.settings.SetRestartMode((int)mode);
	}
	/// <summary>
	/// Polls for up to 3 seconds of Time.time until the screen mode differs from previousMode. If
	/// it never changes the coroutine just ends; otherwise it waits one more frame and rebuilds the
	/// graphics tab so its values match.
	/// </summary>
	IEnumerator WaitForScreenModeChange(FullScreenMode previousMode)
	{
		float time = Time.time;
		while (Screen.fullScreenMode == previousMode && Time.time - time < 3f) yield return null;
		if (Screen.fullScreenMode == previousMode) yield break;
		yield return null;
		OpenOptionsTabGraphics();
	}
	/// <summary>
	/// Polls the same way for a size change, then rebuilds the graphics tab, invalidates the
	/// caravan UI and refreshes the city events for the new size.
	/// </summary>
	IEnumerator WaitForResolutionChange(int previousWidth, int previousHeight)
	{
		float time = Time.time;
		while (Screen.width == previousWidth && Screen.height == previousHeight && Time.time - time < 3f) yield return null;
		if (Screen.width == previousWidth && Screen.height == previousHeight) yield break;
		yield return null;
		OpenOptionsTabGraphics();
		game.caravan.InvalidateUI();
		game?.caravan?.UpdateAvailableCityEvents();
	}

	/// <summary>
	/// A restartScreenMode of -1 means no change is pending, so the current mode is shown. Every
	/// mode other than Windowed and FullScreenWindow maps to index 0.
	/// </summary>
	int GetFullScreenModeIndex()
	{
		FullScreenMode mode = game.settings.pubSettings.restartScreenMode != -1 ? (FullScreenMode)game.settings.pubSettings.restartScreenMode : Screen.fullScreenMode;
		if (mode == FullScreenMode.Windowed) return 1;
		if (mode == FullScreenMode.FullScreenWindow) return 2;
		return 0;
	}
	/// <summary>
	/// Each Mute and Set method applies its value to the sound system first and then stores it in
	/// settings.
	/// </summary>
	void MuteMaster(bool mute)
	{
		game.sound.MuteMaster(mute);
		game.settings.SetMasterMute(mute);
	}
	/// <summary>
	/// A volume of exactly 0 mutes the channel and ticks its Mute box, and any other value unmutes
	/// it and clears the box, so raising the slider undoes a mute. Music, ambience, narration and
	/// effects follow the same pattern.
	/// </summary>
	void SetMasterVolume(float volume)
	{
		game.sound.SetMasterVolume(volume);
		game.settings.SetMasterVolume(volume);
		bool mute = volume == 0f;
		MuteMaster(mute);
		masterVolumeOption.menuCheckbox.checkbox.Pressed(mute);
	}
	void MuteMusic(bool mute)
	{
		game.sound.MuteMusic(mute);
		game.settings.SetMusicMute(mute);
	}
	void SetMusicVolume(float volume)
	{
		game.sound.SetMusicVolume(volume);
		game.settings.SetMusicVolume(volume);
		bool mute = volume == 0f;
		MuteMusic(mute);
		musicVolumeOption.menuCheckbox.checkbox.Pressed(mute);
	}
	void MuteSfx(bool mute)
	{
		game.sound.MuteSfx(mute);
		game.settings.SetSfxMute(mute);
	}
	void SetAmbientVolume(float volume)
	{
		game.sound.SetAmbientVolume(volume);
		game.settings.SetAmbientVolume(volume);
		bool mute = volume == 0f;
		MuteAmbient(mute);
		ambientVolumeOption.menuCheckbox.checkbox.Pressed(mute);
	}
	void SetNarrationVolume(float volume)
	{
		game.sound.SetNarrationVolume(volume);
		game.settings.SetNarrationVolume(volume);
		bool mute = volume == 0f;
		MuteNarration(mute);
		narrationVolumeOption.menuCheckbox.checkbox.Pressed(mute);
	}
	void MuteAmbient(bool mute)
	{
		game.sound.MuteAmbient(mute);
		game.settings.SetAmbientMute(mute);
	}
	void MuteNarration(bool mute)
	{
		game.sound.MuteNarration(mute);
		game.settings.SetNarrationMute(mute);
	}
	/// <summary>
	/// Also plays a click when the new volume is audible and differs from the last one, as an
	/// audible sample of the level. lastSfxVolume starts at 0.
	/// </summary>
	void SetSfxVolume(float volume)
	{
		game.sound.SetSfxVolume(volume);
		game.settings.SetSfxVolume(volume);
		bool mute = volume == 0f;
		MuteSfx(mute);
		sfxVolumeOption.menuCheckbox.checkbox.Pressed(mute);
		if (!mute && lastSfxVolume != volume) game.sound.ClickSfx();
		lastSfxVolume = volume;
	}
	void SetFontScale(float scale)
	{
		game.SetFontScale(scale);
		game.settings.SetFontScale(scale);
	}
	void SetTooltipShow(bool show)
	{
		game.SetTooltipShow(show);
		game.settings.SetTooltipShow(show);
	}
	void SetTooltipDelay(float delay)
	{
		game.SetTooltipDelay(delay);
		game.settings.SetTooltipDelay(delay);
	}
	void SetEaseSpeed(float spd)
	{
		game.SetEaseSpeed(spd);
		game.settings.SetEaseSpeed(spd);
	}
	void SetScrollSpeed(float spd)
	{
		game.SetScrollSpeed(spd);
		game.settings.SetScrollSpeed(spd);
	}
	void SetCameraSpeed(float spd)
	{
		game.SetCameraSpeed(spd);
		game.settings.SetCameraSpeed(spd);
	}
	void SetMusicLoopDelay(float delay)
	{
		game.SetMusicLoopDelay(delay);
		game.settings.SetMusicLoopDelay(delay);
	}
	void SetGfxLevel(float level)
	{
		game.SetGfxLevel(level);
		game.settings.SetGfxLevel(level);
	}
	/// <summary>
	/// Shows the slider value plus 1 with up to two decimals, so 2 gives "3x" and 1.5 gives "2.5x".
	/// </summary>
	string ClashSpeedLabelDisplay(float value)
	{
		value++;
		return value.ToString("0.##") + "x";
	}
	/// <summary>
	/// Maps 0 and 1 to named stages and every other value to "Moving".
	/// </summary>
	string EventBackgroundAnimationSpeedLabelDisplay(int value)
	{
		string labelText = "";
		if (value == 0) labelText = "Unmoving";
		else if (value == 1) labelText = "Barely moving";
		else labelText = "Moving";
		return labelText;
	}
	/// <summary>
	/// Converts the slider's 1 to 5 into a stored 2 to 6. GetCombatSpeed subtracts 1 again, so a
	/// stored 3 shows as slider position 2.
	/// </summary>
	void SetCombatSpeed(float level)
	{
		level++;
		game.settings.SetCombatClashSpeed(level);
	}
	float GetCombatSpeed()
	{
		return game.settings.pubSettings.combatClashSpeed - 1f;
	}
	/// <summary>
	/// The toggles write the static Game flag first, then let the game react where needed, then
	/// store the setting.
	/// </summary>
	void ToggleCursor(bool clicked)
	{
		Game.customCursor = clicked;
		Game.UpdateCustomCursor();
		game.settings.SetCustomCursor(clicked);
	}
	void ToggleOpenWorldTutorials(bool clicked)
	{
		game.settings.SetEnableOpenWorldTutorials(clicked);
	}
	/// <summary>
	/// Shows or hides the version label from the stored setting, read back after it has been
	/// written.
	/// </summary>
	void ToggleShowVersion(bool clicked)
	{
		game.settings.SetShowVersion(clicked);
		if (game.settings.pubSettings.showVersion)
			game.ShowVersion();
		else
			game.HideVersion();
	}
	void ToggleNodeTracking(bool clicked)
	{
		Game.nodeTracking = clicked;
		game.UpdateNodeTracking();
		game.settings.SetNodeTracking(clicked);
	}
	void ToggleInstantMarch(bool clicked)
	{
		Game.instantMarch = clicked;
		game.settings.SetInstantMarch(clicked);
	}
	void ToggleQuickCamp(bool clicked)
	{
		Game.quickCamp = clicked;
		game.settings.SetQuickCamp(clicked);
	}
	void ToggleCoCAnimation(bool clicked)
	{
		Game.animationEnabledCoC = clicked;
		game.UpdateAnimation();
		game.settings.SetCoCAnimation(clicked);
	}
	void ToggleCrCAnimation(bool clicked)
	{
		Game.animationEnabledCrC = clicked;
		game.UpdateAnimation();
		game.settings.SetCrCAnimation(clicked);
	}
	void ToggleRoundAnnouncement(bool clicked) { game.settings.SetCombatRoundAnnouncement(clicked); }
	void ToggleAutoTarget(bool clicked) { game.settings.SetCombatAutoTarget(clicked); }
	void ToggleAreaTarget(bool clicked) { game.settings.SetCombatAreaTarget(clicked); }
	void ToggleHideBaseFrames(bool clicked) { game.settings.SetHideBaseFrames(clicked); }
	void ToggleAutoSkipTurn(bool clicked) { game.settings.SetAutoSkipTurn(clicked); }
	void ToggleHoverSelect(bool clicked) { game.settings.SetCombatHoverSelect(clicked); }
	/// <summary>
	/// The box shows Confirm Target, so a ticked box stores combatOneClick as false.
	/// </summary>
	void ToggleOneClick(bool clicked) { game.settings.SetCombatOneClick(!clicked); }
	void ToggleVSync(bool clicked)
	{
		Game.vsyncEnabled = clicked;
		game.UpdateVSync();
		game.settings.SetVSync(clicked);
	}
	void ToggleEaseScroll(bool clicked)
	{
		Game.easeScroll = clicked;
		game.UpdateEaseScroll();
		game.settings.SetEaseScroll(clicked);
	}
	void SetEventIllustrationCamera(int idx)
	{
		Game.eventillustrationCamera = idx;
		game.settings.SetEventIllustrationCamera(idx);
	}
	void ToggleEventToggleAll(int idx)
	{
		game.settings.SetEventToggleAll(idx == 0);
	}
	void ToggleEventScrollButtons(int idx)
	{
		game.settings.SetEventScrollPages(idx == 1);
	}
	void SaveKeybinding()
	{
		game.settings.SaveKeybinding();
	}
	/// <summary>
	/// Prepares Keybinding for a new capture and starts WaitForKey. LastPressed gets a fresh
	/// two-key array, PressIndex goes back to 0, and IsListening stays false until the coroutine
	/// sets it. The cover blocks other input on the options until the capture ends.
	/// currentWaitForKeyCoroutine lets OpenMenu, CloseMenu, ResetKeybindings and Kill stop it.
	/// </summary>
	void StartKeyListening(int index, KeyType type, Action<bool> refreshButtonCallback)
	{
		Keybinding.LastPressed = new KeyCode[2];
		keybindCover.SetActive(true);
		Keybinding.IsListening = false;
		Keybinding.PressIndex = 0;
		currentWaitForKeyCoroutine = StartCoroutine(WaitForKey(index, type, refreshButtonCallback));
	}
	/// <summary>
	/// Captures one binding for the line with the given index, and passes index % 2 == 0 to every
	/// BindKey. It waits for a first key, checks it against the other bindings in the same key
	/// group, and binds it. When a second key follows (PressIndex above 0), it waits again and
	/// binds the pair. A clear request binds an empty pair instead. A refused conflict restores the
	/// line and ends without saving.
	/// </summary>
	IEnumerator WaitForKey(int index, KeyType type, Action<bool> refreshButtonCallback)
	{
		Keybinding.IsListening = true;
		// CanBind(true, 1) ends the wait once PressIndex rises above 0, or listening stops, and at
		// least one frame has passed. A clear request ends it at once.
		yield return new WaitUntil(() => CanBind(true, 1));

		// The first-key conflict check runs only for even indices. It is skipped for Escape and
		// Pause, for a clear, and when a combination is already under way.
		if (!Keybinding.Clear && type != KeyType.Escape && type != KeyType.Pause && index % 2 == 0 && Keybinding.PressIndex == 0)
		{
			var conflict = Keybinding.GetConflictedKey(Keybinding.LastPressed, Keybinding.GetKeyGroup(type), out bool canOverride);
			if (conflict != KeyType.None && conflict != type)
			{
				// Turns the conflicting KeyType into readable words: UI is removed and a space is
				// put before each capital letter. LeaveSettlement becomes "Leave Settlement" and
				// CampUI becomes "Camp".
				var toolTip = TextTemplate.GetText(TextTemplateType.MainMenu, "KeyConflictWarning").Replace("%keytype%", string.Concat(conflict.ToString().Replace("UI", "").Select(x => Char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' '));
				game.caravan.OpenVagrusMessageBoxUI(toolTip, "Yes", "No", () => { Keybinding.ForceAssign = true; }, () => { Keybinding.ForceAssign = false; });
				// The message box callbacks set ForceAssign, and the coroutine resumes once the
				// box has closed.
				yield return new WaitUntil(() => !game.caravan.IsOpenMessageBoxUI());
				// Yes clears the other action's binding and redraws its line before this key is
				// bound. The third BindKey argument comes from GetConflictedKey.
				if (Keybinding.ForceAssign) { Keybinding.BindKey(conflict, new KeyCode[2], canOverride); RefreshKeybind(conflict); }
				else
				{
					refreshButtonCallback.Invoke(false);
					currentWaitForKeyCoroutine = null;
					if (keybindCover != null) keybindCover.SetActive(false);
					yield break;
				}
			}
		}
		// Binds what has been pressed so far. The callback gets true while a second key may still
		// follow.
		Keybinding.BindKey(type, Keybinding.LastPressed, index % 2 == 0);
		refreshButtonCallback.Invoke(Keybinding.PressIndex != 0);
		if (Keybinding.PressIndex > 0)
		{
			// CanBind(false, 1) waits until listening stops and at least one frame has passed, or
			// until a clear is requested.
			yield return new WaitUntil(() => CanBind(false, 1));
			if (!Keybinding.Clear && type != KeyType.Escape && type != KeyType.Pause && Keybinding.PressIndex == 1)
			{
				var conflict = Keybinding.GetConflictedKey(Keybinding.LastPressed, Keybinding.GetKeyGroup(type), out bool canOverride);
				if (conflict != KeyType.None && conflict != type)
				{
					var toolTip = TextTemplate.GetText(TextTemplateType.MainMenu, "KeyConflictWarning").Replace("%keytype%", string.Concat(conflict.ToString().Replace("UI", "").Select(x => Char.IsUpper(x) ? " " + x : x.ToString())).TrimStart(' '));
					game.caravan.OpenVagrusMessageBoxUI(toolTip, "Yes", "No", () => { Keybinding.ForceAssign = true; }, () => { Keybinding.ForceAssign = false; });
					yield return new WaitUntil(() => !game.caravan.IsOpenMessageBoxUI());
					if (Keybinding.ForceAssign) { Keybinding.BindKey(conflict, new KeyCode[2], canOverride); RefreshKeybind(conflict); }
					else
					{
						refreshButtonCallback.Invoke(false);
						currentWaitForKeyCoroutine = null;
						if (keybindCover != null) keybindCover.SetActive(false);
						yield break;
					}
				}
			}
			// The completed pair is bound over the first binding. A clear at this stage binds an
			// empty pair instead and resets the flag.
			if (!Keybinding.Clear)
			{
				Keybinding.BindKey(type, Keybinding.LastPressed, index % 2 == 0);
				refreshButtonCallback.Invoke(false);
			}
			else
			{
				Keybinding.BindKey(type, new KeyCode[2], index % 2 == 0);
				refreshButtonCallback.Invoke(false);
				Keybinding.Clear = false;
			}
		}
		else if (Keybinding.Clear)
		{
			// A clear without a second key also binds an empty pair and resets the flag.
			Keybinding.BindKey(type, new KeyCode[2], index % 2 == 0);
			refreshButtonCallback.Invoke(false);
			Keybinding.Clear = false;
		}
		// Reached only when no conflict was refused. The new bindings are saved, and the coroutine
		// reference and cover are released.
		SaveKeybinding();
		currentWaitForKeyCoroutine = null;
		if (keybindCover != null) keybindCover.SetActive(false);
	}
	/// <summary>
	/// The wait condition used by WaitForKey. By operator precedence it reads ((IsListening
	/// &amp;&amp; (!doubleKeyListen || PressIndex &lt;= 0)) || waitForFrames &gt; FramesPassed) ?
	/// Clear : true. While the capture is still pending it returns Clear, and once the capture has
	/// ended it returns true.
	/// </summary>
	bool CanBind(bool doubleKeyListen = false, int waitForFrames = 0) { return Keybinding.IsListening && (!doubleKeyListen || Keybinding.PressIndex <= 0) || waitForFrames > Keybinding.FramesPassed ? Keybinding.Clear : true; }
	/// <summary>
	/// Called by a key line's clear action. A running WaitForKey sees Clear and binds an empty
	/// pair.
	/// </summary>
	void SetKeyClear() { Keybinding.Clear = true; }
	/// <summary>
	/// Loads a fresh KeybindingSave into Keybinding, stops any running capture, redraws every key
	/// line and saves the result.
	/// </summary>
	void ResetKeybindings()
	{
		Keybinding.Load(new KeybindingSave());
		if (currentWaitForKeyCoroutine != null)
		{
			if (keybindCover != null) keybindCover.SetActive(false);
			Keybinding.IsListening = false;
			StopCoroutine(currentWaitForKeyCoroutine);
		}
		foreach (MenuOption mOption in menuOptions) if (mOption.menuKeybind != null) mOption.menuKeybind.keybind.Refresh(false);
		SaveKeybinding();
	}
	/// <summary>
	/// Redraws only the first line bound to type, after a conflict has taken its key.
	/// </summary>
	void RefreshKeybind(KeyType type)
	{
		foreach (MenuOption mOption in menuOptions)
		{
			if (mOption.menuKeybind != null && mOption.menuKeybind.keybind.type == type) { mOption.menuKeybind.keybind.Refresh(false); return; }
		}
	}
	/// <summary>
	/// Saving is refused during the campfire, an active event or crew combat, and in a prologue
	/// game without PrologueManualSave. In those cases a placeholder replaces the list; its text is
	/// SaveGameMenu when only the prologue rule applies and SaveDisabled otherwise. Otherwise it
	/// lists Vanilla saves without autosaves, whatever loadMode is, newest first, below a new-save
	/// row at row 0. It then focuses the name input and shows the Save button.
	/// </summary>
	void OpenSaveMenu()
	{
		if (!IsSaveContentEnabled() || (Game.IsPrologue() && !GeneralSettings.PrologueManualSave))
		{
			saveMenuInstance = Instantiate(saveMenuPrefab) as GameObject;
			GameObject holder = saveMenuInstance.transform.Find("Holder").gameObject;
			saveMenuInstance.transform.SetParent(menuContentHolder.transform);
			saveMenuInstance.transform.localPosition = Vector3.zero;
			saveMenuInstance.transform.localScale = Vector3.one;
			holder.transform.Find("Placeholder").GetComponent<TextMeshProUGUI>().text = TextTemplate.GetText(TextTemplateType.MainMenu, IsSaveContentEnabled() ? "SaveGameMenu" : "SaveDisabled");
			return;
		}

		InitializeVanillaFilterButtons();
		GetSaveGameList(true, GameMode.Vanilla, true); // test mode
		saveGameSlots.Sort((a, b) => { return b.header.timestamp.CompareTo(a.header.timestamp); });

		int row = 0;
		emptySlot = GenerateEmptySlot();
		CreateSaveGameBox(emptySlot, row++);

		foreach (SaveGameSlot slot in saveGameSlots) CreateSaveGameBox(slot, row++);

		emptySlot.textInput.Focus();
		scroller.Show(true);
		scroller.UpdateHeight(saveGameSlots.Count * slotHeight);
		scroller.ScrollToTop(true);
		buttonSave.Visible(true);
		btnOpenSaveFolder.gameObject.SetActive(true);
	}
	string HighLight(string text) { return $"<color={Game.highLightColor}>" + text + "</color>"; }
	/// <summary>
	/// Takes a snapshot of the running game into a header for the new-save row, so the row shows
	/// the current leader, location, dates and playtime. file stays empty until SubmitText fills
	/// it, and empty marks the row for CreateSaveGameBox and ClickSave.
	/// </summary>
	SaveGameSlot GenerateEmptySlot()
	{
		SaveGameSlot newSlot = new SaveGameSlot(new SaveHeader()
		{
			file = "", // user entered
			leaderName = game.leader.GetName(),
			curNode = game.caravan.curNode.GetUID(),
			daystamp = game.calendar.GetDayStamp(),
			playtime = game.GetTotalPlayTime(),
			timestamp = Game.GetUnixTime(),
			startdaystamp = game.calendar.GetStartDayStamp(),
			raceType = game.leader.GetRaceType(),
			backgroundType = game.leader.GetBackgroundType(),
			callingType = game.leader.GetCallingType(),
			ambitionType = game.leader.GetAmbitionType(),
			easyMode = Game.IsEasyMode(),
			noAchievementMode = Game.IsNoAchievementMode(),
			reachMaxDaysPass = Game.reachMaxDaysPass,
			requiredDLCs = new List<int>()
		});
		newSlot.empty = true;
		return newSlot;
	}
	/// <summary>
	/// Save is off when no new-save row exists. It is on whenever the target is anything other than
	/// the new-save row, including no target yet. With the new-save row as target, it needs a
	/// non-empty file name.
	/// </summary>
	bool IsSaveButtonEnabled()
	{
		if (emptySlot == null) return false;
		if (emptySlot != saveSlot) return true;
		return (emptySlot.header.file.Length > 0);
	}
	/// <summary>
	/// Saves into saveSlot and does nothing until a row is the target. A new name that matches an
	/// existing file asks before overwriting, and OverwriteConfirm saves on Yes. Choosing an
	/// existing row overwrites it without asking.
	/// </summary>
	void ClickSave()
	{
		if (saveSlot == null) return;
		Console.ClickLog("menu.ClickSave");
		game.sound.ClickSfx();
		string filepath = game.saveGame.GetSaveFile(saveSlot.header.file);
		if (saveSlot.empty && File.Exists(filepath))
		{
			game.caravan.OpenVagrusMessageBoxUI(TextTemplate.GetText(TextTemplateType.MainMenu, "RenameWarning"), TextTemplate.GetText(TextTemplateType.MainMenu, "RenameWarningConfirm"), TextTemplate.GetText(TextTemplateType.MainMenu, "RenameWarningCancel"), OverwriteConfirm);
			return;
		}
		DoSaveGameSlot(saveSlot);
	}
	void OverwriteConfirm() { DoSaveGameSlot(saveSlot); }
	/// <summary>
	/// Instantiates a game mode box at y = -row × 520 under the content holder. Texts and icons
	/// follow the row: 0 is the normal mode, and 1 is the easy mode with the no-achievement and
	/// dissonance icons. A click passes the slot to SelectGameMode, and UpdateHover swaps frame and
	/// frameHover.
	/// </summary>
	void CreateGameModeBox(GameModeSlot slot, int row)
	{
		GameObject newInstance = Instantiate(gameModePrefab) as GameObject;
		GameObject holder = newInstance.transform.Find("Holder").gameObject;
		slot.frame = holder.transform.Find("Frame").gameObject;
		slot.frameHover = holder.transform.Find("FrameHover").gameObject;
		// grayout is always false here, so the box is fully opaque.
		bool grayout = false;
		newInstance.GetComponent<CanvasGroup>().alpha = grayout ? 0.33f : 1f;
		TextMeshProUGUI titleText = holder.transform.Find("Box/HeaderText").gameObject.GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI descText = holder.transform.Find("Box/DescriptionText").gameObject.GetComponent<TextMeshProUGUI>();
		GameObject overtimeIcon = holder.transform.Find("Box/OvertimeIcon").gameObject;
		GameObject noachiIcon = holder.transform.Find("Box/NoachiIcon").gameObject;
		GameObject dissonanceIcon = holder.transform.Find("Box/DissonanceIcon").gameObject;

		Button buttonClick = holder.transform.Find("Button").gameObject.GetComponent<Button>();
		buttonClick.onClick.AddListener(() => SelectGameMode(slot));

		newInstance.transform.SetParent(menuContentHolder.transform);
		newInstance.transform.localPosition = new Vector3(0f, -row * gameModeSlotHeight, 0f);
		newInstance.transform.localScale = Vector3.one;
		slot.instance = newInstance;
		slot.holder = holder;

		string line1 = "?";
		string line2 = "?";
		if (row == 0)
		{
			line1 = "Wasteland Mode";
			line2 = TextTemplate.GetText(TextTemplateType.MainMenu, "NormalMode");
			overtimeIcon.SetActive(false);
			noachiIcon.SetActive(false);
			dissonanceIcon.SetActive(false);
		}
		else if (row == 1)
		{
			line1 = "Dissonance Mode";
			line2 = TextTemplate.GetText(TextTemplateType.MainMenu, "EasyMode");
			overtimeIcon.SetActive(false);
			noachiIcon.SetActive(true);
			dissonanceIcon.SetActive(true);
		}
		titleText.text = line1;
		descText.text = line2;
	}
	/// <summary>
	/// Instantiates one save row at y = -row × 350 and fills it from slot.header. It sets up the
	/// row's tooltips and icons, the delete button and, for the new-save row, the name input. What
	/// a click does depends on curMenu, which OpenMenu sets before building.
	/// </summary>
	void CreateSaveGameBox(SaveGameSlot slot, int row)
	{
		// A row counts as an autosave only when both the file name and the header flag say so.
		bool isAutoSave = SaveGame.IsAnyAutoSaveFile(slot.header.file) && slot.header.isAutoSave;
		bool isLoadMenu = curMenu == MMButton.LoadGame;
		bool isSaveMenu = curMenu == MMButton.SaveGame;

		GameObject newInstance = Instantiate(saveGameSlotPrefab) as GameObject;
		GameObject holder = newInstance.transform.Find("Holder").gameObject;
		Tooltip tooltip = newInstance.AddComponent<Tooltip>();
		tooltip.Enable(true);
		slot.frame = holder.transform.Find("Frame").gameObject;
		slot.frameHover = holder.transform.Find("FrameHover").gameObject;
		TextMeshProUGUI textLeft = holder.transform.Find("Box/LeftText").gameObject.GetComponent<TextMeshProUGUI>();
		TextMeshProUGUI leaderNameText = holder.transform.Find("Box/LeaderName").gameObject.GetComponent<TextMeshProUGUI>();
		leaderNameText.gameObject.SetActive(isSaveMenu && slot.empty);
		GameObject noAchiIcon01 = holder.transform.Find("Box/Icons/NoachiIcon").gameObject;
		GameObject noAchiIcon02 = holder.transform.Find("Box/Icons/NoachiIcon-gray").gameObject;
		GameObject noAchiIcon03 = holder.transform.Find("Box/Icons/NoachiIcon-red").gameObject;
		GameObject dissonanceIcon = holder.transform.Find("Box/Icons/DissonanceIcon").gameObject;
		GameObject overtimeIcon = holder.transform.Find("Box/Icons/OvertimeIcon").gameObject;
		GameObject missingDLCIcon = holder.transform.Find("Box/Icons/MissingDLCIcon").gameObject;
		slot.btnBox = holder.transform.Find("Button").gameObject.GetComponent<Button>();
		ButtonUI btnClose = holder.transform.Find("ButtonClose").GetComponent<ButtonUI>();
		// Tooltip link ids include the row number, which keeps them distinct between rows.
		tooltip.AddLink("MainMenu", "slot" + row.ToString() + "noAchi1", Tooltip.GetDescription("SaveNoAchievement"), newInstance, noAchiIcon01, true);
		tooltip.AddLink("MainMenu", "slot" + row.ToString() + "noAchi2", Tooltip.GetDescription("SaveNoAchievementNotLoggedIn"), newInstance, noAchiIcon02, true);
		tooltip.AddLink("MainMenu", "slot" + row.ToString() + "noAchi3", Tooltip.GetDescription("SaveNoAchievementUserMismatch"), newInstance, noAchiIcon03, true);
		tooltip.AddLink("MainMenu", "slot" + row.ToString() + "dissonance", Tooltip.GetDescription("SaveDissonance"), newInstance, dissonanceIcon, true);
		tooltip.AddLink("MainMenu", "slot" + row.ToString() + "overtime", Tooltip.GetDescription("SaveOvertime"), newInstance, overtimeIcon, true);
		Tooltip.ActivatePage("MainMenu", true);
		// Rows already marked disabled are dimmed here. The DLC check below can still mark this
		// row, dimming its frame and text instead.
		newInstance.GetComponent<CanvasGroup>().alpha = slot.header.disabled ? 0.33f : 1f;

		string missingRequiredDLCs = null;
		bool disableMissingDLC = false;
		// A save that needs any DLC that is not owned is marked disabled, which blocks loading in
		// ButtonLoadGameSlot and clicks in UpdateHover. The tooltip lists the name of every
		// required DLC, owned or not.
		if (slot.header.requiredDLCs.Count > 0)
		{
			if (slot.header.requiredDLCs.Where((int dlc) => !Game.HasDLC( (DLCVersion)dlc)).ToList().Count > 0)
			{
				missingRequiredDLCs = string.Join(", ", slot.header.requiredDLCs.Select((int dlc) => Game.DLCName( (DLCVersion)dlc)));
				disableMissingDLC = true;
				slot.header.disabled = true;
			}
		}
		missingDLCIcon.SetActive(disableMissingDLC);
		if (disableMissingDLC)
		{
			tooltip.AddLink("MainMenu", "missingDLC", Tooltip.GetDescription("SaveMissingDLC") + "\n" + missingRequiredDLCs, newInstance, missingDLCIcon, false);
			slot.frame.GetComponent<Image>().color = new Color(1f, 1f, 1f, 0.33f);
			textLeft.color = new Color(1f, 1f, 1f, 0.33f);
		}

		noAchiIcon01.SetActive(slot.header.noAchievementMode);
		noAchiIcon02.SetActive(false);
		noAchiIcon03.SetActive(false);
		dissonanceIcon.SetActive(slot.header.easyMode);
		overtimeIcon.SetActive(slot.header.reachMaxDaysPass);

		// The new-save row has no delete button, and autosaves cannot be deleted from here.
		btnClose.Visible(!slot.empty);
		btnClose.Enable(!isAutoSave);
		btnClose.SetClickMethod(ButtonDelete, slot.header.file);
		// A Load row loads on click. A Save row only becomes the target, which the Save button or
		// Enter then writes.
		if (isLoadMenu) slot.btnBox.onClick.AddListener(() => ButtonLoadGameSlot(slot));
		else if (isSaveMenu) slot.btnBox.onClick.AddListener(() => ButtonSaveGameSlot(slot));

		newInstance.transform.SetParent(menuContentHolder.transform);
		newInstance.transform.localPosition = new Vector3(0f, -row * slotHeight, 0f);
		newInstance.transform.localScale = Vector3.one;
		slot.instance = newInstance;
		slot.holder = holder;

		// The first line names the file and the kind of save. For the new-save row that line stays
		// blank.
		string text = (slot.empty ? "" : slot.header.file) + " " + (isAutoSave ? "(Autosave)" : "(Manual save)");
		string description = "";
		if (!slot.empty)
			description += text;
		description += "\n";
		// A node UID that cannot be found shows ? as the location.
		Node node = Node.FindByUID(slot.header.curNode);
		description += HighLight("Location: ") + (node ? node.GetLocationName() : "?") + " | " + game.calendar.FormatDate("y M d", slot.header.daystamp) + "\n";
		description += HighLight("Total Playtime: ") + String.FormatElapsedSeconds(slot.header.playtime) + " - " + Game.FormatDate(slot.header.timestamp, "MM/dd/yyyy HH:mm tt") + "\n";
		// In test builds, saves from a newer save version than GeneralSettings.SaveVersion are
		// drawn in red.
		if (Game.IsTest() && slot.header.version > GeneralSettings.SaveVersion) description = "<color=" + VisualTweak.VagrusRed + ">" + description + "</color>";

		textLeft.text = description;

		slot.textInput = holder.transform.Find("TextInput").GetComponent<TextInputUI>();
		// The new-save row shows the leader name in capitals, followed by the name input with the
		// default file name. The input is placed the name's width plus 30 to the right.
		if (isSaveMenu && slot.empty)
		{
			slot.textInput.Visible(true);
			slot.textInput.SetSubmitMethod(SubmitText);
			slot.textInput.UpdateText(TweakFunctions.GetDefaultSaveFileName());
			leaderNameText.text = game.leader.GetName().ToUpper();
			float offset = leaderNameText.preferredWidth + 30f;
			slot.textInput.SetRelativePosition(new Vector2(offset, 0f));
		}
		else slot.textInput.Visible(false);
	}
	/// <summary>
	/// Stores the file name as the leader name, a space and the typed text, so typing camp gives
	/// "&lt;leader name&gt; camp". The new-save row then becomes the target.
	/// </summary>
	void SubmitText(string filename)
	{
		if (emptySlot != null) emptySlot.header.file = game.leader.GetName() + " " + filename;
		saveSlot = emptySlot;
	}
	/// <summary>
	/// True when the name input of any built row, or of the new-save row, has focus. Rows whose box
	/// is gone are skipped.
	/// </summary>
	public bool IsInputSelected()
	{
		foreach (SaveGameSlot slot in saveGameSlots)
			if (slot.holder && slot.textInput && slot.textInput.IsSelected()) return true;
		if (emptySlot != null && emptySlot.textInput && emptySlot.textInput.IsSelected()) return true;
		return false;
	}
	/// <summary>
	/// The same scan as IsInputSelected, true when any of those inputs is empty.
	/// </summary>
	public bool IsInputEmpty()
	{
		foreach (SaveGameSlot slot in saveGameSlots)
			if (slot.holder && slot.textInput && slot.textInput.IsEmpty()) return true;
		if (emptySlot != null && emptySlot.textInput && emptySlot.textInput.IsEmpty()) return true;
		return false;
	}
	/// <summary>
	/// Ignores disabled rows. It closes the panel and hides the button column, title and Back
	/// before loading, so the menu shows no controls while the load runs.
	/// </summary>
	void ButtonLoadGameSlot(SaveGameSlot slot)
	{
		if (slot.header.disabled) return;

		Console.ClickLog("menu.ButtonLoadGameSlot");
		game.sound.ClickSfx();
		if (IsMenuOpen()) CloseMenu();
		ShowAllButtons(false);

		openMenuTitle.gameObject.SetActive(false);
		openMenuDescription.gameObject.SetActive(false);
		btnBack.gameObject.SetActive(false);
		DoLoadGameSlot(slot);
	}
	/// <summary>
	/// Only marks the row as the target; ClickSave does the writing.
	/// </summary>
	void ButtonSaveGameSlot(SaveGameSlot slot)
	{
		if (slot.header.disabled) return;

		Console.ClickLog("menu.ButtonSaveGameSlot");
		saveSlot = slot;
	}
	/// <summary>
	/// Resolves the full path and, if the file exists, asks for confirmation. fileToDelete carries
	/// the path to DeleteConfirm, which deletes the file and rebuilds the list at the same scroll
	/// position.
	/// </summary>
	void ButtonDelete(string file)
	{
		fileToDelete = game.saveGame.GetSaveFile(file);
		if (!File.Exists(fileToDelete))
		{
			UnityEngine.Debug.LogWarning("file not found: " + fileToDelete);
			return;
		}
		game.caravan.OpenVagrusMessageBoxUI(TextTemplate.GetText(TextTemplateType.MainMenu, "DeleteWarning"), TextTemplate.GetText(TextTemplateType.MainMenu, "DeleteWarningConfirm"), TextTemplate.GetText(TextTemplateType.MainMenu, "DeleteWarningCancel"), DeleteConfirm);
	}
	void DeleteConfirm()
	{
		Console.ClickLog("menu.DeleteConfirm");
		File.Delete(fileToDelete);
		UpdateSaveGameFilter();
	}

	/// <summary>
	/// Switches the game to loadMode first when one is set, so the load runs in the mode the list
	/// was filtered by. With a LoadingScreen, the load runs as a coroutine on that screen's
	/// component and so is not stopped by this menu's destruction. Without one, it runs
	/// synchronously.
	/// </summary>
	void DoLoadGameSlot(SaveGameSlot slot)
	{
		if (loadMode != GameMode.Unknown) Game.SetMode(loadMode);
		if (LoadingScreen.Instance != null)
		{
			LoadingScreen.Instance.gameObject.SetActive(true);
			LoadingScreen.Instance.StartCoroutine(game.saveGame.LoadAsync(slot.header.file));
		}
		else
		{
			game.saveGame.Load(slot.header.file);
		}
	}

	/// <summary>
	/// Writes the save, closes the panel and resumes through ButtonResume, which closes the menu
	/// only when Resume is enabled.
	/// </summary>
	void DoSaveGameSlot(SaveGameSlot slot)
	{
		game.saveGame.Save(slot.header.file);
		CloseMenu();
		ButtonResume();
	}
	/// <summary>
	/// Accepts null, so CloseMenu can pass emptySlot even when the Save panel built none.
	/// </summary>
	void DestroySaveGameBox(SaveGameSlot slot)
	{
		if (slot == null) return;
		Destroy(slot.instance);
		slot.instance = null;
	}
	void DestroyGameModeBox(GameModeSlot slot)
	{
		if (slot == null) return;
		Destroy(slot.instance);
		slot.instance = null;
	}
	void ShowAllButtons(bool show)
	{
		foreach (MenuButton mButton in menuButtons)
			ButtonShow(mButton.mmButton, show);
	}
	/// <summary>
	/// A hidden button counts as disabled, so while a panel hides the column every top-level
	/// handler returns at once.
	/// </summary>
	bool IsButtonEnabled(MMButton mmButton)
	{
		MenuButton button = GetButton(mmButton);
		if (button.button.IsVisible()) return button.button.IsEnabled();
		return false;
	}
	/// <summary>
	/// Every top-level handler follows one shape: return unless the button is usable, log the
	/// click, play the click sound, then act.
	/// </summary>
	void ButtonContinue()
	{
		if (!IsButtonEnabled(MMButton.Continue)) return;
		Console.ClickLog("menu.ButtonContinue");
		game.sound.ClickSfx();
		OpenMenu(MMButton.Continue);
	}
	/// <summary>
	/// Resume closes the whole menu through Kill.
	/// </summary>
	void ButtonResume()
	{
		if (!IsButtonEnabled(MMButton.Resume)) return;
		Console.ClickLog("menu.ButtonResume");
		game.sound.ClickSfx();
		Kill();
	}
	void ButtonNewGame()
	{
		if (!IsButtonEnabled(MMButton.NewGame)) return;
		Console.ClickLog("menu.ButtonNewGame");
		game.sound.ClickSfx();
		OpenMenu(MMButton.NewGame);
	}
	/// <summary>
	/// Starts a new game in the chosen mode. It marks the caravan as not loaded, closes the main
	/// menu through the caravan, and sets easy mode from slotidx (0 off, 1 on). On a disclaimer
	/// build it only moves the phase to NewGameQuote; otherwise it opens the campfire UI and starts
	/// the game there.
	/// </summary>
	void SelectGameMode(GameModeSlot slot)
	{
		Console.ClickLog("menu.SelectGameMode");
		game.caravan.loaded = false;
		game.sound.ClickSfx();
		game.caravan.CloseUI(MenuType.MainMenu);
		if (slot.slotidx == 0)
		{
			Game.SetEasyMode(false);
		}
		if (slot.slotidx == 1)
		{
			Game.SetEasyMode(true);
		}
		if (Game.build.Disclaimer)
		{
			//show disclaimer
			Game.phase = GamePhase.NewGameQuote;
			return;
		}
		game.caravan.OpenUI(MenuType.CampFire);
		game.caravan.campFireUI.StartGame();
	}
	void ButtonLoadGame()
	{
		if (!IsButtonEnabled(MMButton.LoadGame)) return;
		Console.ClickLog("menu.ButtonLoadGame");
		game.sound.ClickSfx();
		OpenMenu(MMButton.LoadGame);
	}
	void ButtonSaveGame()
	{
		if (!IsButtonEnabled(MMButton.SaveGame)) return;
		Console.ClickLog("menu.ButtonSaveGame");
		game.sound.ClickSfx();
		OpenMenu(MMButton.SaveGame);
	}
	void ButtonOptions()
	{
		if (!IsButtonEnabled(MMButton.Options)) return;
		Console.ClickLog("menu.ButtonOptions");
		game.sound.ClickSfx();
		OpenMenu(MMButton.Options);
	}
	void ButtonCredits()
	{
		if (!IsButtonEnabled(MMButton.Credits)) return;
		Console.ClickLog("menu.ButtonCredits");
		game.sound.ClickSfx();
		OpenMenu(MMButton.Credits);
	}
	void ButtonExtras()
	{
		if (!IsButtonEnabled(MMButton.Extras)) return;
		Console.ClickLog("menu.ButtonExtras");
		game.sound.ClickSfx();
		OpenMenu(MMButton.Extras);
	}
	void ButtonQuit()
	{
		if (!IsButtonEnabled(MMButton.QuitGame)) return;
		Console.ClickLog("menu.ButtonQuit");
		game.sound.ClickSfx();
		Game.Exit();
	}
	void ButtonExitToMainMenu()
	{
		if (!IsButtonEnabled(MMButton.ExitToMainMenu)) return;
		Console.ClickLog("menu.ButtonExitToMainMenu");
		game.sound.ClickSfx();
		game.ExitToMainMenu();
	}
	void ButtonBack()
	{
		Console.ClickLog("menu.ButtonBack");
		game.sound.ClickSfx();
		CloseMenu();
	}
	void ButtonOpenSaveFolder()
	{
		// The folder opens through the shell, as Process.Start(path) did on Unity's runtime.
		Process.Start(new ProcessStartInfo(SaveGame.GetSaveDir().TrimEnd(new char[] { '\\', '/' })) { UseShellExecute = true });
	}
	/// <summary>
	/// Destroys the current rows and rebuilds the Load panel. OpenLoadMenu reads the toggle's isOn
	/// itself.
	/// </summary>
	void ButtonFilterDissonanceSaves(bool filterToDissonance)
	{
		foreach (SaveGameSlot slot in saveGameSlots) DestroySaveGameBox(slot);
		OpenLoadMenu();
	}
	/// <summary>
	/// Top means no UI has taken a sorting order after this one, and neither the console nor the
	/// bug report is open.
	/// </summary>
	public bool IsTop() { return canvas.sortingOrder == BaseUI.order - 1 && !Console.open && !BugReport.open; }
	/// <summary>
	/// Handles clicks on links in the instructions text, only while no panel is open. The link id
	/// under the pointer is matched against the ids written into the text in FindComponents. An
	/// empty id returns silently, and an id without a case only plays the click sound.
	/// </summary>
	void CheckLinkClick()
	{
		if (curMenu != MMButton.None) return;
		string link = RichText.GetHoverLink(wipBlock);
		if (link.Length == 0) return;
		game.sound.ClickSfx();
		switch (link)
		{
			case "steam": Application.OpenURL(Game.steamURL); break;
			case "gog": Application.OpenURL(Game.gogURL); break;
			case "fig": Application.OpenURL(Game.figURL); break;
			case "discord": Application.OpenURL(Game.discordURL); break;
			case "steamroadmap": Application.OpenURL(Game.steamroadmapURL); break;
			case "gogroadmap": Application.OpenURL(Game.gogroadmapURL); break;
			case "figroadmap": Application.OpenURL(Game.figroadmapURL); break;
		}
	}
	/// <summary>
	/// Per-frame input. It reveals the canvas, hides the instructions under panels, handles Enter
	/// in the Save panel, link clicks and hotkeys, then calls Refresh. Every hotkey that calls Kill
	/// returns at once, because the component is being destroyed.
	/// </summary>
	void Update()
	{
		if (instance == null || instance.GetComponent<CanvasGroup>() == null)
		{
			UnityEngine.Debug.LogWarning("instance == null or instance.GetComponent<CanvasGroup>() == null during mainmenuUI update");
			return;
		}
		// Raises the alpha that Awake set to 0.
		instance.GetComponent<CanvasGroup>().alpha = 1f;

		instructionsHolder.SetActive(!IsMenuOpen());

		// Enter in the Save panel acts like the Save button, whose enabled state is refreshed
		// every frame from IsSaveButtonEnabled.
		if (Game.IsVanilla() && curMenu == MMButton.SaveGame)
		{
			buttonSave.Enable(IsSaveButtonEnabled());
			if (Game.GetKeyDownSafe(KeyCode.Return))
			{
				Console.KeyLog("menu.EnterKey");
				ClickSave();
			}
		}

		if (Input.GetMouseButtonDown(0) && game.IsMouseOverUI(instance)) CheckLinkClick();
		// In game, pressing the Load key while the Load panel is open, or the Help key while
		// Options is open, closes the whole menu.
		if (IsTop() && Game.GetKeyDownSafe(KeyType.LoadGame) && curMenu == MMButton.LoadGame && Game.phase != GamePhase.MainMenu)
		{
			Console.KeyLog("menu.LoadGame");
			Kill();
			return;
		}
		else if (IsTop() && Game.GetKeyDownSafe(KeyType.Help) && curMenu == MMButton.Options && Game.phase != GamePhase.MainMenu)
		{
			Console.KeyLog("menu.keybindings");
			Kill();
			return;
		}
		else if (IsTop() && (Game.IsEscapeSafe(true) || Game.GetKeyDownSafe(KeyType.MainMenu)))
		{
			Console.KeyLog("menu.ESC");
			if (IsMenuOpen()) CloseMenu();
			else if (!fromstart && IsButtonEnabled(MMButton.Resume))
			{
				Kill();
				return;
			}
		}
		Refresh();
	}

	/// <summary>
	/// Animates the background every frame and, once initialized, also runs the ease-in, the filter
	/// button state, the scroller, the deferred requests and the hover highlights. Each layer's x
	/// is speed × time × scaleFactor, wrapped at a per-layer period that is also scaled, plus a
	/// fixed offset. At time 100 and scale 1, the back clouds are at 11 × 100 = 1100, wrapped at
	/// 3122, plus -500, giving x = 600.
	/// </summary>
	void Refresh()
	{

		// update background animations
		cloudbackoffset = cloudbackSpeed * Time.time * canvas.scaleFactor % (3122f * canvas.scaleFactor);
		cloudfrontoffset = cloudfrontSpeed * Time.time * canvas.scaleFactor % (3122f * canvas.scaleFactor);
		dustbackoffset = dustbackSpeed * Time.time * canvas.scaleFactor % (3617f * canvas.scaleFactor);
		dustfrontoffset1 = dustfrontSpeed1 * Time.time * canvas.scaleFactor % (3840f * canvas.scaleFactor);
		// The second front dust layer starts 1620 further along its cycle than the other layers.
		dustfrontoffset2 = (1620f + dustfrontSpeed2 * Time.time * canvas.scaleFactor) % (3840f * canvas.scaleFactor);

		// The light flickers as the product of four sines at different speeds, each factor between
		// 0.4 and 1. Alpha therefore stays between about 0.017 and 0.65.
		float randomness1 = 0.7f + 0.3f * Mathf.Sin(Time.time * 0.23f);
		float randomness2 = 0.7f + 0.3f * Mathf.Sin(Time.time * 0.39f);
		float randomness3 = 0.7f + 0.3f * Mathf.Sin(Time.time * 0.79f);
		float randomness4 = 0.7f + 0.3f * Mathf.Sin(Time.time * 1.23f);
		float lightAlpha = 0.65f * randomness1 * randomness2 * randomness3 * randomness4;
		menuFrontLight.color = new Color(1f, 1f, 1f, lightAlpha);
		menuCloudBack.transform.position = new Vector3(cloudbackoffset + cloudfixoffset * canvas.scaleFactor, menuCloudBackOrigPos.y, 0f);
		menuCloudFront.transform.position = new Vector3(cloudfrontoffset + cloudfixoffset * canvas.scaleFactor, menuCloudFrontOrigPos.y, 0f);
		menuDustBack.transform.position = new Vector3(dustbackoffset + dustfixoffset * canvas.scaleFactor, menuDustBackOrigPos.y, 0f);
		menuDustFront1.transform.position = new Vector3(dustfrontoffset1 + dustfixoffset * canvas.scaleFactor, menuDustFrontOrigPos1.y, 0f);
		menuDustFront2.transform.position = new Vector3(dustfrontoffset2 + dustfixoffset * canvas.scaleFactor, menuDustFrontOrigPos2.y, 0f);

		if (initialized)
		{
			UpdateMenuEase();
			UpdateLoadMenu();
			// The scroller and the deferred requests wait until the ease-in ends, so they only
			// start with the holder in place.
			if (easeComplete || !menuEase)
			{
				scroller.Update();
				if (openloadmenu)
				{
					openloadmenu = false;
					ButtonLoadGame();
				}
				// The keys request goes through ButtonOptions, which builds the general tab. It
				// then selects tab 5 and rebuilds the content as the key table.
				if (openKeysMenu)
				{
					openKeysMenu = false;
					ButtonOptions();
					buttonOptionsTab1.Select(false);
					buttonOptionsTab2.Select(false);
					buttonOptionsTab3.Select(false);
					buttonOptionsTab4.Select(false);
					buttonOptionsTab5.Select(true);
					OpenOptionsTabKeys();
				}
			}
			UpdateHover();
		}
	}

	/// <summary>
	/// The filter buttons show only on vanilla builds while the Load panel is open. Their enabled
	/// state follows which modes have saves.
	/// </summary>
	void UpdateLoadMenu()
	{
		bool isLoadMenu = curMenu == MMButton.LoadGame;
		bool showButtons = Game.build.IsVanilla() && isLoadMenu;
		buttonPrologue.Visible(showButtons);
		buttonVanilla.Visible(showButtons);
		if (showButtons)
		{
			buttonPrologue.Enable(hasPrologueSave);
			buttonVanilla.Enable(hasVanillaSave);
		}
	}
	/// <summary>
	/// Moves the holder's x toward its original x with SmoothDamp. Within 1 unit it snaps there and
	/// sets easeComplete. Only x changes; y keeps its current value.
	/// </summary>
	void UpdateMenuEase()
	{
		if (menuEase)
		{
			float menueasespeed = 0f;
			if (Mathf.Abs(menueaseX - menuHolderOrigPos.x) < 1f)
			{
				menueaseX = menuHolderOrigPos.x;
				easeComplete = true;
			}
			else
				menueaseX = Mathf.SmoothDamp(menueaseX, menuHolderOrigPos.x, ref menueasespeed, 0.02f);
			menuHolder.transform.position = new Vector3(menueaseX, menuHolder.transform.position.y, 0f);
		}
	}
	/// <summary>
	/// Sets highlights and clickability every frame. In an active Save panel, the new-save row is
	/// highlighted and cannot be clicked while it is the target or a name input has focus. Among
	/// the saved rows, the target is highlighted and cannot be clicked again. In the Load panel
	/// only disabled rows are unclickable and none are highlighted. Game mode boxes highlight while
	/// the pointer is over them, with a margin of 2.
	/// </summary>
	void UpdateHover()
	{
		bool isSaveMenu = curMenu == MMButton.SaveGame;
		bool isInputSelected = false;
		if (isSaveMenu && IsSaveContentEnabled())
		{
			isInputSelected = emptySlot == saveSlot || IsInputSelected();
			if (emptySlot != null)
			{
				emptySlot.btnBox.interactable = !isInputSelected;
				emptySlot.frame.SetActive(!isInputSelected);
				emptySlot.frameHover.SetActive(isInputSelected);
			}
		}

		bool isMouseOver = false;
		foreach (SaveGameSlot slot in saveGameSlots)
		{
			// Rows without a built box are skipped.
			if (!slot.holder) continue;

			if (curMenu == MMButton.LoadGame) slot.btnBox.interactable = !slot.header.disabled;
			else if (isSaveMenu)
			{
				slot.btnBox.interactable = !slot.header.disabled && slot != saveSlot;
				isMouseOver = !slot.header.disabled && slot == saveSlot && !isInputSelected;
			}
			slot.frame.SetActive(!isMouseOver);
			slot.frameHover.SetActive(isMouseOver);
		}

		foreach (GameModeSlot slot in gameModeSlots)
		{
			if (!slot.holder) continue;

			isMouseOver = Game.IsMouseOverObjectRect(canvas, slot.holder, 2f);
			slot.frame.SetActive(!isMouseOver);
			slot.frameHover.SetActive(isMouseOver);
		}
	}

	/// <summary>
	/// Closes the menu for good. It stops start-screen music or resumes paused tutorial narration,
	/// unpauses the camp shadow, and returns the sorting order. It kills the buttons and any key
	/// capture, destroys the canvas and this component, and clears the caravan's reference. Unity
	/// destroys at the end of the frame, so the lines after Destroy(this) still run, ending with a
	/// click on the current node when no dynamic UI is open.
	/// </summary>
	public void Kill()
	{
		if (keybindCover != null && keybindCover != null) keybindCover.SetActive(false);
		if (fromstart) game.sound.StopMusic();
		else if (game.caravan.IsOpenTutorialUI()) game.caravan.tutorialUI.ContinueNarrationSfx();
		if (game.map.campShadow) game.map.campShadow.Pause(false);
		BaseUI.DecreaseOrder();
		foreach (MenuButton mButton in menuButtons)
			mButton.Kill();
		if (Keybinding.IsListening)
		{
			Keybinding.IsListening = false;
			if (currentWaitForKeyCoroutine != null) StopCoroutine(currentWaitForKeyCoroutine);
		}
		Destroy(instance);
		Destroy(this);
		game.caravan.InvalidateUI();
		game.caravan.mainMenuUI = null;
		if (game.caravan.curNode && !game.caravan.IsOpenAnyDynamicUI(true)) game.caravan.curNode.Click();
	}

	/// <summary>
	/// Objects owned by the current button set, the open options tab, and the save and game mode
	/// lists. Each list is cleared or rebuilt by its Open method.
	/// </summary>
	List<MenuButton> menuButtons = new List<MenuButton>();
	List<MenuOption> menuOptions = new List<MenuOption>();
	List<SaveGameSlot> saveGameSlots = new List<SaveGameSlot>();
	List<GameModeSlot> gameModeSlots = new List<GameModeSlot>();

	/// <summary>
	/// Static, so every instance uses the same Game. Nothing in this class assigns it.
	/// </summary>
	public static Game game;
	GameObject prefab;
	GameObject instance;
	public Canvas canvas;
	GameObject menuHolder;
	GameObject buttonHolder;
	GameObject instructionsHolder;
	TextMeshProUGUI wipBlock;
	GameObject darkCover;
	GameObject backHolder;
	GameObject gameModePrefab;
	GameObject saveGameSlotPrefab;
	GameObject creditsPrefab;
	GameObject saveMenuPrefab;
	GameObject creditsInstance;
	GameObject saveMenuInstance;
	GameObject extrasPrefab;
	GameObject extrasInstance;
	GameObject menuCloudBack;
	GameObject menuCloudFront;
	GameObject menuDustBack;
	GameObject menuDustFront1;
	GameObject menuDustFront2;
	Image menuFrontLight;
	Vector3 menuHolderOrigPos;
	/// <summary>
	/// The holder's current x during the ease-in.
	/// </summary>
	float menueaseX;
	Vector3 menuCloudBackOrigPos;
	Vector3 menuCloudFrontOrigPos;
	Vector3 menuDustBackOrigPos;
	Vector3 menuDustFrontOrigPos1;
	Vector3 menuDustFrontOrigPos2;
	GameObject menuContentMask;
	GameObject menuContentHolder;
	Button btnBack;
	TextMeshProUGUI openMenuTitle;
	TextMeshProUGUI openMenuDescription;
	Button btnResetKeys;
	Button btnOpenSaveFolder;
	Toggle btnFilterDissonance;
	ButtonUI buttonPrologue;
	ButtonUI buttonVanilla;
	ButtonUI buttonSave;
	Transform optionsHeader;
	ButtonUI buttonOptionsTab1;
	ButtonUI buttonOptionsTab2;
	ButtonUI buttonOptionsTab3;
	ButtonUI buttonOptionsTab4;
	ButtonUI buttonOptionsTab5;

	float cloudbackoffset;
	float cloudfrontoffset;
	float dustbackoffset;
	float dustfrontoffset1;
	float dustfrontoffset2;
	/// <summary>
	/// Background speeds, in units per second of Time.time before scaling. cloudfixoffset also sets
	/// where the ease-in starts.
	/// </summary>
	const float cloudbackSpeed = 11f;
	const float cloudfrontSpeed = 42f;
	const float cloudfixoffset = -500f;
	const float dustbackSpeed = 63f;
	const float dustfrontSpeed1 = 107f;
	const float dustfrontSpeed2 = 221f;
	const float dustfixoffset = -1500f;
	const float disabledOpacity = 0.25f;
	/// <summary>
	/// Row pitch of save rows, which is also the per-row scroll height in OpenLoadMenu. Game mode
	/// boxes use the larger pitch below.
	/// </summary>
	const float slotHeight = 350f;
	const float gameModeSlotHeight = 520f;
	bool fromstart;
	bool initialized;
	bool menuEase;
	bool easeComplete;
	/// <summary>
	/// Deferred requests set by WillOpenLoadMenu and WillOpenKeysMenu and consumed in Refresh.
	/// </summary>
	bool openloadmenu;
	bool openKeysMenu;
	/// <summary>
	/// Stored by InitializeVanillaFilterButtons for UpdateLoadMenu.
	/// </summary>
	bool hasPrologueSave;
	bool hasVanillaSave;
	/// <summary>
	/// Static, so the chosen load filter outlives this menu. The next menu opens on the same mode
	/// unless that mode has no saves.
	/// </summary>
	static GameMode loadMode;

	/// <summary>
	/// The panel currently open, or None for the bare button column.
	/// </summary>
	MMButton curMenu;
	MenuOption masterVolumeOption;
	MenuOption musicVolumeOption;
	MenuOption sfxVolumeOption;
	MenuOption ambientVolumeOption;
	MenuOption narrationVolumeOption;
	MenuOption fontSizeOption;
	/// <summary>
	/// The last effects volume, compared to decide whether to play a sample click.
	/// </summary>
	float lastSfxVolume;

	/// <summary>
	/// saveSlot is the Save panel's target row and emptySlot its new-save row. CloseMenu clears
	/// both.
	/// </summary>
	SaveGameSlot saveSlot;
	SaveGameSlot emptySlot;
	GameModeSlot gameModeSlot;
	/// <summary>
	/// Path handed from ButtonDelete to DeleteConfirm.
	/// </summary>
	string fileToDelete;

	/// <summary>
	/// Ten button anchors are made, though each button set fills seven.
	/// </summary>
	const int NUM_BUTTON_HOLDERS = 10;
	const int NUM_OPTIONS_HOLDERS = 30;
	/// <summary>
	/// Pitches of the button column and the option lines, and the offset of the first option line
	/// from the top.
	/// </summary>
	const float buttonHolderGap = 110f;
	const float optionsHolderGap = 125f;
	const float OptionButtonOffsetStart = 40f;

	Scroller scroller;

	/// <summary>
	/// Set while a key capture coroutine runs, so panel changes, reset and Kill can stop it.
	/// </summary>
	Coroutine currentWaitForKeyCoroutine;
	GameObject keybindCover;

	/// <summary>
	/// Built on first use by InitResolutions and null until then.
	/// </summary>
	List<Resolution> availableResolutions;
}
