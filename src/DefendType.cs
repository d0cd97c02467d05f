/// <summary>
/// Defence kinds, Block or Evade, with None as the zero default.
/// </summary>
public enum DefendType
{
  None,
  Block,
  Evade,
}
