/*
 * Copies a node's play state into a NodeSave. Plain values are assigned directly, list fields are
 * appended to, generate-day records are wrapped in save objects, and rumors and passengers are
 * stored only by UID.
 */
using UnityEngine;

public partial class Node : MonoBehaviour
{
    /// <summary>
    /// Copies the node's play state into its save.
    /// </summary>
    public void WriteSave(NodeSave save)
    {
        save.uid = GetUID();
        save.visited = visited;
        save.seen = seen;
        save.marked = marked;
        save.unrest = unrest;
        save.settlementType = GetSettlementType(true);
        save.poiType = GetPOIType(true);
        save.contrabandOverride = contrabandOverride;
        save.slaveryOverride = slaveryOverride;
        save.mansiolevelOverride = mansiolevelOverride;
        // AddRange appends, so any entries already in these save lists stay in front of the copied
        // ones.
        save.mansioBeasts.AddRange(mansioBeasts);
        save.conditionHistory.AddRange(conditionHistory);
        save.rumorGenerateDay = rumorGenerateDay;
        save.passengerGenerateDay = passengerGenerateDay;
        save.mansioGenerateDay = mansioGenerateDay;
        save.chanceGenerateDay = chanceGenerateDay;
        save.conditionGenerateDay = conditionGenerateDay;
        foreach (TaskGenerateDay day in taskGenerateDays) save.taskGenerateDays.Add(new TaskGenerateDaySave(day));
        foreach (OfferGenerateDay day in offerGenerateDays) save.offerGenerateDays.Add(new OfferGenerateDaySave(day));
        // Rumors that test false, such as null ones, are skipped, so this list can be shorter than
        // rumors.
        foreach (Rumor rumor in rumors) if (rumor) save.rumors.Add(rumor.GetUID());
        foreach (Passenger passenger in passengers) if (passenger) save.passengers.Add(passenger.GetUID());
        // Unlike the other lists, this one is replaced rather than appended to.
        save.taskInstances = GetTaskInstanceSaveList();
        save.huntingChance = huntingChance;
        save.foragingChance = foragingChance;
    }
}
