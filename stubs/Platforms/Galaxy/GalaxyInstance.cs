// Stand-in for the GOG Galaxy SDK's C# binding (Galaxy.Api), the calls the game makes. No Galaxy
// client runs here: Init fails as the SDK's does without it, nobody is signed in, no DLC is owned.
using System;

namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		public class Error : Exception
		{
			public Error(string message) : base(message) { }
		}

		private static readonly IUser user = new IUser();
		private static readonly IApps apps = new IApps();
		private static readonly IStats stats = new IStats();

		public static void Init(InitParams initParams)
		{
			throw new Error("Galaxy Peer could not be initialized: the GOG Galaxy client is not running");
		}

		// No client, so there are no callbacks to deliver and nothing to shut down.
		public static void ProcessData() { }

		public static void Shutdown(bool unloadModule) { }

		public static IUser User() => user;

		public static IApps Apps() => apps;

		public static IStats Stats() => stats;
	}

	public class InitParams
	{
		public string clientID;
		public string clientSecret;

		public InitParams(string clientID, string clientSecret)
		{
			this.clientID = clientID;
			this.clientSecret = clientSecret;
		}
	}

	public class IUser
	{
		// Sign-in goes through the Galaxy client; without one it never completes.
		public void SignInGalaxy() { }

		public bool SignedIn() => false;

		public bool IsLoggedOn() => false;

		// The id of the signed-in user; unassigned while nobody is signed in.
		public GalaxyID GetGalaxyID() => new GalaxyID(GalaxyID.UNASSIGNED_VALUE);
	}

	public class IApps
	{
		public bool IsDlcInstalled(ulong productID) => false;
	}

	// Achievements belong to the signed-in user; with nobody signed in the SDK refuses them.
	public class IStats
	{
		public void SetAchievement(string name) => throw new GalaxyInstance.Error("No user is signed in");

		public void ClearAchievement(string name) => throw new GalaxyInstance.Error("No user is signed in");

		public void StoreStatsAndAchievements() => throw new GalaxyInstance.Error("No user is signed in");
	}

	public class GalaxyID
	{
		public const ulong UNASSIGNED_VALUE = 0;

		private readonly ulong value;

		public GalaxyID(ulong value)
		{
			this.value = value;
		}

		// The id without its type bits (the top byte), as the SDK gives it.
		public ulong GetRealID() => value & 0x00ffffffffffffff;
	}
}
