/// <summary>
/// Background kinds with Unknown at zero. CriminalCarpenter is last at 15, apart from
/// CriminalLoader at 4.
/// </summary>
public enum BackgroundType
{
  Unknown,
  Adventurer,
  Aristocrat,
  Artisan,
  CriminalLoader,
  Entertainer,
  Healer,
  Laborer,
  Priest,
  Ranger,
  Savage,
  Slaver,
  Scholar,
  SorcerersApprentice,
  Veteran,
  CriminalCarpenter,
}
