/// <summary>
/// Calling kinds. Unknown is zero, followed by three named callings.
/// </summary>
public enum CallingType
{
  Unknown,
  Trader,
  Mercenary,
  Explorer,
}
