// Stand-in for Facepunch.Steamworks (v2) Steamworks.Data.Achievement. No Steam client runs here,
// so an achievement can be neither set nor cleared in the store.
namespace Steamworks.Data
{
	public struct Achievement
	{
		private readonly string identifier;

		public Achievement(string name)
		{
			identifier = name;
		}

		public bool Trigger(bool apply = true) => false;

		public bool Clear() => false;
	}
}
