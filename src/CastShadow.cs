/// <summary>
/// Shadow widths. None is fixed at 100, apart from Narrow at 0 and Wide at 1.
/// </summary>
public enum CastShadow
{
  Narrow,
  Wide,
  None = 100,
}
