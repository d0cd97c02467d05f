/*
 * A serializable snapshot of a PerkAction. The perk is stored as its ID, or as an empty string
 * when Unity's bool conversion finds the perk missing.
 */
using System;
using UnityEngine;

[Serializable]
public class PerkActionSave
{
  public string perk;
  public int afterdays;
  public bool remove;
  public bool hide;
  public bool random;

  public PerkActionSave(PerkAction perk)
  {
    this.perk = (bool) (UnityEngine.Object) perk.perk ? perk.perk.GetID() : "";
    this.afterdays = perk.afterdays;
    this.remove = perk.remove;
    this.hide = perk.hide;
    this.random = perk.random;
  }
}
