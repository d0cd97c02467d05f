/// <summary>
/// Event frequencies. Declaration order is not rarity order, since VeryRare at 2 comes before Rare
/// at 3.
/// </summary>
public enum EventFreq
{
  Unknown,
  Common,
  VeryRare,
  Rare,
  Priority,
  HighPriority,
  Preferred,
}
