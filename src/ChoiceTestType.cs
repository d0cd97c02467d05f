/// <summary>
/// Choice test visibility. Hidden is zero, so the default value is Hidden.
/// </summary>
public enum ChoiceTestType
{
  Hidden,
  Result,
  Visible,
}
