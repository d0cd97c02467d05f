/*
 * Tracks a quantity per container and merges additions into a list keyed by container.
 */
using System.Collections.Generic;
using UnityEngine;

public class ContainerQty
{
	public ContainerQty(Container container, int qty)
	{
		this.container = container;
		this.qty = qty;
	}

	/// <summary>
	/// Returns true only when a new entry is appended; a null container or zero qty changes
	/// nothing, and a negative qty subtracts from an existing entry.
	/// </summary>
	public static bool Add(ref List<ContainerQty> list, Container container, int qty)
	{
		if(container == null || qty == 0) return false;
		foreach(ContainerQty cq in list){
			if(cq.container == container){ 
				cq.qty += qty;
				return false;
			}
		}
		list.Add(new ContainerQty(container, qty));
		return true;
	}

	public int GetQty()
	{
		return this.qty;
	}

    public Container container;
    public int qty;
}
