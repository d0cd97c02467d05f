// Stand-in for the code's own text-hiding filter: it decodes nothing and hands text back unchanged.
namespace draveVel
{
	public class YX
	{
		public void initYX() { }

		public string Instead(string text) => text;
	}
}
