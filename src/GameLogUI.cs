/*
 * Keeps a static list of game log rows and shows it through a scroller in a collapsible panel. Add
 * appends a row stamped with the current day and inserts a date header row whenever the day
 * changes. DeleteOutdatedRows prunes rows by age, and Load and GetRows copy rows in and out of
 * save data. The list is static, so Add works before any instance exists, and each instance binds
 * its scroller to that list in Start. Each frame, Update collapses the panel while certain menus,
 * hero combat or the bug report are open, polls hover, and handles the hotkey toggle.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System.Collections;
using System;
using System.Collections.Generic;


public class GameLogUI : MonoBehaviour {

	[SerializeField]
	public static GameLogUI instance;
	[Header("Buttons")]
	[SerializeField]
	Button openArrowButton;
	[SerializeField]
	Button topButton;

	[SerializeField]
	[Header("Holders")]
	Transform Holder;
	[SerializeField]
	Transform BackImage;

	[SerializeField]
	[Header("Other")]
	Tooltip tooltip;

	[SerializeField]
	Animator animator;
	[SerializeField]
	Coffee.UISoftMask.SoftMask softMask;
	[SerializeField]
	EnhancedScrollController scroller;

	[SerializeField]
	public GameLogRow dummyRow;

	[SerializeField]
    [Header("Sprites")]
    Sprite arrowHover;
    [SerializeField]
    Sprite arrowBase;

	public static Game game;
	public Canvas canvas;

	bool popup = false; //popup opened
	bool hover = false;
	bool isOpening = false;
	bool lastFrameVisible;

	float time = 0f;

	/// <summary>
	/// The scroller holds this same list object, so later changes appear after UpdateView without
	/// rebinding it; other methods cast every entry to GameLogRowSave.
	/// </summary>
	static List<IScrollData> logRowData = new List<IScrollData>();

	void Awake() {
		instance = this;

		canvas.overrideSorting = true;
		canvas.sortingOrder = BaseUI.GetGameLogOrder();

		string desc = Tooltip.GetDescription("MapGameLog");
		// Puts the key text into the help text's hotkey placeholder; the second argument is true
		// only when the key is assigned.
		desc = desc.Replace("%hotkey%", Keybinding.GetKeyCodeText(KeyType.GameLogUI, !Keybinding.IsUnassigned(KeyType.GameLogUI, true)));
		tooltip.AddLink("GameLog", "help", desc,
		                gameObject, topButton.gameObject, true);
		Tooltip.ActivatePage("GameLog", true);
	}


	void Start() {
		// With a threshold of 1, only fully opaque pixels of the back image take pointer hits.
		BackImage.GetComponent<Image>().alphaHitTestMinimumThreshold = 1f;
		scroller.SetDataList(logRowData);
	}

	public static bool IsMouseOver() {
		if (instance)
			return game.IsMouseOverUI(instance.canvas.gameObject);
		return false;
	}

	public static void Add(GameLogType type, string text, string link = "") {
		GameLogRowSave row = new GameLogRowSave {
			type = type,
			text = text,
			linkid = link,
			daystamp = game.calendar.GetDayStamp()
		};
		if (logRowData.Count == 0) {
			GameLogRowSave dateRow = new GameLogRowSave {
				type = GameLogType.Date,
				text = GetDateText(game.calendar.GetDayStamp()),
				daystamp = game.calendar.GetDayStamp(),
				RowSize = 80
			};
			logRowData.Add(dateRow);
		} else {
			// A header comes before the first row of each new day: if the last row has day 12 and
			// today is 13, a date row for 13 is added, then the new row.
			if (row.daystamp != ((GameLogRowSave)logRowData[logRowData.Count - 1]).daystamp) {
				GameLogRowSave dateRow = new GameLogRowSave {
					type = GameLogType.Date,
					text = GetDateText(game.calendar.GetDayStamp()),
					daystamp = game.calendar.GetDayStamp(),
					RowSize = 80
				};
				logRowData.Add(dateRow);
			}
		}
		logRowData.Add(row);
		if (instance != null)
			instance.scroller.UpdateView(true);
	}

	public static void DeleteOutdatedRows() {
		int i = 0;
		while (i < logRowData.Count) {
			// A row is removed once it is MaxGameLogDays or more days old: with today 50 and a
			// maximum of 10, rows with daystamp 40 or less go; i only advances when nothing is
			// removed, because RemoveAt shifts later rows down.
			if (game.calendar.GetDayStamp() - GeneralSettings.MaxGameLogDays >= ((GameLogRowSave)logRowData[i]).daystamp) {
				logRowData.RemoveAt(i);
			} else {
				i++;
			}
		}
		if (instance != null)
			instance.scroller.UpdateView(false);
	}

	public static void Load(List<GameLogRowSave> rows) {
		// Refills the existing list instead of replacing it, so the scroller keeps the same list
		// reference.
		logRowData.Clear();
		foreach (var row in rows) {
			logRowData.Add(row);
		}
		if (instance != null) {
			instance.scroller.SetDataList(logRowData);
			instance.scroller.UpdateView(false);
		}
	}

	public static List<GameLogRowSave> GetRows() {
		List<GameLogRowSave> arr = new List<GameLogRowSave>();
		foreach (var row in logRowData) {
			// A cast to GameLogRowSave, which throws InvalidCastException for any other entry
			// type.
			arr.Add((GameLogRowSave)row);
		}
		return arr;
	}

	public static void ClearRows() {
		// Clears only the scroller's view; logRowData keeps its rows.
		if (instance)
			instance.scroller.ClearView();
	}

	public static bool IsMaximized() {
		if (instance)
			return instance.popup;
		return false;
	}

	public void JumpToLastRow() {
		// Position 1 is the end of the list, where the newest rows are.
		scroller.SetScrollPosition(1f);
	}

	static string GetDateText(int daystamp) {
		int year = Game.game.calendar.GetYear(daystamp);
		int month = Game.game.calendar.GetMonth(daystamp);
		int day = Game.game.calendar.GetDayOfMonth(daystamp);
		return year.ToString() + " " + Game.game.calendar.GetMonthName(month) + " " + day.ToString();
	}


	public void SetVisible(bool show) {
		this.gameObject.SetActive(show);
	}

    public void ButtonToggle() {
		popup = !popup;
        animator.SetBool("IsUp", popup);
        // While isOpening is true, Update keeps jumping to the last row until Wait clears the
        // flag.
        isOpening = true;
        softMask.softness = popup ? 0 : 1;
		StartCoroutine(Wait());
        openArrowButton.transform.eulerAngles = new Vector3(0, 0, popup ? 180 : 0);
		Console.ClickLog("gamelog.Toggle " + (!popup ? "hide" : "open"));
		game.sound.PaperSfx();
		game.caravan.InvalidateUI();
    }

    void SetHoverState(bool state) {
        // Returns early when the state is unchanged, so the animator and sprite are only set on a
        // change.
        if (state == hover)
            return;
        hover = state;
        animator.SetBool("Hover", state);
        ((Image)openArrowButton.targetGraphic).sprite = state ? arrowHover : arrowBase;
    }

    bool IsVisible() {
        Caravan caravan = game.caravan;
		var list = new List<MenuType>();
		list.Add(MenuType.CampFire);
		list.Add(MenuType.VagrusCreation);
		list.Add(MenuType.Chart);
		list.Add(MenuType.Journal);
		list.Add(MenuType.Codex);
		list.Add(MenuType.Leader);
		list.Add(MenuType.MainMenu);
		if (caravan.IsOpenUI(list))
			return false;
		if (game.IsActiveHeroCombat())
			return false;
		if (BugReport.open)
			return false;
        return true;
    }

    void Update() {
        // Forces the closed state and returns before lastFrameVisible is updated, so the hotkey
        // and hover checks are skipped.
        if (!IsVisible() && lastFrameVisible) {
			Holder.gameObject.SetActive(false);
            SetHoverState(false);
            animator.SetBool("IsUp", false);
            popup = false;
            softMask.softness = 1;
		    openArrowButton.transform.eulerAngles = new Vector3(0, 0, popup ? 180 : 0);
            return;
	    }
        lastFrameVisible = IsVisible();
        if (IsVisible() && Game.GetKeyDownSafe(KeyType.GameLogUI, true)) {
            ButtonToggle();
        }

        // Hover is checked about every 0.1 seconds, not every frame.
        if (time >= 0.1f) {
		    SetHoverState(Game.game.IsMouseOverUI(canvas.gameObject));
			time = 0;
		} else {
			time += Time.deltaTime;
		}
		if (isOpening && !scroller.scroller.IsDragging)
			JumpToLastRow();

		// The rest runs only when the caravan reports a refresh: it shows the holder again, jumps
		// to the end and rebuilds the tooltip's hotkey text.
		if (!game.caravan.IsNeedRefresh())
			return;
		Holder.gameObject.SetActive(true);
		JumpToLastRow();
		string desc = Tooltip.GetDescription("MapGameLog");
		desc = desc.Replace("%hotkey%", Keybinding.GetKeyCodeText(KeyType.GameLogUI, !Keybinding.IsUnassigned(KeyType.GameLogUI, true)));
		tooltip.UpdateLink("help", desc);
	}

	public void Kill() {
		Destroy(gameObject);
		game.caravan.InvalidateUI();
		// Clears the caravan's reference to this panel after destroying it.
		game.caravan.gameLogUI = null;

	}

	IEnumerator Wait() {
			// Waits for the length of the layer 0 state that is playing when the coroutine starts.
			yield return new WaitForSeconds(animator.GetCurrentAnimatorStateInfo(0).length);
			isOpening = false;
	}

}
