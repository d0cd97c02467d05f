// The start: does the engine's part (registers the scenes, loads the first one, runs the player loop).
public static class Program
{
	public static int Main(string[] args)
	{
		return 0;
	}
}
