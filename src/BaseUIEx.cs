/*
 * Runs one shared settlement and caravan screen: a prefab loaded from Resources with caravan
 * panels (crew, cargo, character, role) on the left and settlement panels (story, market, mansio,
 * faction) on the right, each side switched by tab toggles. Initialize creates the instance once,
 * hands its panels to game.caravan and wires listeners; Show opens a requested panel and raises
 * the canvas sort order; Kill destroys the instance and clears those caravan references. Each
 * frame, Update compares the canvas order with the static order imported from BaseUI to decide
 * whether click blockers and tooltips are active, and refreshes which tabs are usable from
 * tutorial and node state. Closing goes through ButtonCloseLeft or the leave-settlement path,
 * which may run a leave event before the caravan departs.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Vagrus.Data;
using System;
using static BaseUI;
using Vagrus.UI;

/// <summary>
/// Only one instance is kept, in the static field, and the static members read through it. Show
/// dereferences it without a null check, so Initialize must run first; the IsOpen checks are
/// guarded by BaseVisibilityCheck instead.
/// </summary>
public class BaseUIEx : MonoBehaviour
{
	[SerializeField]
	private Transform container;

	/// <summary>
	/// Passed to WarningUI.Initialize on every Show.
	/// </summary>
	public WarningUIContainer warningContainer;

	/// <summary>
	/// When another canvas sits above this one, Update turns on the blocker over whichever side is
	/// currently active.
	/// </summary>
	[Header("Click deniers")]
	[SerializeField]
	private GameObject denierLeft;
	[SerializeField]
	private GameObject denierRight;

	[Header("Containers")]
	[SerializeField]
	private GameObject leftContainer;
	[SerializeField]
	private GameObject rightContainer;
	[SerializeField]
	private GameObject leftTabs;
	[SerializeField]
	private GameObject rightTabs;

	[Header("Tabs")]
	[SerializeField] private Toggle[] leftTabButtons;
	[SerializeField] private Toggle[] rightTabButtons;
	[SerializeField] private Button rightTabExit;

	[Header("Panels")]
	[SerializeField] private CrewUI crewUI;
	[SerializeField] private CargoUI cargoUI;
	[SerializeField] private Vagrus.UI.CharUI2 newCharUI;
	[SerializeField] private RoleUI roleUI;
	[SerializeField] private StoryUI storyUI;
	[SerializeField] private MansioUI mansioUI;
	[SerializeField] private MarketUI marketUI;
	[SerializeField] private FactionUI factionUI;
	[SerializeField] private StickyUI stickyUI;

	[Header("Settlement image")]
	[SerializeField] private GameObject settlementImageParent;
	[SerializeField] private Image settlementImage;
	[SerializeField] private Button settlementButton;

	[Header("Close Buttons")]
	[SerializeField] private ButtonUI closeButtonLeft;

	[Header("DEV")]
	[SerializeField] private GameObject debugBackground;
	[SerializeField] private GameObject debugLeftContainerBackground;
	[SerializeField] private GameObject debugRightContainerBackground;


	public static BaseUIEx Instance { get { return instance; } }
	public Button SettlementCloseButton { get { return rightTabExit; } }
	/// <summary>
	/// These tutorial accessors depend on that right-tab index mapping: 1 is market and 2 is
	/// mansio.
	/// </summary>
	public GameObject TutorialMarketButton { get { return rightTabButtons[1].gameObject; } }
	public GameObject TutorialMansioButton { get { return rightTabButtons[2].gameObject; } }

	private static BaseUIEx instance;

	/// <summary>
	/// Set once in Initialize and read by every static method here.
	/// </summary>
	public static Game game;
	/// <summary>
	/// Added at runtime in SetupComponents, so it is null until Initialize has created the
	/// instance.
	/// </summary>
	private Tooltip tooltip;
	private Canvas canvas;
	private CanvasGroup canvasGroup;

	public static void Initialize(Game game, bool openSettlement)
	{
		if (instance == null)
		{
			// The prefab is cloned only when no instance exists; later calls reuse it.
			instance = Instantiate(Resources.Load<BaseUIEx>("Caravan/BaseUI/BaseUI"));
			BaseUIEx.game = game;
			instance.canvas = instance.GetComponent<Canvas>();
			instance.canvasGroup = instance.GetComponent<CanvasGroup>();

			//Refresh references, as they are on new instance.
			game.caravan.crewUI = instance.crewUI;
			game.caravan.cargoUI = instance.cargoUI;
			game.caravan.roleUI = instance.roleUI;
			game.caravan.storyUI = instance.storyUI;
			game.caravan.mansioUI = instance.mansioUI;
			game.caravan.marketUI = instance.marketUI;
			game.caravan.factionUI = instance.factionUI;
			game.caravan.stickyUI = instance.stickyUI;

			// Copies the current static order into prevBaseOrder; this happens in both branches.
			instance.SaveBaseOrder();
			instance.SetupComponents();

			// An alpha of 0 makes BaseVisibilityCheck false, so every IsOpen check reports closed
			// until Show sets the alpha to 1.
			instance.canvasGroup.alpha = 0f;
		}
		else
		{
			instance.SaveBaseOrder();
		}


		// On first creation the alpha is 0, so IsOpenSettlementUI is false and the object is
		// always deactivated. On later calls it stays active only when a settlement panel is
		// visible and the caller asked to open the settlement.
		bool keepActive = IsOpenSettlementUI && openSettlement;
		if (!keepActive)
			instance.gameObject.SetActive(false);
	}

	public static void Kill(Game game)
	{
		if (instance != null)
		{
			// Unity defers Destroy to the end of the frame, so storyUI can still take
			// ShowLocation(false) below before its reference is cleared.
			Destroy(instance.gameObject);

			game.caravan.crewUI = null;
			game.caravan.cargoUI = null;
			game.caravan.roleUI = null;
			if (game.caravan.storyUI != null)
			{
				game.caravan.storyUI.ShowLocation(false);
				game.caravan.storyUI = null;
			}
			game.caravan.mansioUI = null;
			game.caravan.marketUI = null;
			game.caravan.factionUI = null;
			game.caravan.stickyUI = null;

			instance = null;
		}
	}

	public static void Show(MenuType menuType, bool openSettlement, int forcedOrder = -1)
	{
		// Computed before any panel changes. It is also true while the alpha is still 0, because
		// every check fails then.
		bool wasCompletelyClosed = !IsOpenCrewUI && !IsOpenCargoUI && !IsOpenCharUI && !IsOpenRoleUI && !IsOpenStoryUI && !IsOpenMansioUI && !IsOpenMarketUI && !IsOpenFactionUI && !IsOpenStickyUI;

		// Saves the sort order only once per camping stay. A value of -1 means nothing is saved,
		// and ButtonCloseLeft restores the saved order and resets it to -1.
		if (game.camp.campMode == CampMode.Settlement && instance.gameObject.activeSelf && orderBeforeCamping == -1)
			orderBeforeCamping = instance.canvas.sortingOrder;
		// forcedOrder takes priority. Otherwise a fresh open or a settlement request takes
		// GetIncrementOrder(20). Switching panels on a screen that is already open keeps its
		// current order.
		if (forcedOrder != -1)
			instance.canvas.sortingOrder = forcedOrder;
		else if (wasCompletelyClosed || openSettlement)
			instance.canvas.sortingOrder = GetIncrementOrder(20);

		if (wasCompletelyClosed)
			open = true;

		instance.gameObject.SetActive(true);
		instance.canvasGroup.alpha = 1f;
		instance.tooltip.useScaleFactor = true;

		WarningUI.Initialize("story", instance.tooltip, Instance.warningContainer, instance.gameObject);
		WarningUI.UpdateWarning();

		// Left cases select the tab directly. Right cases set the toggle first, which fires its
		// listener if the value changed, then call OnRightTabClicked so the setup also runs when
		// the toggle was already on. Only a fresh open hides the opposite side.
		switch (menuType)
		{
			case MenuType.Crew:
				Instance.OnLeftTabClicked(0);
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(false);
					instance.ShowLeftSide(true);
				}
				break;
			case MenuType.Cargo:
				Instance.OnLeftTabClicked(1);
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(false);
					instance.ShowLeftSide(true);
				}
				break;
			case MenuType.Character:
				Instance.OnLeftTabClicked(2);
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(false);
					instance.ShowLeftSide(true);
				}
				break;
			case MenuType.Role:
				Instance.OnLeftTabClicked(3);
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(false);
					instance.ShowLeftSide(true);
				}
				break;
			case MenuType.Story:
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(true);
					instance.ShowLeftSide(false);
				}
				instance.rightTabButtons[0].isOn = true;
				instance.OnRightTabClicked(0);
				break;
			case MenuType.Mansio:
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(true);
					instance.ShowLeftSide(false);
				}
				instance.rightTabButtons[2].isOn = true;
				instance.OnRightTabClicked(2);
				break;
			case MenuType.Market:
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(true);
					instance.ShowLeftSide(false);
				}
				instance.rightTabButtons[1].isOn = true;
				instance.OnRightTabClicked(1);
				break;
			case MenuType.Faction:
				if (wasCompletelyClosed)
				{
					instance.ShowRightSide(true);
					instance.ShowLeftSide(false);
				}
				instance.rightTabButtons[3].isOn = true;
				instance.OnRightTabClicked(3);
				break;
		}

		// Runs after the switch, so camping inside a settlement always ends with the right side
		// hidden, overriding the case above.
		if (game.camp.IsCamping() && game.camp.campMode == CampMode.Settlement)
			instance.ShowRightSide(false);

		if (openSettlement)
			instance.settlementImage.sprite = instance.storyUI.GetBackground();
	}

    public void SaveBaseOrder()
    {
        prevBaseOrder = order;
    }

    /// <summary>
    /// Only puts prevBaseOrder back to the -1 marker.
    /// </summary>
    public void RestoreBaseOrder()
    {
		int prev = prevBaseOrder;
        prevBaseOrder = -1;
    }

	/// <summary>
	/// Returns false when no instance exists or it is inactive. Example: with order 140 and
	/// sortingOrder 120, 120 &gt;= 120 holds, so this screen counts as top; with order 160 it does
	/// not.
	/// </summary>
	public static bool IsTop()
    {
		if (instance == null)
			return false;

		if (!instance.gameObject.activeInHierarchy)
			return false;
		else
			return instance.canvas.sortingOrder >= order - 20;
    }

	private void Update()
	{
		if (!IsTop())
        {
			// The blockers mirror container visibility, so a hidden side gets no blocker.
			denierLeft.SetActive(leftContainer.activeSelf);
			denierRight.SetActive(rightContainer.activeSelf);

			crewUI.tooltip.Enable(false);
			cargoUI.tooltip.Enable(false);
			roleUI.tooltip.Enable(false);
			storyUI.tooltip.Enable(false);
			mansioUI.tooltip.Enable(false);
			marketUI.tooltip.Enable(false);
			factionUI.tooltip.Enable(false);
        }
		else
        {
			denierLeft.SetActive(false);
			denierRight.SetActive(false);

			crewUI.tooltip.Enable(true);
			cargoUI.tooltip.Enable(true);
			roleUI.tooltip.Enable(true);
			storyUI.tooltip.Enable(true);
			mansioUI.tooltip.Enable(true);
			marketUI.tooltip.Enable(true);
			factionUI.tooltip.Enable(true);
		}

		// newCharUI counts as on top only while its own object is active as well.
		if (newCharUI != null)
			newCharUI.SetOnTopStatus(newCharUI.gameObject.activeSelf && IsTop());

		// The leave hotkey works only when this screen is top and the right tabs are showing.
		// During the prologue it also needs leave enabled by the tutorial.
		if (IsTop() && rightTabs.activeInHierarchy)
        {
            if (!Game.IsPrologueTutorial() || Tutorial.status.leaveEnabled)
            {
				if (Game.GetKeyDownSafe(KeyType.LeaveSettlement))
					ButtonCloseSettlement();
			}
        }

		// Outside the prologue, story and all left tabs are always usable. Market, mansio and
		// faction also require the current node to be a settlement with that service enabled.
		rightTabButtons[0].interactable = !Game.IsPrologueTutorial() || Tutorial.status.storyEnabled;
		rightTabButtons[1].interactable = (!Game.IsPrologueTutorial() || Tutorial.status.marketEnabled) && 
			game.caravan.curNode.IsMarketEnabled() && game.caravan.curNode.IsSettlement();
		rightTabButtons[2].interactable = (!Game.IsPrologueTutorial() || Tutorial.status.mansioEnabled) &&
			game.caravan.curNode.IsMansioEnabled() && game.caravan.curNode.IsSettlement();
		rightTabButtons[3].interactable = (!Game.IsPrologueTutorial() || Tutorial.status.factionEnabled) &&
			game.caravan.curNode.IsFactionEnabled() && game.caravan.curNode.IsSettlement();
		rightTabExit.interactable = !Game.IsPrologueTutorial() || Tutorial.status.leaveEnabled;

		leftTabButtons[0].interactable = !Game.IsPrologueTutorial() || Tutorial.status.crewEnabled;
		leftTabButtons[1].interactable = !Game.IsPrologueTutorial() || Tutorial.status.cargoEnabled;
		leftTabButtons[2].interactable = !Game.IsPrologueTutorial() || Tutorial.status.charEnabled;
		leftTabButtons[3].interactable = !Game.IsPrologueTutorial() || Tutorial.status.roleEnabled;

		WarningUI.UpdateWarning();

		// The hotkey text is rebuilt only when the caravan requests a refresh, so a rebinding
		// reaches the exit tooltip.
		if (game.caravan.IsNeedRefresh())
		{
			string desc = Tooltip.GetDescription("LeaveSettlementButton");
			String.Replace(ref desc, "%hotkey%", Keybinding.GetKeyCodeText(KeyType.LeaveSettlement, !Keybinding.IsUnassigned(KeyType.LeaveSettlement)));
			tooltip.UpdateLink("CloseSettlement", desc);
		}


		if (settlementImage)
        {
            // With the illustration camera setting at 2 or 3, a pan trigger fires only from the
            // "default" state, so a new pan starts after the previous one has returned to default.
            // Any other value forces "default". The early returns leave Update, which is harmless
            // because this is its last block.
            if (game.settings.pubSettings.eventIllustrationCamera == 2 || game.settings.pubSettings.eventIllustrationCamera == 3)
            {
				Animator anim = settlementImage.GetComponent<Animator>();

				if (!anim) return;
				if (!anim.GetCurrentAnimatorStateInfo(0).IsName("default")) return;
				if (!anim.GetCurrentAnimatorStateInfo(0).IsName("default")) return;
				// The integer overload of Random.Range excludes its maximum, so 0, 1 and 2 are
				// picked with equal chance.
				switch (UnityEngine.Random.Range(0, 3))
				{
					case 0:
						anim.SetTrigger("pan_1");
						break;
					case 1:
						anim.SetTrigger("pan_2");
						break;
					case 2:
						anim.SetTrigger("pan_3");
						break;
					default:
						anim.SetTrigger("pan_1");
						break;
				}
            }
            else
            {
				Animator anim = settlementImage.GetComponent<Animator>();
				if (anim) anim.SetTrigger("default");
			}
		}
	}

	private void ShowRightSide(bool visible)
	{
		rightContainer.SetActive(visible);
		rightTabs.SetActive(visible);
	}

	/// <summary>
	/// While cargo is in throw-out mode the left tabs stay hidden whatever visible is. Otherwise
	/// the settlement image takes the left side's place only when the right container is active.
	/// </summary>
	private void ShowLeftSide(bool visible)
	{
		leftContainer.SetActive(visible);
		closeButtonLeft.Enable(visible);
		if (IsOpenCargoUI && cargoUI.throwOutMode)
			leftTabs.SetActive(false);
		else
		{
			leftTabs.SetActive(visible);
			if (rightContainer.activeSelf)
				settlementImageParent.SetActive(!visible);
		}
	}

	/// <summary>
	/// Runs once per instance, from Initialize. All panels are activated here; tab clicks later
	/// narrow them down to one per side.
	/// </summary>
	private void SetupComponents()
	{
        leftContainer.SetActive(true);
		rightContainer.SetActive(true);

		debugBackground?.SetActive(false);
		debugLeftContainerBackground?.SetActive(true);
		debugRightContainerBackground?.SetActive(true);

		crewUI.gameObject.SetActive(true);
		cargoUI.gameObject.SetActive(true);
		roleUI.gameObject.SetActive(true);
		storyUI.gameObject.SetActive(true);
		mansioUI.gameObject.SetActive(true);
		marketUI.gameObject.SetActive(true);
		factionUI.gameObject.SetActive(true);
		stickyUI.gameObject.SetActive(true);

		// Each panel gets the same base order, BaseUI.BaseOrder plus 3.
		crewUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		cargoUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		roleUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		storyUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		mansioUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		marketUI.FindBaseComponents(BaseUI.BaseOrder + 3);
		factionUI.FindBaseComponents(BaseUI.BaseOrder + 3);

		closeButtonLeft.SetClickMethod(ButtonCloseLeft);
		settlementButton.onClick.AddListener(() => storyUI.ShowLocation(true));

		// Paging wraps around. With three characters, previous from index 0 goes to 2 and next
		// from index 2 goes to 0. With one character or none, only the click sound plays.
		newCharUI.OverridePagingButtons(() =>
		{
			Game.game.sound.ClickSfx();
			if (Game.game.caravan.characters.Count > 1)
			{
				Caravan.charIndex--;
				if (Caravan.charIndex < 0)
					Caravan.charIndex = Game.game.caravan.characters.Count - 1;
				newCharUI.ApplyCharacter(Game.game.caravan.characters[Caravan.charIndex], false);
			}
		}
		, () =>
		{
			Game.game.sound.ClickSfx();
			if (Game.game.caravan.characters.Count > 1)
			{
				Caravan.charIndex++;
				if (Caravan.charIndex >= Game.game.caravan.characters.Count)
					Caravan.charIndex = 0;
				newCharUI.ApplyCharacter(Game.game.caravan.characters[Caravan.charIndex], false);
				if (Game.IsPrologueTutorial())
					Game.game.caravan.ShowTutorialGear();
			}
		}
		);

		// Created before the AddLink below and before Show sets useScaleFactor on it.
		tooltip = gameObject.AddComponent<Tooltip>();

		string desc = Tooltip.GetDescription("LeaveSettlementButton");
		String.Replace(ref desc, "%hotkey%", Keybinding.GetKeyCodeText(KeyType.LeaveSettlement, !Keybinding.IsUnassigned(KeyType.LeaveSettlement)));
		tooltip.AddLink("ExitButton", "CloseSettlement", desc, Instance.gameObject, rightTabExit.gameObject, true);
		Tooltip.ActivatePage("ExitButton", true);


		// value copies i so that each closure keeps its own index instead of the loop's final
		// value.
		for (int i = 0; i < 4; i++)
		{
			int value = i;
			leftTabButtons[i].onValueChanged.AddListener((bool isOn) =>
			{
				if (isOn) OnLeftTabClicked(value);
			});
		}

		for (int i = 0; i < rightTabButtons.Length; i++)
		{
			int value = i;
			rightTabButtons[i].onValueChanged.AddListener((bool isOn) =>
			{
				if (isOn) OnRightTabClicked(value);
			});
		}

		// Index 4 is reserved for the exit button, which OnRightTabClicked treats as leaving the
		// settlement.
		rightTabExit.onClick.AddListener(() => OnRightTabClicked(4));
	}

    /// <summary>
    /// The non-silent form plays the paper sound.
    /// </summary>
    public void OnLeftTabClicked(int tabIndex)
    {
		OnLeftTabClicked(tabIndex, false);
    }

    public void OnLeftTabClicked(int tabIndex, bool silent)
	{
		// Invalidates the caravan UI, then shows the left side and activates only the panel
		// matching tabIndex.
		game.caravan.InvalidateUI();

        ShowLeftSide(true);


        crewUI.gameObject.SetActive(tabIndex == 0);
		cargoUI.gameObject.SetActive(tabIndex == 1);
		newCharUI.gameObject.SetActive(tabIndex == 2);
		roleUI.gameObject.SetActive(tabIndex == 3);
		if (!silent)
			game.sound.PaperSfx();

		if (tabIndex == 0)
			crewUI.SelectTab();
		else if (tabIndex == 1)
			cargoUI.SelectTab();
		else if (tabIndex == 2)
		{
			if (Game.IsPrologueTutorial())
				game.caravan.ShowTutorialCharacter();

			// With no characters, null is passed, which avoids a modulo by zero. The modulo keeps
			// a stale charIndex in range; for example, 5 with 3 characters shows index 2.
			if (game.caravan.characters.Count == 0)
				newCharUI.ApplyCharacter(null);
			else
				newCharUI.ApplyCharacter(game.caravan.characters[Caravan.charIndex % game.caravan.characters.Count]);

		}
		else if (tabIndex == 3)
			roleUI.SelectTab();

		// Setting isOn raises onValueChanged, so the listener from SetupComponents calls back into
		// this method with the same index, this time not silent.
		if (!leftTabButtons[tabIndex].isOn) //fix for cargo trade raid error
			leftTabButtons[tabIndex].isOn = true;
	}

	public void OnRightTabClicked(int tabIndex)
	{
		if (tabIndex == 4) //Exit button
        {
			ButtonCloseRight();
			return;
        }

		storyUI.gameObject.SetActive(tabIndex == 0);
		marketUI.gameObject.SetActive(tabIndex == 1);
		mansioUI.gameObject.SetActive(tabIndex == 2);
		factionUI.gameObject.SetActive(tabIndex == 3);

		// Story hides the left side. Market and faction pair with cargo and mansio pairs with
		// crew; each is opened silently.
		if (tabIndex == 0)
		{
			ShowLeftSide(false);
			closeButtonLeft.Enable(false);
			storyUI.SelectTab();
		}
		else if (tabIndex == 1)
		{
			marketUI.SelectTab();
			ShowRightSide(true);
			OnLeftTabClicked(1, true); //make sure we are showing cargoUI
		}
		else if (tabIndex == 2)
		{
			mansioUI.SelectTab();
			ShowRightSide(true);
			OnLeftTabClicked(0, true); //make sure we are showing crewUI
		}
		else if (tabIndex == 3)
		{
			factionUI.SelectTab();
			ShowRightSide(true);
			OnLeftTabClicked(1, true); //make sure we are showing cargoUI
		}

		if (!rightTabButtons[tabIndex].isOn) //fix for cargo trade raid error
			rightTabButtons[tabIndex].isOn = true;
	}

    #region Cargo Throw Out
    /// <summary>
    /// Snapshot taken by SetThrowOutMode(true) and restored on exit. Both stay false if the screen
    /// was inactive when throw-out began.
    /// </summary>
    bool toWasRightOpen;
	bool toWasLeftOpen;

	public void SetThrowOutMode(bool enabled, Game game)
    {
		if (enabled) //we want to enter throwout
        {
			// Remember what tabs was open for return when it's over.
			if (instance.gameObject.activeInHierarchy)
            {
				toWasRightOpen = rightContainer.activeSelf;
				toWasLeftOpen = leftContainer.activeSelf;
            }
            else
            {
				toWasRightOpen = false;
				toWasLeftOpen = false;
            }

			// Only the tabs and the right container are hidden; the left container keeps its state
			// for the cargo view.
			leftTabs.SetActive(false);
			rightTabs.SetActive(false);
			rightContainer.SetActive(false);
        }
        else //we want to close throwout
        {
            rightContainer.SetActive(toWasRightOpen);
            leftContainer.SetActive(toWasLeftOpen);

            // Left tabs always reappear on exit; right tabs reappear only if the right side was
            // open before.
            leftTabs.SetActive(true);
			rightTabs.SetActive(toWasRightOpen);

            // If there's no tabs to show close everything.
            // Also don't close main UI if that's Cargo UI. It's last request from catch-up quest.
            if (!toWasLeftOpen && !toWasRightOpen && !CargoUI.ThrowOutWasUserInitiated)
				ButtonCloseLeft();

		}
	}
    #endregion

	public void ButtonCloseLeft()
	{
		// Either branch that keeps the screen open hides a single side: in a settlement, or with
		// the right side up while not camping.
		if (game.caravan.InSettlement() || (rightContainer.activeSelf && !game.camp.IsCamping()))
		{
			// When camping in a settlement, the right side comes back. The 20 removed here matches
			// the 20 passed to GetIncrementOrder in Show, and the sort order saved in Show is
			// restored and its marker reset.
			if (game.camp.IsCamping() && game.camp.campMode == CampMode.Settlement)
			{
				ShowRightSide(true);
				DecreaseOrder(20);
				instance.canvas.sortingOrder = orderBeforeCamping;
				orderBeforeCamping = -1;
			}
			else if (leftContainer.activeSelf)
			{
				ShowLeftSide(false);
				closeButtonLeft.Enable(false);
			}
		}
		else
		{
			// Otherwise closing the left side closes the whole screen and opens the mini caravan
			// view instead.
			if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("CharacterPerks"))
            {
				game.caravan.tutorialUI.FadeKill();
				Tutorial.status.mapLeaderEnabled = true;
			}
			stickyUI.Close(true);
			game.caravan.OpenUI(MenuType.MiniCaravan);
			instance.gameObject.SetActive(false);
		}
		// Invalidates the caravan UI in every branch.
		game.caravan.InvalidateUI();
	}

	private void ButtonCloseRight() => ButtonCloseSettlement();

	private void ButtonCloseSettlement()
	{
        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("MarketMetal"))
            game.caravan.tutorialUI.FadeKill();

        Console.ClickLog("settlement.Leave");
        game.sound.LeaveSettlementSfx();
        // If a leave event was found, it receives LeaveEventCallBack to run later and only the
        // sticky panel closes now; otherwise departure runs right away.
        if (!GetLeaveEvent())
            LeaveEventCallBack();
        else
            stickyUI.Close(false);
    }

    private void LeaveEventCallBack()
    {
        // An event can set staySettlementFromEvent, which keeps the caravan in the settlement and
        // the screen open.
        if (game.caravan.staySettlementFromEvent)
            return;
        instance.gameObject.SetActive(false);
        game.caravan.LeaveSettlement();
    }
    private bool GetLeaveEvent()
    {
        // Picks a normal-category city leave event for the current node; the truthiness check
        // below handles the case where none is found.
        GameEvent gameEvent = GameEvent.PickEvent(game.caravan.curNode, EventOccurrence.City, CityEventType.Leave, EventCategory.Normal);
        if (gameEvent)
        {
            GameEvent.TriggerNewEvent(gameEvent, game.caravan.curNode, LeaveEventCallBack);
            return true;
        }
        return false;
    }

	#region Checks
	/// <summary> Do best effort to check if any base UI is visible. Only used by console commands. </summary>
	private static bool BaseVisibilityCheck()
	{
		if (instance != null)
		{
			// Uses the alpha because Initialize hides the screen by setting it to 0 rather than
			// only by deactivating it; an open bug report also counts as not visible.
			bool alpha = instance.canvasGroup.alpha > 0;
			return alpha && !BugReport.open;
		}

		return false;
	}
	/// <summary>
	/// Settlement panels sit on the right side and caravan panels on the left.
	/// </summary>
	public static bool IsOpenSettlementUI { get => (IsOpenStoryUI || IsOpenMansioUI || IsOpenMarketUI || IsOpenFactionUI); }
	public static bool IsOpenCaravanUI { get => (IsOpenCrewUI || IsOpenCargoUI || IsOpenCharUI || IsOpenRoleUI); }
	public static bool IsOpenCrewUI { get => BaseVisibilityCheck() && instance.crewUI.gameObject.activeInHierarchy; }
	public static bool IsOpenCargoUI { get => BaseVisibilityCheck() && instance.cargoUI.gameObject.activeInHierarchy;  }
	public static bool IsOpenCharUI { get => BaseVisibilityCheck() && instance.newCharUI.gameObject.activeInHierarchy; }
	/// <summary>
	/// The perk view is a sub-state of the character panel and needs that panel visible.
	/// </summary>
	public static bool IsOpenPerkUI { get => BaseVisibilityCheck() && instance.newCharUI.gameObject.activeInHierarchy && instance.newCharUI.IsOpenPerkUI(); }
	public static bool IsOpenRoleUI { get => BaseVisibilityCheck() && instance.roleUI.gameObject.activeInHierarchy; }
	public static bool IsOpenStoryUI { get => BaseVisibilityCheck() && instance.storyUI.gameObject.activeInHierarchy; }
	public static bool IsOpenMansioUI { get => BaseVisibilityCheck() && instance.mansioUI.gameObject.activeInHierarchy; }
	public static bool IsOpenMarketUI { get => BaseVisibilityCheck() && instance.marketUI.gameObject.activeInHierarchy;  }
	public static bool IsOpenFactionUI { get => BaseVisibilityCheck() && instance.factionUI.gameObject.activeInHierarchy; }
	public static bool IsOpenStickyUI { get => BaseVisibilityCheck() && instance.gameObject.activeInHierarchy;  }
	/// <summary>
	/// Throw-out counts as open only while the cargo panel itself is visible.
	/// </summary>
	public static bool IsOpenThrowOutUI { get => IsOpenCargoUI && instance.cargoUI.throwOutMode; }
	#endregion

	/// <summary>
	/// -1 marks that no base order is saved.
	/// </summary>
	private int prevBaseOrder = -1;
	/// <summary>
	/// Static so that it lasts across Show calls; -1 means no order was saved before camping.
	/// </summary>
	private static int orderBeforeCamping = -1;
}
