/// <summary>
/// Camp modes. General is zero, so a new value defaults to it.
/// </summary>
public enum CampMode
{
  General,
  Settlement,
}
