// Stand-in for Facepunch.Steamworks (v2) SteamApps. No store runs here, so no DLC is owned or listed.
using System.Collections.Generic;
using Steamworks.Data;

namespace Steamworks
{
	public static class SteamApps
	{
		public static bool IsDlcInstalled(AppId appid) => false;

		public static IEnumerable<DlcInformation> DlcInformation()
		{
			yield break;
		}
	}
}
