/*
 * Holds three was-open flags, a list of initial cargo slots and an initial supply; the constructor
 * leaves all fields at their defaults.
 */
using System.Collections.Generic;

public class ThrowOut
{
    public bool wasCaravanOpen;
    public bool wasSettlementOpen;
    public bool wasMiniCaravanOpen;

    public List<CargoSlot> initialSlots;
    public int initialSupply;

    public ThrowOut()
    {
    }
}
