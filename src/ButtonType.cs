/// <summary>
/// Button kinds. Normal is zero, so it is the default.
/// </summary>
public enum ButtonType
{
  Normal,
  Menu,
}
