/// <summary>
/// Crew slot categories. Fighter is zero, so it is the default category.
/// </summary>
public enum CrewSlotCategory
{
  Fighter,
  Outrider,
  Scout,
  Worker,
  Slave,
  Mount,
  Beast,
  Passenger,
  Companion,
  Enemy,
}
