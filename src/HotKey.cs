/*
 * Maps each game action to a Unity KeyCode through public static fields, so bindings are global,
 * shared and can be reassigned at runtime. Most actions take one key, but two take an array of
 * keys. The fields are grouped into general UI, chart, event and combat bindings.
 */
using UnityEngine;

public class HotKey
{
	public static KeyCode CloseUI = KeyCode.Escape;
	public static KeyCode LoadGame = KeyCode.F9;
	public static KeyCode MainMenu = KeyCode.F10;
	public static KeyCode Help = KeyCode.F11;

	public static KeyCode SendBugReport = KeyCode.F1;

	public static KeyCode EnterSettlement = KeyCode.E;
	public static KeyCode HuntForage = KeyCode.H;
	public static KeyCode ScoutUI = KeyCode.S;
	public static KeyCode CodexUI = KeyCode.X;
	public static KeyCode JournalUI = KeyCode.J;
	public static KeyCode NotesUI = KeyCode.B;
	public static KeyCode LeaderUI = KeyCode.V;
	public static KeyCode ChartUI = KeyCode.A; //C rebinded to CharUI
	public static KeyCode PriceHistoryUI = KeyCode.P;
	public static KeyCode GameLogUI = KeyCode.Q;
	public static KeyCode CrewUI = KeyCode.W;
	public static KeyCode CharUI = KeyCode.C;
	public static KeyCode CargoUI = KeyCode.R;
	public static KeyCode RoleUI = KeyCode.D;
	public static KeyCode StoryUI = KeyCode.T;
	public static KeyCode MarketUI = KeyCode.M;
	public static KeyCode MansioUI = KeyCode.O;
	public static KeyCode FactionUI = KeyCode.F;
	public static KeyCode LeaveSettlement = KeyCode.L;

	/// <summary>
	/// Set explicitly to KeyCode.None, so these two actions start with no key bound.
	/// </summary>
	public static KeyCode CharacterGear = KeyCode.None;
	public static KeyCode CharacterStory = KeyCode.None;
	/// <summary>
	/// P is also bound to PriceHistoryUI and CombatPrepare, so one press of P matches more than one
	/// field.
	/// </summary>
	public static KeyCode CharacterPerk = KeyCode.P; 
	public static KeyCode NodeTrackToggle = KeyCode.N;
	public static KeyCode CampUI = KeyCode.Y;

	/// <summary>
	/// Holds two keys; the array alone does not tell whether both must be held or either one
	/// suffices.
	/// </summary>
	public static KeyCode[] QuickCamp = new KeyCode[] { KeyCode.LeftShift, KeyCode.Y };

	public static KeyCode ChartLeft = KeyCode.LeftArrow;
	public static KeyCode ChartRight = KeyCode.RightArrow;
	public static KeyCode ChartDown = KeyCode.DownArrow;
	public static KeyCode ChartUp = KeyCode.UpArrow;
	public static KeyCode ChartZoomIn = KeyCode.PageUp;
	public static KeyCode ChartZoomOut = KeyCode.PageDown;
	public static KeyCode ChartMarkToggle = KeyCode.Space;

	public static KeyCode EndEvent = KeyCode.Keypad1;
	/// <summary>
	/// Escape is also the CloseUI key.
	/// </summary>
	public static KeyCode EndEventTest = KeyCode.Escape;
	
	/// <summary>
	/// PageUp and PageDown are also ChartZoomIn and ChartZoomOut.
	/// </summary>
	public static KeyCode EventScrollUp = KeyCode.PageUp;
	public static KeyCode EventScrollDown = KeyCode.PageDown;

	public static KeyCode[] CombatUseSkill = new KeyCode[] { KeyCode.Space, KeyCode.Return };
	public static KeyCode CombatSwitchTarget = KeyCode.Tab;

	public static KeyCode CombatInspire = KeyCode.I;
	public static KeyCode CombatBoost = KeyCode.B;
	/// <summary>
	/// E is shared with EnterSettlement, as A is with ChartUI, F with FactionUI and C with CharUI.
	/// </summary>
	public static KeyCode CombatEmpower = KeyCode.E;
	public static KeyCode CombatAid = KeyCode.A;
	public static KeyCode CombatPrepare = KeyCode.P;
	public static KeyCode CombatForfeit = KeyCode.F;
	/// <summary>
	/// Like the four other Test fields below, this has no initializer and so holds the enum
	/// default, KeyCode.None.
	/// </summary>
	public static KeyCode CombatCancelTest;
	public static KeyCode CombatSheet = KeyCode.C;
	public static KeyCode CombatLog = KeyCode.L;
	public static KeyCode CombatScaleUpTest;
	public static KeyCode CombatScaleDownTest;
	public static KeyCode CombatPauseTest;
	public static KeyCode CombatFightModeTest;

	public static KeyCode DevConsole = KeyCode.F3;
	public static KeyCode DevDebug = KeyCode.F2;
}
