/*
 * Keeps a caravan's cargo as a fixed grid of slots, each holding one kind of goods up to that
 * goods' per-slot limit, and keeps the caravan's Supply property in step with the supply goods
 * held in regular slots. UpdateSize reads the Cargo and Stash properties to decide which regular
 * slots are usable and which act as a stash. It then moves, merges or deletes goods left outside,
 * unmounts outriders and raises a throw-out flag while goods remain in the extra overflow rows.
 * Add, Remove, Buy and Sell all work through GetFreeSlotsForGoods, FindGoods, AddToSlot and
 * RemoveFromSlot, which adjust the Supply property slot by slot. Every instance method shares the
 * one slot list and the static game reference.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Slots are stored row by row, so a slot's list index equals y * width + x; the first width *
/// height entries are the regular grid and the remaining extraHeight rows are extra slots that take
/// overflow.
/// </summary>
public class Cargo
{
    /// <summary>
    /// Read by EraseAll when the list is built and by GetTotalSlots and ReallocateCargo afterwards;
    /// changing them without calling EraseAll leaves the list and the index arithmetic out of step.
    /// </summary>
    public static int width = 6;
    public static int height = 5;
    /// <summary>
    /// With 6 columns, 5 regular rows and 3 extra rows the list holds 48 slots: indices 0-29 are
    /// regular and 30-47 are extra.
    /// </summary>
    public static int extraHeight = 3; // расширенный
    
    /// <summary>
    /// The single list every method scans; GetSlots hands out this same instance.
    /// </summary>
    private List<CargoSlot> slots = new List<CargoSlot>();
    /// <summary>
    /// Used by instance methods for caravan properties, money, UI and combat state, so it has to be
    /// assigned before UpdateSize, Add or any other method that reaches the caravan is called.
    /// </summary>
    public static Game game;
    
    /// <summary>
    /// Set by NeedThrowOut, cleared at the start of each UpdateSize and by ClearThrowOut.
    /// </summary>
    public bool needThrowOut;
    /// <summary>
    /// Records whether the console was open at the moment the throw-out flag was raised.
    /// </summary>
    public bool throwOutFromConsole;

    public Cargo()
    {
        EraseAll();
    }

    /// <summary>
    /// Discards every slot and rebuilds the grid with y in the outer loop and x in the inner one,
    /// which is what makes list index equal y * width + x. ReallocateCargo, reached through
    /// UpdateSize, is what sets availability, stash and extra flags on the new slots.
    /// </summary>
    public void EraseAll()
    {
        slots.Clear();

        int i;
        int j;
        for (i = 0; i < height + extraHeight; i++)
        {
            for (j = 0; j < width; j++)
            {
                slots.Add(new CargoSlot(j, i));
            }
        }

        Property.ClampAll();
    }

    /// <summary>
    /// Gives the average unit price paid for the units now held, valued against the most recent
    /// trade records: the history is walked back from its last entry until the records cover the
    /// held quantity. A uid is looked up as goods first and as equipment only if that fails; for
    /// goods the held count includes the stash but not extra slots. Returns 0 when nothing is held
    /// or there is no history.
    /// </summary>
    public static int GetAvgTradePrice(string uid)
    {
        Goods goods = Goods.FindByUID(uid);
        var equipment = Equipment.FindByUID(uid);
        int qty = 0;
        List<TradeHistory> history = new List<TradeHistory>();
        if (goods)
        {
            if (Game.game.caravan.cargo == null)
                Debug.LogWarning("Game.game.caravan.cargo == null while trying to calculate GetAvgTradePrice");
            qty = Game.game.caravan.cargo.CountGoodsQty(goods, true);
            history = goods.GetTradeHistory();
        }
        else if (equipment)
        {
            if (Game.game.caravan.equipmentHolder == null)
                Debug.LogWarning("Game.game.caravan.equipmentHolder == null while trying to calculate GetAvgTradePrice");
            qty = Game.game.caravan.equipmentHolder.GetCount(equipment);
            history = equipment.GetTradeHistory();
        }

        if (qty == 0 || history == null || history.Count == 0) return 0;
        
        int needQty = qty;
        int needWorth = 0;
        // Example: 5 held, last record 3 at 20, the one before 4 at 10: take 3 (worth 60, need 2),
        // then 2 of the 4 (worth 80, need -2), stop; the result is 140 / 5 = 28.
        for (int i = history.Count - 1; i >= 0; i--)
        {
            TradeHistory record = history[i];
            int count = needQty >= record.qty ? record.qty : needQty;
            needQty -= record.qty;
            needWorth += record.price * count;
            if (needQty <= 0)
            {
                break;
            }
        }

        // If the records cover fewer units than are held, the worth gathered so far is still
        // divided by the full held quantity.
        return Mathf.RoundToInt((float) needWorth / (float) qty);
    }

    /// <summary>
    /// Returns the live list, not a copy, so changes the caller makes change the cargo.
    /// </summary>
    public List<CargoSlot> GetSlots()
    {
        return slots;
    }

    /// <summary>
    /// Restores one slot from save data by its coordinates; a save whose coordinates fall outside
    /// the grid is ignored.
    /// </summary>
    public void LoadSlot(CargoSlotSave slotSave)
    {
        CargoSlot slot = GetSlot(slotSave.x, slotSave.y);
        if (slot != null)
        {
            slot.LoadSlot(slotSave);
        }
    }

    /// <summary>
    /// Capacity from crew and mounts (GetTotalQty), capped at what the regular grid can hold, width
    /// * height * CargoPerSlot.
    /// </summary>
    public int GetAvailableCargo()
    {
        int qty = GetTotalQty();
        if (qty > GetTotalSlots() * Goods.CargoPerSlot) qty = GetTotalSlots() * Goods.CargoPerSlot;
        return qty;
    }

    /// <summary>
    /// Counts the regular slots that the caravan's Cargo property pays for, truncated by integer
    /// division and capped at width * height; e.g. a Cargo of 95 with a CargoPerSlot of 10 gives 9
    /// slots.
    /// </summary>
    public int GetAvailableSlots()
    {
        int slotsCount = game.caravan.GetProperty(Prop.Cargo) / Goods.CargoPerSlot;
        if (slotsCount > GetTotalSlots()) slotsCount = GetTotalSlots();
        return slotsCount;
    }

    /// <summary>
    /// Counts usable regular slots that are empty; stash slots are counted too, extra rows are not.
    /// </summary>
    public int GetFreeSlots()
    {
        int count = 0;
        foreach (var slot in slots)
        {
            if (IsSlotAvailable(slot) && !slot.extra && slot.qty == 0) count++;
        }

        return count;
    }

    /// <summary>
    /// Regular grid size only; extra rows are never included.
    /// </summary>
    private int GetTotalSlots()
    {
        return width * height;
    }

    public int GetStashSlotsBase()
    {
        int count = 0;
        if (count > width) count = width;
        return count;
    }

    /// <summary>
    /// Stash slots come out of the available slots, so the Stash property is capped at
    /// GetAvailableSlots; ReallocateCargo subtracts this from the available count to get the plain
    /// cargo slots.
    /// </summary>
    public int GetStashSlots()
    {
        int availableStashSlots = game.caravan.GetProperty(Prop.Stash);
        int dynamicStashSlots = GetAvailableSlots();

        if (dynamicStashSlots < availableStashSlots) return dynamicStashSlots;
        return availableStashSlots;
    }

    /// <summary>
    /// Sums qty times the price for the given mode over usable, non-extra, non-empty slots;
    /// stashIncluded false leaves stash slots out.
    /// </summary>
    public int GetTotalWorth(PriceMode mode, bool stashIncluded = true)
    {
        int worth = 0;
        foreach (var slot in slots)
        {
            if (!IsSlotAvailable(slot)) continue;
            if (slot.extra) continue;
            if (slot.qty == 0) continue;
            if (!slot.goods) continue;
            if (!stashIncluded)
            {
                if (slot.stash) continue;
            }
            worth += slot.qty * slot.goods.GetPrice(mode);
        }
        return worth;
    }

    public static void SetSlotOffer(CargoSlot slot)
    {
        slot.offer = true;
    }

    /// <summary>
    /// Marks a slot usable during ReallocateCargo; a slot that was not usable before this
    /// reallocation is wiped, so a reopened slot starts empty.
    /// </summary>
    public static void SetSlotAvail(CargoSlot slot)
    {
        slot.avail = true;
        if (!slot.wasAvail)
        {
            slot.goods = null;
            slot.qty = 0;
        }
    }

    /// <summary>
    /// Recomputes slot roles in index order: the first cargoSlots regular indices are plain cargo,
    /// the next endOfLineSlots indices are skipped and stay unusable, then stashSlots indices
    /// become stash. Every extra-row index is made usable and marked extra. The previous avail
    /// value is kept in wasAvail so SetSlotAvail and UpdateSize can tell which slots just opened or
    /// closed.
    /// </summary>
    private void ReallocateCargo()
    {
        foreach (var slot in slots)
        {
            slot.wasAvail = slot.avail;
            slot.avail = false;
            // Stash is rebuilt from scratch on each call; extra is not reset, because the extra
            // indices never change.
            slot.stash = false;
            
        }
        
        int availableSlots = GetAvailableSlots();
        int stashSlots = GetStashSlots();
        int totalSlots = GetTotalSlots();

        // The gap before the stash depends on CargoTweak.stashPosition: EndOfCargoRight makes the
        // stash the last stashSlots regular indices, EndOfCargoLeft starts it at index totalSlots
        // - width (first column of the last regular row), and None puts it straight after the
        // cargo.
        int cargoSlots = availableSlots - stashSlots;
        int fullLine = availableSlots % width;
        int endOfLineSlots = 0;

        // EndOfLine puts the stash at the right end of the row where the available slots end.
        // Example with width 6, 14 available and 2 stash: cargo 12 (indices 0-11), fullLine 14 % 6
        // = 2, gap 6 - 2 = 4 (indices 12-15), stash at 16-17, the last two columns of row 2.
        if (CargoTweak.stashPosition == CargoStashPosition.EndOfLine)
        {
            // When the available count ends exactly on a row boundary there is no gap and the
            // stash follows the cargo directly.
            endOfLineSlots = fullLine > 0 ? width - fullLine : 0;
            var restSlots = stashSlots - fullLine;
            if (restSlots > stashSlots)
                endOfLineSlots += restSlots;
        }
        else if (CargoTweak.stashPosition == CargoStashPosition.EndOfCargoRight)
            endOfLineSlots = totalSlots - cargoSlots - stashSlots;
        else if (CargoTweak.stashPosition == CargoStashPosition.EndOfCargoLeft)
            endOfLineSlots = totalSlots - cargoSlots - width;
        else if (CargoTweak.stashPosition == CargoStashPosition.None)
            endOfLineSlots = 0;


        // Indices in the gap and regular indices past the stash are left unusable; UpdateSize
        // deals with any goods still in them.
        for (int i = 0; i < slots.Count; i++)
        {
            CargoSlot slot = slots[i];

            // An index below width * height is a regular slot; everything after it belongs to an
            // extra row.
            if (i < totalSlots)
            {
                if (i < cargoSlots)
                {
                    SetSlotAvail(slot);
                }
                else if (i >= cargoSlots + endOfLineSlots && i < cargoSlots + endOfLineSlots + stashSlots)
                {
                    SetSlotAvail(slot);
                    slot.stash = true;
                }
            }
            else
            {
                SetSlotAvail(slot);
                slot.extra = true;
            }
        }
    }

    /// <summary>
    /// Grid capacity in cargo units, regardless of what the crew can carry.
    /// </summary>
    public int GetTotalCargo()
    {
        return GetTotalSlots() * Goods.CargoPerSlot;
    }

    /// <summary>
    /// Applies a change in capacity or stash size, and the order matters. Roles are recomputed
    /// first, then Defrag pulls goods from closed and extra slots forward into empty regular ones.
    /// Goods still in slots that just closed go to empty stash slots, then to empty extra slots,
    /// and whatever still has no place is deleted. If overflow remains, a merge that includes extra
    /// slots repacks the stacks. The integrity check then demands that no closed slot holds goods.
    /// </summary>
    public void UpdateSize(bool autoUnmount = true)
    {
        if (game.crewCombat.IsRunning()) return; // чтобы нельзя было из битвы вернуть груз на место

        // Recomputed on every call, so an earlier throw-out request is dropped unless overflow is
        // still present.
        needThrowOut = false;

        ReallocateCargo();
        if (CheckOverflowCargo())
        {
            Defrag();
        }

        List<CargoSlot> slotsToAllocate = new List<CargoSlot>();

        //grab unavailable slots to allocate
        foreach (var slot in slots)
        {
            // Picks only slots that were usable before this reallocation and are not now; Defrag
            // may already have emptied some of them.
            if (slot.wasAvail && !slot.avail && slot.goods && slot.qty > 0)
            {
                slotsToAllocate.Add(slot);
            }
        }

        foreach (var slot in slots)
        {
            // Stash slots are filled first in grid order, then extra slots below; each receives a
            // whole slot's contents through MoveSlot, which does not touch the Supply property.
            if (slot.avail && slot.stash)
            {
                if (!slot.goods && slot.qty == 0)
                {
                    if (slotsToAllocate.Count <= 0) continue;
                    MoveSlot(slotsToAllocate[0], slot);
                    slotsToAllocate.RemoveAt(0);
                }
            }
        }
        
        foreach (var slot in slots)
        {
            if (slot.avail && slot.extra)
            {
                if (!slot.goods && slot.qty == 0)
                {
                    if (slotsToAllocate.Count <= 0) continue;
                    MoveSlot(slotsToAllocate[0], slot);
                    slotsToAllocate.RemoveAt(0);
                }
            }
        }

        // Goods that found no place are deleted outright.
        foreach (var slot in slotsToAllocate)
        {
            slot.goods = null;
            slot.qty = 0;
        }

        if (CheckOverflowCargo())
        {
            // Stacks are re-added from index 0 with the most valuable first, so the cheapest
            // stacks are the ones pushed furthest along the grid into extra rows.
            Merge(true);
        }
        IntegrityCheck();

        // While goods still overflow, the mounted status is dropped first; with autoUnmount false
        // neither this step nor the outrider step runs.
        if (CheckOverflowCargo() && game.caravan.HasStatus(Property.GetAllMounted()) && autoUnmount) //check for mounted crew excess
        {
            game.caravan.RemoveStatus(Property.GetAllMounted());
        }

        if (CheckOverflowCargo() && autoUnmount) //check for outriders excess
        {
            // Void is the cargo the caravan may carry, clamped to the grid capacity; outriderVoid
            // is MountCargo minus OutriderCargo, the capacity gained for each outrider unmounted.
            int Void = Mathf.Clamp(game.caravan.GetProperty(Prop.Cargo), 0, GetTotalCargo());
            int outriderVoid = (game.caravan.GetProperty(Prop.MountCargo) - game.caravan.GetProperty(Prop.OutriderCargo));

            // needVoid counts used regular plus extra slots as full slots (GetUsedQty), capped at
            // grid capacity, minus Void. Example: needVoid 20 and outriderVoid 15 give
            // CeilToInt(1.33) = 2 outriders, never more than the Outrider count.
            int needVoid = Mathf.Min(GetUsedQty(true) + GetUsedQty(false), GetTotalSlots() * Goods.CargoPerSlot) - Void;
            int unmountAmount = Mathf.Min(game.caravan.GetProperty(Prop.Outrider), Mathf.CeilToInt((float) needVoid / outriderVoid));
            game.caravan.UnmountOutriders(unmountAmount);

            if (unmountAmount > 0)
            {
                // The log line is written only when at least one outrider was unmounted; %amount%
                // in the template takes the count.
                string text = TextTemplate.GetText(TextTemplateType.GameLog, "OutriderDismount");
                text = text.Replace("%amount%", unmountAmount.ToString());
                GameLogUI.Add(GameLogType.People, text, "crew");
            }
        }

        // No new request is raised while the cargo UI is absent or already in throw-out mode.
        if (Game.game.caravan.cargoUI != null && !Game.game.caravan.cargoUI.throwOutMode)
        {
            if (CheckOverflowCargo())
            {
                NeedThrowOut();
            }
        }

    }

    /// <summary>
    /// Closed slots must be empty; any goods or nonzero qty left in one is reported through
    /// Game.Exception with its coordinates.
    /// </summary>
    private void IntegrityCheck()
    {
        foreach (var slot in slots)
        {
            if (!slot.avail)
            {
                if (slot.goods || slot.qty != 0)
                {
                    Game.Exception("Cargo.IntegrityCheck() failed: " + slot.x + ";" + slot.y + " goods=" + (slot.goods ? slot.goods.GetName() : "null") + " qty=" + slot.qty);
                }
            }
        }
    }

    /// <summary>
    /// Overwrites the Supply property from the supply goods units in regular slots, stash included,
    /// each unit worth StackOfSupply points.
    /// </summary>
    public void UpdateSupplyBasedOnCargo()
    {
        game.caravan.SetProperty(Prop.Supply, CountSupply() * Goods.StackOfSupply);
    }

    /// <summary>
    /// Overflow means goods in a closed slot or in any extra slot; verbose logs the first such slot
    /// found.
    /// </summary>
    private bool CheckOverflowCargo(bool verbose = false)
    {
        foreach (var slot in slots)
        {
            if (!slot.avail || slot.extra)
            {
                if (slot.goods && slot.qty > 0)
                {
                    if (verbose)
                        Debug.Log("CheckOverflowCargo() slot: " + slot.x + ";" + slot.y + " goods:" + slot.goods.GetName() + " qty:" + slot.qty);
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Per-person cargo of that crew type's base definition, or 0 when no crew type maps to the
    /// property.
    /// </summary>
    public int GetSingleCrewCargoSizeBase(Prop prop)
    {
        Crew crew = Crew.FindByProperty(prop);
        if (!crew) return 0; //no crew at all

        return crew.cargo;
    }

    /// <summary>
    /// Total for one crew type: head count times per-person cargo after modifiers, both read from
    /// caravan properties, with Property.ToCargo naming the per-person property.
    /// </summary>
    private int GetCrewCargoSize(Prop prop)
    {
        Crew crew = Crew.FindByProperty(prop);
        if (!crew) return 0; //no crew at all
        int count = game.caravan.GetProperty(prop); //crew count
        int cargo = game.caravan.GetProperty(Property.ToCargo(prop)); //crew cargo per person after all mods
        return count * cargo;
    }

    /// <summary>
    /// Free mounts carry MountCargo each; the other mounts (Mount minus FreeMount) count as
    /// outriders and carry OutriderCargo each. Example: 5 mounts, 3 free, MountCargo 20 and
    /// OutriderCargo 5 give 60 for free mounts and 10 for outriders.
    /// </summary>
    public int GetSizeMount(bool free = true)
    {
        Crew crew = Crew.FindByProperty(Prop.Mount);
        if (!crew) return 0; //no mounts at all
        int freeCount = game.caravan.GetProperty(Prop.FreeMount);
        int count = free ? freeCount : game.caravan.GetProperty(Prop.Mount) - freeCount;
        int cargo = game.caravan.GetProperty(free ? Prop.MountCargo : Prop.OutriderCargo);
        return count * cargo;
    }

    /// <summary>
    /// Total carrying capacity in cargo units, summed over fighters, scouts, workers, slaves,
    /// beasts, free mounts and outriders.
    /// </summary>
    public int GetTotalQty()
    {
        int fightersCargoSpace = GetCrewCargoSize(Prop.Fighter);
        int scoutsCargoSpace = GetCrewCargoSize(Prop.Scout);
        int workersCargoSpace = GetCrewCargoSize(Prop.Worker);
        int slavesCargoSpace = GetCrewCargoSize(Prop.Slave);
        int mountCargoSpace = GetSizeMount();
        int outriderCargoSpace = GetSizeMount(false);
        int beastsCargoSpace = GetCrewCargoSize(Prop.Beast);
        return fightersCargoSpace + scoutsCargoSpace + workersCargoSpace + slavesCargoSpace + mountCargoSpace + outriderCargoSpace + beastsCargoSpace;
    }

    /// <summary>
    /// Counts occupied usable slots of one kind as a full CargoPerSlot each, whatever their qty, so
    /// a slot with one unit counts the same as a full one.
    /// </summary>
    public int GetUsedQty(bool extra = false)
    {
        int count = 0;
        foreach (var slot in slots)
        {
            if (slot.avail && slot.extra == extra) //учитывать доп слоты или нет
            {
                if (slot.qty > 0)
                    count += Goods.CargoPerSlot;
            }
        }

        return count;
    }

    /// <summary>
    /// Linear search over the list; returns null for coordinates outside the grid.
    /// </summary>
    public CargoSlot GetSlot(int x, int y)
    {
        foreach (var slot in slots)
        {
            if (slot.x == x && slot.y == y)
                return slot;
        }

        return null;
    }

    /// <summary>
    /// Returns the usable slots assigned to the given goods, in grid order. includeExtra and
    /// includeStash widen the search; doStash narrows it to stash slots only, and combined with
    /// includeStash false nothing can match.
    /// </summary>
    private List<CargoSlot> FindGoods(Goods goods, bool includeStash = true, bool includeExtra = false, bool doStash = false)
    {
        // The local list shadows the field, which is why the loop reads this.slots.
        List<CargoSlot> slots = new List<CargoSlot>();
        foreach (var slot in this.slots)
        {
            if (slot.avail)
            {
                if (slot.goods != goods) continue;
                if (!includeExtra)
                {
                    if (slot.extra) continue; //extra excluded
                }
                if (!includeStash)
                {
                    if (slot.stash) continue; //stash excluded
                }

                if (doStash)
                {
                    if (!slot.stash) continue;
                }
                slots.Add(slot);
            }
        }

        return slots;
    }

    /// <summary>
    /// One entry per pool goods that has a positive count under the given filters, in pool order.
    /// </summary>
    public List<Goods> GetGoodsList(bool includeStash = true, bool includeExtra = false)
    {
        List<Goods> result = new List<Goods>();
        foreach (var goods in Goods.GetPool())
        {
            if (HasGoods(goods, includeStash, includeExtra)) result.Add(goods);
        }
        return result;
    }

    /// <summary>
    /// Walks usable slots in grid order and passes each slot's goods and qty to GoodsQty.Add, empty
    /// slots included.
    /// </summary>
    public List<GoodsQty> GetGoodsQtyList(bool includeStash = true, bool includeExtra = false)
    {
        List<GoodsQty> result = new List<GoodsQty>();
        foreach (var slot in slots)
        {
            if (!IsSlotAvailable(slot)) continue;

            if (!includeStash)
            {
                if (slot.stash) continue;
            }
            
            if (!includeExtra)
            {
                if (slot.extra) continue;
            }

            GoodsQty.Add(ref result, slot.goods, slot.qty);
        }

        return result;
    }

    /// <summary>
    /// Makes the supply goods in cargo match a supply value in points, each unit holding
    /// StackOfSupply points and any remainder rounding up to one more unit. Example with
    /// StackOfSupply 10: 25 points needs 3 units, so with 1 held, 2 are added. Units beyond regular
    /// space go into extra slots and raise the throw-out flag unless partialModifyEnabled is set.
    /// Adds and removes run with updateSupply false; the property is written once at the end.
    /// </summary>
    public bool UpdateSupplyQty(int supplyValue, bool partialModifyEnabled = false, bool setProperty = true)
    {
        int supplyABS = supplyValue / Goods.StackOfSupply;
        int tail = supplyValue % Goods.StackOfSupply;
        if (tail != 0) supplyABS++;
        
        Goods goods = Goods.GetSupply();
        if (!goods)
        {
            Debug.LogError("Supply goods missing");
            return false;
        }
        int qty = CountGoodsQty(goods);
        int needQty = supplyABS - qty;

        if (needQty > 0)
        {
            int addedQty = Add(goods, needQty, false, 0, 0, partialModifyEnabled, false);
            if (addedQty != needQty && !partialModifyEnabled)
            {
                // The all-or-nothing add placed nothing, so the full shortfall is retried with
                // extra slots and partial filling allowed.
                Add(goods, needQty, true, 0, 0, true, false);
                NeedThrowOut();
            }
        }
        else if (needQty < 0)
        {
            // Removal also draws from stash and extra slots, which are Remove's defaults.
            int removedQty = Remove(goods, -needQty, partialModifyEnabled, false);
            if (removedQty != -needQty && !partialModifyEnabled)
            {
                Debug.LogError("Cannot remove supply");
                return false;
            }
        }

        // The count is re-read from regular and stash slots and the last unit is treated as
        // partial, so with StackOfSupply 10, 3 units and a tail of 5 give (3 - 1) * 10 + 5 = 25.
        qty = CountGoodsQty(goods);
        if (tail != 0) qty--;
        
        if (setProperty) game.caravan.SetProperty(Prop.Supply, qty >= 0 ? qty * Goods.StackOfSupply + tail : 0);
        return true;
    }

    /// <summary>
    /// Does the reverse conversion: the supply points the held units stand for, with the last unit
    /// counting only the tail of supplyValue. With StackOfSupply 10 and supplyValue 25, 3 held
    /// units give 25 and 1 gives 5; with no units the result is 0.
    /// </summary>
    public int GetSupplyQty(int supplyValue, bool includeStash = true, bool includeExtra = false)
    {
        int supplyABS = supplyValue / Goods.StackOfSupply;
        int tail = supplyValue % Goods.StackOfSupply;
        if (tail != 0) supplyABS++;
        
        Goods goods = Goods.GetSupply();
        int qty = CountGoodsQty(goods, includeStash, includeExtra);
        if (tail != 0) qty--;

        if (qty < 0) return 0;
        
        return qty * Goods.StackOfSupply + tail;
    }

    /// <summary>
    /// Sums qty times the goods' supplyEquivalent.GetMiddleInt() over usable, non-extra, non-empty
    /// slots; a null goods or the Unknown category means no filter on that field.
    /// </summary>
    public int GetCargoSupplyEquivalent(Goods goods = null, GoodsCategory category = GoodsCategory.Unknown, bool includeStash = true, bool includeExtra = false)
    {
        int count = 0;
        foreach (var slot in slots)
        {
            if (!IsSlotAvailable(slot)) continue;
            if (slot.extra) continue;
            if (slot.qty == 0) continue;
            if (!slot.goods) continue;
            if (!includeStash)
            {
                if (slot.stash) continue;
            }
            if (goods != null)
            {
                if (slot.goods != goods) continue;
            }
            if (category != GoodsCategory.Unknown)
            {
                if (slot.goods.category != category) continue;
            }
            count += slot.qty * slot.goods.supplyEquivalent.GetMiddleInt();
        }
        return count;
    }

    public int CountSupply()
    {
        Goods goods = Goods.GetSupply();
        return CountGoodsQty(goods);
    }

    /// <summary>
    /// Contraband in a stash slot is not reported; extra slots are checked.
    /// </summary>
    public bool HasContraband()
    {
        foreach (var slot in slots)
        {
            if (slot.avail && slot.qty > 0 && slot.goods != null && slot.goods.contraband && !IsSlotStash(slot)) return true;
        }

        return false;
    }

    public bool HasGoods(Goods goods, bool includeStash = true, bool includeExtra = false)
    {
        return CountGoodsQty(goods, includeStash, includeExtra) > 0;
    }

    /// <summary>
    /// Sums qty over the slots FindGoods returns under the same filters; extra slots are excluded
    /// by default.
    /// </summary>
    public int CountGoodsQty(Goods goods, bool includeStash = true, bool includeExtra = false, bool dostash = false)
    {
        List<CargoSlot> resultSlots = FindGoods(goods, includeStash, includeExtra, dostash);
        int count = 0;
        foreach (var slot in resultSlots)
        {
            count += slot.qty;
        }

        return count;
    }

    public static bool IsSlotAvailable(CargoSlot slot) //если слот доступен к использованию
    {
        if (slot == null) return false;

        return slot.avail;
    }

    public bool IsSlotStash(CargoSlot slot) //если слот доступен и стэш
    {
        if (slot == null) return false;

        if (slot.avail) return slot.stash;
        return false;
    }

    public bool IsSlotExtra(CargoSlot slot) //если слот доступен и расширенный
    {
        if (slot == null) return false;

        if (slot.avail) return slot.extra;
        return false;
    }

    /// <summary>
    /// A null slot counts as not empty, so callers check for null separately.
    /// </summary>
    public static bool IsSlotEmpty(CargoSlot slot)
    {
        if (slot == null) return false;

        if (slot.goods == null) return true; // без товаров    
        return slot.qty == 0; // фантомный пустой слот
    }

    /// <summary>
    /// Full means qty equals the goods' qtyPerSlot exactly; a slot without goods is never full.
    /// </summary>
    public bool IsSlotFull(CargoSlot slot)
    {
        if (slot == null) return false;

        if (slot.goods != null)
            return slot.qty == slot.goods.qtyPerSlot;
        return false;
    }

    private int GetAvailableQtyOnSlot(Goods goods, int x, int y)
    {
        if (!goods) return 0;

        CargoSlot slot = GetSlot(x, y);
        if (slot == null) return 0;

        return GetAvailableQtyOnSlot(goods, slot);
    }

    /// <summary>
    /// Room for this goods in one slot: a whole qtyPerSlot when the slot is empty (even if a goods
    /// reference remains with qty 0), 0 when it holds other goods, otherwise the remainder.
    /// Example: qtyPerSlot 10 with 7 held leaves 3.
    /// </summary>
    private int GetAvailableQtyOnSlot(Goods goods, CargoSlot slot)
    {
        if (slot == null || !goods) return 0;

        if (IsSlotEmpty(slot)) return goods.qtyPerSlot;
        if (slot.goods != goods) return 0;

        int qty = goods.qtyPerSlot - slot.qty;
        if (qty <= 0) return 0;

        return qty;
    }

    /// <summary>
    /// Total room for the goods across usable slots, stash included; extra rows count only with
    /// includeExtra.
    /// </summary>
    public int GetFreeQtyForGoods(Goods goods, bool includeExtra = false)
    {
        if (!goods) return 0;

        int total = 0;
        foreach (var slot in slots)
        {
            if (IsSlotAvailable(slot))
            {
                if (!includeExtra)
                {
                    if (slot.extra) continue;
                }

                total += GetAvailableQtyOnSlot(goods, slot);
            }
        }

        return total;
    }

    /// <summary>
    /// Picks slots to receive qty units in two passes: first usable slots already holding this
    /// goods with room left, then empty slots, stopping once their combined room covers qty. Each
    /// pass begins at the first slot in grid order whose column equals x or whose row equals y, so
    /// the defaults start at index 0. enoughFreeSlots reports whether the room found covers qty.
    /// </summary>
    private List<CargoSlot> GetFreeSlotsForGoods(Goods goods, int qty, out bool enoughFreeSlots, int x = 0, int y = 0, bool includeExtra = false)
    {
        bool begin;
        List<CargoSlot> result = new List<CargoSlot>();
        int remainQty = qty;

        begin = false;
        foreach (var availSlot in slots)
        {
            if (!begin)
            {
                if (x == availSlot.x || y == availSlot.y) begin = true;
            }
            
            if (!begin) continue;
            
            if (IsSlotAvailable(availSlot))
            {
                if (!includeExtra)
                {
                    if (availSlot.extra) continue;
                }
                
                // Example: qtyPerSlot 10, qty 15, one slot holding 6: this pass takes it (room 4,
                // 11 left), the next pass takes two empty slots (room 20), and enoughFreeSlots is
                // true.
                if (availSlot.qty != 0)
                {
                    int emptyQty = GetAvailableQtyOnSlot(goods, availSlot);
                    if (emptyQty == 0) continue;

                    result.Add(availSlot);
                    remainQty -= emptyQty;
                    if (remainQty <= 0)
                    {
                        break;
                    }
                }
            }
        }

        if (remainQty > 0)
        {
            begin = false;
            foreach (var availSlot in slots)
            {
                if (!begin)
                {
                    if (x == availSlot.x || y == availSlot.y) begin = true;
                }
            
                if (!begin) continue;
                
                if (IsSlotAvailable(availSlot))
                {
                    if (!includeExtra)
                    {
                        if (availSlot.extra) continue;
                    }
                    
                    // A slot with qty 0 counts as empty here even if it still references other
                    // goods.
                    if (availSlot.qty == 0)
                    {
                        int emptyQty = GetAvailableQtyOnSlot(goods, availSlot);
                        if (emptyQty == 0) continue;

                        result.Add(availSlot);
                        remainQty -= emptyQty;
                        if (remainQty <= 0)
                        {
                            break;
                        }
                    }
                }
            }
        }

        enoughFreeSlots = remainQty <= 0;
        return result;
    }

    /// <summary>
    /// Puts up to qty units into one slot and returns how many went in; with partialAddEnabled
    /// false, a slot with less room than qty takes nothing. Supply units added to a regular slot
    /// add StackOfSupply points each to the Supply property; in every other case Property.ClampAll
    /// runs instead.
    /// </summary>
    public int AddToSlot(Goods goods, int qty, CargoSlot slot, bool partialAddEnabled = true, bool updateSupply = true, bool verbose = true)
    {
        if (!goods) return 0;
        if (slot == null) return 0;
        if (goods.IsRandom() || qty == 0) return 0; // cannot put random goods into cargo (must have choosed before)

        int emptyQty = GetAvailableQtyOnSlot(goods, slot);
        if (emptyQty == 0) return 0;
        if (!partialAddEnabled && emptyQty < qty) return 0;
        game.caravan.InvalidateUI();

        int goodsToAdd = emptyQty < qty ? emptyQty : qty;
        slot.qty += goodsToAdd;
        if (slot.qty > 0) slot.goods = goods;

        if (updateSupply && (goods.IsSupply()) && !slot.extra)
            game.caravan.AddProperty(Prop.Supply, goodsToAdd * Goods.StackOfSupply);
        else
            Property.ClampAll();
        return goodsToAdd;
    }

    /// <summary>
    /// Takes up to qty units of the matching goods out of one slot and returns the count; with
    /// partialRemoveEnabled false, a slot holding fewer than qty gives nothing. An emptied slot
    /// loses its goods reference, and removing supply from a regular slot lowers the Supply
    /// property.
    /// </summary>
    public int RemoveFromSlot(Goods goods, int qty, CargoSlot slot, bool updateSupply = true, bool verbose = true,
        bool partialRemoveEnabled = true)
    {
        if (!goods || qty == 0) return 0;
        if (slot == null) return 0;
        if (slot.goods != goods) return 0;

        if (!partialRemoveEnabled && slot.qty < qty) return 0;
        game.caravan.InvalidateUI();

        int goodsToRemove = slot.qty < qty ? slot.qty : qty;

        slot.qty -= goodsToRemove;
        if (slot.qty == 0) slot.goods = null;

        if (updateSupply && (goods.IsSupply()) && !slot.extra)
            game.caravan.AddProperty(Prop.Supply, -goodsToRemove * Goods.StackOfSupply);
        else
            Property.ClampAll();
        return goodsToRemove;
    }

    /// <summary>
    /// Empties a whole slot whatever it holds, lowering Supply when it held supply in a regular
    /// slot; returns false for a null, empty or goods-less slot.
    /// </summary>
    private bool RemoveFromSlot(CargoSlot slot, bool updateSupply = true)
    {
        if (slot == null) return false;
        if (slot.qty == 0) return false;
        if (!slot.goods) return false;

        game.caravan.InvalidateUI();

        if (updateSupply && (slot.goods.IsSupply()) && !slot.extra)
            game.caravan.AddProperty(Prop.Supply, -slot.qty * Goods.StackOfSupply);
        else
            Property.ClampAll();
        slot.qty = 0;
        slot.goods = null;
        return true;
    }

    /// <summary>
    /// Checks room from the start of the grid, extra rows excluded.
    /// </summary>
    public bool IsAvailableSlotsForGoods(Goods goods, int qty)
    {
        if (!goods) return false;

        GetFreeSlotsForGoods(goods, qty, out bool enoughFreeSlots);
        return enoughFreeSlots;
    }

    /// <summary>
    /// All-or-nothing by name: false when the name is unknown or the full qty does not fit.
    /// </summary>
    public bool Add(string name, int qty, bool includeExtra = false)
    {
        Goods goods = Goods.FindByName(name);
        if (goods == null) return false;

        if (Add(goods, qty, includeExtra, 0, 0, false) != qty) return false;

        return true;
    }

    /// <summary>
    /// Add is all-or-nothing here, so on a shortfall nothing has been added yet and AddThrow places
    /// the whole qty.
    /// </summary>
    public void ForceAdd(Goods goods, int qty)
    {
        if (Add(goods, qty) != qty) AddThrow(goods, qty);
    }

    /// <summary>
    /// Merges regular cargo first to pack partial slots, then adds with extra rows and partial
    /// filling allowed; anything landing in extra raises the throw-out flag.
    /// </summary>
    public void AddThrow(Goods goods, int qty)
    {
        if (!goods) return;

        Merge();

        Add(goods, qty, true, 0, 0, true);
        if (CheckOverflowCargo())
        {
            NeedThrowOut();
        }
    }

    /// <summary>
    /// Plans slots with GetFreeSlotsForGoods, then fills them in that order and returns the
    /// quantity actually added. Without partialAddEnabled, too little room means nothing is added;
    /// a qty of zero or less returns 0.
    /// </summary>
    public int Add(Goods goods, int qty, bool includeExtra = false, int x = 0, int y = 0, bool partialAddEnabled = false, bool updateSupply = true)
    {
        if (!goods || qty <= 0) return 0;

        bool enoughFreeSlots;
        List<CargoSlot> resultSlots = GetFreeSlotsForGoods(goods, qty, out enoughFreeSlots, x, y, includeExtra);

        if (!partialAddEnabled && !enoughFreeSlots) return 0;

        int remainQty = qty;
        foreach (var slot in resultSlots)
        {
            if (remainQty <= 0)
            {
                break;
            }

            int addedQty = AddToSlot(goods, remainQty, slot, true, updateSupply, false);

            remainQty -= addedQty;
        }

        return qty - remainQty;
    }

    /// <summary>
    /// Money is checked first: with priceWithQty, price is the total for the lot, otherwise it is a
    /// unit price. Money and trade history change only when something was added.
    /// </summary>
    public int Buy(Goods goods, int qty, int price, CargoSlot slot = null, bool allowMoreSlots = false, bool priceWithQty = false)
    {
        if (!goods || qty <= 0 || price <= 0) return 0;
        
        if (priceWithQty)
        {
            if (game.caravan.GetMoney() < price) return 0;
        }
        else
        {
            if (game.caravan.GetMoney() < price * qty) return 0;
        }

        
        int addedQty;

        if (allowMoreSlots)
        {
            if (slot != null)
            {
                addedQty = AddToSlot(goods, qty, slot);
                // A partial fill in the chosen slot is followed by an Add of the remainder
                // elsewhere; the returned count covers both.
                if (addedQty != qty) addedQty += Add(goods, qty - addedQty); //if slot filled, add other slot
            }
            else
            {
                addedQty = Add(goods, qty);
            }
        }
        else
        {
            // Without allowMoreSlots, a chosen slot takes only what fits and the rest is not
            // bought.
            addedQty = slot != null ? AddToSlot(goods, qty, slot) : Add(goods, qty);
        }

        if (addedQty > 0)
        {
            if (priceWithQty)
            {
                game.caravan.AddMoney(-price);
                // History stores a unit price by integer division, so 100 for 3 units records 33
                // each.
                goods.AddTradeHistory(price / addedQty, addedQty);
            }
            else
            {
                game.caravan.AddMoney(-addedQty * price);
                goods.AddTradeHistory(price, addedQty);
            }
        }

        return addedQty;
    }

    /// <summary>
    /// Requires at least qty held in regular and stash slots before anything is removed; money is
    /// credited only for what was removed, per unit or as a lump sum with priceWithQty.
    /// </summary>
    public int Sell(Goods goods, int qty, int price, CargoSlot slot = null, bool allowMoreSlots = false, bool priceWithQty = false)
    {
        if (!goods || qty <= 0 || price <= 0) return 0;
        if (CountGoodsQty(goods) < qty) return 0;

        int removedQty;

        if (allowMoreSlots)
        {
            if (slot != null)
            {
                // The slot removal is all-or-nothing here; if it cannot supply the whole qty, the
                // full qty is taken with Remove from any slots instead.
                removedQty = RemoveFromSlot(goods, qty, slot, true, true, false);
                if (removedQty != qty) removedQty = Remove(goods, qty, false);
            }
            else
            {
                removedQty = Remove(goods, qty, false);
            }
        }
        else
        {
            removedQty = slot != null ? RemoveFromSlot(goods, qty, slot) : Remove(goods, qty, false);
        }

        if (removedQty > 0)
        {
            if (priceWithQty)
            {
                game.caravan.AddMoney(price);
            }
            else
            {
                game.caravan.AddMoney(removedQty * price);
            }
        }

        return removedQty;
    }

    /// <summary>
    /// Removes as much as is held, up to qty, and returns true whenever the name resolves.
    /// </summary>
    public bool Remove(string name, int qty)
    {
        Goods goods = Goods.FindByName(name);
        if (goods == null) return false;

        Remove(goods, qty, true);
        return true;
    }

    /// <summary>
    /// Without partialRemoveEnabled, nothing is removed unless the filtered count covers qty. Slots
    /// are emptied in grid order, and the number removed is returned.
    /// </summary>
    public int Remove(Goods goods, int qty, bool partialRemoveEnabled = false, bool updateSupply = true, bool includeStash = true, bool includeExtra = true, bool doStash = false)
    {
        int count = CountGoodsQty(goods, includeStash, includeExtra, doStash);
        if (!partialRemoveEnabled && count < qty) return 0;

        List<CargoSlot> resultSlots = FindGoods(goods, includeStash, includeExtra, doStash);

        int remainQty = qty;
        foreach (var slot in resultSlots)
        {
            if (remainQty <= 0)
            {
                break;
            }
            int result = RemoveFromSlot(goods, remainQty, slot, updateSupply);

            remainQty -= result;
        }

        return qty - remainQty;
    }

    public bool RemoveAll(string name, bool updateSupply = true, bool includeStash = true, bool includeExtra = true)
    {
        Goods goods = Goods.FindByName(name);
        if (goods == null) return false;

        RemoveAll(goods, updateSupply, includeStash, includeExtra);
        return true;
    }

    /// <summary>
    /// Removes contraband goods found in usable slots and returns an entry per removal with the
    /// removed count as a negative qty. Once a goods is removed, its other slots within the filters
    /// are empty by the time the loop reaches them. Stash slots are left alone by default.
    /// </summary>
    public List<GoodsQty> RemoveContraband(bool includeStash = false, bool includeExtra = true)
    {
        List<GoodsQty> contrabandList = new List<GoodsQty>();
        
        foreach (var slot in slots)
        {
            if (!slot.avail) continue;
            if (slot.qty <= 0) continue;
            if (slot.goods == null) continue;
            
            if (slot.goods.contraband)
            {
                int qty = CountGoodsQty(slot.goods, includeStash, includeExtra);
                
                contrabandList.Add(new GoodsQty(slot.goods, -qty, 0));

                Remove(slot.goods, qty, false, true, includeStash, includeExtra);
            }
        }

        return contrabandList;
    }

    /// <summary>
    /// Removes exactly the filtered count, so Remove's all-or-nothing check passes.
    /// </summary>
    public int RemoveAll(Goods goods, bool updateSupply = true, bool includeStash = true, bool includeExtra = true)
    {
        return Remove(goods, CountGoodsQty(goods, includeStash, includeExtra), false, updateSupply, includeStash, includeExtra);
    }

    /// <summary>
    /// Merge calls this with updateSupply false to clear cargo before repacking.
    /// </summary>
    public void RemoveAll(bool updateSupply = true, bool includeStash = true, bool includeExtra = true)
    {
        foreach (var goods in Goods.GetPool())
        {
            RemoveAll(goods, updateSupply, includeStash, includeExtra);
        }

    }

    /// <summary>
    /// Exchanges the contents of two slots without checking goods or limits. Supply in extra slots
    /// does not count toward the Supply property, so moving supply between a regular and an extra
    /// slot adjusts it by the difference. Example: regular slot1 holds 4 supply and extra slot2
    /// holds 1; after the swap the regular slot holds 1, so Supply drops by 3 * StackOfSupply.
    /// </summary>
    public void SwapSlots(CargoSlot slot1, CargoSlot slot2)
    {
        int slot1ExtraSupply = slot1.goods != null && slot1.goods.IsSupply() ? slot1.qty : 0;
        int slot2ExtraSupply = slot2.goods != null && slot2.goods.IsSupply() ? slot2.qty : 0;
        int globalShortage = 0;

        if (!slot1.extra && slot2.extra) // перетаскивает в доп слот, удаляем запас
            globalShortage = slot2ExtraSupply - slot1ExtraSupply;
        else if (slot1.extra && !slot2.extra) // перетаскивает из доп слота, добавляем запас
            globalShortage = slot1ExtraSupply - slot2ExtraSupply;
        
        // skipSetSupply is raised only around this single property change.
        game.caravan.skipSetSupply = true;
        game.caravan.AddProperty(Prop.Supply, globalShortage * Goods.StackOfSupply);
        game.caravan.skipSetSupply = false;

        Goods tmpGoods = slot2.goods;
        int tmpQty = slot2.qty;
        slot2.goods = slot1.goods;
        slot2.qty = slot1.qty;
        slot1.goods = tmpGoods;
        slot1.qty = tmpQty;
    }

    /// <summary>
    /// First extra slot holding nothing, regardless of availability; null when every extra slot
    /// holds something.
    /// </summary>
    private CargoSlot GetFreeExtraSlot()
    {
        foreach (CargoSlot slot in slots)
        {
            if (slot.extra)
            {
                if (!slot.goods && slot.qty == 0)
                {
                    return slot;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Moves a slot's whole contents and leaves the source empty, without touching the Supply
    /// property.
    /// </summary>
    private void MoveSlot(CargoSlot source, CargoSlot dest)
    {
        if (dest != null) // can be null if move to inactive slot
        {
            dest.goods = source.goods;
            dest.qty = source.qty;
        }
        source.goods = null;
        source.qty = 0;
    }

    /// <summary>
    /// Only usable slots are checked; goods in closed slots do not count.
    /// </summary>
    public bool IsEmpty()
    {
        foreach (var slot in slots)
        {
            if (slot.avail && !IsSlotEmpty(slot)) return false;
        }
        return true;
    }

    /// <summary>
    /// Compacts cargo toward the start: for each usable, non-stash, empty slot it takes the first
    /// non-empty, non-stash slot after it in grid order and moves that slot's contents in. Sources
    /// may be closed or extra slots, which is how UpdateSize pulls overflow back into usable space.
    /// Example: slots 0 and 1 empty, 2 holds A, 3 holds B: A moves to 0, then B to 1.
    /// </summary>
    public void Defrag()
    {
        foreach (var destSlot in slots)
        {
            if (!destSlot.avail || destSlot.stash || !IsSlotEmpty(destSlot)) continue;

            int start = 0;
            foreach (var sourceSlot in slots)
            {
                if (sourceSlot.stash) continue;
                
                // start becomes nonzero at the destination, so only slots at or after it act as
                // sources.
                if (start != 0 || destSlot == sourceSlot)
                {
                    start++;
                    if (!IsSlotEmpty(sourceSlot))
                    {
                        MoveSlot(sourceSlot, destSlot);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Repacks goods into as few slots as possible: each goods' count is cut into full stacks plus
    /// a remainder, everything in scope is removed, and the pieces are added back most valuable
    /// first. Extra and stash slots are outside the scope unless requested. Add is all-or-nothing
    /// per piece, so a piece with no room left is not put back.
    /// </summary>
    public void Merge(bool includeExtra = false, bool includeStash = false)
    {
        // Read before repacking so it can be written back at the end when extra slots were left
        // out; adds and removes here run with updateSupply false.
        int supply = game.caravan.GetProperty(Prop.Supply);

        List<Goods> goodsList = new List<Goods>();

        foreach (var goods in Goods.GetPool())
        {
            goodsList.Add(goods);
        }

        // This ascending order only decides the order in which pieces are cut; the pieces are
        // re-sorted by worth before being added back.
        goodsList.Sort((a, b) => a.GetStackWorth().CompareTo(b.GetStackWorth()));

        // cut to stacks
        List<GoodsQty> cutList = new List<GoodsQty>();
        foreach (var goods in goodsList)
        {
            int goodsQty = CountGoodsQty(goods, includeStash, includeExtra);
            if (goodsQty > 0)
            {
                int stackSize = goods.GetStackSize();
                // Example: 23 units with stack size 10 give two stacks of 10 and a tail of 3; a
                // tail of 0 is still listed, and Add ignores it.
                int tailSize = goodsQty % stackSize;
                int qtyNoTail = goodsQty - tailSize;
                int stacksCount = qtyNoTail / stackSize;

                for (int i = stacksCount; i > 0; i--)
                {
                    cutList.Add(new GoodsQty(goods, stackSize, 0));
                }

                cutList.Add(new GoodsQty(goods, tailSize, 0));
            }
        }

        // remove all goods
        RemoveAll(false, includeStash, includeExtra);

        // sort resulted stacks
        cutList.Sort((a, b) => b.GetWorth(false).CompareTo(a.GetWorth(false)));

        // put back resulted stacks
        foreach (var goods in cutList)
        {
            Add(goods.goods, goods.qty, includeExtra, 0, 0, false, false);
        }

        // return supply back if defragged
        if (!includeExtra)
            game.caravan.SetProperty(Prop.Supply, supply);
    }

    /// <summary>
    /// Raises the throw-out flag unless a save is loading, the caravan creation UI is up, or the
    /// caravan has not finished loading.
    /// </summary>
    private void NeedThrowOut()
    {
        if (game.saveGame.IsLoading()) return;
        if (game.caravan.vagrusCreationUI) return;
        if (!game.caravan.loaded) return;
        needThrowOut = true;
        throwOutFromConsole = Console.open;
    }

    public void ClearThrowOut()
    {
        needThrowOut = false;
    }

    /// <summary>
    /// Empties every usable extra slot; RemoveFromSlot lowers Supply only for regular slots, so
    /// supply dropped here does not lower the Supply property.
    /// </summary>
    public void RemoveExtraCargo()
    {
        foreach (var slot in slots)
        {
            if (!slot.avail) continue;
            if (slot.extra)
            {
                RemoveFromSlot(slot);
            }
        }
    }
}
