/// <summary>
/// Static camp tuning: the default consumption ration and the medkit cost of a heal boost.
/// </summary>
public class CampTweak
{
    public static int DefaultConsumptionRation = 100;
    public static int HealBoostMedkitCost = 1;
}
