/// <summary>
/// Book sort orders. Time is zero, so it is the default ordering.
/// </summary>
public enum BookSorting
{
  Time,
  Alpha,
}
