/// <summary>
/// Unknown, Vanilla and Prologue take 0 to 2. The rest are set explicitly in blocks grouped by
/// hundreds, from 101 to 402.
/// </summary>
public enum DLCVersion
{
  Unknown,
  Vanilla,
  Prologue,
  DLC1 = 101,
  DLC2 = 102,
  DLC3 = 103,
  Soundtracks = 109,
  SupporterPack = 201,
  EmperorsPass = 202,
  SeasonPass2 = 203,
  CosmeticsPack = 204,
  VoraxDLC = 301,
  TBD = 401,
  TMK = 402,
}
