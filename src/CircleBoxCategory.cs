/// <summary>
/// Circle box categories, with None as the zero default.
/// </summary>
public enum CircleBoxCategory
{
  None,
  Strength,
  Wounded,
  Healthy,
}
