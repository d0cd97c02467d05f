/// <summary>
/// Book categories. None is the zero default, and the rest follow declaration order.
/// </summary>
public enum BookCategory
{
  None,
  Active,
  Completed,
  Failed,
  Archived,
  Ready,
  Note,
}
