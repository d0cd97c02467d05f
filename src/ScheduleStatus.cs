/*
 * Pairs a combat status with its due time: Time.time at creation plus the delay.
 */
using UnityEngine;

public class ScheduleStatus{
    public CrewCombatStatus status;
    public float executeTime;
    public ScheduleStatus(CrewCombatStatus status, float delay){
        this.status = status;
        this.executeTime = Time.time + delay;
    }
}
