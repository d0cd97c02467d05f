/// <summary>
/// Counters for one group's combat events, such as damage, kills, goods taken and heals; every
/// counter starts at 0.
/// </summary>
public class GroupStat
{
  public int damageCount;
  public int killCount;
  public int takenCount;
  public int killDuringHeal;
  public int healFromDeadCount;
  public int healFromWoundedCount;

  public GroupStat()
  {
    this.damageCount = 0;
    this.killCount = 0;
    this.takenCount = 0;
    this.killDuringHeal = 0;
    this.healFromDeadCount = 0;
    this.healFromWoundedCount = 0;
  }
}
