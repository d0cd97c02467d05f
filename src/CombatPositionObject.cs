/*
 * Runs one slot of a twelve-slot combat board. At setup it places and mirrors the slot's visuals;
 * after that it picks single- or double-width renderers and health and power bars for the
 * character standing on the slot, colors highlight renderers when highlights are refreshed, and
 * moves bar masks to show current, expected or animated values. Setup must run first, because it
 * fetches heroCombat, builds the combined renderer array and records the baseline sorting orders
 * that later methods read. Update_HealthBar_TYPE_For_Current_Character then repoints the working
 * fields (rendererParent, glows, renderer arrays, actual_* bars) at one variant, and the coloring,
 * sorting and bar methods act on whichever variant it chose last. Slots 1 to 6 are the player side
 * and 7 to 12 the enemy side, which is mirrored on x.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

/// <summary>
/// Where a field has _SINGLE and _DOUBLE twins, the plain field is the working reference.
/// Update_HealthBar_TYPE_For_Current_Character repoints it at one twin, so code that reads the
/// plain field follows the current character's layout.
/// </summary>
public class CombatPositionObject : MonoBehaviour
{
    /// <summary>
    /// pulseSpeed is the angular rate fed to Mathf.Sin(Time.time * pulseSpeed) in UpdateColors. At
    /// 1.0 one full pulse takes about 6.28 seconds.
    /// </summary>
    [Header("Anim")]
    [SerializeField] private float pulseSpeed = 1.0f;
    /// <summary>
    /// pulseOpacityMin and pulseOpacityMax bound the pulse multiplier that UpdateColors applies to
    /// highlight alpha. With the defaults it swings between 0.5 and 1.
    /// </summary>
    [SerializeField] private float pulseOpacityMin = 0.5f;
    [SerializeField] private float pulseOpacityMax = 1.0f;
    /// <summary>
    /// Applied once per row in Setup, so with the default the three rows of a side are shifted by
    /// 0, -0.06 and -0.12.
    /// </summary>
    [SerializeField] private float lowerColumnYOffset = -0.06f;
    /// <summary>
    /// Indexed by position - 1 in UpdatePosition, so it needs an entry for each of the twelve
    /// slots. The value is added to the base x before enemy slots negate it.
    /// </summary>
    [SerializeField] private float[] basePostXPosition = new float[12];
    /// <summary>
    /// Also indexed by position - 1. It sets the local x of the working bottom transform directly,
    /// with no negation for enemy slots.
    /// </summary>
    [SerializeField] private float[] bottomPostXPosition = new float[12];

    /// <summary>
    /// Defaults come from VisualTweak, and values serialized on the object override them.
    /// UpdateColors picks one of these colors for each highlight kind.
    /// </summary>
    [Header("Colors")]
    [SerializeField] private Color friendlyAvailColor = VisualTweak.FieldFriendlyAvailColor;
    [SerializeField] private Color friendlyTargetColor = VisualTweak.FieldFriendlyTargetColor;
    [SerializeField] private Color enemyAvailColor = VisualTweak.FieldEnemyAvailColor;
    [SerializeField] private Color enemyTargetColor = VisualTweak.FieldEnemyTargetColor;
    [SerializeField] private Color rfAvailColor = VisualTweak.FieldRFAvailColor;
    [SerializeField] private Color rfTargetColor = VisualTweak.FieldRFTargetColor;
    [SerializeField] private Color fieldEmptyColor = VisualTweak.FieldEmptyTargetColor;
    [SerializeField] private Color fieldSelectColor = VisualTweak.FieldSelectColor;
    [SerializeField] private Color fieldActiveColor = VisualTweak.FieldActiveColor;
    /// <summary>
    /// Used in place of fieldSelectColor for FieldAvail and FieldSelect when an AOE skill is
    /// selected and the slot is FieldSelect with no character on it.
    /// </summary>
    [SerializeField] private Color fieldSelectAOEDisabledColor = VisualTweak.FieldSelectColor;
    [SerializeField] private Color immovableColor = VisualTweak.FieldEmptyTargetColor;
    [SerializeField] private Color offTargetColor = VisualTweak.FieldOffTargetColor;

    /// <summary>
    /// Alpha given to hoverRenderersFixedAlpha while hovered. Unlike other highlight alphas it is
    /// not scaled by the pulse or by board opacity.
    /// </summary>
    [Range(0, 1), SerializeField] private float fixedAlphaValue = 0.95f;
    /// <summary>
    /// UpdateColliders always enables colliderBase, whatever it is passed.
    /// </summary>
    [SerializeField] [Header("Colliders")] private Collider2D colliderBase;
    /// <summary>
    /// colliderArea is the working reference, repointed to the _SINGLE or _DOUBLE collider by the
    /// layout switch.
    /// </summary>
    [SerializeField] private Collider2D colliderArea;
    [SerializeField] private Collider2D colliderArea_SINGLE;
    [SerializeField] private Collider2D colliderArea_DOUBLE;
    /// <summary>
    /// Working click proxy. Update_PositionCenter_aligned_with_Screen_AspectRatio moves it and the
    /// DOUBLE proxy on non-16:9 screens, and the layout switch toggles the SINGLE and DOUBLE
    /// proxies.
    /// </summary>
    [SerializeField] private GameObject ClickProxy;
    [SerializeField] private GameObject ClickProxy_SINGLE;
    [SerializeField] private GameObject ClickProxy_DOUBLE;
    
    /// <summary>
    /// In Setup, opponentRepositionObjects are mirrored on x for enemy slots, except objects named
    /// "Flag" or "PositionalDOT". On even slots they are also shifted by backRowOffset, except
    /// objects named "Empty".
    /// </summary>
    [Header("Positioning")]
    [SerializeField] private Transform[] opponentRepositionObjects;
    /// <summary>
    /// Shifted by +backRowOffset on even slots on both sides, with no mirroring of the shift.
    /// </summary>
    [SerializeField] private Transform[] backRowTransforms;
    [SerializeField] private float backRowOffset;
    /// <summary>
    /// Moved down by row * lowerColumnYOffset in Setup.
    /// </summary>
    [SerializeField] private Transform[] lowerColumnTransforms;
    /// <summary>
    /// Each gets enemyMaterial on enemy slots; player slots keep their serialized material.
    /// </summary>
    [SerializeField] private SpriteRenderer[] enemyFlipObjects;
    /// <summary>
    /// Not touched in this class; other code reads it publicly.
    /// </summary>
    public Transform decalePositionParent;

    [Header("Perspective positioning")]
    [SerializeField] public Transform baseTransform;
    /// <summary>
    /// The _SINGLE and _DOUBLE base transforms are shown or hidden by
    /// Update_HealthBar_TYPE_For_Current_Character according to layout and slot parity.
    /// </summary>
    [SerializeField] public Transform baseTransform_SINGLE;
    [SerializeField] public Transform baseTransform_DOUBLE;
    /// <summary>
    /// Not used by the methods here.
    /// </summary>
    [SerializeField] private Transform[] innerObjects;
    /// <summary>
    /// World-space start point for UpdatePosition. x becomes the slot's base x after row width and
    /// per-slot offsets are added, and y becomes the row's y after columnHeight * row is added.
    /// </summary>
    [SerializeField] private Vector2 baseTransformOrigin;
    [SerializeField] private Vector2 baseTransformOrigin_SINGLE;
    [SerializeField] private Vector2 baseTransformOrigin_DOUBLE;
    /// <summary>
    /// Added to base x on even slots only, so the two slots of a row sit one rowWidth apart before
    /// per-slot offsets.
    /// </summary>
    [SerializeField] private float rowWidth;
    /// <summary>
    /// Vertical step between rows: row 0 sits at the origin y, row 2 at origin y + 2 *
    /// columnHeight.
    /// </summary>
    [SerializeField] private float columnHeight;
    /// <summary>
    /// Scaled by 4 / parent y scale in UpdatePosition. With a parent y scale of 4 it is used as-is;
    /// at 2 it is doubled.
    /// </summary>
    [SerializeField] private Vector3 baseTransformWorldScale;
    [SerializeField] private Material enemyMaterial;
    [SerializeField] private Transform bottom;
    [SerializeField] private Transform bottom_SINGLE;
    [SerializeField] private Transform bottom_DOUBLE;

    /// <summary>
    /// Per-slot glow layout, indexed by (position - 1) % 6, so each table needs six entries. The
    /// same entry serves slot 1 and slot 7.
    /// </summary>
    [Header("Glow positioning")]
    [SerializeField] private GlowPositioning[] glowPositions;
    [SerializeField] private GlowPositioning[] glowPositions_DOUBLE;
    [SerializeField] private Transform glowFront;
    [SerializeField] private Transform glowFrontSide;
    [SerializeField] private Transform glowBack;
    [SerializeField] private Transform glowBackSide;
    [SerializeField] private Transform glowFront_SINGLE;
    [SerializeField] private Transform glowFrontSide_SINGLE;
    [SerializeField] private Transform glowBack_SINGLE;
    [SerializeField] private Transform glowBackSide_SINGLE;

    [SerializeField] private Transform glowFront_DOUBLE;
    [SerializeField] private Transform glowFrontSide_DOUBLE;
    [SerializeField] private Transform glowBack_DOUBLE;
    [SerializeField] private Transform glowBackSide_DOUBLE;

    private int glowFrontSortingOrder;
    private int glowFrontSideSortingOrder;
    private int glowBackSortingOrder;
    private int glowBackSideSortingOrder;

    /// <summary>
    /// Local positions and scales of the four glow sprites for one slot. Setup copies one entry
    /// onto the SINGLE glow transforms and one onto the DOUBLE glow transforms.
    /// </summary>
    [Serializable]
    public struct GlowPositioning
    {
        public Vector3 PositionFront;
        public Vector3 PositionFrontSide;
        public Vector3 PositionBack;
        public Vector3 PositionBackSide;
        public Vector3 ScaleFront;
        public Vector3 ScaleFrontSide;
        public Vector3 ScaleBack;
        public Vector3 ScaleBackSide;
    }

    /// <summary>
    /// Shown by UpdateColors when the slot is idle: not a target, not available and not hovered.
    /// </summary>
    [Header("Components2")]
    [SerializeField] private SpriteRenderer[] baseRenderers2;
    /// <summary>
    /// The _2, FixedAlpha and FieldAvail arrays, with both of their twins, are merged into
    /// allRenderers at Setup. UpdateColors visits every merged renderer but tests membership only
    /// against the working arrays, so renderers of the inactive variant fall through and get
    /// disabled.
    /// </summary>
    [SerializeField] private SpriteRenderer[] hoverRenderers2;
    [SerializeField] private SpriteRenderer[] hoverRenderers2_SINGLE;
    [SerializeField] private SpriteRenderer[] hoverRenderers2_DOUBLE;
    /// <summary>
    /// Hovered renderers in this array get fixedAlphaValue instead of the pulsing alpha, and are
    /// hidden on FieldSelect, EmptyTarget and None.
    /// </summary>
    [SerializeField] private SpriteRenderer[] hoverRenderersFixedAlpha;
    [SerializeField] private SpriteRenderer[] hoverRenderersFixedAlpha_SINGLE;
    [SerializeField] private SpriteRenderer[] hoverRenderersFixedAlpha_DOUBLE;
    [SerializeField] private SpriteRenderer[] selectedRenderers2;
    [SerializeField] private SpriteRenderer[] selectedRenderers2_SINGLE;
    [SerializeField] private SpriteRenderer[] selectedRenderers2_DOUBLE;
    /// <summary>
    /// Enabled when the highlight marks the slot as available. Under FieldAvail with hover these
    /// are hidden rather than recolored.
    /// </summary>
    [SerializeField] private SpriteRenderer[] availableRenderers2;
    [SerializeField] private SpriteRenderer[] availableRenderers2_SINGLE;
    [SerializeField] private SpriteRenderer[] availableRenderers2_DOUBLE;
    /// <summary>
    /// Lit alongside availableRenderers2 when available. Under FieldAvail they get half the alpha
    /// multiplier.
    /// </summary>
    [SerializeField] private SpriteRenderer[] availableRenderersFieldAvail;
    [SerializeField] private SpriteRenderer[] availableRenderersFieldAvail_SINGLE;
    [SerializeField] private SpriteRenderer[] availableRenderersFieldAvail_DOUBLE;
    /// <summary>
    /// Hidden under FieldSelect and EmptyTarget before any other test, whatever other arrays they
    /// also appear in.
    /// </summary>
    [SerializeField] private SpriteRenderer[] disableOnFieldSelect;
    [SerializeField] private SpriteRenderer[] disableOnFieldSelect_SINGLE;
    [SerializeField] private SpriteRenderer[] disableOnFieldSelect_DOUBLE;

    /// <summary>
    /// baseRenderers is toggled with area targeting by UpdateColliders. It is not part of
    /// allRenderers, so UpdateColors leaves it alone.
    /// </summary>
    [Header("Visual components")]
    [SerializeField] private SpriteRenderer[] baseRenderers;
    [SerializeField] private SpriteRenderer[] baseRenderers_SINGLE;
    [SerializeField] private SpriteRenderer[] baseRenderers_DOUBLE;
    [SerializeField] private SpriteRenderer[] hoverObjects;
    [SerializeField] private SpriteRenderer[] hoverObjects_SINGLE;
    [SerializeField] private SpriteRenderer[] hoverObjects_DOUBLE;
    /// <summary>
    /// UpdateColors lights these under FieldActive, but only when they are also in allRenderers,
    /// since its loop visits nothing else.
    /// </summary>
    [SerializeField] private SpriteRenderer[] selectedObjects;
    [SerializeField] private SpriteRenderer[] selectedObjects_SINGLE;
    [SerializeField] private SpriteRenderer[] selectedObjects_DOUBLE;
    /// <summary>
    /// Setup gives the working frontObjects a sorting order derived from the slot index within its
    /// side.
    /// </summary>
    [SerializeField] private SpriteRenderer[] frontObjects;
    [SerializeField] private SpriteRenderer[] frontObjects_SINGLE;
    [SerializeField] private SpriteRenderer[] frontObjects_DOUBLE;
    /// <summary>
    /// Shown by UpdateColors only on a player slot whose board position is
    /// heroCombat.ExtraPreMoveTarget. preMoveDecalsEnemy does the same on enemy slots.
    /// </summary>
    [SerializeField] private GameObject[] preMoveDecals;
    [SerializeField] private GameObject[] preMoveDecalsEnemy;
    [SerializeField] private Transform rendererParent;
    [SerializeField] private Transform rendererParent_SINGLE;
    [SerializeField] private Transform rendererParent_DOUBLE;

    //F I E L D S
    public FieldHighlight LastHighlight;

    /// <summary>
    /// The board position this object stands for. Every character lookup goes through
    /// heroCombat.GetCharacterAtPosition(myCpos), so it must be set before those methods run.
    /// </summary>
    public CombatPosition myCpos;
    /// <summary>
    /// Both frames are toggled every frame by Update.
    /// </summary>
    public GameObject emptyFrame;
    public GameObject emptyFrame_Big;


    //NEW BARS
    //Small bar
    public Sprite NormalhealthColor;
    /// <summary>
    /// The Normal and Impervious sprites, small and _BIG, are copied into the current health and
    /// fantom bar renderers by Update_HealthBar_TYPE_For_Current_Character.
    /// </summary>
    public Sprite NormalFantomhealthColor;
    
    //Big Bar
    public Sprite NormalhealthColor_BIG;
    public Sprite NormalFantomhealthColor_BIG;

    //Impervious
    public Sprite ImperviousHealthColor;
    public Sprite ImperviousFantomHealthColor;

    //Big bar
    public Sprite ImperviousHealthColor_BIG;
    public Sprite ImperviousFantomHealthColor_BIG;

    /// <summary>
    /// Its local x is overwritten per aspect ratio on non-16:9 screens; on 16:9 its world position
    /// is multiplied by the side sign instead.
    /// </summary>
    public GameObject HealthBarHolder;

    /// <summary>
    /// Small non-obstacle bar set. Each *_Mask object is slid along local x by RepositionBar, and
    /// the matching *_Full_Position.x is the mask x at a rate of 1.
    /// </summary>
    public GameObject new_Bar_Base;
    public GameObject new_HealthBar_EMPTY;
    public GameObject new_HealthBar;
    public GameObject new_HealthBar_Mask;
    /// <summary>
    /// Stored unmirrored. The layout switch copies it into actual_* and multiplies the copy by -1
    /// for enemy characters.
    /// </summary>
    public Vector2 new_HealthBar_Mask_Full_Position;
    public GameObject new_HealthBar_Fantom;
    public GameObject new_HealthBar_Mask_Fantom;
    public Vector2 new_HealthBar_Mask_Fantom_Full_Position;

    public GameObject new_PowerBar_EMPTY;
    public GameObject new_PowerBar;
    public GameObject new_PowerBar_Mask;
    public Vector2 new_PowerBar_Mask_Full_Position;

    /// <summary>
    /// Small obstacle bar set; it has health and fantom bars but no power bar.
    /// </summary>
    public GameObject new_OBSTACLE_Bar_Base;
    public GameObject new_OBSTACLE_HealthBar_EMPTY;
    public GameObject new_OBSTACLE_HealthBar;
    public GameObject new_OBSTACLE_HealthBar_Mask;
    public Vector2 new_OBSTACLE_HealthBar_Mask_Full_Position;
    public GameObject new_OBSTACLE_HealthBar_Fantom;
    public GameObject new_OBSTACLE_HealthBar_Mask_Fantom;
    public Vector2 new_OBSTACLE_HealthBar_Mask_Fantom_Full_Position;

    //--------------------------- BIG ----------------

    public GameObject DOUBLE_HealthBarHolder;

    /// <summary>
    /// Double-width counterparts of the small sets, used for DoublePos characters.
    /// </summary>
    public GameObject new_BIG_Bar_Base;
    public GameObject new_BIG_HealthBar_EMPTY;
    public GameObject new_BIG_HealthBar;
    public GameObject new_BIG_HealthBar_Mask;
    public Vector2 new_BIG_HealthBar_Mask_Full_Position;
    public GameObject new_BIG_HealthBar_Fantom;
    public GameObject new_BIG_HealthBar_Mask_Fantom;
    public Vector2 new_BIG_HealthBar_Mask_Fantom_Full_Position;

    public GameObject new_BIG_PowerBar_EMPTY;
    public GameObject new_BIG_PowerBar;
    public GameObject new_BIG_PowerBar_Mask;
    public Vector2 new_BIG_PowerBar_Mask_Full_Position;



    public GameObject new_BIG_OBSTACLE_Bar_Base;
    public GameObject new_BIG_OBSTACLE_HealthBar_EMPTY;
    public GameObject new_BIG_OBSTACLE_HealthBar;
    public GameObject new_BIG_OBSTACLE_HealthBar_Mask;
    public Vector2 new_BIG_OBSTACLE_HealthBar_Mask_Full_Position;
    public GameObject new_BIG_OBSTACLE_HealthBar_Fantom;
    public GameObject new_BIG_OBSTACLE_HealthBar_Mask_Fantom;
    public Vector2 new_BIG_OBSTACLE_HealthBar_Mask_Fantom_Full_Position;
    //-------------------------------------------------

    //Content Container
    public GameObject actual_Bar_Base;
    /// <summary>
    /// The actual_* fields are the bar objects currently in use, chosen per character. They stay
    /// null until a character is first found, which the no-character branch of the layout switch
    /// checks before hiding them.
    /// </summary>
    public GameObject actual_HealthBar_Empty;
    public GameObject actual_HealthBar;
    public GameObject actual_healthBar_Mask;
    public Vector2 actual_HealthBar_Mask_Full_Position;
    public GameObject actual_HealthBar_Fantom;
    public GameObject actual_HealthBar_Mask_Fantom;
    public Vector2 actual_HealthBar_Mask_Fantom_Full_Position;

    public GameObject actual_PowerBar_Empty;
    public GameObject actual_PowerBar;
    public GameObject actual_PowerBar_Mask;
    public Vector2 actual_PowerBar_Mask_Full_Position;
    //-------------------------------------------------

    //Effect bar
    public GameObject ownEffectBar;

    public float effectBar_SingleChar_x;
    public float effectBar_DoubleChar_x;

    public GameObject eff1GO;
    public GameObject eff2GO;
    public GameObject eff3GO;
    public GameObject eff4GO;
    public GameObject effLeaderGO;
    public GameObject effEliteGO;
    public GameObject effBlockGO;
    public GameObject effEvadeGO;

    /// <summary>
    /// In the 21:9 branch of the aspect-ratio layout, flag gets local x 1 on player slots and -0.32
    /// on enemy slots. Setup's mirroring skips it by name.
    /// </summary>
    public GameObject flag;
    public GameObject select;
    public GameObject posDOT;

    /// <summary>
    /// Set false when ModifyBarVisualDelayed finishes.
    /// </summary>
    public bool barUpdateHappening;

    //-------------------------------------------------
    public List<SpriteRenderer> new_Health_Power_Bar_SortingLayerElements;
    /// <summary>
    /// Baseline sorting orders read from new_Health_Power_Bar_SortingLayerElements at Setup.
    /// Update_HealthBar_EffectBar_SortingOrder adds the character's depth to baseline i for element
    /// i of the list, so the serialized list and the nine-element list rebuilt later must line up
    /// in order, and the baselines must cover every index.
    /// </summary>
    private List<int> new_Health_Power_Bar_SortingOrders;




    /// <summary>
    /// Found in Setup; heroCombat is taken from it and used by nearly every method afterwards.
    /// </summary>
    private CombatUI combatUI;
    private HeroCombat heroCombat;

    /// <summary>
    /// Overwritten in Setup with rendererParent's scale after the enemy flip. UpdateColors rebuilds
    /// rendererParent's scale from it on every call.
    /// </summary>
    private Vector3 constantScale = new Vector3(1.14610004f, 1.14610004f, 1.14610004f);
    private Vector3 constantPosition;

    /// <summary>
    /// True for slots 7 to 12.
    /// </summary>
    private bool enemy;
    private int position;
    /// <summary>
    /// The 1-based slot number given to Setup.
    /// </summary>
    public int Position { get { return position; } }
    /// <summary>
    /// Built once in Setup. Linq Union drops duplicates, so a renderer listed in several arrays is
    /// visited once per UpdateColors call.
    /// </summary>
    private SpriteRenderer[] allRenderers;

    /// <summary>
    /// Aspect-ratio position tables, used only when the screen does not round to 16:9. The
    /// RendererParent and single HealthBar lists are indexed by slot within side (0 to 5), while
    /// the DOUBLE HealthBar lists are read only at index 0. A null or empty list leaves the current
    /// value unchanged.
    /// </summary>
    public List<Vector3> RendererParentPositions_21_9;
    public List<Vector3> RendererParentPositions_DOUBLE_21_9;
    public List<Vector3> HealthBarPositions_21_9;
    public List<Vector3> HealthBarPositions_DOUBLE_21_9;
    //------------------------
    public List<Vector3> RendererParentPositions_16_10;
    public List<Vector3> RendererParentPositions_DOUBLE_16_10;
    public List<Vector3> HealthBarPositions_16_10;
    public List<Vector3> HealthBarPositions_DOUBLE_16_10;
    //-------------------------
    public List<Vector3> RendererParentPositions_4_3;
    public List<Vector3> RendererParentPositions_DOUBLE_4_3;
    public List<Vector3> HealthBarPositions_4_3;
    public List<Vector3> HealthBarPositions_DOUBLE_4_3;
    //-----------------------------
    public List<Vector3> RendererParentPositions_3_2;
    public List<Vector3> RendererParentPositions_DOUBLE_3_2;
    public List<Vector3> HealthBarPositions_3_2;
    public List<Vector3> HealthBarPositions_DOUBLE_3_2;
    //------------------------------
    public List<Vector3> RendererParentPositions_5_4;
    public List<Vector3> RendererParentPositions_DOUBLE_5_4;
    public List<Vector3> HealthBarPositions_5_4;
    public List<Vector3> HealthBarPositions_DOUBLE_5_4;
    //----------------------------
    public List<int[]> OptionalAspectRatios = new List<int[]>();
    //----------------------------
    public Vector2 GetPositionCenter()
    {
        // Both ratios are rounded to two decimals, so 1920x1080 gives 1.78, matches 16:9 and
        // returns this object's position. 1920x1200 gives 1.6 and returns rendererParent_SINGLE's
        // world x with this object's y. The Vector3 is narrowed to the Vector2 return type,
        // dropping z.
        float quantized_Curr = (float)Math.Round(((float)Screen.width / (float)Screen.height), 2);
        float quantized = (float)Math.Round((1.77777779f), 2);

        if (quantized_Curr != quantized) return new Vector3(rendererParent_SINGLE.transform.position.x, transform.position.y, transform.position.z);
        else return transform.position;
    }

    /// <summary>
    /// The base collider stays on whatever the flag is. The working area collider and baseRenderers
    /// follow useAreaTargeting, and whichever area collider the working field does not point at is
    /// left alone.
    /// </summary>
    public void UpdateColliders(bool useAreaTargeting)
    {
        colliderBase.enabled = true;
        colliderArea.enabled = useAreaTargeting;
        foreach (var s in baseRenderers) s.enabled = useAreaTargeting;
    }

    /// <summary>
    /// Call once with a slot number from 1 to 12 before any other member. Larger numbers overrun
    /// the twelve-entry tables, and smaller ones give negative indexes.
    /// </summary>
    public void Setup(int position)
    {
        // Takes the first active CombatUI in the scene; heroCombat is read from it once here.
        combatUI = FindObjectOfType<CombatUI>();
        heroCombat = combatUI.heroCombat;
        // Merged from the arrays as serialized, before any layout swap, so it holds both the
        // SINGLE and DOUBLE renderers for UpdateColors to choose between.
        allRenderers = baseRenderers2.Union(hoverRenderers2).Union(hoverRenderers2_SINGLE).Union(hoverRenderers2_DOUBLE).Union(hoverRenderersFixedAlpha).Union(hoverRenderersFixedAlpha_SINGLE).Union(hoverRenderersFixedAlpha_DOUBLE).Union(selectedRenderers2).Union(selectedRenderers2_SINGLE).Union(selectedRenderers2_DOUBLE).Union(availableRenderers2).Union(availableRenderers2_SINGLE).Union(availableRenderers2_DOUBLE).Union(availableRenderersFieldAvail).Union(availableRenderersFieldAvail_SINGLE).Union(availableRenderersFieldAvail_DOUBLE).ToArray();

        this.position = position;
        enemy = position > 6;

        // This runs before the enemy flip below, so the rendererParent_DOUBLE x taken from the
        // aspect-ratio lists is negated afterwards on enemy slots.
        Update_PositionCenter_aligned_with_Screen_AspectRatio();
       

        //-----------------------------------------------
        if (enemy)
        {
            // Negating x scale mirrors every child of the renderer parent for the enemy side, and
            // negating local x moves the parent to the mirrored spot.
            rendererParent.localScale = new Vector3(rendererParent.localScale.x * -1, rendererParent.localScale.y, rendererParent.localScale.z);
            rendererParent.localPosition = new Vector3(rendererParent.localPosition.x * -1, rendererParent.localPosition.y, rendererParent.localPosition.z);
            rendererParent_DOUBLE.localPosition = new Vector3(rendererParent_DOUBLE.localPosition.x * -1, rendererParent_DOUBLE.localPosition.y, rendererParent_DOUBLE.localPosition.z);


            // Flag and PositionalDOT are skipped because their x is set explicitly by the
            // aspect-ratio layout.
            foreach (var t in opponentRepositionObjects) if(t.name != "Flag" && t.name != "PositionalDOT") t.localPosition = new Vector3(-t.localPosition.x, t.localPosition.y, t.localPosition.z);

            foreach (var s in enemyFlipObjects) s.material = enemyMaterial;
        }

        // Captured after the flip, so enemy slots keep their negative x scale when UpdateColors
        // rebuilds the scale from constantScale.
        constantScale = rendererParent.localScale;
        constantPosition = rendererParent.localPosition;

        // Slot index within the side, times 100, plus 140: slots 1 and 7 get 240, slots 6 and 12
        // get 740. Higher slot numbers draw above lower ones the same way on both sides.
        foreach (var s in frontObjects) s.sortingOrder = (((position - 1) % 6 + 1) * 100) + 140;

        // Even slots are the second slot of each row pair and get the back-row offset.
        if (position % 2 == 0)
        {
            foreach (var t in backRowTransforms)
            {
                t.localPosition += new Vector3(backRowOffset, 0, 0);
            }

            // On enemy slots the shift is subtracted, matching the x mirroring applied to these
            // objects above. Player slots add it.
            if (enemy)
            {
                foreach (var t in opponentRepositionObjects)
                {
                    if (t.name == "Empty") continue;
                    t.localPosition -= new Vector3(backRowOffset, 0, 0);
                }
            }
            else
            {
                foreach (var t in opponentRepositionObjects)
                {
                    if (t.name == "Empty") continue;
                    t.localPosition += new Vector3(backRowOffset, 0, 0);
                }
            }
        }

        // Integer row within the side: slots 1-2 are row 0, 3-4 row 1, 5-6 row 2, and slots 7-8
        // are row 0 again.
        var row = (position - 1) % 6 / 2;
        foreach (var t in lowerColumnTransforms)
        {
            t.localPosition += new Vector3(0, row * lowerColumnYOffset, 0);
        }

        // Index 0 to 5 into the glow tables, shared by the two sides.
        var basePos = (position - 1) % 6;
        Vector3 pos = glowPositions[basePos].PositionFront;
        glowFront_SINGLE.localPosition = pos;
        pos = glowPositions[basePos].PositionFrontSide;
        glowFrontSide_SINGLE.localPosition = pos;
        pos = glowPositions[basePos].PositionBack;
        glowBack_SINGLE.localPosition = pos;
        pos = glowPositions[basePos].PositionBackSide;
        glowBackSide_SINGLE.localPosition = pos;

        Vector3 size = glowPositions[basePos].ScaleFront;
        glowFront_SINGLE.localScale = size;
        size = glowPositions[basePos].ScaleFrontSide;
        glowFrontSide_SINGLE.localScale = size;
        size = glowPositions[basePos].ScaleBack;
        glowBack_SINGLE.localScale = size;
        size = glowPositions[basePos].ScaleBackSide;
        glowBackSide_SINGLE.localScale = size;

        //DOUBLE
        pos = glowPositions_DOUBLE[basePos].PositionFront;
        glowFront_DOUBLE.localPosition = pos;
        pos = glowPositions_DOUBLE[basePos].PositionFrontSide;
        glowFrontSide_DOUBLE.localPosition = pos;
        pos = glowPositions_DOUBLE[basePos].PositionBack;
        glowBack_DOUBLE.localPosition = pos;
        pos = glowPositions_DOUBLE[basePos].PositionBackSide;
        glowBackSide_DOUBLE.localPosition = pos;

        size = glowPositions_DOUBLE[basePos].ScaleFront;
        glowFront_DOUBLE.localScale = size;
        size = glowPositions_DOUBLE[basePos].ScaleFrontSide;
        glowFrontSide_DOUBLE.localScale = size;
        size = glowPositions_DOUBLE[basePos].ScaleBack;
        glowBack_DOUBLE.localScale = size;
        size = glowPositions_DOUBLE[basePos].ScaleBackSide;
        glowBackSide_DOUBLE.localScale = size;

        // Places the working baseTransform and bottom, which are still the serialized references
        // at this point.
        UpdatePosition();

        glowBackSortingOrder = 0;
        glowBackSideSortingOrder = 0;
        glowFrontSortingOrder = 21;
        glowFrontSideSortingOrder = 20;


        // Records each element's serialized sorting order as its baseline, before any later
        // rebuild of the element list.
        new_Health_Power_Bar_SortingOrders = new List<int>();
        for (int i = 0; i < new_Health_Power_Bar_SortingLayerElements.Count; ++i)
            new_Health_Power_Bar_SortingOrders.Add(new_Health_Power_Bar_SortingLayerElements[i].sortingOrder);
    }

    /// <summary>
    /// Each frame: when the hideBaseFrames setting is on, both empty frames show only on the slot
    /// of the character whose step it is (heroCombat.stepChar); otherwise they always show.
    /// </summary>
    void Update()
    {
        if (heroCombat.game.settings.pubSettings.hideBaseFrames) 
        {
            CombatCharacter cChar = heroCombat.GetCharacterAtPosition(myCpos);
            if (cChar == null || heroCombat.stepChar != cChar)
            {
                emptyFrame.SetActive(false);
                emptyFrame_Big.SetActive(false);
            }
            else
            {
                emptyFrame.SetActive(true);
                emptyFrame_Big.SetActive(true);
            }
        }
        else
        {
            emptyFrame.SetActive(true);
            emptyFrame_Big.SetActive(true);
        }
    }

    public void SetConstantElements()
    {
    }

    /// <summary>
    /// Call after the character on myCpos changes. It picks the bar set by layout and obstacle
    /// status, sets bar sprites, repoints the working visual fields to SINGLE or DOUBLE, rebuilds
    /// the sorting list, and shows or hides the variants by slot parity. With no character it hides
    /// the chosen bars and falls back to the single-width base.
    /// </summary>
    public void Update_HealthBar_TYPE_For_Current_Character()
    {
        CombatCharacter cChar = heroCombat.GetCharacterAtPosition(myCpos);
        if (cChar != null)
        {
            int mirror = 0;
            // Side sign for the bar full positions: 1 for player characters, -1 otherwise.
            if (cChar.player) mirror = 1; else mirror = -1;

            // Single-width characters hide every _BIG bar object, then choose between the small
            // obstacle set and the small regular set.
            if (cChar.character.layout == CharacterLayout.SinglePos)
            {
                new_BIG_Bar_Base.SetActive(false);
                new_BIG_HealthBar_EMPTY.SetActive(false);
                new_BIG_HealthBar.SetActive(false);
                new_BIG_HealthBar_Fantom.SetActive(false);
                new_BIG_PowerBar_EMPTY.SetActive(false);
                new_BIG_PowerBar.SetActive(false);

                new_BIG_OBSTACLE_Bar_Base.SetActive(false);
                new_BIG_OBSTACLE_HealthBar_EMPTY.SetActive(false);
                new_BIG_OBSTACLE_HealthBar.SetActive(false);
                new_BIG_OBSTACLE_HealthBar_Fantom.SetActive(false);

                //--------------------------------
                //--------------------------------
                //--------------------------------
                if (cChar.IsObstacle())
                {
                    // Obstacles use the OBSTACLE bar set. The regular small bars are hidden, and
                    // no power bar is chosen in this branch.
                    new_Bar_Base.SetActive(false);
                    new_HealthBar_EMPTY.SetActive(false);
                    new_HealthBar.SetActive(false);
                    new_HealthBar_Fantom.SetActive(false);
                    new_PowerBar_EMPTY.SetActive(false);
                    new_PowerBar.SetActive(false);

                    actual_Bar_Base = new_OBSTACLE_Bar_Base;
                    actual_HealthBar_Empty = new_OBSTACLE_HealthBar_EMPTY;
                    actual_HealthBar = new_OBSTACLE_HealthBar;
                    actual_healthBar_Mask = new_OBSTACLE_HealthBar_Mask;
                    actual_HealthBar_Mask_Full_Position = new_OBSTACLE_HealthBar_Mask_Full_Position;
                    actual_HealthBar_Fantom = new_OBSTACLE_HealthBar_Fantom;
                    actual_HealthBar_Mask_Fantom = new_OBSTACLE_HealthBar_Mask_Fantom;
                    actual_HealthBar_Mask_Fantom_Full_Position = new_OBSTACLE_HealthBar_Mask_Fantom_Full_Position;
                }
                else
                {
                    new_OBSTACLE_Bar_Base.SetActive(false);
                    new_OBSTACLE_HealthBar_EMPTY.SetActive(false);
                    new_OBSTACLE_HealthBar.SetActive(false);
                    new_OBSTACLE_HealthBar_Fantom.SetActive(false);

                    actual_Bar_Base = new_Bar_Base;
                    actual_HealthBar_Empty = new_HealthBar_EMPTY;
                    actual_HealthBar = new_HealthBar;
                    actual_healthBar_Mask = new_HealthBar_Mask;
                    actual_HealthBar_Mask_Full_Position = new_HealthBar_Mask_Full_Position;
                    actual_HealthBar_Fantom = new_HealthBar_Fantom;
                    actual_HealthBar_Mask_Fantom = new_HealthBar_Mask_Fantom;
                    actual_HealthBar_Mask_Fantom_Full_Position = new_HealthBar_Mask_Fantom_Full_Position;

                    // The power bar sprite is loaded from Resources on each call: one path when
                    // the character's power is 0, another otherwise.
                    if (cChar.character.power == 0) new_PowerBar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Combat/Board/bar-no-pow");
                    else new_PowerBar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Combat/Board/bar-pow_SHORTER");

                    actual_PowerBar_Empty = new_PowerBar_EMPTY;
                    actual_PowerBar = new_PowerBar;
                    actual_PowerBar_Mask = new_PowerBar_Mask;
                    actual_PowerBar_Mask_Full_Position = new_PowerBar_Mask_Full_Position;
                    

                    // The Impervious perk changes the sprite only during Initialize,
                    // PlayerDeployment and PrepareBeginCombat. Later, immunity to NonMagicalAttack
                    // gives the same sprites.
                    if ((heroCombat.status == CombatStatus.Initialize || heroCombat.status == CombatStatus.PlayerDeployment || heroCombat.status == CombatStatus.PrepareBeginCombat) && cChar.gchar.HasPerk("Impervious"))
                    {
                        actual_HealthBar.GetComponent<SpriteRenderer>().sprite = ImperviousHealthColor;
                        actual_HealthBar_Fantom.GetComponent<SpriteRenderer>().sprite = ImperviousFantomHealthColor;
                    }
                    else if (cChar.HasImmunity(EffectImmunityType.NonMagicalAttack))
                    {
                        actual_HealthBar.GetComponent<SpriteRenderer>().sprite = ImperviousHealthColor;
                        actual_HealthBar_Fantom.GetComponent<SpriteRenderer>().sprite = ImperviousFantomHealthColor;
                    }
                    else
                    {
                        actual_HealthBar.GetComponent<SpriteRenderer>().sprite = NormalhealthColor;
                        actual_HealthBar_Fantom.GetComponent<SpriteRenderer>().sprite = NormalFantomhealthColor;
                    }
                }

                //--------------------------------
                //--------------------------------
                //--------------------------------

                colliderArea = colliderArea_SINGLE;
                // From here on, UpdateColors, UpdatePosition, UpdateColliders and the sorting
                // method work on the SINGLE colliders, transforms, glows and renderer arrays.
                ClickProxy = ClickProxy_SINGLE;
                baseTransform = baseTransform_SINGLE;
                baseTransformOrigin = baseTransformOrigin_SINGLE;
                bottom = bottom_SINGLE;
                hoverRenderers2 = hoverRenderers2_SINGLE;
                hoverRenderersFixedAlpha = hoverRenderersFixedAlpha_SINGLE;
                availableRenderers2 = availableRenderers2_SINGLE;
                availableRenderersFieldAvail = availableRenderersFieldAvail_SINGLE;
                glowFront = glowFront_SINGLE;
                glowFrontSide = glowFrontSide_SINGLE;
                glowBack = glowBack_SINGLE;
                glowBackSide = glowBackSide_SINGLE;
                selectedRenderers2 = selectedRenderers2_SINGLE;
                disableOnFieldSelect = disableOnFieldSelect_SINGLE;
                baseRenderers = baseRenderers_SINGLE;
                hoverObjects = hoverObjects_SINGLE;
                frontObjects = frontObjects_SINGLE;
                selectedObjects = selectedObjects_SINGLE;
                rendererParent = rendererParent_SINGLE;
            }

            else if (cChar.character.layout == CharacterLayout.DoublePos)
            {
                // Double-width characters hide every small bar object and choose between the BIG
                // obstacle set and the BIG regular set.
                new_Bar_Base.SetActive(false);
                new_HealthBar_EMPTY.SetActive(false);
                new_HealthBar.SetActive(false);
                new_HealthBar_Fantom.SetActive(false);
                new_PowerBar_EMPTY.SetActive(false);
                new_PowerBar.SetActive(false);

                new_OBSTACLE_Bar_Base.SetActive(false);
                new_OBSTACLE_HealthBar_EMPTY.SetActive(false);
                new_OBSTACLE_HealthBar.SetActive(false);
                new_OBSTACLE_HealthBar_Fantom.SetActive(false);


                //--------------------------------
                //--------------------------------
                //--------------------------------
                if (cChar.IsObstacle())
                {
                    new_BIG_Bar_Base.SetActive(false);
                    new_BIG_HealthBar_EMPTY.SetActive(false);
                    new_BIG_HealthBar.SetActive(false);
                    new_BIG_HealthBar_Fantom.SetActive(false);
                    new_BIG_PowerBar_EMPTY.SetActive(false);
                    new_BIG_PowerBar.SetActive(false);

                    actual_Bar_Base = new_BIG_OBSTACLE_Bar_Base;
                    actual_HealthBar_Empty = new_BIG_OBSTACLE_HealthBar_EMPTY;
                    actual_HealthBar = new_BIG_OBSTACLE_HealthBar;
                    actual_healthBar_Mask = new_BIG_OBSTACLE_HealthBar_Mask;
                    actual_HealthBar_Mask_Full_Position = new_BIG_OBSTACLE_HealthBar_Mask_Full_Position;
                    actual_HealthBar_Fantom = new_BIG_OBSTACLE_HealthBar_Fantom;
                    actual_HealthBar_Mask_Fantom = new_BIG_OBSTACLE_HealthBar_Mask_Fantom;
                    actual_HealthBar_Mask_Fantom_Full_Position = new_BIG_OBSTACLE_HealthBar_Mask_Fantom_Full_Position;
                }
                else
                {
                    new_BIG_OBSTACLE_Bar_Base.SetActive(false);
                    new_BIG_OBSTACLE_HealthBar_EMPTY.SetActive(false);
                    new_BIG_OBSTACLE_HealthBar.SetActive(false);
                    new_BIG_OBSTACLE_HealthBar_Fantom.SetActive(false);

                    actual_Bar_Base = new_BIG_Bar_Base;
                    actual_HealthBar_Empty = new_BIG_HealthBar_EMPTY;
                    actual_HealthBar = new_BIG_HealthBar;
                    actual_healthBar_Mask = new_BIG_HealthBar_Mask;
                    actual_HealthBar_Mask_Full_Position = new_BIG_HealthBar_Mask_Full_Position;
                    actual_HealthBar_Fantom = new_BIG_HealthBar_Fantom;
                    actual_HealthBar_Mask_Fantom = new_BIG_HealthBar_Mask_Fantom;
                    actual_HealthBar_Mask_Fantom_Full_Position = new_BIG_HealthBar_Mask_Fantom_Full_Position;

                    if (cChar.character.power == 0) new_BIG_PowerBar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Combat/Board/bar-no-pow-double");
                    else new_BIG_PowerBar.GetComponent<SpriteRenderer>().sprite = Resources.Load<Sprite>("Combat/Board/bar-pow-double-shorter");

                    actual_PowerBar_Empty = new_BIG_PowerBar_EMPTY;
                    actual_PowerBar = new_BIG_PowerBar;
                    actual_PowerBar_Mask = new_BIG_PowerBar_Mask;
                    actual_PowerBar_Mask_Full_Position = new_BIG_PowerBar_Mask_Full_Position;

                    // Unlike the single branch, the perk is checked in every combat status and
                    // immunity is not consulted.
                    if (cChar.gchar.HasPerk("Impervious"))
                    {
                        actual_HealthBar.GetComponent<SpriteRenderer>().sprite = ImperviousHealthColor_BIG;
                        actual_HealthBar_Fantom.GetComponent<SpriteRenderer>().sprite = ImperviousFantomHealthColor_BIG;
                    }
                    else
                    {
                        actual_HealthBar.GetComponent<SpriteRenderer>().sprite = NormalhealthColor_BIG;
                        actual_HealthBar_Fantom.GetComponent<SpriteRenderer>().sprite = NormalFantomhealthColor_BIG;
                    }
                }

                //--------------------------------
                //--------------------------------
                //--------------------------------

                colliderArea = colliderArea_DOUBLE;
                // Repoints the same working fields to their DOUBLE twins.
                ClickProxy = ClickProxy_DOUBLE;
                baseTransform = baseTransform_DOUBLE;
                baseTransformOrigin = baseTransformOrigin_DOUBLE;
                bottom = bottom_DOUBLE;
                hoverRenderers2 = hoverRenderers2_DOUBLE;
                hoverRenderersFixedAlpha = hoverRenderersFixedAlpha_DOUBLE;
                availableRenderers2 = availableRenderers2_DOUBLE;
                availableRenderersFieldAvail = availableRenderersFieldAvail_DOUBLE;
                glowFront = glowFront_DOUBLE;
                glowFrontSide = glowFrontSide_DOUBLE;
                glowBack = glowBack_DOUBLE;
                glowBackSide = glowBackSide_DOUBLE;
                selectedRenderers2 = selectedRenderers2_DOUBLE;
                disableOnFieldSelect = disableOnFieldSelect_DOUBLE;
                baseRenderers = baseRenderers_DOUBLE;
                hoverObjects = hoverObjects_DOUBLE;
                frontObjects = frontObjects_DOUBLE;
                selectedObjects = selectedObjects_DOUBLE;
                rendererParent = rendererParent_DOUBLE;
            }


            //MIRROR MULTIPLICATION
            actual_HealthBar_Mask_Full_Position *= (float)mirror;
            // Flips the chosen full positions for enemies: a stored x of 0.5 becomes -0.5, so
            // RepositionBar then slides enemy masks toward negative x.
            actual_HealthBar_Mask_Fantom_Full_Position *= (float)mirror;
            actual_PowerBar_Mask_Full_Position *= (float)mirror;


            //----------------------------------------------------------------------------
            new_Health_Power_Bar_SortingLayerElements.Clear();
            // Rebuilt with exactly nine renderers in this order. The sorting method pairs element
            // i with baseline i recorded at Setup.
            new_Health_Power_Bar_SortingLayerElements.Add(actual_Bar_Base.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_HealthBar_Empty.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_HealthBar.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_healthBar_Mask.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_HealthBar_Fantom.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_HealthBar_Mask_Fantom.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_PowerBar_Empty.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_PowerBar.GetComponent<SpriteRenderer>());
            new_Health_Power_Bar_SortingLayerElements.Add(actual_PowerBar_Mask.GetComponent<SpriteRenderer>());
            //----------------------------------------------------------------------------
            //----------------------------------------------------------------------------

            if (Position % 2 != 0 || cChar.character.layout != CharacterLayout.DoublePos)
            {
                // Bars are switched on for single-width characters and for the odd slot of a
                // double-width character. The even slot of a double-width character keeps them
                // off, since its visuals come from the odd slot.
                actual_Bar_Base.SetActive(true);
                actual_HealthBar_Empty.SetActive(true);
                actual_HealthBar.SetActive(true);
                actual_healthBar_Mask.SetActive(true);
                actual_HealthBar_Fantom.SetActive(true);
                actual_HealthBar_Mask_Fantom.SetActive(true);

                // Obstacles leave their power bar objects inactive.
                if (!cChar.IsObstacle())
                {
                    actual_PowerBar_Empty.SetActive(true);
                    actual_PowerBar.SetActive(true);
                    actual_PowerBar_Mask.SetActive(true);
                }
                
            }


            //showing active GO, without need of deactivating any passive
         
            if (Position % 2 != 0 && cChar.character.layout == CharacterLayout.DoublePos)   
            { 
                // Odd slot with a double-width character: only the DOUBLE base, renderers and
                // proxy show.
                baseTransform_SINGLE.gameObject.SetActive(false);
                baseTransform_DOUBLE.gameObject.SetActive(true);
                rendererParent_SINGLE.gameObject.SetActive(false);
                rendererParent_DOUBLE.gameObject.SetActive(true);
                ClickProxy_SINGLE.gameObject.SetActive(false);
                ClickProxy_DOUBLE.gameObject.SetActive(true);
            }
            else if (Position % 2 == 0 && cChar.character.layout == CharacterLayout.DoublePos) 
            { 
                // Even slot with a double-width character: both variants are hidden.
                baseTransform_SINGLE.gameObject.SetActive(false);
                baseTransform_DOUBLE.gameObject.SetActive(false);
                rendererParent_SINGLE.gameObject.SetActive(false);
                rendererParent_DOUBLE.gameObject.SetActive(false);
                ClickProxy_SINGLE.gameObject.SetActive(false);
                ClickProxy_DOUBLE.gameObject.SetActive(false);
            }
            else if (cChar.character.layout == CharacterLayout.SinglePos)
            { 
                // Single-width character: only the SINGLE variant shows.
                baseTransform_SINGLE.gameObject.SetActive(true);
                baseTransform_DOUBLE.gameObject.SetActive(false);
                rendererParent_SINGLE.gameObject.SetActive(true);
                rendererParent_DOUBLE.gameObject.SetActive(false);
                ClickProxy_SINGLE.gameObject.SetActive(true);
                ClickProxy_DOUBLE.gameObject.SetActive(false);
            }
        }
        else
        {
            // The null checks cover a slot that has never had a character, where no bar objects
            // are chosen yet.
            if (actual_HealthBar != null)
            {
                actual_Bar_Base.SetActive(false);
                actual_HealthBar_Empty.SetActive(false);
                actual_HealthBar.SetActive(false);
                actual_healthBar_Mask.SetActive(false);
                actual_HealthBar_Fantom.SetActive(false);
                actual_HealthBar_Mask_Fantom.SetActive(false);

            }
            
            if (actual_PowerBar != null)
            {
                actual_PowerBar_Empty.SetActive(false);
                actual_PowerBar.SetActive(false);
                actual_PowerBar_Mask.SetActive(false);
            }

                // An empty slot shows the single-width base, renderers and click proxy.
                baseTransform_SINGLE.gameObject.SetActive(true);
                baseTransform_DOUBLE.gameObject.SetActive(false);
                rendererParent_SINGLE.gameObject.SetActive(true);
                rendererParent_DOUBLE.gameObject.SetActive(false);
                ClickProxy_SINGLE.gameObject.SetActive(true);
                ClickProxy_DOUBLE.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Layers the bars, effect bar and glows around the character's sprite. For a sorting order of
    /// 300: bars get 343 plus their baseline, effect bar children get 343, back glows 298, and
    /// front glows 341. A downed character's health bar gets alpha 0.35, otherwise 1. A null cchar
    /// does nothing.
    /// </summary>
    public void Update_HealthBar_EffectBar_SortingOrder(CombatCharacter cchar)
    {
        if (cchar != null)
        {
            // Without a character GameObject both depths stay 0, so the bars fall back to their
            // bare baselines.
            int charZDepth = 0;
            int BaseZDepthPlus = 0;
            
            if (cchar.characterGO != null)
            {
                charZDepth = cchar.characterGO.GetComponent<SpriteRenderer>().sortingOrder + 43;
                BaseZDepthPlus = cchar.characterGO.GetComponent<SpriteRenderer>().sortingOrder - 2;
            }
            
            for (int i = 0; i < new_Health_Power_Bar_SortingLayerElements.Count; ++i)
            {
                new_Health_Power_Bar_SortingLayerElements[i].sortingOrder = charZDepth + new_Health_Power_Bar_SortingOrders[i];

                // Elements that carry a SortingGroup get the same order on the group, since a
                // group's order governs how its contents sort against other renderers.
                if (new_Health_Power_Bar_SortingLayerElements[i].GetComponent<SortingGroup>() != null)
                    new_Health_Power_Bar_SortingLayerElements[i].GetComponent<SortingGroup>().sortingOrder = charZDepth + new_Health_Power_Bar_SortingOrders[i];
            }

            // Every SpriteRenderer under the effect bar, at any depth, gets the same order.
            var effectBarRenderers = ownEffectBar.transform.GetComponentsInChildren<SpriteRenderer>();

            foreach (var t in effectBarRenderers) t.sortingOrder = charZDepth;


            // Back glows sit two below the character sprite; the front glows below sit just under
            // the bars.
            glowBack.GetComponent<SpriteRenderer>().sortingOrder = BaseZDepthPlus;
            glowBackSide.GetComponent<SpriteRenderer>().sortingOrder = BaseZDepthPlus;

            glowFront.GetComponent<SpriteRenderer>().sortingOrder = charZDepth - 2;
            glowFrontSide.GetComponent<SpriteRenderer>().sortingOrder = charZDepth - 2;
            //---------------------------------
            if (cchar.IsDowned()) actual_HealthBar.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 0.35f);
            else actual_HealthBar.GetComponent<SpriteRenderer>().color = new Color(1, 1, 1, 1);
        }
    }

    /// <summary>
    /// Previews a selected skill on this slot's bars. An enemy of the acting character in the
    /// skill's range gets the health mask pulled in to show expected damage. An ally with a healing
    /// skill gets the fantom mask pushed out to show expected healing.
    /// </summary>
    public void DisplayExpectedChangeOnHealthBar()
    {
        //Vitality
        CombatCharacter cchar = heroCombat.GetCharacterAtPosition(myCpos);
        if (cchar != null && heroCombat.selectSkill)
        {
            // Damage branch: the skill belongs to a character on the other side and has a nonzero
            // damage bound.
            if (heroCombat.stepChar.player != cchar.player && (heroCombat.selectSkill.mindamage != 0 || heroCombat.selectSkill.maxdamage != 0))
            {
                // Slots the acting character cannot target with this skill keep their current
                // bars.
                if (!heroCombat.GetAvailablePositionsForSkill(heroCombat.stepChar, heroCombat.selectSkill).Contains(myCpos))
                    return;

                // The two calls differ only in their flag arguments. The code treats the first
                // result as the low end and the second as the high end.
                int dmg = cchar.GetSkillExpectedDamage(heroCombat.selectSkill, cchar, true);
                int dmgMax = cchar.GetSkillExpectedDamage(heroCombat.selectSkill, cchar, false, true);
                // A Recursive skill with a second phase adds that phase's expected damage to both
                // ends.
                if (heroCombat.selectSkill.phase2 != null && heroCombat.selectSkill.group == SkillGroup.Recursive)
                {
                    dmg += cchar.GetSkillExpectedDamage(heroCombat.selectSkill.phase2, cchar, true);
                    dmgMax += cchar.GetSkillExpectedDamage(heroCombat.selectSkill.phase2, cchar, false, true);
                }
                // The half is taken with integer division before rounding: low 5 and high 10 give
                // 5 + 5 / 2 = 7, not 7.5.
                int dmgExp = Mathf.RoundToInt((float)(dmg + (dmgMax - dmg) / 2));

                // With vitality 20, max 40 and expected 7, the rate is 13 / 40 = 0.325. A negative
                // rate empties the mask in RepositionBar.
                float barPos = (float)(cchar.vitality - dmgExp) / (float)cchar.GetMaxVitality();
                RepositionBar(actual_healthBar_Mask.transform, actual_HealthBar_Mask_Full_Position.x, barPos);
            }
            else if (heroCombat.stepChar.player == cchar.player && (heroCombat.selectSkill.minhealing != 0 || heroCombat.selectSkill.maxhealing != 0))
            {
                // Healing uses the skill's raw min and max, without a range check or a per-target
                // calculation.
                int healing = heroCombat.selectSkill.minhealing;
                int maxHealing = heroCombat.selectSkill.maxhealing;
                if (heroCombat.selectSkill.phase2 != null && heroCombat.selectSkill.group == SkillGroup.Recursive)
                {
                    healing += heroCombat.selectSkill.phase2.minhealing;
                    maxHealing += heroCombat.selectSkill.phase2.maxhealing;
                }
                // Midpoint by integer division: 3 and 8 give 3 + 5 / 2 = 5.
                int healPoints = healing + (maxHealing - healing) / 2;

                // The rate can exceed 1, for example (38 + 5) / 40; RepositionBar then clamps the
                // fantom mask at full.
                float barPos = (float)(cchar.vitality + healPoints) / (float)cchar.GetMaxVitality();
                RepositionBar(actual_HealthBar_Mask_Fantom.transform, actual_HealthBar_Mask_Fantom_Full_Position.x, barPos);
            }
        }
    }

    /// <summary>
    /// Moves both masks to the same rate, which also erases any expected-change preview. value is
    /// in vitality points, not a rate.
    /// </summary>
    public void SetHealthBarToValue(float value)
    {
        CombatCharacter cchar = heroCombat.GetCharacterAtPosition(myCpos);
        if (cchar != null)
        {
            // A maximum vitality of 0 makes this float division give infinity or NaN, which
            // RepositionBar turns into full or empty.
            float f = (float)value / (float)cchar.GetMaxVitality();

            RepositionBar(actual_healthBar_Mask.transform, actual_HealthBar_Mask_Full_Position.x, f);
            RepositionBar(actual_HealthBar_Mask_Fantom.transform, actual_HealthBar_Mask_Fantom_Full_Position.x, f);
        }
    }

    public void SetPowerBarToValue(int value)
    {
        CombatCharacter cchar = heroCombat.GetCharacterAtPosition(myCpos);
        // Obstacles are skipped because they have no power bar.
        if (cchar != null && !cchar.IsObstacle())
        {
            float f = (float)value / (float)cchar.GetMaxPower();

            RepositionBar(actual_PowerBar_Mask.transform, actual_PowerBar_Mask_Full_Position.x, f);
        }
    }

    /// <summary>
    /// Snaps all bars to the character's current rates, clearing any preview. The power bar is
    /// skipped for obstacles.
    /// </summary>
    public void UpdateHealthAndPowerBarByValue()
    {
        CombatCharacter cchar = heroCombat.GetCharacterAtPosition(myCpos);
        if (cchar != null)
        {
            RepositionBar(actual_healthBar_Mask.transform, actual_HealthBar_Mask_Full_Position.x, cchar.GetVitalityRate());
            RepositionBar(actual_HealthBar_Mask_Fantom.transform, actual_HealthBar_Mask_Fantom_Full_Position.x, cchar.GetVitalityRate());
            // The power mask uses the actual_PowerBar references last chosen by the layout switch.
            if (!cchar.IsObstacle()) RepositionBar(actual_PowerBar_Mask.transform, actual_PowerBar_Mask_Full_Position.x, cchar.GetPowerRate());
        }
    }

    /// <summary>
    /// Starts the animation only when a character is on the slot. Nothing here stops an earlier
    /// coroutine, so two calls on the same bar run side by side.
    /// </summary>
    public void StartBarDelayedUpdate(Transform barTransform, float barGoalPosX)
    {
        if (heroCombat.GetCharacterAtPosition(myCpos) != null)
            StartCoroutine(ModifyBarVisualDelayed(barTransform, barGoalPosX));
    }

    /// <summary>
    /// Lerps the bar's local x from its position at the start to the goal over about one second of
    /// scaled time, then snaps exactly to the goal. Going from 0.6 to 0.3, the bar is near 0.45
    /// after half a second.
    /// </summary>
    public IEnumerator ModifyBarVisualDelayed(Transform barTransform, float goalPosition_x)
    {
        // Divisor on deltaTime: 1 gives a one-second animation, 2 would give two seconds.
        float lerpModifier = 1.0f;
        float curPos_X = barTransform.localPosition.x;
        float lerpTime = 0;

        while (lerpTime < 1.0f)
        {
            // Interpolates from the start value captured once, not from the current position, so
            // the motion is linear rather than easing out.
            float goalPosition = Mathf.Lerp(curPos_X, goalPosition_x, lerpTime);
            // Assigning a Vector2 to localPosition sets local z to 0.
            barTransform.localPosition = new Vector2(goalPosition, barTransform.localPosition.y);

            yield return null;
            // The first frame is drawn at the start position, because lerpTime grows only after
            // the yield.
            lerpTime += Time.deltaTime / lerpModifier;
        }
        // The final assignment covers the last frame, where lerpTime passed 1 without reaching the
        // goal exactly.
        barTransform.localPosition = new Vector2(goalPosition_x, barTransform.localPosition.y);
        barUpdateHappening = false;
    }

    /// <summary>
    /// Clamps the rate to [0, 1] and sets the mask's local x to full x times the rate. With a
    /// mirrored full x of -0.8 and a rate of 0.25, x becomes -0.2. A null transform is ignored.
    /// </summary>
    public void RepositionBar(Transform barTransform, float barFullPosition_x, float rate)
    {  
        float barPosition;

        // Zero, negative and NaN rates fail rate > 0 and give 0. Infinity and anything above 1
        // give the full position.
        if (rate > 0)
            if (rate > 1) barPosition = barFullPosition_x;
            else barPosition = barFullPosition_x * rate;
        else barPosition = 0;

 

        // Writing a Vector2 sets the mask's local z to 0.
        if (barTransform != null) barTransform.localPosition = new Vector2(barPosition, barTransform.localPosition.y);
    }

    /// <summary>
    /// Recolors the slot for a highlight and hover state. It picks a color, alpha and available or
    /// target flags from the highlight, applies the pulse and board opacity, then enables and
    /// colors each renderer in allRenderers according to which working array holds it. It also
    /// rescales the renderer parent for the screen width and shows the pre-move decals.
    /// </summary>
    public void UpdateColors(CombatPosition cpos, HeroCombat heroCombat, FieldHighlight highlight, bool hover)
    {
        // Re-places the working base transform first, so a layout switch since the last call is
        // reflected.
        UpdatePosition();
        // Stored before the AI-turn override below, so it can differ from what is drawn.
        LastHighlight = highlight;

        // True only for an AOE skill on an empty FieldSelect slot; it swaps in the disabled select
        // color.
        bool aoeAttackDisable = (heroCombat.selectSkill != null && heroCombat.selectSkill.IsAOE() && highlight == FieldHighlight.FieldSelect && heroCombat.GetCharacterAtPosition(cpos) == null);

        float alphaMult = 0;
        Color color = Color.white;
        bool available = false;
        bool target = false;
        // During AI turns outside deployment, highlights are dropped except EnemyTarget and
        // FriendlyTarget on a non-player slot. None are dropped while the acting character is a
        // skill-control character.
        if (heroCombat.IsAITurn() && heroCombat.status != CombatStatus.PlayerDeployment)
        {
            // The condition for clearing is: not (FriendlyTarget on a non-player slot), not
            // EnemyTarget, and the acting character is not skill-controlled.
            if ((highlight != FieldHighlight.FriendlyTarget || cpos.player) && highlight != FieldHighlight.EnemyTarget && !heroCombat.IsSkillControlCharacter(heroCombat.stepChar))
            {
                highlight = FieldHighlight.None;
                hover = false;
            }
        }
        switch (highlight)
        {
            case FieldHighlight.MoveAvail:
            case FieldHighlight.FriendlyAvail:
                {
                    color = friendlyAvailColor;
                    // Avail highlights brighten on hover; targets use full opacity either way.
                    alphaMult = hover ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
                    available = true;
                    break;
                }
            case FieldHighlight.MoveTarget:
            case FieldHighlight.FriendlyTarget:
                {
                    color = friendlyTargetColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.EnemyAvail:
                {
                    color = enemyAvailColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    available = true;
                    break;
                }
            case FieldHighlight.EnemyTarget:
                {
                    color = enemyTargetColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.RFAvail:
                {
                    color = rfAvailColor;
                    alphaMult = hover ? VisualTweak.FieldMoreOpacity : VisualTweak.FieldLessOpacity;
                    available = true;
                    break;
                }
            case FieldHighlight.RFTarget:
                {
                    color = rfTargetColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.FieldAvail:
                {
                    color = aoeAttackDisable ? fieldSelectAOEDisabledColor : fieldSelectColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    available = true;
                    break;
                }
            case FieldHighlight.FieldSelect:
                {
                    color = aoeAttackDisable ? fieldSelectAOEDisabledColor : fieldSelectColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.FieldActive:
                {
                    color = fieldActiveColor;
                    // FieldActive uses 40 percent opacity and sets neither the available nor the
                    // target flag.
                    alphaMult = VisualTweak.FieldMoreOpacity * 0.4f;
                    break;
                }
            case FieldHighlight.OffTarget:
                {
                    color = offTargetColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.EmptyTarget:
                {
                    color = fieldEmptyColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    target = true;
                    break;
                }
            case FieldHighlight.Immovable:
                {
                    color = immovableColor;
                    alphaMult = VisualTweak.FieldMoreOpacity;
                    break;
                }
            // Covers None and any kind not listed: invisible unless hovered, and a third of the
            // full opacity when hovered.
            default:
                {
                    // color stays white here, so a hovered plain slot is tinted white.
                    alphaMult = hover ? VisualTweak.FieldMoreOpacity * 0.33f : 0;
                    break;
                }
        }

        //pulsing anim
        float sinTime = (Mathf.Sin(Time.time * pulseSpeed) + 1) * 0.5f;
        // The sine is mapped to [0, 1] and then into [pulseOpacityMin, pulseOpacityMax]. At sin =
        // 0 with the defaults, the multiplier is 0.75.
        sinTime = Mathf.Lerp(pulseOpacityMin, pulseOpacityMax, sinTime);
        

        // Board opacity and the pulse scale the highlight alpha chosen above, including the
        // hover-only case.
        alphaMult *= heroCombat.combatBoard.GetBoardOpacity()*sinTime;

        // True when the character on this slot is the one whose step it is.
        bool showFieldActive = false;
        CombatCharacter cchar = heroCombat.GetCharacterAtPosition(myCpos);
        // Looks up the character through myCpos, not through the cpos argument.
        if (cchar != null) showFieldActive = heroCombat.stepChar == cchar;

        // Each renderer ends this loop either enabled with a color or disabled.
        foreach (var s in allRenderers)
        {
            // This test comes first, so these renderers stay hidden under FieldSelect and
            // EmptyTarget even if they are also hover or available renderers.
            if (disableOnFieldSelect.Contains(s))
            {
                if (highlight == FieldHighlight.FieldSelect || highlight == FieldHighlight.EmptyTarget)
                {
                    s.enabled = false;
                    continue;
                }
            }

            //fixed opacity for mouse over
            if (hover && hoverRenderersFixedAlpha.Contains(s))
            {
                // continue inside this switch continues the foreach loop, skipping every later
                // test for the renderer.
                switch (highlight)
                {
                    case FieldHighlight.FieldSelect:
                    case FieldHighlight.EmptyTarget:
                    case FieldHighlight.None:
                        s.enabled = false;
                        continue;
                }
                // Uses the highlight's RGB with the fixed alpha.
                s.color = new Color(color.r, color.g, color.b, fixedAlphaValue);
                s.enabled = true;


                continue;
            }

            // && binds tighter than ||, so each line is its own case. The acting character's slot
            // outside a clash lights every renderer still in play. Idle slots light
            // baseRenderers2, FieldActive lights selectedObjects, targets light
            // selectedRenderers2, hover lights hoverRenderers2, and available slots light both
            // available arrays.
            if (showFieldActive && !heroCombat.IsClashStatus() && cchar != null ||
                !target && !hover && !available && baseRenderers2.Contains(s) ||
                (highlight == FieldHighlight.FieldActive && selectedObjects.Contains(s)) ||
                (target && selectedRenderers2.Contains(s)) ||
                (hover && hoverRenderers2.Contains(s)) ||
                available && ((availableRenderers2.Contains(s)) || (availableRenderersFieldAvail.Contains(s))))
            {
                // FieldAvail uses the field colors rather than the acting-character color.
                if (highlight == FieldHighlight.FieldAvail)
                {
                    // The single & evaluates both operands; the result is the same as &&. Hovered
                    // FieldAvail hides availableRenderers2.
                    if (availableRenderers2.Contains(s) & hover) s.enabled = false;
                    else
                    {
                        if (availableRenderersFieldAvail.Contains(s)) alphaMult *= 0.5f;
                        s.color = new Color(color.r, color.g, color.b, color.a * alphaMult);
                        s.enabled = true;
                    }
                }
                else
                {
                    // On the acting character's slot outside a clash, any highlight but
                    // FriendlyTarget shows the active color instead of the highlight color.
                    if (highlight != FieldHighlight.FriendlyTarget && cchar != null && showFieldActive && !heroCombat.IsClashStatus()) {
                        // The active alpha follows the pulse but ignores board opacity.
                        float alphaMult2 = (VisualTweak.FieldMoreOpacity * 0.4f) * sinTime;
                        s.color = new Color(fieldActiveColor.r, fieldActiveColor.g, fieldActiveColor.b, alphaMult2);
                    }
                    else
                      s.color = new Color(color.r, color.g, color.b, color.a * alphaMult);
                    s.enabled = true;
                  }
            }
            else s.enabled = false;
        }

        // Rebuilds the scale from the Setup capture. x is stretched by the screen ratio over 16:9,
        // and all axes by 4 over the parent's y scale. On 21:9 with a parent y of 4, x becomes
        // constantScale.x * 1.3125. Enemy slots keep their negative x.
        rendererParent.localScale = (4f / rendererParent.parent.localScale.y) * new Vector3(constantScale.x * ((float)Screen.width / (float)Screen.height / 1.7777778f), constantScale.y, constantScale.z);
        // Each decal group shows only on its own side, and only for the board position passed in
        // as cpos.
        foreach (var gO in preMoveDecals) gO.SetActive(!enemy && heroCombat.ExtraPreMoveTarget == cpos);
        foreach (var gO in preMoveDecalsEnemy) gO.SetActive(enemy && heroCombat.ExtraPreMoveTarget == cpos);
    }

    /// <summary>
    /// Makes every merged renderer transparent white rather than disabling it, and hides all
    /// pre-move decals.
    /// </summary>
    public void Disable()
    {
        // Opacity 0 with enabled renderers; the next UpdateColors decides again which ones stay
        // on.
        SetColors(ref allRenderers, Color.white, 0.0f);
        foreach (var gO in preMoveDecals) gO.SetActive(false);
        foreach (var gO in preMoveDecalsEnemy) gO.SetActive(false);
    }

    /// <summary>
    /// Enables each renderer and gives it the color with its alpha replaced by opacity. The color
    /// parameter is a struct copy, so the caller's value is unchanged.
    /// </summary>
    private void SetColors(ref SpriteRenderer[] renderers, Color color, float opacity)
    {
        color.a = opacity;
        foreach (var s in renderers)
        {
            s.enabled = true;
            s.color = color;
        }
    }

    //Update positions by screen Aspect Ratio
    private void Update_PositionCenter_aligned_with_Screen_AspectRatio()
    {
        // Moves the renderer parents, health bar holders and click proxies for the screen's aspect
        // ratio. Screens that round to 1.78 are treated as 16:9 and only mirror the holders; other
        // screens use the nearest of five listed ratios to pick per-slot x values from the tables.
        // It runs from Setup before the enemy flip.
        int multiplier = 0;
        // Side sign: 1 for slots 1 to 6, -1 for 7 to 12.
        if (position < 7) multiplier = 1; else multiplier = -1;

        // Same two-decimal test as GetPositionCenter. 1920x1080 and 1366x768 both round to 1.78
        // and count as 16:9.
        float quantized_Curr = (float)Math.Round(((float)Screen.width / (float)Screen.height), 2);
        float quantized = (float)Math.Round(1.77777779f, 2);

        if (quantized_Curr != quantized)
        {
            //21:9 16:10 4:3 3:2 5:4

            OptionalAspectRatios = new List<int[]>();
            // Rebuilt on every call, so the public list always holds these five ratios in this
            // order.
            for (int i = 0; i < 5; i++)
            {
                OptionalAspectRatios.Add(new int[2]);
            }


            OptionalAspectRatios[0][0] = 21;       //21:9 ---//--- 2.333
            OptionalAspectRatios[0][1] = 9;

            OptionalAspectRatios[1][0] = 16;       //16:10 ---//--- 1.6
            OptionalAspectRatios[1][1] = 10;

            OptionalAspectRatios[2][0] = 4;        //4:3 ---//--- 1.33333331
            OptionalAspectRatios[2][1] = 3;

            OptionalAspectRatios[3][0] = 3;        //3:2 ---//--- 1.5
            OptionalAspectRatios[3][1] = 2;

            OptionalAspectRatios[4][0] = 5;        //5:4 ---//--- 1.25
            OptionalAspectRatios[4][1] = 4;


                // Unrounded ratio, used for the nearest match.
                float currentAspect = Screen.width / (float)Screen.height;

            int nearestAspectRatio = 0;
            float smallestDifference = float.MaxValue;
            // Picks the ratio with the smallest absolute difference. 2560x1080 (2.370) is 0.037
            // from 21:9, giving index 0, and 1024x768 gives index 2 (4:3).
            for (int i = 0; i < OptionalAspectRatios.Count; i++)
            {
                float aspectRatio = (float)OptionalAspectRatios[i][0] / (float)OptionalAspectRatios[i][1];
                float difference = Mathf.Abs(aspectRatio - currentAspect);

                // Strict less-than, so on a tie the earlier list entry wins.
                if (difference < smallestDifference)
                {
                    smallestDifference = difference;
                    nearestAspectRatio = i;
                }
            }

            

            // Subtracting the side's base turns the slot into an index from 0 to 5: slot 9 gives 9
            // - 6 - 1 = 2. Non-empty tables therefore need at least six entries.
            int range = position < 7 ? 0 : 6;
            int localEnemyPos = position - range - 1;
            if (nearestAspectRatio == 0)
            {
                // The renderer parent x is written unsigned here. The single health bar x is
                // multiplied by the side sign, while the DOUBLE holder always takes entry 0
                // unsigned.
                if (RendererParentPositions_21_9 != null && RendererParentPositions_21_9.Count > 0) rendererParent_SINGLE.transform.localPosition = new Vector3(RendererParentPositions_21_9[localEnemyPos].x, rendererParent_SINGLE.transform.localPosition.y, rendererParent_SINGLE.transform.localPosition.z);
                if (RendererParentPositions_DOUBLE_21_9 != null && RendererParentPositions_DOUBLE_21_9.Count > 0) rendererParent_DOUBLE.transform.localPosition = new Vector3(RendererParentPositions_DOUBLE_21_9[localEnemyPos].x, rendererParent_DOUBLE.transform.localPosition.y, rendererParent_DOUBLE.transform.localPosition.z);
                if (HealthBarPositions_21_9 != null && HealthBarPositions_21_9.Count > 0) HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_21_9[localEnemyPos].x * multiplier, HealthBarHolder.transform.localPosition.y, HealthBarHolder.transform.localPosition.z);
                if (HealthBarPositions_DOUBLE_21_9 != null && HealthBarPositions_DOUBLE_21_9.Count > 0) DOUBLE_HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_DOUBLE_21_9[0].x, DOUBLE_HealthBarHolder.transform.localPosition.y, DOUBLE_HealthBarHolder.transform.localPosition.z);

                // Transform.Find with a plain name searches direct children only, so this relies
                // on a child named "PositionalDOT". It ends up at x 0.7 on player slots and -0.7
                // on enemy slots.
                Transform PositionalDOT = transform.Find("PositionalDOT");
                PositionalDOT.transform.localPosition = new Vector3(0.7f * multiplier, PositionalDOT.transform.localPosition.y, PositionalDOT.transform.localPosition.z);

                // Only the 21:9 branch moves the flag and the dot; the other ratios leave them at
                // their serialized positions.
                if (position <= 6) flag.transform.localPosition = new Vector3(1, flag.transform.localPosition.y, flag.transform.localPosition.z);
                else flag.transform.localPosition = new Vector3(0.32f * multiplier, flag.transform.localPosition.y, flag.transform.localPosition.z);

            }

            else if (nearestAspectRatio == 1)
            {
                if (RendererParentPositions_16_10 != null && RendererParentPositions_16_10.Count > 0)  rendererParent_SINGLE.transform.localPosition = new Vector3(RendererParentPositions_16_10[localEnemyPos].x, rendererParent_SINGLE.transform.localPosition.y, rendererParent_SINGLE.transform.localPosition.z);
                if (RendererParentPositions_DOUBLE_16_10 != null && RendererParentPositions_DOUBLE_16_10.Count > 0) rendererParent_DOUBLE.transform.localPosition = new Vector3(RendererParentPositions_DOUBLE_16_10[localEnemyPos].x, rendererParent_DOUBLE.transform.localPosition.y, rendererParent_DOUBLE.transform.localPosition.z);
                if (HealthBarPositions_16_10 != null && HealthBarPositions_16_10.Count > 0) HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_16_10[localEnemyPos].x * multiplier, HealthBarHolder.transform.localPosition.y, HealthBarHolder.transform.localPosition.z);
                if (HealthBarPositions_DOUBLE_16_10 != null && HealthBarPositions_DOUBLE_16_10.Count > 0) DOUBLE_HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_DOUBLE_16_10[0].x, DOUBLE_HealthBarHolder.transform.localPosition.y, DOUBLE_HealthBarHolder.transform.localPosition.z);
            }
              
            else if (nearestAspectRatio == 2)
            {
                if (RendererParentPositions_4_3 != null && RendererParentPositions_4_3.Count > 0) rendererParent_SINGLE.transform.localPosition = new Vector3(RendererParentPositions_4_3[localEnemyPos].x, rendererParent_SINGLE.transform.localPosition.y, rendererParent_SINGLE.transform.localPosition.z);
                if (RendererParentPositions_DOUBLE_4_3 != null && RendererParentPositions_DOUBLE_4_3.Count > 0) rendererParent_DOUBLE.transform.localPosition = new Vector3(RendererParentPositions_DOUBLE_4_3[localEnemyPos].x, rendererParent_DOUBLE.transform.localPosition.y, rendererParent_DOUBLE.transform.localPosition.z);
                if (HealthBarPositions_4_3 != null && HealthBarPositions_4_3.Count > 0) HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_4_3[localEnemyPos].x * multiplier, HealthBarHolder.transform.localPosition.y, HealthBarHolder.transform.localPosition.z);
                if (HealthBarPositions_DOUBLE_4_3 != null && HealthBarPositions_DOUBLE_4_3.Count > 0) DOUBLE_HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_DOUBLE_4_3[0].x, DOUBLE_HealthBarHolder.transform.localPosition.y, DOUBLE_HealthBarHolder.transform.localPosition.z);
            }
               
            else if (nearestAspectRatio == 3)
            {
                if (RendererParentPositions_3_2 != null && RendererParentPositions_3_2.Count > 0) rendererParent_SINGLE.transform.localPosition = new Vector3(RendererParentPositions_3_2[localEnemyPos].x, rendererParent_SINGLE.transform.localPosition.y, rendererParent_SINGLE.transform.localPosition.z);
                if (RendererParentPositions_DOUBLE_3_2 != null && RendererParentPositions_DOUBLE_3_2.Count > 0) rendererParent_DOUBLE.transform.localPosition = new Vector3(RendererParentPositions_DOUBLE_3_2[localEnemyPos].x, rendererParent_DOUBLE.transform.localPosition.y, rendererParent_DOUBLE.transform.localPosition.z);
                if (HealthBarPositions_3_2 != null && HealthBarPositions_3_2.Count > 0) HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_3_2[localEnemyPos].x * multiplier, HealthBarHolder.transform.localPosition.y, HealthBarHolder.transform.localPosition.z);
                if (HealthBarPositions_DOUBLE_3_2 != null && HealthBarPositions_DOUBLE_3_2.Count > 0) DOUBLE_HealthBarHolder.transform.localPosition = new Vector3(HealthBarPositions_DOUBLE_3_2[0].x, DOUBLE_HealthBarHolder.transform.localPosition.y, DOUBLE_HealthBarHolder.transform.localPosition.z);
            }
                
            // Places the proxies at the world x of rendererParent_SINGLE (from GetPositionCenter,
            // which takes the non-16:9 path here) times the side sign, written as a local
            // position.
            ClickProxy.transform.localPosition = new Vector3((GetPositionCenter().x) * multiplier, ClickProxy.transform.localPosition.y, ClickProxy.transform.localPosition.z);
            ClickProxy_DOUBLE.transform.localPosition = new Vector3((GetPositionCenter().x) * multiplier, ClickProxy_DOUBLE.transform.localPosition.y, ClickProxy_DOUBLE.transform.localPosition.z);
            ClickProxy_DOUBLE.transform.localPosition = new Vector3((GetPositionCenter().x) * multiplier, ClickProxy_DOUBLE.transform.localPosition.y, ClickProxy_DOUBLE.transform.localPosition.z);
        }
        else
        {
            // On 16:9 the holders' world positions, including y and z, are multiplied by the side
            // sign, so an enemy holder at (3, 1, 0) moves to (-3, -1, 0).
            HealthBarHolder.transform.position *= multiplier;
            DOUBLE_HealthBarHolder.transform.position *= multiplier;
        }
    }


    /// <summary>
    /// Places the working base transform in world space from the origin, row width, per-slot
    /// offsets and row height, and sets the working bottom's local x. Position 4: even, so rowWidth
    /// is added, and row = 3 % 6 / 2 = 1. Position 10 uses the same row but a negated x.
    /// </summary>
    private void UpdatePosition()
    {
        // Starts from the working origin, which the layout switch sets to the SINGLE or DOUBLE
        // value.
        var basePos = baseTransformOrigin.x;
        if (position % 2 == 0) basePos += rowWidth;
        // Index position - 1 requires a slot from 1 to 12.
        basePos += basePostXPosition[position - 1];
        // Negated after all offsets, so enemy slots mirror the whole player x around world x = 0.
        if (enemy) basePos = -basePos;
       
        var row = (position - 1) % 6 / 2;
        // Row 0 sits at the origin y, rows 1 and 2 one and two columnHeight steps away.
        var columnPos = baseTransformOrigin.y + columnHeight * row;
        // World position with z forced to 0.
        baseTransform.position = new Vector3(basePos, columnPos, 0);
        // Divides out the parent's y scale, so the base keeps a consistent size whatever the
        // parent's y scale is.
        baseTransform.localScale = (4f / baseTransform.parent.localScale.y) * baseTransformWorldScale;

        // Only x comes from the per-slot table; y and z keep their current local values.
        bottom.localPosition = new Vector3(bottomPostXPosition[position - 1], bottom.localPosition.y, bottom.localPosition.z);
    }
}
