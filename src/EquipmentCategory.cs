/// <summary>
/// Equipment categories. Unknown is zero, then ten categories ending with Arms.
/// </summary>
public enum EquipmentCategory
{
  Unknown,
  Navigation,
  Harnesses,
  Cargo,
  Sorcery,
  Defense,
  Miscellaneous,
  Tools,
  Animals,
  Offense,
  Arms,
}
