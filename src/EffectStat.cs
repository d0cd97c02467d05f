/// <summary>
/// Effect stats. None is zero, stat codes take 1 to 10, and resistances take 11 to 19, ending with
/// RESAll.
/// </summary>
public enum EffectStat
{
  None,
  INI,
  VIT,
  ARM,
  EVD,
  BLC,
  ACT,
  ACC,
  POW,
  DMG,
  CRT,
  RESFire,
  RESElectric,
  RESMind,
  RESCold,
  RESMagic,
  RESImped,
  RESBleed,
  RESPoison,
  RESAll,
}
