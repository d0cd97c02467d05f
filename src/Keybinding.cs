using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>
/// The rebindable keys. Each KeyType has a primary and a secondary slot; a slot holds one key, or
/// a command key and a second key pressed with it (slot [LeftShift, Y]). Unbound slots hold
/// KeyCode.None. The defaults are HotKey's static field of the same name as the KeyType.
/// </summary>
public static class Keybinding
{
	// The state of a rebind in progress: Game.OnGUI records the pressed keys, the options menu
	// reads them.
	public static bool IsListening;
	public static int PressIndex;
	public static KeyCode[] LastPressed = new KeyCode[2];
	public static bool Clear;
	public static bool ForceAssign;
	/// <summary>
	/// Frames since the last rebind, counted while the main menu is open. It starts past the two
	/// frames in which Game ignores the keys.
	/// </summary>
	public static int FramesPassed = 3;

	public static bool IsEnabled { get; private set; } = true;

	/// <summary>
	/// Keys that no action can take as its first key: the left click that starts a rebind, and the
	/// fixed keys of closing, bug report and the developer tools.
	/// </summary>
	public static readonly List<KeyCode> ForbiddenKeys = new List<KeyCode> { KeyCode.Escape, KeyCode.Mouse0, KeyCode.F1, KeyCode.F2, KeyCode.F3 };

	/// <summary>
	/// Keys that start a two-key combination.
	/// </summary>
	public static readonly List<KeyCode> CommandKeys = new List<KeyCode> { KeyCode.LeftShift, KeyCode.RightShift, KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt };

	private static readonly List<KeyType> types = new List<KeyType>((KeyType[])Enum.GetValues(typeof(KeyType)));
	private static readonly Dictionary<KeyType, KeyCode[]> defaultPrimary = new Dictionary<KeyType, KeyCode[]>();
	private static readonly Dictionary<KeyType, KeyCode[]> defaultSecondary = new Dictionary<KeyType, KeyCode[]>();
	private static readonly Dictionary<KeyType, KeyCode[]> primary = new Dictionary<KeyType, KeyCode[]>();
	private static readonly Dictionary<KeyType, KeyCode[]> secondary = new Dictionary<KeyType, KeyCode[]>();

	static Keybinding()
	{
		types.Sort();
		types.Remove(KeyType.None);
		foreach (KeyType type in types)
		{
			defaultPrimary[type] = new KeyCode[2];
			defaultSecondary[type] = new KeyCode[2];
			FieldInfo field = typeof(HotKey).GetField(type.ToString(), BindingFlags.Public | BindingFlags.Static);
			if (field == null) continue;
			if (field.GetValue(null) is KeyCode key)
			{
				defaultPrimary[type][0] = key;
			}
			else if (field.GetValue(null) is KeyCode[] keys && keys.Length > 0)
			{
				// A command key first makes a combination; otherwise the keys are alternatives.
				if (CommandKeys.Contains(keys[0])) defaultPrimary[type] = Copy(keys);
				else
				{
					defaultPrimary[type][0] = keys[0];
					if (keys.Length > 1) defaultSecondary[type][0] = keys[1];
				}
			}
		}
		Load(null);
	}

	private static KeyCode[] Copy(KeyCode[] keys)
	{
		KeyCode[] res = new KeyCode[2];
		for (int i = 0; keys != null && i < keys.Length && i < 2; i++) res[i] = keys[i];
		return res;
	}

	private static bool Same(KeyCode[] a, KeyCode[] b) => a[0] == b[0] && a[1] == b[1];

	/// <summary>
	/// Sets the defaults, then the bindings of the save.
	/// </summary>
	public static void Load(KeybindingSave save)
	{
		foreach (KeyType type in types)
		{
			primary[type] = Copy(defaultPrimary[type]);
			secondary[type] = Copy(defaultSecondary[type]);
		}
		if (save == null || save.entries == null) return;
		foreach (KeybindingSave.Entry entry in save.entries)
		{
			if (entry == null || !primary.ContainsKey(entry.type)) continue;
			primary[entry.type] = Copy(entry.primary);
			secondary[entry.type] = Copy(entry.secondary);
		}
	}

