/*
 * Snapshots a PropertyAction for saving. The property and both character references become UIDs,
 * or "" when unset. The rprop list is rebuilt entry by entry as PropQtySave items, and the values,
 * change range, delay, flags and marketBlock are copied as they stand.
 */
using UnityEngine;
using System.Collections.Generic;

// Save / load state of PropertyAction
[System.Serializable]
public class PropertyActionSave
{
	public string property;
	public List<PropQtySave> rprop;
	public string rcharacter;
	public string character;
	public int value;
	public int value2;
	public int rvalue;
	public ValueType type;
	public int minchange;
	public int maxchange;
	public int afterdays;
	public bool remove;
	public bool hide;
	public bool random;
	public MarketBlock marketBlock;

	public PropertyActionSave(PropertyAction property)
	{
		this.property = property.property ? property.property.GetUID() : "";
		// A null rprop is saved as null, not as an empty list. Otherwise each PropQty is wrapped
		// in a PropQtySave, keeping the same order.
		if (property.rprop != null)
		{
			rprop = new List<PropQtySave>();
			foreach (PropQty element in property.rprop)
				rprop.Add(new PropQtySave(element));
		}
		else rprop = null;
		// rcharacter and character are converted separately, and either one can be "" on its own.
		this.rcharacter = property.rcharacter ? property.rcharacter.GetUID() : "";
		this.character = property.character ? property.character.GetUID() : "";
		this.value = property.value;
		this.value2 = property.value2;
		this.rvalue = property.rvalue;
		this.type = property.type;
		this.minchange = property.minchange;
		this.maxchange = property.maxchange;
		this.afterdays = property.afterdays;
		this.remove = property.remove;
		this.hide = property.hide;
		this.random = property.random;
		this.marketBlock = property.marketBlock;
	}
}
