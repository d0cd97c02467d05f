using System;

/// <summary>
/// The day a flavour text was last used, so texts keep taking turns.
/// </summary>
[Serializable]
public class MercenaryTaskFlavorTextSave
{
	public string uid;
	public int lastUsedDayStamp;

	public MercenaryTaskFlavorTextSave(MercenaryTaskFlavorText text)
	{
		uid = text.GetUID();
		lastUsedDayStamp = text.lastUsedDayStamp;
	}
}
