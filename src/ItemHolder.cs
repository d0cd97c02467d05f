/*
 * Stores the caravan's items as one slot per item, each holding a quantity. Add merges into an
 * existing slot or creates one, Remove subtracts and drops the slot at zero or below, and most
 * changes end with Property.ClampAll.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemHolder
{
	private List<ItemSlot> slots = new List<ItemSlot>();

	public static Game game;

	public ItemHolder()
	{
		EraseAll();
	}

	public void EraseAll()
	{
		slots.Clear();
		Property.ClampAll();
	}

	public List<ItemSlot> GetSlots()
	{
		return slots;
	}

	public void LoadSlots(List<ItemSlotSave> slotSaves)
	{
		slots.Clear();
		foreach (ItemSlotSave slotSafe in slotSaves)
		{
			ItemSlot itemSlot = new ItemSlot(slotSafe);
			// Saves whose item no longer resolves are dropped.
			if ((bool)itemSlot.item)
			{
				slots.Add(itemSlot);
			}
		}
		Property.ClampAll();
	}

	public bool HasItem(Item item)
	{
		return GetCount(item) > 0;
	}

	public int GetCount(Item item)
	{
		if (!item)
		{
			return 0;
		}
		ItemSlot itemSlot = FindSlot(item);
		if (itemSlot == null)
		{
			return 0;
		}
		// Reads the quantity of the first slot for the item.
		return itemSlot.qty;
	}

	public ItemSlot FindSlot(Item item)
	{
		if (!item)
		{
			return null;
		}
		foreach (ItemSlot slot in slots)
		{
			if (slot.item == item)
			{
				return slot;
			}
		}
		return null;
	}

	public int GetTotalWorth(PriceMode mode)
	{
		int totalWorth = 0;
		foreach (ItemSlot slot in GetSlots())
		{
			if ((bool)slot.item)
			{
				totalWorth += slot.qty * slot.item.GetPrice(mode);
			}
		}
		return totalWorth;
	}

	public bool Add(string name, int qty)
	{
		return Add(Item.FindByName(name), qty);
	}

	public bool Add(Item item, int qty, bool simulate = false)
	{
		if (!item || qty <= 0)
		{
			return false;
		}
		game.caravan.InvalidateUI();
		// A simulated add still invalidates the UI, but returns after validation without changing
		// anything.
		if (simulate)
		{
			return true;
		}
		ItemSlot itemSlot = FindSlot(item);
		if (itemSlot == null)
		{
			slots.Add(new ItemSlot(item, qty));
		}
		else
		{
			itemSlot.qty += qty;
		}
		Property.ClampAll();
		return true;
	}

	public bool Remove(string name)
	{
		Item item = Item.FindByName(name);
		if (!item)
		{
			return false;
		}
		// Removes the whole stored quantity in partial mode; returns true even when nothing was
		// held.
		Remove(item, GetCount(item), partialRemoveEnabled: true);
		return true;
	}

	public bool Remove(Item item, int qty = 0, bool partialRemoveEnabled = false, bool simulate = false)
	{
		// With the default qty of 0 nothing is removed and the call returns false.
		if (!item || qty <= 0)
		{
			return false;
		}
		game.caravan.InvalidateUI();
		ItemSlot itemSlot = FindSlot(item);
		if (itemSlot == null)
		{
			// A missing item counts as removed only in partial mode.
			return partialRemoveEnabled;
		}
		if (!partialRemoveEnabled && itemSlot.qty < qty)
		{
			return false;
		}
		if (simulate)
		{
			return true;
		}
		// In partial mode the quantity may go below zero, e.g. 3 minus 5, and the slot is then
		// dropped.
		itemSlot.qty -= qty;
		if (itemSlot.qty <= 0)
		{
			slots.Remove(itemSlot);
		}
		Property.ClampAll();
		return true;
	}

	public void RemoveAll()
	{
		game.caravan.InvalidateUI();
		Property.ClampAll();
		slots.Clear();
	}
}
