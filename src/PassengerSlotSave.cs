using System;

/// <summary>
/// A passenger group aboard, by UID.
/// </summary>
[Serializable]
public class PassengerSlotSave
{
	public string passenger;

	public PassengerSlotSave(PassengerSlot slot)
	{
		passenger = slot.passenger ? slot.passenger.GetUID() : "";
	}
}
