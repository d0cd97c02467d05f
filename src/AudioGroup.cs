/// <summary>
/// Audio groups. Narration is declared first, so it is the zero default.
/// </summary>
public enum AudioGroup
{
  Narration,
  Sound,
  Ambience,
}
