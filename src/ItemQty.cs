/*
 * An item with an integer count, a fractional count and a value. Static helpers merge entries into
 * a list by item reference, remove counts, drop empty entries, total the counts and print the
 * contents. The Add overloads keep one entry per item and return true only when they append a new
 * entry.
 */
using System.Collections.Generic;
using UnityEngine;

public class ItemQty
{
  public Item item;
  public int qty;
  /// <summary>
  /// The fractional count is kept apart from qty; GetQty truncates it when totalling.
  /// </summary>
  public float floatqty;
  public int val;

  public ItemQty(Item item, int qty, int val = 0)
  {
    this.item = item;
    this.qty = qty;
    this.floatqty = 0.0f;
    this.val = val;
  }

  public ItemQty(Item item, float qty, int val = 0)
  {
    this.item = item;
    this.qty = 0;
    this.floatqty = qty;
    this.val = val;
  }

  public ItemQty(ItemQty itemQty)
  {
    this.item = itemQty.item;
    this.qty = itemQty.qty;
    this.floatqty = itemQty.floatqty;
    this.val = itemQty.val;
  }

  public ItemQty(ItemQtySave save)
  {
    this.item = Item.FindByUID(save.item);
    this.qty = save.qty;
    this.floatqty = save.floatqty;
    this.val = save.val;
  }

  /// <summary>
  /// A whole count is used when num is positive. The partial amount is used only when num is 0 or
  /// less.
  /// </summary>
  public static bool Add(ref List<ItemQty> list, Container container)
  {
    if (!container.IsItem())
      return false;
    if (container.num > 0)
      return ItemQty.Add(ref list, container.item, container.num);
    return container.partial > 0.0 && ItemQty.Add(ref list, container.item, container.partial);
  }

  /// <summary>
  /// Merges all three amounts into an existing entry. Otherwise it appends a copy, so the caller's
  /// object is not stored in the list.
  /// </summary>
  public static bool Add(ref List<ItemQty> list, ItemQty _itemQty)
  {
    if (_itemQty == null)
      return false;
    for (int index = 0; index < list.Count; ++index)
    {
      if ((Object) list[index].item == (Object) _itemQty.item)
      {
        list[index].qty += _itemQty.qty;
        list[index].floatqty += _itemQty.floatqty;
        list[index].val += _itemQty.val;
        return false;
      }
    }
    list.Add(new ItemQty(_itemQty));
    return true;
  }

  /// <summary>
  /// Only a quantity of exactly 0 is ignored; negative quantities are merged or appended like
  /// positive ones.
  /// </summary>
  public static bool Add(ref List<ItemQty> list, Item item, int qty, int val = 0)
  {
    if (!(bool) (Object) item || qty == 0)
      return false;
    for (int index = 0; index < list.Count; ++index)
    {
      if ((Object) list[index].item == (Object) item)
      {
        list[index].qty += qty;
        list[index].val += val;
        return false;
      }
    }
    list.Add(new ItemQty(item, qty, val));
    return true;
  }

  public static bool Add(ref List<ItemQty> list, Item item, float qty, int val = 0)
  {
    if (!(bool) (Object) item || qty == 0.0)
      return false;
    for (int index = 0; index < list.Count; ++index)
    {
      if ((Object) list[index].item == (Object) item)
      {
        list[index].floatqty += qty;
        list[index].val += val;
        return false;
      }
    }
    list.Add(new ItemQty(item, qty, val));
    return true;
  }

  /// <summary>
  /// Removes from integer counts only, across all matching entries in list order; floatqty is
  /// untouched. For entries of 2 and 3, removing 4 leaves 0 and 1 and returns true. Removing 6
  /// empties both and returns false, because the subtractions made are kept.
  /// </summary>
  public static bool Remove(ref List<ItemQty> list, Item item, int qty, int val = 0)
  {
    if (!(bool) (Object) item)
      return false;
    int remaining = qty;
    for (int index = 0; index < list.Count; ++index)
    {
      ItemQty itemQty = list[index];
      // The loop runs on after remaining reaches 0 and then subtracts nothing, so duplicate entries of
      // one item stay intact.
      if (!((Object) itemQty.item != (Object) item) && itemQty.qty > 0)
      {
        if (itemQty.qty >= remaining)
        {
          itemQty.qty -= remaining;
          remaining = 0;
        }
        else
        {
          remaining -= itemQty.qty;
          itemQty.qty = 0;
        }
      }
    }
    ItemQty.Clean(ref list);
    return remaining == 0;
  }

  public static void Clean(ref List<ItemQty> list)
  {
    for (int index = list.Count - 1; index >= 0; --index)
    {
      ItemQty itemQty = list[index];
      // Drops an entry only when both its integer qty and its fraction are 0.
      if (itemQty.qty == 0 && itemQty.floatqty == 0.0)
        list.Remove(itemQty);
    }
  }

  /// <summary>
  /// Entries whose item is missing are skipped.
  /// </summary>
  public static int CountQty(ref List<ItemQty> list)
  {
    int total = 0;
    for (int index = 0; index < list.Count; ++index)
    {
      if ((bool) (Object) list[index].item)
        total += list[index].GetQty();
    }
    return total;
  }

  public string GetName() => this.item.GetName();

  /// <summary>
  /// For example, qty 2 with floatqty 1.7 gives 3.
  /// </summary>
  public int GetQty() => this.qty + (int) this.floatqty;

  public static string GetContent(ref List<ItemQty> list)
  {
    string content = string.Empty;
    for (int index = 0; index < list.Count; ++index)
    {
      ItemQty itemQty = list[index];
      content = content + itemQty.GetQty() + " " + itemQty.item.GetName();
    }
    return content;
  }
}
