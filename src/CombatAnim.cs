/// <summary>
/// Pairs an animation kind with a float expiry time.
/// </summary>
public struct CombatAnim
{
  public AnimType type;
  public float expires;
}
