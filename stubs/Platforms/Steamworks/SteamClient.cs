// Stand-in for Facepunch.Steamworks (v2) SteamClient. No Steam client runs here: Init fails as the
// SDK's does when Steam is not running, and nobody is signed in.
using System;

namespace Steamworks
{
	public static class SteamClient
	{
		public static void Init(uint appid, bool asyncCallbacks = true)
		{
			throw new Exception("SteamApi_Init returned false. Steam isn't running, couldn't find Steam, AppId is ureleased, Don't own AppId.");
		}

		// Nobody is signed in: no id and no persona name.
		public static SteamId SteamId => default;

		public static string Name => "";
	}
}
