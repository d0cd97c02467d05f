/*
 * Lays out the twelve combat board fields and drives their position, scale and opacity, plus the
 * area markers that show hovered and selected targets. Awake rescales the layout constants by the
 * aspect correction, and BuildFields creates the fields and markers once the static combatUI is
 * set. UpdateFields then places the fields from the constants, the current x roll and the board
 * opacity. Update moves roll and opacities toward targets that StartClash and EndClash set, but
 * does not reapply them; UpdateFields writes them onto the field objects. UpdateAreaTargets picks
 * marker types and positions from the HeroCombat state, the hovered positions and the given
 * selection.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CombatBoard : MonoBehaviour {

	//*** KEEP AN EYE ON THESE WHEN RESIZING ***
	public float top = 2f, left = -10.5f, right = 10.5f, rowGap = 15.5f, lineGap = 5.7f, delta = 5.6f;	// values in unit space
	/// <summary>
	/// UpdateFields sets each field's uniform localScale to fieldScale times GetPositionScale(row).
	/// </summary>
	public float fieldScale = 4f; // in multiples of default size
	public float charSize = 3.3f; // in multiples of default size ("height")
	public float clashSideScroll = 7f; // in multiples of (left + right)*2/3
	/// <summary>
	/// Added to delta for each row step in UpdateFields, so row 2 starts 2*(delta +
	/// fieldXCorrection) further out from its side's start x.
	/// </summary>
	public float fieldXCorrection = 0.26f; // in fractions of left and right distance (to compensate for unity erroneously spaceing out fields too much)
	//*******************************************
	public static CombatUI combatUI; // access to combat ui
	/// <summary>
	/// When true, Update eases opacities toward their targets with factor 0.03; when false they
	/// take the target value on the next unpaused frame.
	/// </summary>
	public bool clashFade;
	[UnityEngine.SerializeField] private Material hostilePerspectiveMaterial;
	[UnityEngine.SerializeField] private Material friendlyPerspectiveMaterial;
	/// <summary>
	/// Multiplied by the viewport correction and written to _ScreenWidthCorrection on both
	/// perspective materials in Awake.
	/// </summary>
	[UnityEngine.SerializeField] private float materialAspectCorrection = 1;
	/// <summary>
	/// Extra gap between a row's two fields, weighted by (2 - row): twice the value on the top row,
	/// once on the middle row, none on the bottom row.
	/// </summary>
	public float perspectiveCorrection;
	public float tubeDecalYOffset;
    /// <summary>
    /// UpdateFields subtracts dir * roll, so a positive roll pushes both sides outward: the left
    /// side further left and the right side further right.
    /// </summary>
    private float clashXRoll, targetXRoll;
    /// <summary>
    /// Each current opacity is paired with a target that StartClash and EndClash set and Update
    /// moves the current value toward.
    /// </summary>
    private float boardOpacity, boardTargetOpacity;
	private float charOpacity, charTargetOpacity;

	/// <summary>
	/// BuildFields fills this with 12 entries and UpdateFields reads them in the order side*6 +
	/// row*2 + column, so BuildFields must run first.
	/// </summary>
	[HideInInspector]
	public List<BoardField> boardFields;
    /// <summary>
    /// The plain markers show the committed selection and the Hover ones the positions under the
    /// pointer; each kind has a player-side and an AI-side instance, created in BuildFields.
    /// </summary>
    private CombatAreaMarker areaMarkerFriendly;
    private CombatAreaMarker areaMarkerHostile;
    private CombatAreaMarker areaMarkerFriendlyHover;
    private CombatAreaMarker areaMarkerHostileHover;
	
	void Awake () {
		// Roll starts at 0 and both opacities at 1, each already equal to its target, so nothing
		// animates until a target changes.
		clashXRoll = 0;
        targetXRoll = 0;
        boardOpacity = 1;
        boardTargetOpacity = 1;
		charOpacity = 1;
		charTargetOpacity = 1;

		// The layout constants are scaled in place by powers of this factor, so they hold base
		// values only until Awake; with a factor of 1.2, left = -10.5 becomes about -10.5 * 1.363
		// = -14.3, while rowGap grows only by 1.2^0.75, about 1.15. top, lineGap and fieldScale
		// are not scaled.
		float viewPortCorrection = Game.GetAspectCorrection();
		left *= Mathf.Pow(viewPortCorrection, 1.7f);
		right *= Mathf.Pow(viewPortCorrection, 1.7f);
		rowGap *= Mathf.Pow(viewPortCorrection, 0.75f);
		delta *= Mathf.Pow(viewPortCorrection, 0.95f);
		hostilePerspectiveMaterial.SetFloat("_ScreenWidthCorrection", materialAspectCorrection * viewPortCorrection);
		friendlyPerspectiveMaterial.SetFloat("_ScreenWidthCorrection", materialAspectCorrection * viewPortCorrection);
	}

    public float GetXRoll() { return clashXRoll; }

    public float GetBoardOpacity() { return boardOpacity; }

	public float GetCharOpacity() { return charOpacity; }

    void Update () {
		// While the game is paused, roll and opacities stay where they are.
		if (Game.IsPaused()) return;

        clashXRoll = Game.SmoothScalar(clashXRoll, targetXRoll, 0.03f);

		if (clashFade) {
			boardOpacity = Game.SmoothScalar(boardOpacity, boardTargetOpacity, 0.03f);
			charOpacity = Game.SmoothScalar(charOpacity, charTargetOpacity, 0.03f);
		}
		else {
			boardOpacity = boardTargetOpacity;
			charOpacity = charTargetOpacity;
		}
	}

	public void BuildFields() {
		// A field prefab set through OverridePrefabs takes precedence over the Resources asset.
		GameObject fieldPrefab = fieldPrefabOverride;
		if (fieldPrefab == null) fieldPrefab = Resources.Load<GameObject>("Combat/Board/Prefab/Field");
        if (effectBarPrefabOverride == null) Resources.Load<GameObject>("Combat/Board/Prefab/EffectBar");

        boardFields = new List<BoardField>();
		// Exactly 12 fields, numbered 1 to 12; UpdateFields walks 2 sides × 3 rows × 2 columns =
		// 12, so these counts must change together.
		for (int i = 1; i <= 12; i++) {
			BoardField boardField = new BoardField();
			boardField.fieldGO = Instantiate(fieldPrefab) as GameObject;
			boardField.fieldGO.transform.SetParent(transform);
			boardField.cposO = boardField.fieldGO.GetComponent<CombatPositionObject>();
            // Setup gets the 1-based number, so boardFields[k] is field k + 1.
            boardField.cposO.Setup(i);

            // Needs the static combatUI assigned before BuildFields; each field and its seven
            // effect icons get a tooltip link keyed by name plus number, for example Field3 or
            // FieldDOTIcon3.
            combatUI.tooltip.AddLink("combat", "Field" + i.ToString(), "", boardField.fieldGO);

            combatUI.tooltip.AddLink("combat", "FieldDOTIcon" + i.ToString(), "", boardField.cposO.eff1GO);
            combatUI.tooltip.AddLink("combat", "FieldImpedIcon" + i.ToString(), "", boardField.cposO.eff2GO); 
            combatUI.tooltip.AddLink("combat", "FieldBuffIcon" + i.ToString(), "", boardField.cposO.eff3GO); 
            combatUI.tooltip.AddLink("combat", "FieldDebuffIcon" + i.ToString(), "", boardField.cposO.eff4GO); 
            combatUI.tooltip.AddLink("combat", "FieldDefenceIcon" + i.ToString(), "", boardField.cposO.effBlockGO); 
            // Only the leader and elite icons get a description text; the other links pass an
            // empty one.
            combatUI.tooltip.AddLink("combat", "FieldLeaderIcon" + i.ToString(), Tooltip.GetDescription("CombatLeaderIcon"), boardField.cposO.effLeaderGO); 
            combatUI.tooltip.AddLink("combat", "FieldEliteIcon" + i.ToString(), Tooltip.GetDescription("CombatEliteIcon"), boardField.cposO.effEliteGO);

            boardFields.Add(boardField);
		}

        // The hostile and friendly prefabs are each instantiated twice, once for the selection
        // marker and once for the hover marker, and all four are parented to the board.
        areaMarkerHostile = Instantiate(Resources.Load<CombatAreaMarker>("Combat/Board/Prefab/AreaMarkerHostile"));
        areaMarkerFriendly = Instantiate(Resources.Load<CombatAreaMarker>("Combat/Board/Prefab/AreaMarkerFriendly"));
        areaMarkerHostileHover = Instantiate(Resources.Load<CombatAreaMarker>("Combat/Board/Prefab/AreaMarkerHostile"));
        areaMarkerFriendlyHover = Instantiate(Resources.Load<CombatAreaMarker>("Combat/Board/Prefab/AreaMarkerFriendly"));
        areaMarkerFriendly.transform.SetParent(transform);
        areaMarkerFriendlyHover.transform.SetParent(transform);
        areaMarkerHostile.transform.SetParent(transform);
        areaMarkerHostileHover.transform.SetParent(transform);
        areaMarkerFriendly.name = "AreaMarkers (Player)";
        areaMarkerFriendlyHover.name = "AreaMarkers (Player Hover)";
        areaMarkerHostile.name = "AreaMarkers (AI)";
        areaMarkerHostileHover.name = "AreaMarkers (AI Hover)";
        // Places and fades the new fields at once, instead of leaving them at the prefab's own
        // transform.
        UpdateFields();
	}

	public float GetPositionScale(int line) {
        if (line == 0) return VisualTweak.TopCharacterScale;
        else if (line == 1) return VisualTweak.MiddleCharacterScale;
        else return VisualTweak.BottomCharacterScale;
	}

	/// <summary>
	/// Recomputes position, scale and opacity of all 12 fields in boardFields order. Side 0 starts
	/// at left with dir = 1, and side 1 mirrors it from right with dir = -1. For example, with
	/// unscaled constants, no roll and perspectiveCorrection 0, side 0 row 0 gives x = -10.5 and
	/// -26 at y = 2, and row 1 gives x = -16.36 and -31.86 at y = -3.7.
	/// </summary>
	public void UpdateFields() {
		int iter = 0;
		for (int side1 = 0; side1 < 2; side1++) {
			float dir = side1 == 0 ? 1 : -1;
			float startX = side1 == 0 ? left : right;
			float startY = top;
			for (int row = 0; row < 3; row++) {
				float size = fieldScale * GetPositionScale(row);

				float deltaG = startX - dir * row * (delta + fieldXCorrection);
				float gapNet = startY - row * lineGap;
				for (int side2 = 0; side2 < 2; side2++) {
					// The second column sits rowGap plus the perspective term further from the
					// centre, and the roll shifts both columns outward together.
					float xPos = deltaG - dir * side2 * (rowGap + perspectiveCorrection * (2 - row)) - dir * GetXRoll();
					float yPos = gapNet;
					BoardField boardField = boardFields[iter++];
					boardField.fieldGO.transform.position = new Vector3(xPos, yPos, 0);
					boardField.fieldGO.transform.localScale = new Vector3(size, size, size);
					// Every direct child gets the board opacity; health bar and targeting children
					// also pass an opacity down one level to their own children.
					foreach (Transform child in boardField.fieldGO.transform) {
						Game.SetOpacity(child.gameObject, GetBoardOpacity());
                        if (child.name.Contains("HealthBarHolder")) {
                            foreach (Transform grandchild in child)
                                Game.SetOpacity(grandchild.gameObject, GetBoardOpacity());
                        }
                        else if (child.name.Contains("Targeting") || child.name.Contains("target_sprites-double")) {
                            // Targeting graphics stay at or below half opacity: a board opacity of
                            // 1 gives 0.5, while 0.3 stays 0.3.
                            float opacity = Mathf.Clamp(GetBoardOpacity(), 0, 0.5f);
                            foreach (Transform grandchild in child)
                                Game.SetOpacity(grandchild.gameObject, opacity);
                        }
                    }
                    // The empty frames and the children of the field's own effect bar are faded
                    // separately, outside the child loop.
                    Game.SetOpacity(boardField.cposO.emptyFrame, GetBoardOpacity());
                    Game.SetOpacity(boardField.cposO.emptyFrame_Big, GetBoardOpacity());
                    foreach (Transform child in boardField.cposO.ownEffectBar.transform)
                        Game.SetOpacity(child.gameObject, GetBoardOpacity());
                }
            }
		}
	}

    //this function should only be called by preparestarttargeting and receiveclick, set the skill=null if you only need to mark one character for real in receiveclick
    public void UpdateAreaTargets(HeroCombat heroCombat, Skill skill, List<CombatPosition> selection) {
        // Without a HeroCombat nothing changes, not even the markers' state.
        if (heroCombat == null) return;
        //check setting
        if (!heroCombat.game.settings.pubSettings.combatAreaTarget || heroCombat.IsClashStatus()) {
            areaMarkerFriendly.Disable();
            areaMarkerHostile.Disable();
            areaMarkerFriendlyHover.Disable();
            areaMarkerHostileHover.Disable();
            return;
        }
        //Prepare hover position(s)
        List<CombatPosition> hoverSelection = new List<CombatPosition>();
        // Collects every position the UI reports as hovered; the first entry drives the side
        // checks below.
        foreach (CombatPosition cPos in heroCombat.allPos)
            if (combatUI.IsHoverPosition(cPos))
                hoverSelection.Add(cPos);

        CombatAreaMarker.MarkerType mt;
        //common check
        if (!heroCombat.IsAITurn() && hoverSelection.Count > 0) { //friendly
            mt = CombatAreaMarker.MarkerType.None;
            if (heroCombat.IsAnyRFActive()) { //RF?
                //get character
                CombatCharacter cChar = heroCombat.GetCharacterAtPosition(hoverSelection[0]);
                if (cChar != null && heroCombat.IsCharacterAvailForActiveRF(cChar))
                    mt = CombatAreaMarker.MarkerType.Resourcefulness;
                //else mt=0 >> open for finding a character instead
            }
            else if (skill != null) {
                // An enemy skill hovered on the stepping character's own side, or a non-enemy
                // skill hovered on the other side, shows WrongSide on the first hovered position
                // only.
                if (skill.IsEnemy() && heroCombat.stepChar != null && hoverSelection[0].player == heroCombat.stepChar.player) {
                    mt = CombatAreaMarker.MarkerType.WrongSide;
                    hoverSelection.RemoveRange(1, hoverSelection.Count - 1);
                }
                else if (!skill.IsEnemy() && heroCombat.stepChar != null && hoverSelection[0].player != heroCombat.stepChar.player) {
                    mt = CombatAreaMarker.MarkerType.WrongSide;
                    hoverSelection.RemoveRange(1, hoverSelection.Count - 1);
                }
                else {
                    //at least one position must be available so the whole area is selectable, no targets = mt > 1, else 0
                    bool posAvail = false;
                    // One available position is enough to mark the whole hovered area with the
                    // Hostile or Friendly marker type.
                    foreach (CombatPosition cPos in hoverSelection)
                        if (cPos.avail) {
                            posAvail = true;
                            break;
                        }

                    if (posAvail)
                        mt = skill.IsEnemy() ? CombatAreaMarker.MarkerType.Hostile : CombatAreaMarker.MarkerType.Friendly;
                    else {
                        // With no available position the area is dropped, and only the first
                        // position that IsHoverPosition(cPos, false) accepts is kept, with marker
                        // type None; if none matches, the hover markers are hidden below.
                        mt = CombatAreaMarker.MarkerType.None;
                        hoverSelection.Clear();
                        foreach (CombatPosition cPos in heroCombat.allPos) 
                            if (combatUI.IsHoverPosition(cPos, false)) {
                                hoverSelection.Add(cPos);
                                break;
                            }
                    }
                }
            }
                    
            //draw the marker
            if (hoverSelection.Count == 0) {
                areaMarkerFriendlyHover.Disable();
                areaMarkerHostileHover.Disable();
            }
            else if (hoverSelection[0].player) {
                areaMarkerHostileHover.Disable();
                // Hover calls pass true and no last-clicked position, while the selection calls
                // below pass false and that side's last-clicked position.
                areaMarkerFriendlyHover.UpdateMarker(skill, hoverSelection, true, heroCombat.IsPrePostMoveActive, mt, null, heroCombat);
            }
            else {
                areaMarkerFriendlyHover.Disable();
                areaMarkerHostileHover.UpdateMarker(skill, hoverSelection, true, heroCombat.IsPrePostMoveActive, mt, null, heroCombat);
            }
        }
        else {
            //disable friendly hover
            areaMarkerFriendlyHover.Disable();
            areaMarkerHostileHover.Disable();
        }

        //prepare selection
        if (!heroCombat.IsAnyRFActive()) { // RF does not use the normal selected targets, but only the hover ();
            // Without an active RF, an empty or null selection hides both selection markers and
            // ends the method; this check is skipped while an RF is active.
            if (selection == null || selection.Count == 0) {
                areaMarkerFriendly.Disable();
                areaMarkerHostile.Disable();
                return;
            }
        }

        //check skill to see if enemy side was targeted
        mt = CombatAreaMarker.MarkerType.None;
        if (heroCombat.IsAnyRFActive()) //sure, it can also be friendly, but it would have been catched by the friendly hovering already, but it should work nonetheless an be shown as red marker
            mt = CombatAreaMarker.MarkerType.Resourcefulness;
        else if (skill != null) {
            if (skill.IsEnemy()) {
                //check if target is actually available (that has been a stupid crash in torture 2)
                bool posAvail = false;
                // An enemy skill whose selected positions are all unavailable gets marker type
                // None instead of Hostile.
                foreach (CombatPosition cPos in selection)
                    if (cPos.avail) {
                        posAvail = true;
                        break;
                    }
                mt = posAvail ? CombatAreaMarker.MarkerType.Hostile : CombatAreaMarker.MarkerType.None; //opacity=0: invisible but still capture clicks. setting the marker to RED snaps to a strangley discoloured spot on the battlefield
            }
            else
                mt = CombatAreaMarker.MarkerType.Friendly;
        }
        else {
            //should never ever happen - even skill=null should be avoided tbh. but stops it from processing the full target selection as range/square
            mt = CombatAreaMarker.MarkerType.WrongSide;
            // Cuts the selection to its first position, which exists because the empty check above
            // would have returned otherwise; this edits the caller's list in place.
            selection.RemoveRange(1, selection.Count - 1);
        }

        //remove marked character from area targeting if pre/post move
        if (heroCombat.IsPrePostMoveActive && heroCombat.stepChar != null) {
            // Like the trimming above, the stepping character's own position is removed from the
            // caller's list itself.
            CombatPosition selectionSelf = heroCombat.GetCharacterPosition(heroCombat.stepChar);
            if (selection.Contains(selectionSelf))
                selection.Remove(selectionSelf);
        }

        // && binds tighter than ||, so an active RF alone picks the friendly marker; otherwise the
        // first selected position's player flag decides, and an empty list goes to the hostile
        // marker.
        if (heroCombat.IsAnyRFActive() || selection.Count > 0 && selection[0].player) {
            areaMarkerHostile.Disable();
            areaMarkerFriendly.UpdateMarker(skill, selection, false, heroCombat.IsPrePostMoveActive, mt, heroCombat.LastClickedPositionFriendly, heroCombat);
        }
        else {
            areaMarkerFriendly.Disable();
            areaMarkerHostile.UpdateMarker(skill, selection, false, heroCombat.IsPrePostMoveActive, mt, heroCombat.LastClickedPositionHostile, heroCombat);
        }
    }

	/// <summary>
	/// The current opacities are set to 0 along with the targets, and UpdateFields applies them at
	/// once, so the board disappears without a fade.
	/// </summary>
	public void StartClash() {
		boardTargetOpacity = 0;
		charTargetOpacity = 0;
		boardOpacity = 0;
		charOpacity = 0;
        UpdateFields();
	}

	public void PrepareEndClash() {	}
	
	/// <summary>
	/// Only the targets go back to 1; Update then fades toward them, or snaps without clashFade,
	/// and the fields show the result the next time UpdateFields runs.
	/// </summary>
	public void EndClash() {
		boardTargetOpacity = 1;
		charTargetOpacity = 1;
	}

	public void Kill() {}

    /// <summary>
    /// Static, so it affects every board; a non-null field prefab replaces the Resources one in
    /// later BuildFields calls, and passing null restores the Resources load.
    /// </summary>
    public static void OverridePrefabs(GameObject fieldPrefab, GameObject effectBarPrefab) {
        fieldPrefabOverride = fieldPrefab;
        effectBarPrefabOverride = effectBarPrefab;
    }

    private static GameObject fieldPrefabOverride;
    private static GameObject effectBarPrefabOverride;
}
