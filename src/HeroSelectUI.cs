/*
 * Runs the screen for picking which caravan characters fill a HeroSelect step. Initialize fills a
 * list of fixed slot circles and a pool of circles built from the caravan's characters. It
 * registers static callbacks and predicates on CompanionCircle that decide which circles are
 * excluded or required and what happens on selection. Each selection is mirrored into
 * game.caravan.heroselects. Update re-checks the selection against the step's min, max, include
 * and exclude rules every frame, and Kill tears the screen down and reports choiceIdx through the
 * stored callback.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine.UI;
using Vagrus.UI;

public class HeroSelectUI : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance and read through game.caravan throughout, so it must be assigned
	/// before Initialize runs.
	/// </summary>
	public static Game game;

	[Header("Text")]
	public TextMeshProUGUI infoRow;
	public TextMeshProUGUI confirmButtonText;

	[Header("Buttons")]
	public Button buttonConfirm;
	public Button buttonAutoFill;
	public Button buttonRefresh;
	public Button buttonCharUIClose;

	[Header("Holders")]
	public GameObject companionSelection;
	public GameObject companionPool;

	[Header("Images")]
	public Image infoFrame;

	[Header("Sprites")]
	public Sprite LimitFrame;
	public Sprite LimitFrameMin;

	[Header("Other")]
	public Tooltip tooltip;
	public CompanionCircle dragDummy;
	public CharUI2 CharacterUI;
	public Canvas canvas;

	[Header("Prefabs")]
	public GameObject companionCirclePrefab;

	List<Character> characters = new List<Character>();
	List<CompanionCircle> heroCircles = new List<CompanionCircle>();
	List<CompanionCircle> companionCircles = new List<CompanionCircle>();

	[NonSerialized]
	public Canvas heroHolderCanvas;

	/// <summary>
	/// Position in CompanionCircle.poolCircles of the character shown in CharacterUI, used by the
	/// paging buttons.
	/// </summary>
	int charIndex;
	HeroSelect heroSelect;
	Func<int, bool> choiceCallback;
	int choiceIdx;
	/// <summary>
	/// Last character applied to CharacterUI; clicking the same character again closes the panel
	/// instead of reloading it.
	/// </summary>
	Character previousCharacter;

	public void Initialize(HeroSelect heroSelect, Func<int, bool> choiceCallback, int choiceIdx)
	{
		Tooltip.ActivatePage("heroselect", true);

		this.heroSelect = heroSelect;
		this.choiceCallback = choiceCallback;
		this.choiceIdx = choiceIdx;

		CompanionCircle.ResetDrag();

		// Must come before the pool loop below, which builds one circle per entry of characters.
		CharactersChanged();

		// Slots are looked up by name, Select1 up to MaxHeroSelect. With MaxHeroSelect 4 and
		// heroSelect.max 2, Select3 and Select4 are marked EmptyNotAvailable.
		for (int i = 1; i <= GeneralSettings.MaxHeroSelect; i++)
		{
			string circleName = "Select" + i;
			var circle = companionSelection.transform.Find(circleName).gameObject.GetComponent<CompanionCircle>();
			circle.SetCharacter(null);
			circle.canvas = canvas;

			if (i > heroSelect.max)
			{
				circle.SetState(CircleState.EmptyNotAvailable);
			}
			circle.AddTooltip(tooltip, "heroselect", "Select" + i, "", canvas.gameObject);
			heroCircles.Add(circle);
		}

		CompanionCircle.SetHamburgerCallback(OpenCharacterUI);

		for (int i = 0; i < characters.Count; i++)
		{
			var circle = Instantiate(companionCirclePrefab, companionPool.transform).GetComponent<CompanionCircle>();
			circle.SetCharacter(characters[i]);
			circle.canvas = canvas;

			string tooltipText = GetCircleTooltip(circle);
			circle.AddTooltip(tooltip,
				"heroselect",
				"CompPool" + circle.GetCharacter().GameName(),
				tooltipText,
				canvas.gameObject);

			companionCircles.Add(circle);
		}

		CompanionCircle.SetCharacterSelectCallback(OnCharacterSelected);
		// A pool circle is excluded when its character is not deployable or matches
		// heroSelect.exclude by airtableUID. It is also excluded when the caravan already holds
		// hero selections that do not include it. That last rule reads heroselects when the
		// predicate runs, and InitializeHeroes clears that list just below.
		CompanionCircle.SetExcludedCharacters((CompanionCircle circle) =>
		{
			if (!circle.GetCharacter().GetGameCharacter().IsDeployable()) return true;

			foreach (var character in heroSelect.exclude)
			{
				if (circle.GetCharacter().airtableUID == character.airtableUID)
					return true;
			}

			if (game.caravan.heroselects.Count > 0)
			{
				bool alreadySelected = false;
				foreach (var selectedChar in game.caravan.heroselects)
				{
					if (circle.GetCharacter().airtableUID == selectedChar.character.airtableUID)
						alreadySelected = true;
				}

				return !alreadySelected;
			}

			return false;
		});

		InitializeHeroes();

		// A circle counts as required when its character's airtableUID matches an entry of
		// heroSelect.include.
		CompanionCircle.SetIncludedCharacters((CompanionCircle circle) =>
		{
			foreach (var character in heroSelect.include)
			{
				if (circle.GetCharacter().airtableUID == character.airtableUID)
					return true;
			}
			return false;
		});

		CompanionCircle.SetDragDummy(dragDummy);
		CompanionCircle.EnableDrag(true);

		if (CharacterUI)
		{
			buttonCharUIClose.onClick.RemoveAllListeners();
			buttonCharUIClose.onClick.AddListener(CloseCharacterUI);
			// Previous and next step charIndex through poolCircles with wraparound. With 3
			// circles, previous from 0 goes to 2 and next from 2 goes to 0. With fewer than two
			// circles only the click sound plays.
			CharacterUI.OverridePagingButtons(() =>
			{
				Game.game.sound.ClickSfx();
				if (CompanionCircle.poolCircles.Count > 1)
				{
					charIndex--;
					if (charIndex < 0)
						charIndex = CompanionCircle.poolCircles.Count - 1;

					CharacterUI.ApplyCharacter(CompanionCircle.poolCircles[charIndex].GetCharacter().GetGameCharacter(), false, false, false);
				}
			}, () =>
			{
				Game.game.sound.ClickSfx();
				if (CompanionCircle.poolCircles.Count > 1)
				{
					charIndex++;
					if (charIndex >= CompanionCircle.poolCircles.Count)
						charIndex = 0;

					CharacterUI.ApplyCharacter(CompanionCircle.poolCircles[charIndex].GetCharacter().GetGameCharacter(), false, false, false);
				}
			});
		}

		// Builds pool tooltips only after the callbacks and predicates above are in place.
		RefreshTooltips();
	}

	/// <summary>
	/// Clears earlier hero selections on the caravan, but only when a HeroSelect was supplied.
	/// </summary>
	void InitializeHeroes()
	{
		if (heroSelect == null)
			return;

		game.caravan.heroselects.Clear();
	}

	/// <summary>
	/// Acts as a toggle. Opening the panel swaps the sorting orders of heroHolderCanvas and canvas,
	/// and CloseCharacterUI swaps them back, so the two calls must stay paired. Switching
	/// characters while the panel is open leaves the orders as they are.
	/// </summary>
	void OpenCharacterUI(CompanionCircle circle)
	{
		if (!circle || circle.GetCharacter() == null)
			return;

		if (CharacterUI)
		{
			if (CharacterUI.gameObject.activeSelf)
			{
				if (previousCharacter != circle.GetCharacter())
				{
					CharacterUI.ApplyCharacter(circle.GetCharacter().GetGameCharacter(), false, false, false);
					RefreshCharIndex(circle.GetCharacter());
					previousCharacter = circle.GetCharacter();
				}
				else
					CloseCharacterUI();
			}
			else
			{
				CharacterUI.gameObject.SetActive(true);
				CharacterUI.SetOnTopStatus(true);
				CharacterUI.ApplyCharacter(circle.GetCharacter().GetGameCharacter(), false, false, false);
				RefreshCharIndex(circle.GetCharacter());
				previousCharacter = circle.GetCharacter();

				if (heroHolderCanvas)
				{
					var sortingLayer = heroHolderCanvas.sortingOrder;
					heroHolderCanvas.sortingOrder = canvas.sortingOrder;
					canvas.sortingOrder = sortingLayer;
				}
			}
		}
	}

	void CloseCharacterUI()
	{
		if (heroHolderCanvas)
		{
			var sortingLayer = heroHolderCanvas.sortingOrder;
			heroHolderCanvas.sortingOrder = canvas.sortingOrder;
			canvas.sortingOrder = sortingLayer;
		}

		CharacterUI.SetOnTopStatus(false);
		CharacterUI.gameObject.SetActive(false);
	}

	/// <summary>
	/// Leaves charIndex unchanged when the character is not found in the pool.
	/// </summary>
	void RefreshCharIndex(Character character)
	{
		for (int i = 0; i < CompanionCircle.poolCircles.Count; i++)
			if (CompanionCircle.poolCircles[i].GetCharacter().airtableUID == character.airtableUID)
			{
				charIndex = i;
				return;
			}
	}

	public void CharactersChanged()
	{
		characters.Clear();

		foreach (var player in game.caravan.GetCharacters(false, true))
			characters.Add(player.character);
	}

	public void SetVisible(bool show)
	{
		gameObject.SetActive(show);
	}

	/// <summary>
	/// A selection flagged slotChanged adds nothing to the caravan, so only other selections
	/// append. A deselection always removes the character.
	/// </summary>
	void OnCharacterSelected(CompanionCircle circle, bool selected, bool slotChanged)
	{
		if (selected)
		{
			if (!slotChanged)
				game.caravan.AddHeroSelect(circle.GetCharacter());
		}
		else
		{
			game.caravan.RemoveHeroSelect(circle.GetCharacter());
		}

		RefreshTooltips();
	}

	bool IsCheckVisible()
	{
		return true;
	}

	/// <summary>
	/// With no HeroSelect there are no rules to meet, so confirming is always allowed.
	/// </summary>
	bool IsCheckEnabled()
	{
		if (heroSelect == null)
			return true;

		if (!CanContinueHeroSelect())
			return false;

		return true;
	}

	/// <summary>
	/// Passes only when the selected count lies within min and max inclusive, every include entry
	/// is selected and no exclude entry is selected. With min 1 and max 3, zero or four selections
	/// fail.
	/// </summary>
	public bool CanContinueHeroSelect()
	{
		if (CompanionCircle.GetSelectedCharacters().Count < heroSelect.min)
			return false;

		if (CompanionCircle.GetSelectedCharacters().Count > heroSelect.max)
			return false;

		foreach (var character in heroSelect.include)
			if (!CompanionCircle.IsCharacterSelected(character))
				return false;

		foreach (var character in heroSelect.exclude)
			if (CompanionCircle.IsCharacterSelected(character))
				return false;

		return true;
	}

	/// <summary>
	/// Wound states are checked first, from most to least severe, and only then the circle's state,
	/// so a wounded dragged character still shows the wound text. The result is the name, a newline
	/// and the chosen description.
	/// </summary>
	public string GetCircleTooltip(CompanionCircle circle)
	{
		string name = circle.GetCharacter().GameName();
		var character = circle.GetCharacter().GetGameCharacter();

		string tooltip = "CombatDeploymentDefault";

		if (character.IsMortallyWounded())
		{
			tooltip = "CombatDeploymentCompMortallyW";

		}
		else if (character.IsSeverelyWounded())
		{
			tooltip = "CombatDeploymentCompSeverelyW";

		}
		else if (character.IsWounded())
		{
			tooltip = "CombatDeploymentCompWounded";

		}
		else if (circle.State == CircleState.Excluded)
		{
			tooltip = "CombatDeploymentCompNotAvailable";

		}
		else if (circle.State == CircleState.MustDeploy)
		{
			tooltip = "CombatDeploymentMustDeploy";

		}
		else if (circle.State == CircleState.Dragged)
		{
			tooltip = "CombatDeploymentCompDeployed";
		}

		return name + "\n" + Tooltip.GetDescription(tooltip);
	}

	/// <summary>
	/// Rebuilds each pool circle's tooltip under its existing key with text from its current state.
	/// </summary>
	public void RefreshTooltips()
	{
		foreach (var circle in companionCircles)
		{
			circle.AddTooltip(tooltip,
				"heroselect",
				"CompPool" + circle.GetCharacter().GameName(),
				GetCircleTooltip(circle),
				canvas.gameObject);
		}
	}

	/// <summary>
	/// Does nothing while the rules are unmet. Otherwise it closes the screen with the callback.
	/// </summary>
	public void ClickConfirm()
	{
		if (IsCheckEnabled())
		{
			Console.ClickLog("heroselect.Close");
			Kill(true);
		}
	}

	public void ClickAutoFill()
	{
		CompanionCircle.AutoFill();

		Refresh();
	}

	public void ClickRefresh()
	{
		CompanionCircle.ResetSlots();

		Refresh();
	}

	/// <summary>
	/// Refreshing every frame keeps the confirm button and count line in step with drags, autofill
	/// and resets.
	/// </summary>
	void Update()
    {
		Refresh();
	}

	public bool IsTop()
	{
		// Treated as topmost only when the canvas sits one order below BaseUI.order, neither the
		// console nor the bug report is open, and the object is active.
		return canvas.sortingOrder == (BaseUI.order - 1) && !Console.open && !BugReport.open && gameObject.activeSelf;
	}

	void Refresh()
	{
		// While this screen is on top and Game.IsEscapeSafe(true) passes, the main menu UI is
		// opened.
		if (IsTop() && Game.IsEscapeSafe(true))
		{
			Console.KeyLog("heroselect.ESC");

			game.caravan.OpenMainMenuUI(false, true);
		}

		buttonConfirm.gameObject.SetActive(IsCheckVisible());
		buttonConfirm.interactable = IsCheckEnabled();
		confirmButtonText.color = IsCheckEnabled() ? new Color(0.8867924f, 0.8404579f, 0.7362050f, 1.0f) : new Color(0.4980392f, 0.2941177f, 0.01176471f, 0.5f);

		if (heroSelect != null)
		{
			infoRow.gameObject.SetActive(true);
			// With 2 selected, max 3 and min 1 this reads "2/3 (min: 1)". The frame uses
			// LimitFrameMin while the count is below min.
			infoRow.text = CompanionCircle.GetSelectedCharacters().Count.ToString() + "/" + heroSelect.max.ToString() + " (min: " + heroSelect.min.ToString() + ")";

			infoFrame.sprite = CompanionCircle.GetSelectedCharacters().Count < heroSelect.min ? LimitFrameMin : LimitFrame;
		}

		IsTop();
	}

	/// <summary>
	/// Closes CharacterUI first so the canvas sorting orders are restored. Pool circles were
	/// instantiated here and are destroyed, while slot circles only leave the list. The caravan's
	/// reference is cleared before the callback receives choiceIdx, and drag state is reset before
	/// the object is deactivated.
	/// </summary>
	public void Kill(bool withCallback = true)
	{
		if (CharacterUI && CharacterUI.gameObject.activeSelf)
			CloseCharacterUI();

		Tooltip.ActivatePage("heroselect", false);

		for (; companionCircles.Count > 0; companionCircles.RemoveAt(0))
			Destroy(companionCircles[0].gameObject);

		while (heroCircles.Count > 0)
			heroCircles.RemoveAt(0);

		game.caravan.InvalidateUI();
		game.caravan.heroSelectUI = null;

		if (withCallback)
			if (choiceCallback != null)
				choiceCallback.Invoke(choiceIdx);

		CompanionCircle.ResetDrag();

		gameObject.SetActive(false);
	}
}
