// Stand-in for Facepunch.Steamworks (v2) AppId: a Steam application id.
namespace Steamworks
{
	public struct AppId
	{
		public uint Value;

		public override string ToString() => Value.ToString();

		public static implicit operator AppId(int value) => new AppId { Value = (uint)value };

		public static implicit operator uint(AppId value) => value.Value;
	}
}
