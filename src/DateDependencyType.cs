/// <summary>
/// Date dependency kinds. Unknown is zero, then Date, Year, Month, Week and DayOfWeek.
/// </summary>
public enum DateDependencyType
{
  Unknown,
  Date,
  Year,
  Month,
  Week,
  DayOfWeek,
}
