/*
 * Serializable record of one condition on a Passenger; the constructor stores the passenger
 * argument in a field alongside blockidx, the logic_not and logic_or flags and value.
 */
using System;
using UnityEngine;

[System.Serializable]
public class PassengerDependency
{
    public int blockidx;
    public bool logic_not;
    public bool logic_or;
    public Passenger passenger;
    public int value;

    public PassengerDependency(int blockidx, Passenger passenger, bool logic_not, bool logic_or, int value)
    {
        this.blockidx = blockidx;
        this.passenger = passenger;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.value = value;
    }
}
