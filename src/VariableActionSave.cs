/*
 * A serializable snapshot of a VariableAction, copying its prop, value, relation, delay and random
 * flag unchanged.
 */
using System;

[Serializable]
public class VariableActionSave
{
  public string prop;
  public string value;
  public SetRelation relation;
  public int afterdays;
  public bool random;

  public VariableActionSave(VariableAction variable)
  {
    this.prop = variable.prop;
    this.value = variable.value;
    this.relation = variable.relation;
    this.afterdays = variable.afterdays;
    this.random = variable.random;
  }
}
