/*
 * Groups one board field's object, decal type, highlight and position component.
 */
using UnityEngine;

public class BoardField {
	public GameObject fieldGO;
	public DecaleType decaleType;
	public FieldHighlight highLight;
	public CombatPositionObject cposO;
}
