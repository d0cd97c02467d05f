/// <summary>
/// The rows of the crew details table in CrewUI, in the order they are created.
/// </summary>
public enum RowTypes
{
  COMPANIONS,
  FIGHTERS,
  OUTRIDERS,
  SCOUTS,
  WORKERS,
  SLAVES,
  MOUNTS,
  BEASTS,
}
