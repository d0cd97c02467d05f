/// <summary>
/// Callback signature for clicks; it takes one int value and returns nothing.
/// </summary>
public delegate void ButtonClickParamDelegate(int value);
