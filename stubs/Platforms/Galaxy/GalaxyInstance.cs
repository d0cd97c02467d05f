// Stand-in for the GOG Galaxy SDK's C# binding (Galaxy.Api): the one call chain the game uses,
// GalaxyInstance.User().GetGalaxyID().GetRealID(). No Galaxy client runs here, so nobody is signed in.
namespace Galaxy.Api
{
	public static class GalaxyInstance
	{
		private static readonly IUser user = new IUser();

		public static IUser User() => user;
	}

	public class IUser
	{
		// The id of the signed-in user; unassigned while nobody is signed in.
		public GalaxyID GetGalaxyID() => new GalaxyID(GalaxyID.UNASSIGNED_VALUE);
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
