using UnityEngine;

/// <summary>
/// News tuning: the words for its age and distance, and its price.
/// </summary>
public class NewsTweak
{
    // By the age categories of News.GetCategory
    public static string Fresh0Title = "Fresh";
    public static string Fresh1Title = "Recent";
    public static string Fresh2Title = "Aging";
    public static string Fresh3Title = "Old";
    public static string Fresh4Title = "Stale";

    // Movement points from the caravan up to which each distance word holds
    public static string Distance0Title = "Local";
    public static int Distance1MP = 12;
    public static string Distance1Title = "Nearby";
    public static int Distance2MP = 36;
    public static string Distance2Title = "Close";
    public static int Distance3MP = 72;
    public static string Distance3Title = "Distant";
    public static int Distance4MP = 120;
    public static string Distance4Title = "Far";
    public static string Distance5Title = "Faraway";

    public static int BasePrice = 3;
    /// <summary>
    /// Days after which news is worth nothing.
    /// </summary>
    public static int WorthlessAfterDays = 55;

    /// <summary>
    /// News from a bigger settlement, sold in a bigger one, from farther away and fresher, pays
    /// more; news is worth nothing where it happened. The distance counts in travel days, rising
    /// with their square root.
    /// </summary>
    public static int GetPrice(int sourcePOILevel, int curPOILevel, int distance, int daysOld)
    {
        if (distance <= 0) return 0;
        float freshness = Mathf.Clamp01(1f - (float)daysOld / WorthlessAfterDays);
        float days = Mathf.Sqrt((float)distance / MarketTweak.MovementPointPerDays);
        return Mathf.RoundToInt(BasePrice * (1 + sourcePOILevel) * (1f + 0.25f * curPOILevel) * days * freshness);
    }
}
