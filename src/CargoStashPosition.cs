/// <summary>
/// Stash placements. None is last at 4, so the zero default is Sequential.
/// </summary>
public enum CargoStashPosition
{
  Sequential,
  EndOfLine,
  EndOfCargoRight,
  EndOfCargoLeft,
  None,
}
