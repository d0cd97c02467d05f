/*
 * Shows the results of a camp's hunting, foraging or odd jobs, and healing in three columns, on a
 * canvas built from a Resources prefab, with close and confirm buttons. Awake builds the hidden
 * canvas, a Tooltip component and the three HFColumn objects. Initialize fills the columns from
 * game.camp. Each Update makes the box visible, turns on the tooltip page while the box is on top
 * and refreshes the healing column. Kill gives back the sorting order, destroys the box and calls
 * the confirm callback only when confirm was pressed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System;

public class HFResultUI : MonoBehaviour {

	public static Game game;

	GameObject prefab;
	GameObject instance;
	public Canvas canvas;
	public GameObject holder;
	/// <summary>
	/// Static, so the Goods prefab is loaded once and shared by every instance.
	/// </summary>
	public static GameObject goodsPrefab;

	ButtonUI buttonClose;
	ButtonUI buttonCheck;

	Action callbackConfirm = null;

	bool confirmEnabled;
	bool closeEnabled;

	bool confirmed = false;

	HFColumn column1;
	HFColumn column2;
	HFColumn column3;

	Tooltip tooltip;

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
		// Added before FindComponents, because each HFColumn takes the tooltip in its constructor.
		tooltip = gameObject.AddComponent<Tooltip>();
		FindComponents();

	}

	void Start() {

		Refresh();
	}

	void LoadResources() {

		prefab = Resources.Load( "UI/Prefab/HFResultBox" ) as GameObject;
		if( !goodsPrefab ) goodsPrefab = Resources.Load( "UI/Prefab/Goods" ) as GameObject;
	}

	void FindComponents() {

		holder = instance.transform.Find( "Holder" ).gameObject;

		GameObject back = holder.transform.Find( "Back" ).gameObject;

		column1 = new HFColumn( 1, back, tooltip, canvas );
		column2 = new HFColumn( 2, back, tooltip, canvas );
		column3 = new HFColumn( 3, back, tooltip, canvas );

		buttonClose = back.transform.Find( "BtnClose" ).GetComponent<ButtonUI>();		
		buttonClose.SetClickMethod( ButtonClose );
		buttonCheck = back.transform.Find( "BtnCheck" ).GetComponent<ButtonUI>();		
		buttonCheck.SetClickMethod( ButtonConfirm );
	}

	public void EnableConfirm( bool enable ) {

		confirmEnabled = enable;
	}

	public bool IsConfirmEnabled() {

		return confirmEnabled;
	}

	public void EnableClose( bool enable ) {

		closeEnabled = enable;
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

		Console.ClickLog( "hfresult.Close");

		game.sound.ClickSfx();

		Kill();
	}

	void ButtonConfirm() {

		if( !IsConfirmEnabled() ) return;

		Console.ClickLog( "hfresult.Confirm" );

		game.sound.ClickSfx();

		confirmed = true;
		Kill();
	}

	void Update() {

		instance.GetComponent<CanvasGroup>().alpha = 1;
		// The tooltip page is active only while this box is on top.
		Tooltip.ActivatePage( "hfresult", IsTop() );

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

		if( IsTop() && Game.IsEscapeSafe( true, true ) ) {

			Console.KeyLog( "hfresult.ESC");

			ButtonClose();
			
		}
		UpdateButtons();

		// Only the healing column is updated each frame, and only while this box is on top.
		if( IsTop() ) {

			column3.Update();
		}
	}

	public void Initialize( System.Action callbackConfirm = null ) {

		confirmEnabled = true;
		// Close starts disabled, so neither the close button nor Escape can dismiss the box.
		// Confirm is the only way out unless EnableClose(true) is called.
		closeEnabled = false;

		this.callbackConfirm = callbackConfirm;

		// Columns 1 and 3 always get a title. Their results are set only when the activity is
		// available, and their decor depends only on IsDecorVisible.
		if( game.camp.IsDecorVisible( HFType.Hunting ) ) column1.SetDecor( HFType.Hunting );
		if( game.camp.IsHuntingAvailable() ) {
			column1.SetTitle( "Hunting" );
			column1.SetTestResult( Vagrus.HFMethods.huntingChances.criticalTest );
			column1.SetHFResult( game.camp.huntingResult );
		}
		else {
			column1.SetTitle( "Hunting" );
		}

		if( game.camp.IsDecorVisible( HFType.Healing ) ) column3.SetDecor( HFType.Healing );
		if( game.camp.IsHealingAvailable() ) {
			column3.SetTitle( "Healing" );
			column3.SetHealingResult( game.camp.healingResult );
		}
		else {
			column3.SetTitle( "Healing" );
		}

		// Column 2 picks its activity in this order: foraging if available, else odd jobs, else an
		// empty Odd Jobs column with decor at a settlement camp, else an empty Foraging column
		// with decor.
		if( game.camp.IsForagingAvailable() ) {

			column2.SetTitle( "Foraging" );
			column2.SetTestResult( Vagrus.HFMethods.foragingChances.criticalTest );
			column2.SetHFResult( game.camp.foragingResult );
			if( game.camp.IsDecorVisible( HFType.Foraging ) ) {
				column2.SetDecor( HFType.Foraging );
				
			}
		}
		else if( game.camp.IsOddJobsAvailable() ) {

			column2.SetTitle( "Odd Jobs" );
			column2.SetTestResult( game.camp.oddJobsChances.criticalTest );
			column2.SetHFResult( game.camp.oddJobsResult );
			if( game.camp.IsDecorVisible( HFType.OddJobs ) ) {
				column2.SetDecor( HFType.OddJobs );
			}
		}
		else if( game.camp.IsSettlementCamp() ) {

			column2.SetTitle( "Odd Jobs" );
			column2.SetDecor( HFType.OddJobs );
		}
		else {

			column2.SetTitle( "Foraging" );
			column2.SetDecor( HFType.Foraging );
		}
	}

	public bool IsConfirmed() {

		return confirmed;
	}

	public void Kill( bool withCallback=true ) {

		BaseUI.DecreaseOrder( 1 );

		Destroy( instance );
		Destroy( this );

		game.caravan.InvalidateUI();
		game.caravan.hfResultUI = null;

		// The close button has no callback here; only a confirmed box calls back.
		if( withCallback && IsConfirmed() && callbackConfirm != null ) callbackConfirm();
	}
}
