using System;

/// <summary>
/// The rolled journey of a passenger group: its size, fighters, route, fare, tip and days, the
/// nodes by UID.
/// </summary>
[Serializable]
public class PassengerSave
{
	public string passenger;
	public int passengers;
	public int fighters;
	public string sourceNode;
	public string destNode;
	public int distance;
	public int payment;
	public int tip;
	public int pickDayStamp;
	public int expireDayStamp;
	public int nextAvailDayStamp;

	public PassengerSave(Passenger passenger)
	{
		this.passenger = passenger.GetUID();
		passengers = passenger.GetPassengers();
		fighters = passenger.GetFighters();
		Node source = passenger.GetSourceNode();
		Node dest = passenger.GetDestNode();
		sourceNode = source ? source.GetUID() : "";
		destNode = dest ? dest.GetUID() : "";
		distance = passenger.GetDistance();
		payment = passenger.GetPayment();
		tip = passenger.GetTip();
		pickDayStamp = passenger.GetPickDayStamp();
		expireDayStamp = passenger.GetExpireDayStamp();
		nextAvailDayStamp = passenger.GetNextAvailDayStamp();
	}
}
