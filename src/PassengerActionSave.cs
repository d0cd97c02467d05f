/*
 * Snapshots a PassengerAction for saving. It stores the passenger as its UID, or "" when unset,
 * and copies the delay and flags unchanged.
 */
using UnityEngine;

// Save / load state of PassengerAction
[System.Serializable]
public class PassengerActionSave
{
	public string passenger;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;

	public PassengerActionSave(PassengerAction passenger)
	{
		this.passenger = passenger.passenger ? passenger.passenger.GetUID() : "";
		this.afterdays = passenger.afterdays;
		this.remove = passenger.remove;
		this.hide = passenger.hide;
		this.random = passenger.random;
	}
}
