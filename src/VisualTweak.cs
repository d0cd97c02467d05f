/*
 * Holds tuning values shared across the game's presentation: hex colour strings for rich-text
 * tags, Unity Color values, animation rates, camera and layout numbers, and a few display
 * switches. String's formatting reads the colour strings, using the plain set for the Paper style
 * and the Vagrus-prefixed set for the Vagrus style, and wraps each in a <color=...> tag. Every
 * field is public, static and writable, so a value changed at run time is what all later readers
 * see.
 */
using UnityEngine;

/// <summary>
/// Has no instance members; every value is read through the type name, as in VisualTweak.Red.
/// </summary>
public class VisualTweak {
// *** VISUAL TWEAKS ***
    // TEXT COLOR
    public static string Red   = "#710404";
    /// <summary>
    /// Hex strings in #rrggbb form, inserted as they are into tags such as &lt;color=#710404&gt;.
    /// </summary>
    public static string Green = "#0c3e23";
    public static string Blue  = "#211f89";
    public static string Orange = "#cf5410";
    public static string Gold  = "#78583d";
    public static string White = "#f2f2f2";
    public static string Gray  = "#d2d2d2";
    /// <summary>
    /// Black equals VagrusBlack, so the yellow, orange, purple and gray tags give the same black
    /// under both palettes.
    /// </summary>
    public static string Black  = "#000000";
    // TEXT COLOR VAGRUS
    public static string VagrusRed   = "#D23030";
    /// <summary>
    /// Blue, Orange, White, Gray and Black share values with their plain counterparts, while Red,
    /// Green and Gold differ.
    /// </summary>
    public static string VagrusGreen = "#188249";
    public static string VagrusBlue  = "#211f89";
    public static string VagrusOrange = "#cf5410";
    public static string VagrusGold  = "#b8995c";
    public static string VagrusWhite = "#f2f2f2";
    public static string VagrusGray  = "#d2d2d2";
    public static string VagrusBlack  = "#000000";

    public static int TooltipHeaderSize = 130;
    public static string CodexLinkColor = "#305e7f";
    public static string ChartUpdatedColor = "#000000";
    public static string VeryLowChanceColor = "#900000";
    public static string LowChanceColor = "#ba2e2e";
    public static string ModerateChanceColor = "#d87e2f";
    public static string HighChanceColor = "#679b24";
    public static string VeryHighChanceColor = "#197b30";

    /// <summary>
    /// Rates in frames per second.
    /// </summary>
    public static float LightFPS = 8f;
    public static float FireFPS = 12f;
    public static float SmallFireFPS = 8f;

    public static float FirstQuoteAutoContinueAfter = 20;
    public static float NewGameQuoteAutoContinueAfter = 20;
    public static float VanillaQuoteAutoContinueAfter = 20;

    public static int ShowReputatonBarMinimum = 10;
    public static bool ShowFactionTier = false;

    /// <summary>
    /// The three-argument Color constructor takes red, green and blue from 0 to 1 and sets alpha to
    /// 1, so these colours are fully opaque.
    /// </summary>
    public static Color MercenaryTaskColor = new Color(0.4f, 0.043f, 0.043f);
    public static Color TradeTaskColor = new Color(0.231f, 0.322f, 0.278f);
    public static Color ExplorationTaskColor = new Color(0.0f, 0.122f, 0.259f);
    public static Color GenericTaskColor = new Color(0.25f, 0.35f, 0.30f);

    public static Color JournalColor = new Color(0.471f, 0.345f, 0.239f);
    public static Color PassengerColor = new Color(0.643f, 0.286f, 0.122f);

    public static int FrameRateLimit = 60;
    public static float DefaultLineOpacity = 0.5f;
    public static float ScoutLineOpacity = 0.85f;
    public static float ScoutMapFlagScale = 1.5f;
    public static float ComitatusFlagMoveSpeed = 30f;
    public static float ComitatusFlagFloatingHeight = 0.33f;
    public static float ComitatusFlagFloatingFreq = 3.5f;
    public static float ComitatusFlagMoveRising = 0.66f;

    public static Color MarkerSelectColor = new Color(0.173f, 0.463f, 0.678f);

    public static float NightEffectOpacity = 0.65f;

    public static float TutorialEndZoomRate = 0.5f;

