/// <summary>
/// Callback signature for button clicks; it takes no arguments and returns nothing.
/// </summary>
public delegate void ButtonClickDelegate();
