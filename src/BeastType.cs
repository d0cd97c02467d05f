/// <summary>
/// Beast kinds, with Unknown as the zero default value.
/// </summary>
public enum BeastType
{
  Unknown,
  Mammal,
  Reptile,
  Insectoid,
}
