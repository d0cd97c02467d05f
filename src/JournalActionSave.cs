/*
 * A serializable snapshot of a JournalAction, copying its fields as they are and keeping the
 * journal as its journalID string.
 */
using System;

[Serializable]
public class JournalActionSave
{
  public string journal;
  public int afterdays;
  public bool remove;
  public bool hide;
  public bool random;
  public JournalObjective objective;
  public int value;
  public int value2;
  public int rvalue;
  public ValueType type;

  public JournalActionSave(JournalAction journal)
  {
    this.journal = journal.journalID;
    this.afterdays = journal.afterdays;
    this.remove = journal.remove;
    this.hide = journal.hide;
    this.random = journal.random;
    this.objective = journal.objective;
    this.value = journal.value;
    this.value2 = journal.value2;
    this.rvalue = journal.rvalue;
    this.type = journal.type;
  }
}
