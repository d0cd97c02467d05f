/*
 * Shows a modal message box with a coloured header, a body and close and confirm buttons, on its
 * own canvas built from a Resources prefab. Awake builds the canvas hidden and gives it a sorting
 * order from BaseUI. The caller then sets the text and callbacks with Initialize. Each Update
 * makes the box visible and lets Escape close it while it is on top. Kill gives back the sorting
 * order, destroys the box and runs the confirm or the cancel callback, depending on which button
 * closed it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class BigMessageBoxUI : MonoBehaviour {

	public static Game game;

	GameObject prefab;
	GameObject instance;
	public Canvas canvas;
	public GameObject holder;
	ButtonUI buttonClose;
	ButtonUI buttonCheck;
	TextMeshProUGUI headerText;
	TextMeshProUGUI bodyText;

	Action callbackConfirm = null;
	Action callbackCancel = null;

	bool confirmEnabled;
	bool closeEnabled;

	/// <summary>
	/// Set only by ButtonConfirm; Kill reads it to choose the confirm callback over the cancel one.
	/// </summary>
	bool confirmed = false;

	// Interface

	public bool IsMouseOver() {
		
		return game.IsMouseOverUI( instance, null );
	}

	void Awake( ) {

		LoadResources();
		instance = Instantiate( prefab );

		// The box stays invisible until the first Update sets alpha to 1, so it does not show
		// before Initialize has filled it in.
		instance.GetComponent<CanvasGroup>().alpha = 0;
		canvas = instance.GetComponent<Canvas>();
		canvas.sortingOrder = BaseUI.GetIncrementOrder( 1 );
		FindComponents();
	}

	void Start() {

		Refresh();
	}

	void LoadResources() {

		prefab = Resources.Load( "UI/Prefab/MessageBoxBig" ) as GameObject;
	}

	void FindComponents() {

		holder = instance.transform.Find( "Holder" ).gameObject;

		GameObject back = holder.transform.Find( "Back" ).gameObject;

		buttonClose = back.transform.Find( "ButtonClose" ).gameObject.GetComponent<ButtonUI>();	
		buttonClose.SetClickMethod( ButtonClose );
		buttonCheck = back.transform.Find( "ButtonCheck" ).gameObject.GetComponent<ButtonUI>();		
		buttonCheck.SetClickMethod( ButtonConfirm );
		headerText = back.transform.Find( "Header" ).GetComponent<TextMeshProUGUI>();
		bodyText = back.transform.Find( "Body" ).GetComponent<TextMeshProUGUI>();
	}

	public void EnableConfirm( bool enable ) {

		confirmEnabled = enable;
	}

	public void EnableClose( bool enable ) {

		closeEnabled = enable;
	}

	public bool IsConfirmEnabled() {

		return confirmEnabled;
	}

	public bool IsCloseEnabled() {

		return closeEnabled;
	}

	void UpdateButtons() {

		buttonClose.Enable( IsCloseEnabled() );
		buttonCheck.Enable( IsConfirmEnabled() );

	}

	void ButtonClose() {

		// Escape also goes through here, so disabling close disables Escape as well.
		if( !IsCloseEnabled() ) return;

		Console.ClickLog( "messagebox.Close");

		game.sound.ClickSfx();

		Kill();
	}

	void ButtonConfirm() {

		if( !IsConfirmEnabled() ) return;

		Console.ClickLog( "messagebox.Confirm" );

		game.sound.ClickSfx();

		confirmed = true;
		Kill();
	}

	void Update() {

		instance.GetComponent<CanvasGroup>().alpha = 1;

		Refresh();
	}

	bool IsTop() {

		// The box counts as top only when its order is exactly one below BaseUI.order and neither
		// Console nor BugReport is open. Only the top box reacts to Escape in Refresh.
		if( 
			( canvas.sortingOrder == ( BaseUI.order - 1 ) )

			&& ( Console.open == false )
			&& ( BugReport.open == false )
		) return true;

		return false;
	}

	void Refresh() {

		if( IsTop() && Game.IsEscapeSafe( true, true ) ) {

			Console.KeyLog( "messagebox.ESC");

			ButtonClose();
			
		}
		UpdateButtons();
	}

	public void Initialize( string header, string body, Action callbackConfirm = null, Action callbackCancel = null, string _headerColor="", string _bodyColor="" ) {

		confirmEnabled = true;
		closeEnabled = true;

		this.callbackConfirm = callbackConfirm;
		this.callbackCancel = callbackCancel;

		// An empty colour string picks the default. For example, header "Hi" with colour "#FF0000"
		// becomes "<color=#FF0000>Hi</color>".
		string headerCol = _headerColor.Length == 0 ? VisualTweak.Gold : _headerColor;
		string bodyCol = _bodyColor.Length == 0 ? VisualTweak.Black : _bodyColor;

		headerText.text = "<color=" + headerCol + ">" + header + "</color>";
		bodyText.text = "<color=" + bodyCol + ">" + body + "</color>";
	}
	
	public bool IsConfirmed() {

		return confirmed;
	}

	public void Kill( bool withCallback=true ) {

		// Destroy takes effect at the end of the frame, so the lines after it still run on this
		// component.
		BaseUI.DecreaseOrder( 1 );
		Destroy( instance );
		Destroy( this );

		game.caravan.InvalidateUI();
		game.caravan.bigMessageBoxUI = null;

		if( withCallback ) {

			// The callbacks run last, after the caravan reference has been cleared. Passing
			// withCallback as false skips both.
			if( IsConfirmed() && callbackConfirm != null ) callbackConfirm();
			else if( !IsConfirmed() && callbackCancel != null ) callbackCancel();
		}
	}
}
