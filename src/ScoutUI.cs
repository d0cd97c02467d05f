/*
 * Runs a scouting panel in which the player assigns scouts to each neighbouring map node, rolls
 * each assignment's outcome and then shows what the scouts found. Awake builds the panel and
 * Initialize creates one row and one map flag per neighbour, up to nine. Each frame Update
 * recalculates costs from the row inputs, enables or disables buttons, and rebuilds row texts and
 * chances when the caravan asks for a refresh. The Send button goes through three states held in
 * sent and resend: first it rolls every row and charges scouts, resourcefulness and movement, then
 * it shows results, and a later click closes the panel. Close and Kill tear down rows, flags,
 * tooltips and the sorting-order slot that IsTop depends on.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Vagrus.Data;

public class ScoutUI : MonoBehaviour
{
    /// <summary>
    /// Shared game state. It must be assigned before this component is added, because Awake already
    /// calls IsCloseEnabled, which reads game.caravan.
    /// </summary>
    public static Game game;

    private GameObject prefab;
    private GameObject instance;
    public Canvas canvas;
    private GameObject rowHolder;
    private GameObject topHolder;
    private GameObject bottomHolder;
    private TextMeshProUGUI availScouts;
    private TextMeshProUGUI scoutAssigned;
    private TextMeshProUGUI resourcefulness;
    private TextMeshProUGUI movement;
    private ButtonUI buttonClose;
    public ButtonUI buttonSend;
    private Tooltip tooltip;
    /// <summary>
    /// One entry per neighbouring node. A row's idx equals its position here, and that idx picks
    /// the flag sprite, the colour and the tooltip link ids.
    /// </summary>
    private List<ScoutRow> rows = new List<ScoutRow>();
    /// <summary>
    /// Local y distance for the next row, growing by rowHeight for each AddRow. DestroyRows sets it
    /// back to zero.
    /// </summary>
    private float rowVOffset;
    private const float rowHeight = 105.0f;
    /// <summary>
    /// Set once the roll in SendScouts has run. From then on CalculateValues and UpdateValues stop
    /// changing the frozen costs and texts, and the send button only closes the panel.
    /// </summary>
    private bool sent;
    /// <summary>
    /// True when the panel opened over earlier results. The next send click clears those results
    /// and rebuilds the rows instead of rolling.
    /// </summary>
    private bool resend;
    private int rfCost;
    private int rfMax;
    private int activeScouts;
    private int maxScouts;
    private int movementCost;
    private int maxMovement;
    private bool scoutMaster;
    /// <summary>
    /// Map flag tint per row index, nine entries to match the nine-row limit in AddRows. AddFlag
    /// falls back to white beyond the table.
    /// </summary>
    private List<Color> flagColorTable = new List<Color>() {
        new Color( 0.663f, 0.275f, 0.09f ),
        new Color( 0.192f, 0.322f, 0.345f ),
        new Color( 0.224f, 0.451f, 0.322f ),
        new Color( 0.353f, 0.149f, 0.506f ),
        new Color( 0.510f, 0.176f, 0.176f ),
        new Color( 0.561f, 0.490f, 0.208f ),
        new Color( 0.549f, 0.384f, 0.224f ),
        new Color( 0.290f, 0.243f, 0.208f ),
        new Color( 0.161f, 0.275f, 0.553f ),
    };

    /// <summary>
    /// Hit-tests the whole panel instance, so transparent parts of the back image count only as far
    /// as the alpha threshold set in FindComponents allows.
    /// </summary>
    public bool IsMouseOver()
    {
        return game.IsMouseOverUI( instance );
    }

    /// <summary>
    /// The tooltip component must exist before FindComponents, because FindComponents registers
    /// links on it right away. The sorting order is claimed here and given back in Kill.
    /// </summary>
    void Awake()
    {
        LoadResources();
        instance = Instantiate( prefab );
        // The panel starts fully transparent. Update raises alpha to 1 on its first frame, so it
        // is not drawn before that.
        instance.GetComponent<CanvasGroup>().alpha = 0.0f;
        canvas = instance.GetComponent<Canvas>();
        canvas.sortingOrder = BaseUI.GetIncrementOrder( 1 );
        tooltip = gameObject.AddComponent<Tooltip>();
        FindComponents();
        Node.CloseRadialUI();
    }

    public void SetVisible( bool show )
    {
        instance.SetActive( show );
    }

    void Start()
    {
    }

    /// <summary>
    /// Must follow Awake, since it needs rowHolder and tooltip. It rebuilds the rows and map flags
    /// from the caravan's current node. If the scouting state already holds a result, it shows that
    /// result and turns the send button into a resend button.
    /// </summary>
    public void Initialize()
    {
        AddRows();
        AddMapFlags();

        if (game.scouting.HasResult())
        {
            ShowResults();
            buttonSend.SetTitle( "Resend" );
            buttonSend.UpdateTooltip( Tooltip.GetDescription( "ScoutingResendButton" ) );
            // An empty inactive tooltip, because IsSendEnabled always allows resend while the
            // panel is on top.
            buttonSend.UpdateInactiveTooltip( "" );
            resend = true;
        }
        else
        {
            buttonSend.SetTitle( "Send Scouts" );
            buttonSend.UpdateTooltip( Tooltip.GetDescription( "ScoutingSendButton" ) );
            buttonSend.UpdateInactiveTooltip( Tooltip.GetDescription( "ScoutingSendDisabledButton" ) );
        }
    }

    void LoadResources()
    {
        prefab = Resources.Load( "Scouting/Prefab/ScoutUI" ) as GameObject;
    }

    void FindComponents()
    {
        // With a 0.5 threshold, pixels of the back image below half alpha do not catch clicks or
        // hovers.
        var holder = instance.transform.Find( "Holder/Back" ).gameObject;
        var image = holder.GetComponent<Image>();
        image.alphaHitTestMinimumThreshold = 0.5f;
        topHolder = holder.transform.Find( "Top" ).gameObject;
        bottomHolder = holder.transform.Find( "Bottom" ).gameObject;
        rowHolder = topHolder.transform.Find( "Rows" ).gameObject;
        availScouts = topHolder.transform.Find( "AvailScouts" ).GetComponent<TextMeshProUGUI>();
        availScouts.text = "";
        scoutAssigned = topHolder.transform.Find( "ScoutAssigned" ).GetComponent<TextMeshProUGUI>();
        scoutAssigned.text = "";
        resourcefulness = bottomHolder.transform.Find( "Resourcefulness" ).GetComponent<TextMeshProUGUI>();
        resourcefulness.text = "";
        movement = bottomHolder.transform.Find( "Movement" ).GetComponent<TextMeshProUGUI>();
        movement.text = "";

        var rfTitle = bottomHolder.transform.Find( "RFTitle" ).GetComponent<TextMeshProUGUI>();
        tooltip.AddLink( "scout", "rftitle", Tooltip.GetDescription( "ScoutingRFTitle" ), instance, rfTitle.gameObject );
        var mpTitle = bottomHolder.transform.Find( "MPTitle" ).GetComponent<TextMeshProUGUI>();
        tooltip.AddLink( "scout", "mptitle", Tooltip.GetDescription( "ScoutingMPTitle" ), instance, mpTitle.gameObject );
        var scoutMasterTitle = topHolder.transform.Find( "ScoutMasterTitle" ).GetComponent<TextMeshProUGUI>();
        tooltip.AddLink( "scout", "scoutmaster", Tooltip.GetDescription( "ScoutingScoutMaster" ), instance, scoutMasterTitle.gameObject );
        tooltip.AddLink( "scout", "scoutrfvalue", Tooltip.GetDescription( "ScoutingRFValue" ), instance, resourcefulness.gameObject );
        tooltip.AddLink( "scout", "scoutmpvalue", Tooltip.GetDescription( "ScoutingMPValue" ), instance, movement.gameObject );

        // The close and send buttons get their first enabled state here. Refresh updates it every
        // frame afterwards.
        buttonClose = topHolder.transform.Find( "ButtonClose" ).GetComponent<ButtonUI>();
        buttonClose.SetClickMethod( Close );
        buttonClose.Enable( IsCloseEnabled() );
        buttonSend = bottomHolder.transform.Find( "ButtonSend" ).GetComponent<ButtonUI>();
        buttonSend.SetClickMethod( SendScouts );
        buttonSend.Enable( IsSendEnabled() );
        buttonSend.InitializeTooltip( "scout" );
        buttonSend.UpdateTooltip( Tooltip.GetDescription( "ScoutingSendButton" ) );
        buttonSend.UpdateInactiveTooltip( Tooltip.GetDescription( "ScoutingSendDisabledButton" ) );
    }

    /// <summary>
    /// Builds one row for node and places it below the rows already added. The result borders start
    /// hidden with only the normal border on. Both flag images share the sprite "flag{idx+1}", so
    /// row 0 uses flag1.
    /// </summary>
    void AddRow( Node node )
    {
        var rowIdx = rows.Count;
        var row = new ScoutRow();
        row.node = node;
        row.idx = rowIdx;
        var prefab = Resources.Load( "Scouting/Prefab/ScoutRow" ) as GameObject;
        row.instance = Instantiate( prefab );
        row.instance.transform.SetParent( rowHolder.transform );
        row.instance.transform.localPosition = new Vector3( 0.0f, -rowVOffset, 0.0f );
        row.instance.transform.localScale = Vector3.one;

        row.normalBorder = row.instance.transform.Find( "Holder/NormalBorder" ).gameObject;
        row.normalBorder.SetActive( true );
        row.criticalFailBorder = row.instance.transform.Find( "Holder/CriticalFailBorder" ).gameObject;
        row.criticalFailBorder.SetActive( false );
        row.failBorder = row.instance.transform.Find( "Holder/FailBorder" ).gameObject;
        row.failBorder.SetActive( false );
        row.successBorder = row.instance.transform.Find( "Holder/SuccessBorder" ).gameObject;
        row.successBorder.SetActive( false );
        row.criticalSuccessBorder = row.instance.transform.Find( "Holder/CriticalSuccessBorder" ).gameObject;
        row.criticalSuccessBorder.SetActive( false );

        var content = row.instance.transform.Find( "Holder/Content" ).gameObject;

        row.direction = content.transform.Find( "Direction" ).gameObject;
        row.chancemeter = content.transform.Find( "ChanceMeter" ).gameObject;

        var sprite = Game.LoadSprite( "Scouting/", "flag" + ( rowIdx + 1 ), true );
        row.scoutflag = content.transform.Find( "ScoutFlag" ).GetComponent<Image>();
        Game.UpdateSprite( row.scoutflag, sprite, false, false, 1.0f );
        row.scoutflag.gameObject.SetActive( true );
        row.resultflag = content.transform.Find( "ResultFlag" ).GetComponent<Image>();
        Game.UpdateSprite( row.resultflag, sprite, false, false, 1.0f );
        row.resultflag.gameObject.SetActive( false );

        row.chanceTexts = new List<TextMeshProUGUI>();
        // The four chance labels Chance1..Chance4 match showChances indices 0..3: critical fail,
        // plain fail, plain success and critical success.
        for (int j = 1; j <= 4; j++)
        {
            var chanceText = content.transform.Find( "Chance" + j ).GetComponent<TextMeshProUGUI>();
            chanceText.text = "";
            row.chanceTexts.Add( chanceText );
        }

        row.leftBlock = content.transform.Find( "LeftBlock" ).GetComponent<TextMeshProUGUI>();
        row.leftBlock.gameObject.SetActive( false );
        row.rightBlock = content.transform.Find( "RightBlock" ).GetComponent<TextMeshProUGUI>();
        row.rightBlock.gameObject.SetActive( false );
        tooltip.AddSourceText( row.leftBlock );
        tooltip.AddSourceText( row.rightBlock );

        // A toggle that adds the resourcefulness boost for this direction. Each selected and
        // visible boost adds ScoutingTweak.RFCost through GetActiveRF.
        row.buttonRF = content.transform.Find( "ButtonRF" ).GetComponent<ButtonUI>();
        row.buttonRF.SetToggleMode( true );
        row.buttonRF.SetClickMethod( RFClick, rowIdx );
        row.buttonRF.InitializeTooltip( "scout", true );
        row.buttonRF.UpdateTooltip( Tooltip.GetDescription( "ScoutingRFBoost" ) );
        row.buttonRF.UpdateInactiveTooltip( Tooltip.GetDescription( "ScoutingRFInactiveBoost" ) );

        row.qtyInput = content.transform.Find( "QtyInput" ).GetComponent<QtyInputUI>();
        // Each row's own maximum is the caravan's whole scout count. The total across rows is
        // checked only in IsSendEnabled and shown in red by UpdateValues.
        row.qtyInput.SetMax( game.caravan.GetProperty( Prop.Scout ) );
        row.qtyInput.SetSubmitMethod( QtyChanged );
        row.qtyInput.SetClickMethodMinus( QtyMinusPressed );
        row.qtyInput.SetClickMethodPlus( QtyPlusPressed );
        row.qtyInput.buttonPlus.InitializeTooltip( "scout" );
        row.qtyInput.buttonPlus.UpdateTooltip( Tooltip.GetDescription( "ScoutingIncreaseQty" ) );
        row.qtyInput.buttonPlus.UpdateInactiveTooltip( Tooltip.GetDescription( "ScoutingInactiveIncreaseQty" ) );
        row.qtyInput.buttonMinus.InitializeTooltip( "scout" );
        row.qtyInput.buttonMinus.UpdateTooltip( Tooltip.GetDescription( "ScoutingDecreaseQty" ) );
        row.qtyInput.buttonMinus.UpdateInactiveTooltip( Tooltip.GetDescription( "ScoutingInactiveDecreaseQty" ) );

        rows.Add( row );
        rowVOffset += rowHeight;
    }

    /// <summary>
    /// Fills scoutRow.chances with cumulative thresholds (critical fail, fail, success, critical
    /// success) for SendScouts. It fills showChances with the four shares that sum to 100 for
    /// display. With zero scouts both lists stay empty. UpdateValues reads them only when qty is
    /// above zero, so that causes no index error.
    /// </summary>
    void GetChances( ScoutRow scoutRow, int _scouts, bool rfboost )
    {
        // The boost adds ScoutingTweak.ScoutsRFBoost to the scout count only if at least one real
        // scout is assigned, so a boost on an empty row changes nothing.
        int scouts = rfboost && _scouts > 0 ? _scouts + ScoutingTweak.ScoutsRFBoost : _scouts;
        scoutRow.chances = new List<int>();
        scoutRow.showChances = new List<int>();
        if (scouts <= 0) return;
        float critFailDivide = scoutMaster ? ScoutingTweak.CritFailDivScoutMaster : ScoutingTweak.CritFailDiv;
        float critSuccessDivide = scoutMaster ? ScoutingTweak.CritSuccessDivScoutMaster : ScoutingTweak.CritSuccessDiv;
        float maxPercent = scoutMaster ? ScoutingTweak.MaxPercentScoutMaster : ScoutingTweak.MaxPercent;
        float minPercent = scoutMaster ? ScoutingTweak.MaxPercent : ScoutingTweak.MinPercent;

        // The raw chance is the caravan's ScoutingBase property as a fraction plus
        // (ScoutFactorBase × scouts) raised to ScoutFactor, floored at 0. Only the success
        // percentage is clamped below. The critical chances use this unclamped value.
        float chance = Mathf.Max( game.caravan.GetProperty( Prop.ScoutingBase ) / 100.0f + Mathf.Pow( ScoutingTweak.ScoutFactorBase * scouts, ScoutingTweak.ScoutFactor ), 0.0f );
        float rndValue = Mathf.Min( Mathf.Max( chance, minPercent ), maxPercent );
        // Example: a raw chance of 0.6 within the clamp range gives successChance 60 and
        // failChance 40.
        int successChance = Mathf.RoundToInt( 100.0f * rndValue );
        int failChance = 100 - successChance;

        // Critical fail shrinks as the chance grows, and critical success grows with it. Each is
        // capped by its parent band, so with fail 40 a computed critical fail of 55 becomes 40.
        int critFailChance = Mathf.RoundToInt( critFailDivide / chance );
        int critSuccessChance = Mathf.RoundToInt( 100.0f * chance / critSuccessDivide );

        if (critFailChance > failChance) critFailChance = failChance;
        if (critSuccessChance > successChance) critSuccessChance = successChance;

        scoutRow.chances.Add( critFailChance );
        scoutRow.chances.Add( failChance );
        scoutRow.chances.Add( successChance );
        scoutRow.chances.Add( critSuccessChance );
        // The displayed shares split each band. With critFail 5, fail 40, success 60 and
        // critSuccess 12 the labels read 5, 35, 48 and 12, which sum to 100.
        scoutRow.showChances.Add( critFailChance );
        scoutRow.showChances.Add( failChance - critFailChance );
        scoutRow.showChances.Add( successChance - critSuccessChance );
        scoutRow.showChances.Add( critSuccessChance );
    }

    /// <summary>
    /// Destroys only the row objects and the tooltip source texts. Map flags are removed separately
    /// by DestroyFlags.
    /// </summary>
    void DestroyRows()
    {
        tooltip.ClearSourceTextList();
        foreach (var row in rows) Destroy( row.instance );
        rows.Clear();
        rowVOffset = 0.0f;
    }

    /// <summary>
    /// Picks the 3-, 6- or 9-row back sprite and moves the top and bottom holders apart to fit.
    /// Example: 5 neighbours give nodeSize 6 and an offset of 157.5, so the top moves up 157.5, the
    /// bottom moves down 157.5 and "scouting-base6" is loaded. AddRows never passes more than 9
    /// nodes, and zero nodes use size 3.
    /// </summary>
    private void TweakUISize( int nodecount )
    {
        int nodeSize = 0;
        if (nodecount <= 3) nodeSize = 3;
        else if (nodecount <= 6) nodeSize = 6;
        else if (nodecount <= 9) nodeSize = 9;
        // base is 3 rows, rowheight = 105, half rowheight = 52.5f
        float offset = (nodeSize - 3) * 52.5f;
        Image image = instance.transform.Find( "Holder/Back" ).GetComponent<Image>();
        Sprite npcBack = Game.LoadSprite( "Scouting/", "scouting-base" + nodeSize, true );
        Game.UpdateSprite( image, npcBack, false, true, 1.0f );
        topHolder.transform.localPosition = new Vector3( 0.0f, offset, 0.0f );
        bottomHolder.transform.localPosition = new Vector3( 0.0f, -offset, 0.0f );
    }

    /// <summary>
    /// Rows are rebuilt from scratch each time, so row indices, flag sprites and link ids always
    /// follow the current sort.
    /// </summary>
    void AddRows()
    {
        DestroyRows();
        List<Node> neighbors = new List<Node>();
        // Keeps the first nine neighbours in GetNeighbours order. The sort below only reorders
        // those nine.
        foreach (var n in game.caravan.curNode.GetNeighbours()) if (neighbors.Count < 9) neighbors.Add( n );
        // Orders rows by each neighbour's angle from the current node, measured against
        // Vector3.down. Row 0 is therefore the smallest angle and gets flag1 and the first colour.
        neighbors.Sort( ( a, b ) => a.GetAngle( game.caravan.curNode, Vector3.down ).CompareTo( b.GetAngle( game.caravan.curNode, Vector3.down ) ) );
        TweakUISize( neighbors.Count );
        foreach (var node in neighbors) AddRow( node );
    }

    /// <summary>
    /// Activates the "scout" tooltip page only while this panel is on top, so its links stop
    /// reacting when another UI covers it.
    /// </summary>
    void Update()
    {
        instance.GetComponent<CanvasGroup>().alpha = 1.0f;
        Tooltip.ActivatePage( "scout", IsTop() );
        Refresh();
    }

    /// <summary>
    /// Values are recalculated before the enable checks so that buttons reflect this frame's
    /// inputs. Button states update even when the panel is not on top, but Escape handling and text
    /// rebuilding do not.
    /// </summary>
    void Refresh()
    {
        CalculateValues();

        if (buttonClose) buttonClose.Enable( IsCloseEnabled() );
        if (buttonSend) buttonSend.Enable( IsSendEnabled() );

        EnableRFButtons();
        EnableQtyButtons();

        if (!IsTop()) return;

        // Escape closes the panel unless a tutorial is waiting for a key hold. Close can still
        // refuse during the prologue scouting tutorial.
        if (Game.IsEscapeSafe( true, true ) && (!Game.IsAnyTutorial() || !Tutorial.IsWaitForHoldAnyKey() ))
        {
            Console.KeyLog( "scout.ESC" );
            Close();
            return;
        }

        // The row handlers only call InvalidateUI. Texts, chances and map flags are rebuilt here
        // when the caravan reports that a refresh is needed.
        if (game.caravan.IsNeedRefresh()) UpdateValues();
    }

    /// <summary>
    /// Number of directions scouted without a resourcefulness charge: 2, or 4 when the Scoutmaster
    /// role is held.
    /// </summary>
    private int GetFreeDirds() => 2 + (scoutMaster ? 2 : 0);

    /// <summary>
    /// Reads the current costs and limits into fields that the enable checks and UpdateValues use.
    /// It stops after sending so the charged amounts stay as they were at the roll.
    /// </summary>
    private void CalculateValues()
    {
        if (sent) return;
        scoutMaster = game.caravan.role.HasRole( RoleType.Scoutmaster );
        rfCost = GetRFMoveCost();
        rfMax = game.caravan.GetProperty( Prop.Resourcefulness );
        activeScouts = GetActiveScouts();
        maxScouts = game.caravan.GetProperty( Prop.Scout );
        movementCost = GetMovementCost();
        maxMovement = game.caravan.GetMove();
    }

    /// <summary>
    /// Closing is blocked while another UI is on top and while the prologue scouting tutorial is
    /// running.
    /// </summary>
    private bool IsCloseEnabled()
    {
        if (!IsTop()) return false;
        if (Game.IsPrologueTutorial() && game.caravan.IsTutorialActive( "Scouting" )) return false;
        return true;
    }

    private bool IsSendEnabled()
    {
        if (!IsTop()) return false;
        // Before a send, sending needs at least one scout assigned, no more than the caravan owns,
        // and resourcefulness and movement costs within the available amounts. Resend and the
        // post-send "Move On" click do not check these.
        if (!resend) return activeScouts > 0 && activeScouts <= maxScouts && rfCost <= rfMax && movementCost <= maxMovement;
        return true;
    }

    /// <summary>
    /// A selected boost stays enabled so it can be switched off. A new boost is allowed only while
    /// rfCost is strictly below rfMax, so with rfCost 3 and rfMax 3 no further boost can be turned
    /// on.
    /// </summary>
    private bool IsRFButtonEnabled( ScoutRow row )
    {
        if (!IsTop()) return false;
        if (row.buttonRF.IsSelected()) return true;
        return rfCost < rfMax;
    }

    private bool IsQtyButtonEnabled()
    {
        if (!IsTop()) return false;
        return true;
    }

    /// <summary>
    /// A what-if check for the quantity input's max button: it puts the costs and scout total for
    /// one more scout on this row into the fields, asks IsSendEnabled, then restores the fields.
    /// Without the restore, UpdateValues and the other checks would see the hypothetical values.
    /// </summary>
    private bool IsQtyMaxButtonEnabled( ScoutRow scoutRow )
    {
        if (!IsTop()) return false;
        var saveMovement = movementCost;
        var saveRF = rfCost;
        var saveToggleScouts = activeScouts;
        movementCost = GetMovementCost( scoutRow.idx, 1 );
        rfCost = GetRFMoveCost( scoutRow.idx, 1 );
        activeScouts = GetActiveScouts( scoutRow.idx, 1 );
        bool isSendEnabled = IsSendEnabled();
        movementCost = saveMovement;
        rfCost = saveRF;
        activeScouts = saveToggleScouts;
        return isSendEnabled;
    }

    /// <summary>
    /// rowidx and addqty allow the same what-if as GetMovementCost. Directions beyond the free ones
    /// cost RFCost each, floored at 0, and each active boost costs RFCost on top. Example: 3
    /// directions, 1 boost and 2 free directions give 2 × RFCost. With a Scoutmaster (4 free) the
    /// same choice gives 1 × RFCost.
    /// </summary>
    private int GetRFMoveCost( int rowidx = -1, int addqty = 0 )
    {
        int cost = ScoutingTweak.RFCost * (GetActiveDirections( rowidx, addqty ) - GetFreeDirds());
        if (cost < 0) cost = 0;
        cost += ScoutingTweak.RFCost * GetActiveRF();
        return cost;
    }

    /// <summary>
    /// The first click rolls outcomes and charges costs. Once sent, a click closes the panel, and
    /// in resend mode a click resets the results. The tutorial hook runs on every click, before
    /// these branches.
    /// </summary>
    private void SendScouts()
    {
        Console.ClickLog("scout.Send");

        if (Game.IsPrologueTutorial())
            game.caravan.ShowTutorialScoutingResults();

        bool scoutResultTutor = Game.IsPrologueTutorial() && game.caravan.IsTutorialActive("ScoutingResults");

        if (sent)
        {
            Close();
            return;
        }

        // Resend discards the stored results and rebuilds the rows and flags empty. Nothing is
        // charged until the next send.
        if (resend)
        {
            resend = false;
            game.scouting.Reset( false );
            Initialize();
            return;
        }

        // Set before the loop, so CalculateValues stops updating from the next frame on. The costs
        // charged below are the ones in the fields at this moment.
        sent = true;
        bool hasSuccess = false;

        for (int n = 0; n < rows.Count; n++)
        {
            var row = rows[n];
            var scoutNode = game.scouting.GetScoutNode( row.node );
            // Rows whose node has no ScoutNode entry are not rolled. AddFlag normally creates one
            // for every row.
            if (scoutNode == null) continue;
            int scoutloss = 0;
            // This local shadows the activeScouts field and holds only this row's quantity. The
            // roll reads row.chances, which UpdateValues filled during an earlier refresh.
            int activeScouts = row.qtyInput.GetQty();
            if (activeScouts > 0)
            {
                int rndValue = Game.GetRandom( 0, 100 );

                int critFailChance = row.chances[0];
                int failChance = row.chances[1];
                int critSuccessChance = row.chances[3];

                // In the prologue results tutorial the roll is pushed past the critical fail band
                // for every row. The first row with scouts is also pushed past the fail band until
                // a success has occurred, so that row always succeeds.
                if (scoutResultTutor && rndValue <= critFailChance) rndValue = critFailChance + 1;
                if (scoutResultTutor && hasSuccess == false && rndValue <= failChance) rndValue = failChance + 1;

                // The roll is compared against the thresholds from GetChances. Example with fail
                // 40, critFail 5 and critSuccess 12: a roll of 3 is a critical fail, 30 a fail, 70
                // a success and 90 a critical success, because 90 > 100 − 12.
                scoutNode.fail = rndValue <= failChance;
                scoutNode.success = !scoutNode.fail;
                scoutNode.critFail = scoutNode.fail && !(rndValue > critFailChance);
                scoutNode.critSuccess = scoutNode.success && rndValue > 100 - critSuccessChance;

                // The caravan's testscout value forces the outcome: 1 gives a plain success and 2
                // a critical success.
                if (game.caravan.testscout == 1) { scoutNode.fail = false; scoutNode.success = true; scoutNode.critFail = false; scoutNode.critSuccess = false; }
                else if (game.caravan.testscout == 2) { scoutNode.fail = false; scoutNode.success = false; scoutNode.critFail = false; scoutNode.critSuccess = true; }

                // hasSuccess is set before the critical flags clear success, so a critical success
                // also counts for the tutorial rule above.
                if (scoutNode.success)
                    hasSuccess = true;

                // The four flags become mutually exclusive: a critical result clears its plain
                // counterpart. ShowResults and the Format methods rely on this.
                if (scoutNode.critSuccess) scoutNode.success = false;
                if (scoutNode.critFail) scoutNode.fail = false;

                // A critical fail loses a random percentage of the row's scouts, at least one.
                // Example: 7 scouts at 30% gives (int)2.1 = 2.
                if (scoutNode.critFail)
                {
                    int randomPercent = Game.GetRandom( ScoutingTweak.CritFailScoutLossMinPercent, ScoutingTweak.CritFailScoutLossMaxPercent );
                    scoutNode.scoutloss = (int) (activeScouts * (randomPercent / 100.0f));
                    if (scoutNode.scoutloss == 0) scoutNode.scoutloss = 1;
                    scoutloss += scoutNode.scoutloss;
                }
                else if (!scoutNode.critSuccess)
                {
                    if (scoutNode.fail)
                    {
                        // A plain fail also loses a random percentage, truncated, so it can lose
                        // none. Successes lose nothing.
                        int randomPercent = Game.GetRandom( ScoutingTweak.FailScoutLossMinPercent, ScoutingTweak.FailScoutLossMaxPercent );
                        scoutNode.scoutloss = (int) (activeScouts * (randomPercent / 100.0f));
                        scoutloss += scoutNode.scoutloss;
                    }
                }

                // Scouts are removed per row as soon as that row is rolled, using the local
                // running loss for this row.
                game.caravan.AddCrew( Prop.Scout, -scoutloss, false );
            }
        }

        // Charges the frozen resourcefulness and movement costs once for the whole send, then
        // marks the scouting state as sent and shows the results.
        game.caravan.AddProperty( Prop.Resourcefulness, -rfCost, false );
        game.caravan.SubtractMovementPoints( movementCost );
        buttonSend.SetTitle( "Move On" );
        buttonSend.UpdateTooltip( Tooltip.GetDescription( "ScoutingMoveOnButton" ) );
        buttonSend.UpdateInactiveTooltip( "" );
        game.scouting.SendScouts( true );
        game.caravan.RefreshMovementPoints( false, false );
        ShowResults();
    }

    /// <summary>
    /// Builds the TextMeshPro rich text for the four outcome columns at 0/25/50/75% indent, each
    /// wrapped in a link whose tooltip names the column's chance. Failed rows return an empty
    /// string before any link is registered, because FormatLeftBlock replaces their text with the
    /// scout loss.
    /// </summary>
    private string FormatLeftRow( ScoutRow row, ScoutNode scoutNode, ScoutSprite icon1, ScoutSprite icon2, ScoutSprite icon3, ScoutSprite icon4, int val1, int val2, int val3, int val4 )
    {
        string res = "";
        if (scoutNode.fail || scoutNode.critFail) return res;

        var link1 = "leftrow" + row.idx + "_col1";
        var link2 = "leftrow" + row.idx + "_col2";
        var link3 = "leftrow" + row.idx + "_col3";
        var link4 = "leftrow" + row.idx + "_col4";
        res += "<link=" + link1 + "><indent=0%><sprite=\"icon_collector\" index=" + (int) icon1 + ">" + val1 + "%</indent></link>";
        res += "<link=" + link2 + "><indent=25%><sprite=\"icon_collector\" index=" + (int) icon2 + ">" + val2 + "%</indent></link>";
        res += "<link=" + link3 + "><indent=50%><sprite=\"icon_collector\" index=" + (int) icon3 + "><color=#707070>" + val3 + "%</color></indent></link>";
        res += "<link=" + link4 + "><indent=75%><sprite=\"icon_collector\" index=" + (int) icon4 + ">" + val4 + "%</indent></link>";

        // Columns that use an HP variant icon get their own description key. Each description has
        // its %chance% token replaced with the column's value.
        string tooltip1 = Tooltip.GetDescription( icon1 == ScoutSprite.EventHP ? "ScoutingEventHPIcon" : "ScoutingEventIcon" );
        String.Replace( ref tooltip1, "%chance%", val1 + "%" );
        string tooltip2 = Tooltip.GetDescription( icon2 == ScoutSprite.CrewCombatHP ? "ScoutingCrewCombatHPIcon" : "ScoutingCrewCombatIcon" );
        String.Replace( ref tooltip2, "%chance%", val2 + "%" );
        string tooltip3 = Tooltip.GetDescription( icon3 == ScoutSprite.ExplorationHP ? "ScoutingExplorationHPIcon" : "ScoutingExplorationIcon" );
        String.Replace( ref tooltip3, "%chance%", val3 + "%" );
        string tooltip4 = Tooltip.GetDescription( "ScoutingNothingIcon" );
        String.Replace( ref tooltip4, "%chance%", val4 + "%" );
        // In test builds only, the first column's tooltip also gets debug details about this
        // node's hunting, foraging, event and roll state.
        if (Game.IsTest())
        {
            tooltip1 += "\n\n";
            HFNodeChance huntingChance = scoutNode.node.GetHuntingChance();
            HFNodeChance foragingChance = scoutNode.node.GetForagingChance();
            GameEvent evt = scoutNode.gameEvent;
            bool anyEvent = evt != null && !evt.IsCrewCombat();
            bool anyCC = evt != null && evt.IsCrewCombat();
            bool nothingEvent = false;
            bool highPrioEvent = !anyCC && evt != null && evt.IsHighPriority();
            bool highPrioCC = anyCC && evt != null && evt.IsHighPriority();
            bool randomEvent = !anyCC && evt != null && evt.IsRandom();
            bool randomCC = anyCC && evt != null && evt.IsRandom();
            bool nothing = !anyEvent && !anyCC && !nothingEvent;
            if (huntingChance != null) tooltip1 += "\nhuntingChance valid=" + huntingChance.valid + " min=" + huntingChance.min + " max=" + huntingChance.max + " rndCritSuccess=" + huntingChance.GetRndCritSuccess() + " rndSuccess=" + huntingChance.GetRndSuccess() + " rndFail=" + huntingChance.GetRndFail();
            else tooltip1 += "\nhuntingChance=null";
            if (foragingChance != null) tooltip1 += "\nforagingChance valid=" + foragingChance.valid + " min=" + foragingChance.min + " max=" + foragingChance.max + " rndCritSuccess=" + foragingChance.GetRndCritSuccess() + " rndSuccess=" + foragingChance.GetRndSuccess() + " rndFail=" + foragingChance.GetRndFail();
            else tooltip1 += "\nforagingChance=null";
            tooltip1 += "\ncalculated=" + scoutNode.calculated;
            tooltip1 += "\nNODE=" + scoutNode.node.GetName();
            tooltip1 += "\neventChance=" + scoutNode.eventChance;
            tooltip1 += "\nccChance=" + scoutNode.ccChance;
            tooltip1 += "\nexplorationChance=" + scoutNode.explorationChance;
            tooltip1 += "\nfakeChance=" + scoutNode.fakeChance;
            tooltip1 += "\nscouts=" + scoutNode.scouts;
            if (scoutNode.critSuccess) tooltip1 += "\nCRITSUCCESS";
            if (scoutNode.success) tooltip1 += "\nSUCCESS";
            if (scoutNode.fail) tooltip1 += "\nFAIL";
            if (scoutNode.critFail) tooltip1 += "\nCRITFAIL";
            tooltip1 += "\nscoutloss=" + scoutNode.scoutloss;
            if (evt != null)
            {
                tooltip1 += "\n\nevent=" + evt.GetName();
                tooltip1 += "\nanyEvent=" + anyEvent;
                tooltip1 += " highPrioEvent=" + highPrioEvent;
                tooltip1 += " randomEvent=" + randomEvent;
                tooltip1 += "\nanyCC=" + anyCC;
                tooltip1 += " highPrioCC=" + highPrioCC;
                tooltip1 += " randomCC=" + randomCC;
                tooltip1 += "\nnothing=" + nothing;
            }
        }
        tooltip.AddLink( "scout", link1, tooltip1 );
        tooltip.AddLink( "scout", link2, tooltip2 );
        tooltip.AddLink( "scout", link3, tooltip3 );
        tooltip.AddLink( "scout", link4, tooltip4 );
        return res;
    }

    /// <summary>
    /// Example: val 95 and range 10 give "between 85% and 100%", because the bounds are clamped to
    /// 0..100.
    /// </summary>
    private string FormatChanceRange( int val, int range )
    {
        int min = val - range;
        if (min < 0) min = 0;
        int max = val + range;
        if (max > 100) max = 100;
        return "between " + min + "% and " + max + "%";
    }

    /// <summary>
    /// The a1 and a2 flags prefix a "~" to mark a value as approximate. FormatRightBlock sets both
    /// for every outcome except a critical success.
    /// </summary>
    private string FormatRightRow( ScoutRow row, ScoutNode scoutNode, int val1, int val2, bool a1, bool a2 )
    {
        string res = "";
        string add1 = a1 ? "~" : "";
        string add2 = a2 ? "~" : "";
        var link1 = "rightrow" + row.idx + "_col1";
        var link2 = "rightrow" + row.idx + "_col2";
        res += "<link=" + link1 + "><indent=0%><sprite=\"icon_collector\" index=" + (int) ScoutSprite.FoodAndWater + ">" + add1 + val1 + "%</indent></link>";
        res += "<link=" + link2 + "><indent=50%><sprite=\"icon_collector\" index=" + (int) ScoutSprite.Materials + ">" + add2 + val2 + "%</indent></link>";

        string tooltip1 = Tooltip.GetDescription( "ScoutingHuntingIcon" );
        // A critical success shows the exact percentage in the tooltip, while success and fail
        // show a range of their tweak width around the shown value.
        if (scoutNode.critSuccess) String.Replace( ref tooltip1, "%chance%", val1 + "%" );
        else if (scoutNode.success) String.Replace( ref tooltip1, "%chance%", FormatChanceRange( val1, GeneralSettings.HFChanceSuccessRange ) );
        else if (scoutNode.fail) String.Replace( ref tooltip1, "%chance%", FormatChanceRange( val1, GeneralSettings.HFChanceFailRange ) );

        string tooltip2 = Tooltip.GetDescription( "ScoutingForagingIcon" );
        if (scoutNode.critSuccess) String.Replace( ref tooltip2, "%chance%", val2 + "%" );
        else if (scoutNode.success) String.Replace( ref tooltip2, "%chance%", FormatChanceRange( val2, GeneralSettings.HFChanceSuccessRange ) );
        else if (scoutNode.fail) String.Replace( ref tooltip2, "%chance%", FormatChanceRange( val2, GeneralSettings.HFChanceFailRange ) );

        tooltip.AddLink( "scout", link1, tooltip1 );
        tooltip.AddLink( "scout", link2, tooltip2 );

        return res;
    }

    /// <summary>
    /// A success shows the event columns. A fail or critical fail shows only the scout loss, for
    /// example "-2 scouts", or "No losses" when a plain fail lost none.
    /// </summary>
    private string FormatLeftBlock( ScoutRow row, ScoutNode scoutNode )
    {
        string res = "";

        game.scouting.CalculateChances( scoutNode, out int val1, out int val2, out int val3, out int val4, out bool l1, out bool l2, out bool l3 );
        res = FormatLeftRow( row, scoutNode, l1 ? ScoutSprite.EventHP : ScoutSprite.Event, l2 ? ScoutSprite.CrewCombatHP : ScoutSprite.CrewCombat, l3 ? ScoutSprite.ExplorationHP : ScoutSprite.Exploration, ScoutSprite.Nothing, val1, val2, val3, val4 );

        if (scoutNode.critFail) if (scoutNode.scoutloss > 0) res = "-" + String.Plural( scoutNode.scoutloss, "scout", "s" ); else res = "No losses";
        if (scoutNode.fail) if (scoutNode.scoutloss > 0) res = "-" + String.Plural( scoutNode.scoutloss, "scout", "s" ); else res = "No losses";

        return res;
    }

    /// <summary>
    /// Shows hunting and foraging chances for the node as critSuccess plus success. A random jitter
    /// of up to ±HFChanceSuccessRange on success or ±HFChanceFailRange on fail is added, clamped to
    /// 0..100, and a critical success gets no jitter. The jitter is drawn again on each call, so
    /// reopening the panel over old results can show different numbers.
    /// </summary>
    private string FormatRightBlock( ScoutRow row, ScoutNode scoutNode )
    {
        string res = "";
        if (scoutNode.critFail) return res;
        HFChance huntingChances = HuntingTweak.CalculateHuntingChances( scoutNode.node );
        HFChance foragingChances = ForagingTweak.CalculateForagingChances( true, scoutNode.node );
        if (huntingChances == null || foragingChances == null)
            Debug.LogWarning( "Scouting crash due to huntingChances or foragingChances == null on " + scoutNode.node.GetName() );
        else
        {
            int add = scoutNode.success ? GeneralSettings.HFChanceSuccessRange : scoutNode.fail ? GeneralSettings.HFChanceFailRange : 0;
            int cx1 = Mathf.Clamp( huntingChances.criticalTest.critSuccess + huntingChances.criticalTest.success + Game.GetRandomIncludeMax( -add, add ), 0, 100 );
            int cx2 = Mathf.Clamp( foragingChances.criticalTest.critSuccess + foragingChances.criticalTest.success + Game.GetRandomIncludeMax( -add, add ), 0, 100 );
            res = FormatRightRow( row, scoutNode, cx1, cx2, !scoutNode.critSuccess, !scoutNode.critSuccess );
        }

        return res;
    }

    /// <summary>
    /// Resets every row to its neutral state first, then turns on the result flag, the matching
    /// border and both text blocks for rows that had scouts assigned. It runs after a send and
    /// again when Initialize finds stored results.
    /// </summary>
    void ShowResults()
    {
        RemoveChanceTooltips();
        foreach (var row in rows)
        {
            row.leftBlock.gameObject.SetActive( false );
            row.rightBlock.gameObject.SetActive( false );
            row.scoutflag.gameObject.SetActive( false );
            row.resultflag.gameObject.SetActive( false );

            row.normalBorder.SetActive( true );
            row.criticalFailBorder.SetActive( false );
            row.failBorder.SetActive( false );
            row.successBorder.SetActive( false );
            row.criticalSuccessBorder.SetActive( false );

            var scoutNode = game.scouting.GetScoutNode( row.node );
            if (scoutNode == null) continue;

            row.qtyInput.Visible( false );
            row.buttonRF.Visible( false );
            row.chancemeter.SetActive( false );

            foreach (var x in row.chanceTexts) x.gameObject.SetActive( false );

            row.direction.SetActive( false );

            // scouts was written by UpdateValues before the send. Rows left at zero show nothing,
            // neither inputs nor results.
            if (scoutNode.scouts == 0)
            {
                row.resultflag.gameObject.SetActive( false );
                continue;
            }

            row.leftBlock.gameObject.SetActive( true );
            row.rightBlock.gameObject.SetActive( true );
            row.resultflag.gameObject.SetActive( true );

            row.criticalFailBorder.SetActive( scoutNode.critFail );
            row.failBorder.SetActive( scoutNode.fail );
            row.successBorder.SetActive( scoutNode.success );
            row.criticalSuccessBorder.SetActive( scoutNode.critSuccess );

            row.leftBlock.text = FormatLeftBlock( row, scoutNode );
            row.rightBlock.text = FormatRightBlock( row, scoutNode );
        }
    }

    /// <summary>
    /// The row handlers only invalidate. Recalculation happens in Refresh when the caravan reports
    /// that a refresh is needed.
    /// </summary>
    private void RFClick(int rowidx)
    {
        game.caravan.InvalidateUI();
    }

    void QtyChanged( int qty )
    {
        game.caravan.InvalidateUI();
        foreach (var row in rows)
        {
            // Unselects boosts on rows set to zero. Their buttons are already hidden and left out
            // of GetActiveRF, but unselecting prevents a stale boost from coming back when scouts
            // are re-added.
            if (row.qtyInput.GetQty() == 0) row.buttonRF.Select( false );
        }
    }

    void QtyMinusPressed()
    {
        game.caravan.InvalidateUI();
    }

    void QtyPlusPressed()
    {
        game.caravan.InvalidateUI();
    }

    private void EnableRFButtons()
    {
        foreach (var row in rows) row.buttonRF.Enable( IsRFButtonEnabled( row ) );
    }

    private void EnableQtyButtons()
    {
        bool isQtyEnabled = IsQtyButtonEnabled();
        foreach (var row in rows)
        {
            row.qtyInput.Enable( isQtyEnabled );
            // The max button is enabled per row, only if one more scout on that row would still
            // pass every send condition.
            row.qtyInput.EnableMaxButton( IsQtyMaxButtonEnabled( row ) );
        }
    }

    /// <summary>
    /// Counts only boost buttons that are both visible and selected. UpdateValues hides the button
    /// on rows with no scouts.
    /// </summary>
    private int GetActiveRF()
    {
        int res = 0;
        foreach (var row in rows) if (row.buttonRF.IsVisible() && row.buttonRF.IsSelected()) res++;
        return res;
    }

    /// <summary>
    /// Total assigned scouts. Passing rowidx and addqty counts that row as if it held addqty more.
    /// </summary>
    private int GetActiveScouts( int rowidx = -1, int addqty = 0 )
    {
        int res = 0;
        foreach (var row in rows)
        {
            int qty = row.qtyInput.GetQty();
            if (row.idx == rowidx) qty += addqty;
            res += qty;
        }
        return res;
    }

    /// <summary>
    /// Counts rows with a non-zero quantity, using the same what-if arguments as GetActiveScouts.
    /// </summary>
    private int GetActiveDirections( int rowidx = -1, int addqty = 0 )
    {
        int res = 0;
        foreach (var row in rows)
        {
            int qty = row.qtyInput.GetQty();
            if (row.idx == rowidx) qty += addqty;
            if (qty > 0) res++;
        }
        return res;
    }

    /// <summary>
    /// Movement cost is the largest line cost to any direction with scouts, not the sum, scaled by
    /// MPCostFactor and truncated. Example: lines of 4 and 6 with a factor of 0.5 give 3.
    /// </summary>
    private int GetMovementCost( int rowidx = -1, int addqty = 0 )
    {
        int maxMovementCost = 0;
        foreach (var row in rows)
        {
            int qty = row.qtyInput.GetQty();
            if (row.idx == rowidx) qty += addqty;
            if (qty != 0)
            {
                var line = Node.FindLineByNodes( game.caravan.curNode, row.node );
                if (line.GetMovementPoints() > maxMovementCost) maxMovementCost = line.GetMovementPoints();
            }
        }
        return (int)(maxMovementCost * ScoutingTweak.MPCostFactor);
    }

    /// <summary>
    /// Link id for a row's chance label, for example "chancetext_row_2_3" for row 2, column 3.
    /// </summary>
    string GetChanceRowLinkId( int rowidx, int chanceidx )
    {
        return "chancetext_row_" + rowidx + "_" + chanceidx;
    }

    /// <summary>
    /// Removes every chance link id for row indices 0 to 15 and columns 0 to 3. That covers all ids
    /// that can exist, since there are at most nine rows.
    /// </summary>
    void RemoveChanceTooltips()
    {
        for (int rowidx = 0; rowidx < 16; rowidx++)
        {
            for (int ch = 0; ch < 4; ch++)
            {
                tooltip.RemoveLink( GetChanceRowLinkId( rowidx, ch ) );
            }
        }
    }

    /// <summary>
    /// Rebuilds the header values and each row's chances, labels, boost visibility and map flag
    /// from the current inputs. Over-limit values are shown in red as "used/max".
    /// </summary>
    private void UpdateValues()
    {
        if (sent) return;
        scoutAssigned.text = scoutMaster ? "<color=#000>Assigned</color>" : "<color=#B7332F>Not Assigned</color>";
        // Within the limit, the scouts label shows how many scouts remain unassigned, while the
        // resourcefulness and movement labels show the cost.
        availScouts.text = activeScouts <= maxScouts ? (maxScouts - activeScouts).ToString() : "<color=#B7332F>" + activeScouts + "/" + maxScouts + "</color>";
        resourcefulness.text = rfCost <= rfMax ? rfCost.ToString() : "<color=#B7332F>" + rfCost + "/" + rfMax + "</color>";
        movement.text = movementCost <= maxMovement ? movementCost.ToString() : "<color=#B7332F>" + movementCost + "/" + maxMovement + "</color>";

        // Old chance links are cleared first, so that rows set back to zero leave no stale
        // tooltips.
        RemoveChanceTooltips();
        foreach (var row in rows)
        {
            var scoutNode = game.scouting.GetScoutNode( row.node );
            if (scoutNode == null) continue;
            int qty = row.qtyInput.GetQty();
            bool rfboost = row.buttonRF.IsVisible() && row.buttonRF.IsSelected();
            // The assigned quantity is stored on the ScoutNode, where ShowResults and UpdateFlag
            // read it.
            scoutNode.scouts = qty;

            GetChances( row, qty, rfboost );

            int chanceidx = 0;
            foreach (var t in row.chanceTexts)
            {
                string linkid = GetChanceRowLinkId( row.idx, chanceidx );
                t.text = qty > 0 ? "<link=" + linkid + ">" + row.showChances[chanceidx] + "%</link>" : "";
                if (t.text.Length > 0)
                {
                    tooltip.AddSourceText( t );
                    tooltip.AddLink( "scout", linkid, Tooltip.GetDescription( "ScoutingChanceColumn" + chanceidx ) );
                }
                chanceidx++;
            }

            row.chancemeter.SetActive( qty > 0 );
            // The boost button is shown only when the row has scouts. Hiding it also removes its
            // cost from GetActiveRF.
            row.buttonRF.Visible( qty > 0 );

            UpdateFlag( row );
        }
    }

    /// <summary>
    /// Clears any flags left from an earlier panel, then places one flag per current row.
    /// </summary>
    void AddMapFlags()
    {
        DestroyFlags();
        game.scouting.ShowFlags( true );
        foreach (var row in rows) AddFlag( row );
    }
    /// <summary>
    /// Creates and registers a ScoutNode for the row's map node if none exists. It then places a
    /// flag using the row's sprite, 10 units above the node under the map holder, and stores the
    /// row's colour.
    /// </summary>
    void AddFlag( ScoutRow row )
    {
        var scoutNode = game.scouting.GetScoutNode( row.node );
        if (scoutNode == null)
        {
            scoutNode = new ScoutNode();
            game.scouting.AddScoutNode( scoutNode );
        }
        scoutNode.node = row.node;
        var flagPrefab = Resources.Load( "Scouting/Prefab/ScoutingFlag" ) as GameObject;
        scoutNode.flag = Instantiate( flagPrefab );
        scoutNode.flag.transform.SetParent( Map.mapHolder.transform );
        scoutNode.flag.GetComponent<SpriteRenderer>().sprite = Game.LoadSprite( "Scouting/", "flag" + (row.idx + 1), true );
        scoutNode.flagColor = row.idx < flagColorTable.Count ? flagColorTable[row.idx] : Color.white;
        scoutNode.flag.transform.position = row.node.transform.position + new Vector3( 0.0f, 10.0f, 0.0f );
    }

    void UpdateFlag( ScoutRow row )
    {
        var scoutNode = game.scouting.GetScoutNode( row.node );
        if (scoutNode == null) return;
        // Flags of directions with scouts are drawn at the VisualTweak scale, and the others at
        // normal size.
        float scale = (scoutNode.scouts > 0) ? VisualTweak.ScoutMapFlagScale : 1.0f;
        scoutNode.flag.transform.localScale = new Vector3( scale, scale, scale );
    }

    /// <summary>
    /// Destroys flags for every ScoutNode held by the scouting state, not only for the current
    /// rows, and nulls them so a later pass skips them.
    /// </summary>
    void DestroyFlags()
    {
        game.scouting.ShowFlags( false );
        foreach (var node in game.scouting.GetScoutNodes())
        {
            if (node.flag)
            {
                Destroy( node.flag );
                node.flag = null;
            }
        }
    }

    /// <summary>
    /// After a send, closing clicks the caravan's current node so the map continues from there.
    /// </summary>
    void Close()
    {
        if (!IsCloseEnabled()) return;

        Console.ClickLog( "scout.Close" );

        game.caravan.CloseTutorialUI( true );

        Kill();

        if (sent) game.caravan.curNode.Click(null, true);
    }

    /// <summary>
    /// Releases everything the panel created: its tooltip page, rows, map flags and the sorting
    /// order claimed in Awake. It then destroys the panel and clears the caravan's reference to it.
    /// </summary>
    public void Kill()
    {
        if (tooltip) Destroy( tooltip );
        Tooltip.ActivatePage( "scout", false );
        DestroyRows();
        DestroyFlags();
        BaseUI.DecreaseOrder( 1 );
        Destroy( instance );
        Destroy( this );
        game.caravan.InvalidateUI();
        game.caravan.scoutUI = null;
    }

    /// <summary>
    /// The panel counts as on top only while its sorting order is the latest one taken from BaseUI
    /// and neither the console nor the bug report is open.
    /// </summary>
    public bool IsTop()
    {
        if (canvas.sortingOrder != BaseUI.order - 1) return false;
        return !(Console.open || BugReport.open);
    }
}
