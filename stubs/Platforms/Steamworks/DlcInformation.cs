// Stand-in for Facepunch.Steamworks (v2) Steamworks.Data.DlcInformation: one DLC of the app.
namespace Steamworks.Data
{
	public struct DlcInformation
	{
		public AppId AppId { get; internal set; }
		public string Name { get; internal set; }
		public bool Available { get; internal set; }
	}
}
