/// <summary>
/// Unknown is -1, so Bleed is zero and the default, running through Incorporeal at 19. Width is set
/// explicitly to 30.
/// </summary>
public enum CombatSprite
{
  Unknown = -1,
  Bleed,
  Poison,
  Mind,
  Magic,
  Impediment,
  Fire,
  Electric,
  DOT,
  Debuff,
  Cold,
  Buff,
  Reflexive,
  Cleanse,
  Precise,
  Accurate,
  Overpowering,
  ArmorPiercing,
  Penetrating,
  Overwhelming,
  Incorporeal,
  Width = 30,
}
