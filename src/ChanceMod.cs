/// <summary>
/// Chance modifiers. VVL is added last at 6, after VH, not next to VL.
/// </summary>
public enum ChanceMod
{
  Unknown,
  VL,
  L,
  M,
  H,
  VH,
  VVL,
}
