using System;
using System.Collections.Generic;

/// <summary>
/// Developer options of test builds, saved in the file "settings" only when the confirm file
/// exists.
/// </summary>
[Serializable]
public class DevSettings
{
	public bool test;
	public bool showfps;
	public bool tutorial;
	public bool dayevents;
	public bool freemove;
	public bool allskill;
	public bool freeRF;
	public bool singlecoin;
	public float UIScale = 1f;
	public List<string> consoleRows = new List<string>();
}
