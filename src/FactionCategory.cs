/// <summary>
/// Faction categories. Available is zero, so it is the default.
/// </summary>
public enum FactionCategory
{
  Available,
  Active,
  Rewards,
}