    public static float CameraSmoothTime = 0.1f;
    public static float CameraMinimumSpeed = 30;
    public static float CameraMaximumSpeed = 150;

    public static float BottomCharacterScale = 1f;
    public static float MiddleCharacterScale = 0.95f;
    public static float TopCharacterScale = 0.9f;

    public static Vector2 SkillActionIconOffset = new Vector2(1.11f, -0.05f);
    public static bool ShowEmptyCharacterSheet = false;

    public static float EndScreenFadeInDuration = 0.75f;
    public static float EndScreenHoldDuration = 2.5f;
    public static float EndScreenFadeOutDuration = 1f;
    public static float EndScreenScaleSpeed = 0.08f;

    public static float CharacterCoverageOpacity = 0.6f;

    public static bool LogicalCoverage = true;
    public static bool VisualCoverage = false;

    public static float ClashMaxAspectCorrection = 1.1f;

    /// <summary>
    /// Clash values come in Start and Move pairs; only the Pull entries have negative Move values.
    /// </summary>
    public static float ClashRangedAttackStart = 19f;
    public static float ClashRangedAttackMove = 3f;
    public static float ClashRangedHitStart = 12f;
    public static float ClashRangedHitMove = 4f;
    public static float ClashRangedDefendStart = 13f;
    public static float ClashRangedDefendMove = 6f;

    public static float ClashMeleeAttackStart = 6.5f;
    public static float ClashMeleeAttackMove = 3f;
    public static float ClashMeleeHitStart = 6.5f;
    public static float ClashMeleeHitMove = 6f;
    public static float ClashMeleeDefendStart = 13f;
    public static float ClashMeleeDefendMove = 6f;

    public static float ClashTargetPushStart = 9.5f;
    public static float ClashTargetPushMove = 6f;

    public static float ClashAttackPullStart = 7f;
    public static float ClashAttackPullMove = -5f;
    public static float ClashTargetPullStart = 18f;
    public static float ClashTargetPullMove = -5f;

    public static float ClashBaseY = -13f;
    public static float ClashXGap = 7f;
    public static float ClashYGap = 6f;

    public static float ClashCharacterScale = 1.2f;

    /// <summary>
    /// Zoom and vertical offset come in Max, Mid and Min pairs.
    /// </summary>
    public static float ClashCameraMaxZoom = 0.65f;
    public static float ClashCameraMaxVOffs = -3f;

    public static float ClashCameraMidZoom = 0.8f;
    public static float ClashCameraMidVOffs = 0f;

    public static float ClashCameraMinZoom = 0.85f;
    public static float ClashCameraMinVOffs = 0f;

    public static float ClashCameraAddZoom = 0.05f;

    public static float ClashCameraShakeDuration = 1f;
    public static float ClashCameraShakePower = 1f;

    public static float FieldLessOpacity = 0.5f;
    public static float FieldMoreOpacity = 1f;

    /// <summary>
    /// Enemy, friendly and RF colours use the same value for Avail and Target, so the two states
    /// look alike unless one of them is changed.
    /// </summary>
    public static Color FieldEnemyAvailColor = new Color(1f, 0.388f, 0.439f);
    public static Color FieldEnemyTargetColor = new Color(1f, 0.388f, 0.439f);
    public static Color FieldFriendlyAvailColor = new Color(0.102f, 0.624f, 0.953f);
    public static Color FieldFriendlyTargetColor = new Color(0.102f, 0.624f, 0.953f);
    public static Color FieldRFAvailColor = new Color(0.702f, 0.533f, 0.925f);
    public static Color FieldRFTargetColor = new Color(0.702f, 0.533f, 0.925f);
    public static Color FieldSelectColor = new Color(1f, 1f, 1f);
    public static Color FieldActiveColor = new Color(1f, 0.8f, 0.3f);
    public static Color FieldEmptyTargetColor = new Color(0.4f, 0.4f, 0.4f);
    public static Color FieldOffTargetColor = new Color (0, 0.122f, 0.259f);

    public static float FieldActiveBlinkFrequency = 5.5f;
    public static float FieldActiveBlinkAmplitue = 0.04f;
    /// <summary>
    /// A two-element array. Its elements can be changed in place, and every reader of the field
    /// sees the change.
    /// </summary>
    public static float[] FieldActiveBlinkOpacity = {0.3f, 1.15f};

    public static bool BlinkingKilledCharacter = false;

}