	public static KeybindingSave GetKeybindingSave()
	{
		KeybindingSave save = new KeybindingSave();
		foreach (KeyType type in types)
			save.entries.Add(new KeybindingSave.Entry { type = type, primary = Copy(primary[type]), secondary = Copy(secondary[type]) });
		return save;
	}

	/// <summary>
	/// Puts the keys into the primary or the secondary slot; an empty pair unbinds the slot.
	/// </summary>
	public static void BindKey(KeyType type, KeyCode[] keys, bool isPrimary)
	{
		if (!primary.ContainsKey(type)) return;
		if (isPrimary) primary[type] = Copy(keys);
		else secondary[type] = Copy(keys);
	}

	/// <summary>
	/// The pair of the slot, unbound entries KeyCode.None.
	/// </summary>
	public static KeyCode[] GetKeyCode(KeyType type, bool isPrimary)
	{
		Dictionary<KeyType, KeyCode[]> slots = isPrimary ? primary : secondary;
		return slots.TryGetValue(type, out KeyCode[] keys) ? keys : new KeyCode[2];
	}

	/// <summary>
	/// The slot as the player reads it, e.g. "Left Shift + Y"; empty when unbound.
	/// </summary>
	public static string GetKeyCodeText(KeyType type, bool isPrimary)
	{
		string text = "";
		foreach (KeyCode key in GetKeyCode(type, isPrimary))
		{
			if (key == KeyCode.None) continue;
			if (text.Length > 0) text += " + ";
			text += GetKeyName(key);
		}
		return text;
	}

	private static string GetKeyName(KeyCode key)
	{
		if (key >= KeyCode.Alpha0 && key <= KeyCode.Alpha9) return (key - KeyCode.Alpha0).ToString();
		// A space goes between the words and before a number: "PageUp" gives "Page Up", "Mouse1"
		// gives "Mouse 1".
		return Regex.Replace(key.ToString(), "(?<=[a-z])(?=[A-Z0-9])", " ");
	}

	/// <summary>
	/// With onlyPrimary, whether the primary slot is unbound; otherwise whether both are.
	/// </summary>
	public static bool IsUnassigned(KeyType type, bool onlyPrimary = false)
	{
		bool primaryUnbound = GetKeyCode(type, true)[0] == KeyCode.None;
		if (onlyPrimary) return primaryUnbound;
		return primaryUnbound && GetKeyCode(type, false)[0] == KeyCode.None;
	}

	/// <summary>
	/// Turns every bound key off while text is typed, and on again.
	/// </summary>
	public static void EnableKeys(bool enable)
	{
		IsEnabled = enable;
	}

	/// <summary>
	/// Keys of one group are read at the same time; the same key in two groups is no conflict.
	/// </summary>
	public static KeyGroup GetKeyGroup(KeyType type)
	{
		switch (type)
		{
			case KeyType.None:
			case KeyType.DevConsole:
			case KeyType.DevDebug:
			case KeyType.Escape:
			case KeyType.Pause:
				return KeyGroup.None;
			case KeyType.ChartUI:
				return KeyGroup.General;
		}
		string name = type.ToString();
		if (name.StartsWith("Chart")) return KeyGroup.Chart;
		if (name.StartsWith("Combat")) return KeyGroup.Combat;
		if (name.StartsWith("EventScroll") || name.StartsWith("EndEvent")) return KeyGroup.Event;
		return KeyGroup.General;
	}

	/// <summary>
	/// The action of the group that already has these keys, or KeyType.None. isPrimarySlot tells
	/// which of its slots has them, the one to unbind when the new binding overrides it.
	/// </summary>
	public static KeyType GetConflictedKey(KeyCode[] keys, KeyGroup group, out bool isPrimarySlot)
	{
		isPrimarySlot = true;
		KeyCode[] pair = Copy(keys);
		if (pair[0] == KeyCode.None || group == KeyGroup.None) return KeyType.None;
		foreach (KeyType type in types)
		{
			if (GetKeyGroup(type) != group) continue;
			if (Same(primary[type], pair)) return type;
			if (Same(secondary[type], pair))
			{
				isPrimarySlot = false;
				return type;
			}
		}
		return KeyType.None;
	}
}
