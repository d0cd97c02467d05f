/// <summary>
/// Holds one flag, covered, which is false in a default value.
/// </summary>
public struct BeforeSkill
{
  public bool covered;
}
