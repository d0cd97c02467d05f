// Stand-in for Facepunch.Steamworks (v2) SteamId: a Steam user id (0 when nobody is signed in).
namespace Steamworks
{
	public struct SteamId
	{
		public ulong Value;

		public override string ToString() => Value.ToString();
	}
}
