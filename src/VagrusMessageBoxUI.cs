/*
 * Shows a short message with confirm and cancel buttons whose labels the caller sets, on a canvas
 * built from a Resources prefab. Awake builds it hidden and gives it a sorting order. Initialize
 * sets the text, the button labels and the callbacks. Each Update makes the box visible and lets
 * Escape cancel while it is on top. Kill destroys the box and runs the callback that matches how
 * it was closed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class VagrusMessageBoxUI : MonoBehaviour {

	public static Game game;

	GameObject prefab;
	GameObject instance;
	public Canvas canvas;
	public GameObject holder;
	ButtonUI buttonClose;
	ButtonUI buttonCheck;
	TextMeshProUGUI titleText;

	Action callbackConfirm = null;
	Action callbackCancel = null;

	string confirmtitle;
	string canceltitle;

	bool confirmEnabled;
	bool closeEnabled;

	bool confirmed = false;

	// Interface

	public bool IsMouseOver() {
		
		return game.IsMouseOverUI( instance, null );
	}

	void Awake( ) {

		LoadResources();
		instance = Instantiate( prefab );

		instance.GetComponent<CanvasGroup>().alpha = 0;
		canvas = instance.GetComponent<Canvas>();
		canvas.sortingOrder = BaseUI.GetIncrementOrder( 1 );
		FindComponents();
	}

	void Start() {

		Refresh();
	}

	void LoadResources() {

		prefab = Resources.Load( "UI/Prefab/VagrusMessageBox" ) as GameObject;
	}

	void FindComponents() {

		holder = instance.transform.Find( "Holder" ).gameObject;
		titleText = holder.transform.Find( "Title" ).GetComponent<TextMeshProUGUI>();

		// The buttons sit under the Title text object, not under a separate Back panel.
		buttonClose = titleText.transform.Find( "BtnClose" ).GetComponent<ButtonUI>();		
		buttonClose.SetClickMethod( ButtonClose );
		buttonCheck = titleText.transform.Find( "BtnCheck" ).GetComponent<ButtonUI>();		
		buttonCheck.SetClickMethod( ButtonConfirm );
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

		if( !IsCloseEnabled() ) return;

		// Button clicks are not logged here; only Escape is logged, in Refresh.
		game.sound.ClickSfx();

		Kill();
	}

	void ButtonConfirm() {

		if( !IsConfirmEnabled() ) return;

		game.sound.ClickSfx();

		confirmed = true;
		Kill();
	}

	void Update() {

		instance.GetComponent<CanvasGroup>().alpha = 1;

		Refresh();
	}

	bool IsTop() {

		if( 
			( canvas.sortingOrder == ( BaseUI.order - 1 ) )

			&& ( Console.open == false )
			&& ( BugReport.open == false )
		) return true;

		return false;
	}

	void Refresh() {

		// Escape goes through ButtonClose, so it acts as the cancel button and is ignored while
		// close is disabled.
		if( IsTop() && Game.IsEscapeSafe( true, true ) ) {

			Console.KeyLog( "vagrusmessagebox.ESC");

			ButtonClose();
			
		}
		UpdateButtons();
	}

	public void Initialize( string message, string confirmtitle, string canceltitle, Action callbackConfirm = null, Action callbackCancel = null ) {

		confirmEnabled = true;
		closeEnabled = true;

		this.confirmtitle = confirmtitle;
		this.canceltitle = canceltitle;

		this.callbackConfirm = callbackConfirm;
		this.callbackCancel = callbackCancel;

		// The check button shows the confirm label and the close button shows the cancel label.
		buttonCheck.SetTitle( confirmtitle );
		buttonClose.SetTitle( canceltitle );

		titleText.text = message;
	}

	public bool IsConfirmed() {

		return confirmed;
	}

	public void Kill( bool withCallback=true ) {

		// Gives back the sorting order taken in Awake before destroying the box. Destroy takes
		// effect at the end of the frame, so the rest of Kill still runs.
		BaseUI.DecreaseOrder( 1 );
		Destroy( instance );
		Destroy( this );

		game.caravan.InvalidateUI();
		game.caravan.messageBoxUI = null;

		if( withCallback ) {

			// A confirmed box calls callbackConfirm; closing by the close button or by Escape
			// calls callbackCancel.
			if( IsConfirmed() && callbackConfirm != null ) callbackConfirm();
			else if( !IsConfirmed() && callbackCancel != null ) callbackCancel();
		}
	}
}
