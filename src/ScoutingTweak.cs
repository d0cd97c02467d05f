/// <summary>
/// Tuning values for scouting, kept as public static fields that can be changed at run time: costs,
/// scout loss percentage ranges, scout factors, percentage bounds and critical-result divisors,
/// with separate values for the ScoutMaster case.
/// </summary>
public class ScoutingTweak
{
  public static bool FakeChance = false;
  public static int RFCost = 1;
  public static float MPCostFactor = 0.4f;
  public static int ScoutsRFBoost = 2;
  public static int CritFailScoutLossMinPercent = 0;
  public static int CritFailScoutLossMaxPercent = 100;
  public static int FailScoutLossMinPercent = 0;
  public static int FailScoutLossMaxPercent = 33;
  public static float ScoutFactorBase = 0.2f;
  public static float ScoutFactor = 0.1f;
  public static float MinPercent = 0.0f;
  public static float MaxPercent = 0.9f;
  public static float MinPercentScoutMaster = 0.15f;
  public static float MaxPercentScoutMaster = 0.95f;
  public static float CritSuccessDiv = 4.5f;
  public static float CritSuccessDivScoutMaster = 2.25f;
  public static float CritFailDiv = 2f;
  public static float CritFailDivScoutMaster = 1f;
}
