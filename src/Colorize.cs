/// <summary>
/// Colorize styles. None is zero, the default when no style is set.
/// </summary>
public enum Colorize
{
  None,
  Paper,
  Tooltip,
  Vagrus,
}
