/// <summary>
/// Dispositions. None is zero, then AttackerOnly, DefenderOnly and Shared.
/// </summary>
public enum Disposition
{
  None,
  AttackerOnly,
  DefenderOnly,
  Shared,
}
