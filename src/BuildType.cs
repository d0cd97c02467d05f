/// <summary>
/// Build types. Unknown is zero, and VanPro is a separate member at 3.
/// </summary>
public enum BuildType
{
  Unknown,
  Prologue,
  Vanilla,
  VanPro,
}
