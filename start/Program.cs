using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The start: registers the scenes, loads the first one and runs the player loop on host input
/// lines from standard input, one action each:
///   key KEYCODE     press a key (e.g. key Escape, key F3)
///   hold KEYCODE N  hold a key down for N frames
///   type TEXT       type text, then Enter
///   click PATH      click a UI object by its path, name or label (PATH#N: the N-th object at the path)
///   drag FROM TO    press the left button on FROM, move the pointer onto TO holding it, let go there (as click takes them; in quotes if with spaces)
///   scroll N        turn the mouse wheel N steps (negative: towards you)
///   wait N          run N frames (30 frames are one second)
///   screen          print the screen
///   quit            quit the game
/// At the end of the input the game quits.
/// </summary>
public static class Program
{
	public static int Main(string[] args)
	{
		Scenes.Register();
		Player.LoadFirstScene(Scenes.First);
		string line;
		while (!Player.Quit && (line = System.Console.ReadLine()) != null)
		{
			line = line.Trim();
			if (line.Length == 0) continue;
			int space = line.IndexOf(' ');
			string verb = space < 0 ? line : line.Substring(0, space);
			string arg = space < 0 ? "" : line.Substring(space + 1).Trim();
			switch (verb)
			{
				case "key":
					if (Enum.TryParse(arg, true, out KeyCode key))
					{
						Player.PressKey(key);
						Player.Run(2);
					}
					else System.Console.WriteLine("unknown key: " + arg);
					break;
				case "hold":
					string[] parts = arg.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					if (parts.Length > 0 && Enum.TryParse(parts[0], true, out KeyCode held))
					{
						Player.HoldKey(held, true);
						Player.Run(parts.Length > 1 && int.TryParse(parts[1], out int n) ? n : 30);
						Player.HoldKey(held, false);
						Player.Run(1);
					}
					else System.Console.WriteLine("unknown key: " + arg);
					break;
				case "type":
					Player.TypeText(arg);
					Player.Run(arg.Length + 1);
					Player.PressKey(KeyCode.Return);
					Player.Run(2);
					break;
				case "click":
					if (!UIHost.Click(arg)) System.Console.WriteLine("nothing to click at: " + arg);
					Player.Run(1);
					break;
				case "drag":
					// A FROM or TO with spaces is written in quotes.
					string[] ends = Regex.Matches(arg, "\"[^\"]*\"|\\S+").Select(m => m.Value.Trim('"')).ToArray();
					if (ends.Length != 2 || !UIHost.Drag(ends[0], ends[1])) System.Console.WriteLine("nothing to drag at: " + arg);
					Player.Run(1);
					break;
				case "scroll":
					Player.ScrollMouse(float.TryParse(arg, out float steps) ? steps : 1f);
					Player.Run(2);
					break;
				case "wait":
					Player.Run(int.TryParse(arg, out int frames) ? frames : 30);
					break;
				case "screen":
					System.Console.WriteLine(UIHost.Print());
					break;
				case "quit":
					Application.Quit();
					Player.Run(1);
					break;
				default:
					System.Console.WriteLine("commands: key KEYCODE | hold KEYCODE N | type TEXT | click PATH | drag FROM TO | scroll N | wait N | screen | quit");
					break;
			}
		}
		if (!Player.Quit)
		{
			Application.Quit();
			Player.Run(1);
		}
		return 0;
	}
}
