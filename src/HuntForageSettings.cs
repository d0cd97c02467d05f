using Vagrus;

/// <summary>
/// Settings of the automatic hunting and foraging. Logic names the HFLogic values that HFSave
/// keeps: with And both triggers must be met, otherwise either.
/// </summary>
public class HuntForageSettings
{
	public static class Logic
	{
		public const HFLogic And = HFLogic.And;
	}
}
