using UnityEngine;

[System.Serializable]
public class JournalAction
{
    public string     journalID;
    public int        afterdays;  //0, put into journal automatically or later. Negative - remove journal. Positive - delayed removal
    public bool       remove;     //event removes this journal from journal log
    public bool       hide;       //event removes journal from journal log and player does not know anything about it
    public bool       random;     //action occurs by random chance

    public JournalObjective objective;
    public int              value;
    public int              value2;
    public int              rvalue;
    public ValueType        type;

    /// <summary>
    /// Built from a live journal, so journal must not be null; value2 and rvalue stay at their
    /// defaults of 0.
    /// </summary>
    public JournalAction(Journal journal, int afterdays, bool remove, bool hide, bool random)
    {
        this.journalID   = journal.ID;
        this.afterdays   = afterdays;
        this.remove      = remove;
        this.hide        = hide;
        this.random      = random;
        this.objective   = JournalObjective.None;
        this.value       = 0;
        this.type        = ValueType.Unknown;
    }

    /// <summary>
    /// Restores by journal UID only; the journal itself is looked up again each time Format runs.
    /// </summary>
    public JournalAction(JournalActionSave save)
    {
        journalID   = save.journal;
        afterdays   = save.afterdays;
        remove      = save.remove;
        hide        = save.hide;
        random      = save.random;
        objective   = save.objective;
        value       = save.value;
        value2      = save.value2;
        rvalue      = save.rvalue;
        type        = save.type;
    }

    public string Format()
    {
        // A journal removed from the data since the save was made prints as null rather than
        // throwing.
        if (Journal.FindByUID(journalID) == null) return "null journal";
        // Prints rvalue, the value generated through the event var, not the authored value.
        return "journal=" + Journal.FindByUID(journalID).GetName() + " objective=" + objective.ToString() + " value=" + rvalue.ToString();
    }
}
