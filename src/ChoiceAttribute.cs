/// <summary>
/// Choice attributes. None is zero, then Altruistic, Kind, Cruel and Malevolent.
/// </summary>
public enum ChoiceAttribute
{
  None,
  Altruistic,
  Kind,
  Cruel,
  Malevolent,
}
