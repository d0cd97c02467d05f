using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The key bindings as the settings file keeps them. An empty list means the defaults.
/// </summary>
[Serializable]
public class KeybindingSave
{
	[Serializable]
	public class Entry
	{
		public KeyType type;
		public KeyCode[] primary = new KeyCode[2];
		public KeyCode[] secondary = new KeyCode[2];
	}

	public List<Entry> entries = new List<Entry>();
}
