public class SkillTweak
{
    /// <summary>
    /// Threshold on a vitality scale.
    /// </summary>
    public static int
        EviscerateVitalityThreshold = 50;
}
