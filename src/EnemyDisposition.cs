/// <summary>
/// Enemy dispositions. None is zero, then AttDef, Attacker and Defender.
/// </summary>
public enum EnemyDisposition
{
  None,
  AttDef,
  Attacker,
  Defender,
}
