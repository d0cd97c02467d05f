using System.Collections.Generic;

/// <summary>
/// A passenger group travelling with the caravan.
/// </summary>
public class PassengerSlot
{
	public Passenger passenger;

	public PassengerSlot(Passenger passenger)
	{
		this.passenger = passenger;
	}

	public PassengerSlot(PassengerSlotSave save)
	{
		passenger = Passenger.FindByUID(save.passenger);
	}

	/// <summary>
	/// Head count and uid of each group in slot order, so a change of groups or of their size
	/// changes the hash.
	/// </summary>
	public static string GetHash(ref List<PassengerSlot> slots)
	{
		string str = "";
		foreach (PassengerSlot slot in slots)
			if (slot.passenger) str += slot.passenger.GetPassengers() + slot.passenger.GetUID() + ";";
		return str;
	}
}
