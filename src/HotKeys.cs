using UnityEngine;

/// <summary>
/// Keys of the developer tools, from the HotKey defaults.
/// </summary>
public class HotKeys
{
	public KeyCode DevConsole = HotKey.DevConsole;
	public KeyCode DevDebug = HotKey.DevDebug;
}
