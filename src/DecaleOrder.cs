/// <summary>
/// Decal draw order relative to the character, with None as the zero default.
/// </summary>
public enum DecaleOrder
{
  None,
  FrontOfCharacter,
  BehindCharacter,
}
