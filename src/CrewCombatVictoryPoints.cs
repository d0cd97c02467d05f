/// <summary>
/// VictoryPointRow stores one scored line: a side, its text and its points. CrewCombatVictoryPoints
/// keeps the point values for combat outcomes as public static fields that can be changed at run
/// time.
/// </summary>
public class VictoryPointRow
{
  public CrewSide side;
  public string text;
  public int points;

  public VictoryPointRow(CrewSide side, string text, int points)
  {
    this.side = side;
    this.text = text;
    this.points = points;
  }
}

public class CrewCombatVictoryPoints
{
  public static int Every33CraveFulfilled = 2;
  public static int Every33CraveNotFulfilled = 1;
  public static int Every33CrewRemainsAlive = 1;
  public static int AttackerRetreated = 3;
  public static int AttackerDisengaged = 1;
  public static int EnemyDestroyed = 20;
  public static int DefenderSurrendered = 10;
  public static int DefenderFled = 8;
}
