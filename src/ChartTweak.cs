using UnityEngine;

/// <summary>
/// Static tuning values for map display, tooltip strings and the placement of journal markers.
/// </summary>
public class ChartTweak
{
	public static int POILevelAlwaysShowOnChart = 1; // Min POI level to always show it on the main chart

	public static float POIFontSize = 52; // Default font size for POI

	public static float Level1RegionFont = 110; // Level 1 region font size
	public static float Level2RegionFont = 48; // Level 2 region font size
	public static float Level3RegionFont = 28; // Level 3 region font size
	public static float Level4RegionFont = 22; // Level 4 region font size

	/// <summary>
	/// Chart zoom is expected to stay between MinScale and MaxScale.
	/// </summary>
	public static float MaxScale = 3; // Default max scale for the chart
	public static float MinScale = 0.22f; // Default min scale for the chart

	public static float POIScale = 1.1f; // Scale point for the unspecified POI clicks
	/// <summary>
	/// Expand and show scales go up by level, so deeper levels only appear once the chart is zoomed
	/// in further.
	/// </summary>
	public static float Level1POIScale = 0.2f; // Scale to expand level 1 POIs
	public static float Level2POIScale = 1.3f; // Scale to expand level 2 POIs
	public static float Level3POIScale = 1.8f; // Scale to expand level 3 POIs
	public static float Level4POIScale = 2.3f; // Scale to expand level 4 POIs

	/// <summary>
	/// Titles for each level appear at their own scale thresholds, separate from the ones for the
	/// POIs.
	/// </summary>
	public static float Level1TitleScale = 0.5f; // Scale when to show level 1 POI titles
	public static float Level2TitleScale = 1.7f; // Scale when to show level 2 POI titles
	public static float Level3TitleScale = 2.2f; // Scale when to show level 3 POI titles
	public static float Level4TitleScale = 2.4f; // Scale when to show level 4 POI titles	

	/// <summary>
	/// Level 1 shows at 0.22, which equals MinScale, so it is visible at every zoom.
	/// </summary>
	public static float Level1RegionScale = 0.22f; // Scale when to show level 1 POIs
	public static float Level2RegionScale = 1.22f; // Scale when to show level 2 POIs
	public static float Level3RegionScale = 2.2f; // Scale when to show level 3 POIs
	public static float Level4RegionScale = 2.8f; // Scale when to show level 4 POIs

	/// <summary>
	/// Duration in seconds for fading a level in or out when its threshold is crossed.
	/// </summary>
	public static float LevelFadeDuration = 0.52f; // Luster leve fade duration in s

	/// <summary>
	/// RGB values in the 0..1 range. Alpha defaults to 1.
	/// </summary>
	public static Color PickColor = new Color(0.180f, 0.329f, 0.412f); // Color for the picked mark
	public static Color MarkColor = new Color(0.631f, 0.392f, 0.18f); // Color for normal mark

	public static float KeyboardScrollSpeed = 250; // Keyboard scoll speed in pixels

	#region POI

	/// <summary>
	/// %value% is replaced with the day count.
	/// </summary>
	public static string POIDaysTravel = "<b><i>%value%</b></i> days of travel"; // Days travel string


	#endregion

	#region SettlementNames
	public static string Settlement_Village = "Village";
	public static string Settlement_Town = "Town";
	public static string Settlement_City = "City";
	public static string Settlement_OasisCamp = "Settled Oasis";
	public static string Settlement_Harbour = "Harbor";
	public static string Settlement_Encampment = "Encampment";
	public static string Settlement_MansioOnly = "Encampment";

	#endregion

	#region POINames
	public static string POI_Oasis = "Oasis";
	public static string POI_RuinMinor = "Ruin";
	public static string POI_RuinMajor = "Major Ruin";
	public static string POI_RuinSunken = "Sunken Ruin";
	public static string POI_FortMinor = "Fort";
	public static string POI_FortMajor = "Major Fort";
	public static string POI_FortTowers = "Tower";
	public static string POI_Mines = "Mine";
	public static string POI_Quarries = "Quarry";
	public static string POI_DefaultPOI = "Point of Interest";
	#endregion

	#region MarkerPlacementRulesT
	/// <summary>
	/// Ranges are counted in days. Converting them with PositionToDistanceFactor gives layout
	/// positions: 8 days at 0.1 days per position is 80 positions.
	/// </summary>
	public static int MarkerDefaultRange = 8; // Default position range for the journal mark (in days)
	public static int MarkerReducedRange = 4; // Position range when marker appear in a certain lifespan of text [0..32]
	/// <summary>
	/// This is a multiplier of the range, e.g. 0.9 of 8 days allows up to 7.2 days of random
	/// offset.
	/// </summary>
	public static float MarkerDefaultRndMod = 0.9f; // Default random range when marker appear for a new text (of1)
	public static float MarkerReducedRndMod = 0.6f; // Random range whn marker appear to old text 
	public static float PositionToDistanceFactor = 0.1f; // Days for 1 position in the layout
	/// <summary>
	/// Used when no other rule applies to a marker.
	/// </summary>
	public static JournalMarkerType MarketDefaultType = JournalMarkerType.Rnd; // Default marker position rule
	#endregion
}
