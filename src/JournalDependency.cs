/*
 * Serializable record of one journal-objective condition; the constructor reads journal.ID once
 * and keeps only that string, with the objective, blockidx, logic flags and value stored as given.
 */
using System;
using UnityEngine;

[System.Serializable]
public class JournalDependency
{
    public int blockidx;
    public bool logic_not;
    public bool logic_or;
    public string journalID;
    public JournalObjective objective;
    public int value;

    public JournalDependency(int blockidx, Journal journal, bool logic_not, bool logic_or, JournalObjective objective, int value)
    {
        this.blockidx = blockidx;
        journalID = journal.ID;
        this.logic_not = logic_not;
        this.logic_or = logic_or;
        this.objective = objective;
        this.value = value;
    }
}
