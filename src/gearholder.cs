using System.Collections.Generic;
using UnityEngine;
using Vagrus;

/// <summary>
/// Owns the gear inventory (slots) and the per-character equipment slots (mounts). Each unique gear
/// item carries a uid, and mountChar is its link back to the character wearing it.
/// </summary>
public class GearHolder
{
    /// <summary>
    /// Next uid handed to new gear items. It is static and restored from the save in LoadSlots, so
    /// uids stay unique across sessions.
    /// </summary>
    static public int gearuid = 100;
    /// <summary>
    /// Each non-enemy character gets this many mount slots, with indexes 0 and 1.
    /// </summary>
    public const int MountSlots = 2;
    private List<GearSlot> slots = new List<GearSlot>();
    private List<GearMountSlot> mounts = new List<GearMountSlot>();
    public static Game game;

    public static string GearMountFailReason = "";

	// default constructor of Gear Holder, based on EraseAll(). It prepares at ids for slot and also empty mount slots.
	public GearHolder() { EraseAll(); }

    public void Reset()
    {
        slots.Clear();
        mounts.Clear();
    }

	public void EraseAll()
    {
        slots.Clear();
        mounts.Clear();

        // Creates empty mount slots for every non-enemy character up front. Mount creates them
        // lazily for characters missed here.
        foreach (Character character in Character.GetPool(false))
        {
            if (character.enemy) { continue; }
            for (int i = 0; i < MountSlots; ++i) { mounts.Add(new GearMountSlot(character, i)); }
        }

        // the point, after which invesorty changes are allowed
        Property.ClampAll();
    }

    private GearSlot CreateGearSlot(Gear gear)
    {
        return new GearSlot(gear, GearHolder.gearuid++);
    }
    public List<GearSlot> GetSlots()
    {
        return slots;
    }

    public List<GearMountSlot> GetMounts()
    {
        return mounts;
    }

    // is used during game start, to load data from the save file.
    //===============================================
    public void LoadSlots(int gearuid, List<GearSlotSave> slotSaves, List<GearMountSlotSave> mslotSaves)
	{
        // The save's counter is restored before any new gear is created, so new uids cannot
        // collide with loaded ones.
        GearHolder.gearuid = gearuid;
        slots.Clear();
        mounts.Clear();

        // in save games history, gear unique and gear could be duplicated, so it needs to be unique but also to make sure every same gear id have same unique id
        Dictionary<(string, string, int), UniGear> map = new Dictionary<(string, string, int), UniGear>();
        foreach (GearSlotSave ss in slotSaves)
        {
            if (ss.gear.Length > 0)
            {
                UniGear unigear = new UniGear(Gear.FindByUID(ss.gear), ss.gearuid, Character.FindByUID(ss.mountchar));
                // A repeated (character, gear, uid) key in the save keeps the first item in the
                // map; the repeated item is still loaded into the inventory.
                if (!map.ContainsKey((ss.mountchar, ss.gear, ss.gearuid))) map.Add((ss.mountchar, ss.gear, ss.gearuid), unigear);
                GearSlot slot = new GearSlot(unigear);
                // Entries whose gear UID no longer resolves are dropped from the inventory, but
                // they stay in the map.
                if (slot.unigear != null && slot.unigear.gear)
                {
                    slots.Add(slot);
                }
            }
        }
        foreach (GearMountSlotSave ss in mslotSaves)
        {
            // Mount slots are rebuilt through the map, so a mount and its inventory slot share one
            // UniGear object and mountChar changes show in both.
            GearMountSlot slot = new GearMountSlot(ss, map);
            mounts.Add(slot);
        }

        // the point, after which invesorty changes are allowed
        Property.ClampAll();
    }

    public List<GearSlot> GetSlotsSorted()
    {
        List<GearSlot> gears = new List<GearSlot>();

        foreach (GearSlot slot in slots)
        {
            gears.Add(slot);
        }

        // Sorts a copy, so the order of the inventory list is left untouched.
        gears.Sort((a, b) => a.unigear.GetName().CompareTo(b.unigear.GetName()));

        return gears;
    }

    public List<UniGear> GetUniGears()
    {
        List<UniGear> unigears = new List<UniGear>();

        foreach (GearSlot slot in slots)
        {
            unigears.Add(slot.unigear);
        }

        return unigears;
    }

    // returns all available gears, including duplicates
    public List<Gear> GetGears()
    {
        List<Gear> gears = new List<Gear>();

        foreach (GearSlot slot in slots)
        {
            gears.Add(slot.unigear.gear);
        }

        return gears;
    }

    // get total worth of all gears in inventory (including gears equipped)
    public int GetTotalWorth(PriceMode mode)
    {
        int price = 0;
        foreach (Gear gear in GetGears())
        {
            price += gear.GetPrice(mode);
        }
        return price;
    }

    public bool Find(UniGear unigear)
    {
        return FindSlot(unigear) != null;
    }
    public bool Find(Gear gear)
    {
        if (!gear) { return false; }
        return FindSlot(gear) != null;
    }

   /// <summary>
   /// Returns the first slot holding any copy of this gear. To find a particular copy, use the
   /// UniGear overload.
   /// </summary>
   public GearSlot FindSlot(Gear gear)
    {
        if (!gear) { return null; }
        foreach (GearSlot slot in slots)
        {
            if (slot.unigear.gear == gear)
            {
                return slot;
            }
        }
        return null;
    }
    
    /// <summary>
    /// Matches by uid, not by reference, so a different UniGear instance with the same uid still
    /// matches.
    /// </summary>
    public GearSlot FindSlot(UniGear unigear)
    {
        foreach (GearSlot slot in slots)
        {
            if (slot.unigear.uid == unigear.uid)
            {
                return slot;
            }
        }
        return null;
    }

    public int GetCount(Gear gear)
    {
        if (!gear) { return 0; }
        int count = 0;
        foreach (GearSlot slot in slots)
        {
            if (slot.unigear.gear == gear)
            {
                count++;
            }
        }
        return count;
    }



    //############################ mount (equip)




    // returns all mounted gears of some character
    public List<UniGear> GetMountGears(Character character)
    {
        List<UniGear> gears = new List<UniGear>();

        if (character)
        {
            foreach (GearMountSlot slot in mounts)
            {
                // double because mountChar could be null in case of some dependencies
                if (slot.unigear != null && slot.unigear.gear && slot.unigear.mountChar == character)
                {
                    // double because mountChar could be null in case of some dependencies
                    if (slot.unigear.mountChar == character)
                    {
                        gears.Add(slot.unigear);
                    }
                }
            }
        }

        return gears;
    }

    public GearMountSlot GetMountSlot(Character character, int idx)
    {
        if (!character) { return null; }
        foreach (GearMountSlot slot in mounts)
        {
            if (slot.character == character && slot.idx == idx)
            {
                return slot;
            }
        }
        return null;
    }

	/// <summary>
	/// Also requires that the gear still points back to this character, so an orphaned slot
	/// (mountChar cleared or changed) reports no gear.
	/// </summary>
	public UniGear GetMountGear(Character character, int idx)
	{
		if (!character) { return null; }
		foreach (GearMountSlot slot in mounts)
		{
			// double because mountChar could be null in case of some dependencies
			if (slot.unigear != null && slot.character == character && slot.unigear.gear && slot.idx == idx && slot.unigear.mountChar == character)
			{
				return slot.unigear;
			}
		}
		return null;
	}

    /// <summary>
    /// Returns the gear's current mountChar, not the slot's character, so the result is null when
    /// the link was cleared.
    /// </summary>
    public Character GetMountCharacter(UniGear unigear)
    {
        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.unigear.uid == unigear.uid)
            {
                return slot.unigear.mountChar;
            }
        }
        return null;
    }

    public bool IsMounted(UniGear unigear, Character character)
    {
        if (!character) { return false; }

        foreach (UniGear gear in GetMountGears(character))
        {
            if (gear.uid == unigear.uid)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsMounted(Gear gear, Character character)
    {
        if (!character || !gear) { return false; }

        foreach (UniGear unigear in GetMountGears(character))
        {
            if (unigear.gear == gear)
            {
                return true;
            }
        }
        return false;
    }

    public bool IsMounted(Gear gear)
    {
        if (!gear) { return false; }

        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.unigear.gear == gear)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Each perk requirement must reach level 1 or higher on the character. Requirements are
    /// skipped entirely while a save is loading.
    /// </summary>
    public bool CheckMountRequirements(Gear gear, Character character)
    {
        if (!gear) { return false; }
        if (game.saveGame.IsLoading()) { return true; } // ignore requirement e.g. BeegGiveaway gave Blade of the Ancients (requires skill 2 Combat), but you can try mounting it in the tutorial before the skill was unlocked

        foreach (Perk req in gear.perkRequirements)
        {
            // dont' test direct parent because this method tests parent level against requirement
            if (game.leader.GetPerkLevelCompanion(req, character, false, false, true) < 1)
            {
                return false;
            }
        }
        return true;
    }

    // NOTICE: grants perks; ensure Property.ClampAll() is called after mounting
    // mount a specific item of gear, to be slotted on character at index
    public bool Mount(UniGear unigear, Character character, int mountIdx, bool forceMount = true)
	{
        GearMountFailReason = "";

        if (!character) { GearMountFailReason = "!character"; return false; }
        if (unigear == null) { GearMountFailReason = "unigear is null"; return false; }
        if (!unigear.gear) { GearMountFailReason = "!unigear.gear"; return false; }

        // may affect available gear effects
        game.caravan.InvalidateUI();

        // raise issue here if character has reqs not met
        if (!CheckMountRequirements(unigear.gear, character)) { GearMountFailReason = "mount requirements failed"; return false; }
        // The item must exist in the inventory before it can be equipped.
        if (FindSlot(unigear) == null) { GearMountFailReason = "gear slot not found"; return false; }

        // already mounted elsewhere?
		if (unigear.mountChar && !forceMount) { GearMountFailReason = "already mounted and !forceMount"; return false; }

        // Clears the item's old slot, the target slot, and any other copy of the same gear on this
        // character. This way one character never wears two copies of a gear, and the item is
        // never in two slots.
        if (forceMount)
        {
            // force remove existing mounts
            Unmount(unigear);
            Unmount(character, mountIdx);
            Unmount(character, unigear.gear);
        }
        else { GearMountFailReason = "!forcemount"; return false; }

        GearMountSlot mount = GetMountSlot(character, mountIdx);
        if (mount == null)
        {
            // The character had no slots yet, so both indexes are created, not just the requested
            // one.
            for (int i = 0; i < MountSlots; ++i)
            {
                mounts.Add(new GearMountSlot(character, i));
            }
            mount = GetMountSlot(character, mountIdx);
        }
        // Still null when mountIdx is outside 0..MountSlots-1.
        if (mount == null) { GearMountFailReason = "unable to create mount slot"; return false; }
        if (mount.unigear != null && mount.unigear.mountChar) { GearMountFailReason = "mount slot occupied"; return false; }
		mount.unigear = unigear;
        // make sure of link here too (since mount slots can be orphaned)
        unigear.mountChar = character;

        // Perks are granted only after the slot and the back-link are set.
        unigear.gear.AddGrantedPerks(character);

        // point after which mounting is moficiable
        Property.ClampAll();
        // update only this character
        UpdateCharacterModifiers(character);
        GearMountFailReason = "";
        return true;
	}

	/// <summary>
	/// The out count weighs level-2 grants double. For example, one gear granting the perk at level
	/// 1 and another at level 2 gives count 3.
	/// </summary>
	public Dictionary<Gear, int> FindGearsByGrantedPerk(Perk perk, Character character, out int count)
	{
		Dictionary<Gear, int> list = new Dictionary<Gear, int>();
		count = 0;
		foreach (Gear gear in Gear.GetPool(false))
		{
			if (IsMounted(gear, character))
			{
				foreach (Perk p in gear.perkGranted)
				{
					if (p == perk)
					{
						list.Add(gear, 1);
						++count;
					}
				}
				foreach (Perk p in gear.perkGrantedLevel2)
				{
					if (p == perk)
					{
						list.Add(gear, 2);
						count += 2;
					}
				}
			}
		}

		return list;
	}

    private void UpdateCharacterModifiers(Character character)
    {
        if (!character) { return; }
        GameCharacter gc = game.caravan.GetGameCharacter(character);
        if (gc != null)
        {
            gc.UpdateModifiers();
        }
	}

    // remove mount for unique gear item (returns true if removal happened)
    public bool Unmount(UniGear unigear)
	{
		// may affect available gear effects
		game.caravan.InvalidateUI();

		bool ret = false;
        Character modifiersUpdCharacter = null;
        bool clamp = false; // update ClampAll

        foreach (GearSlot slot in slots)
        {
            // The inventory slot and the parameter can be different objects with the same uid, so
            // both links are cleared.
            if (slot.unigear.uid == unigear.uid && unigear.mountChar != null)
            {
                // Perks are removed from the old wearer before the link is cleared, while that
                // character is still known.
                unigear.gear.RemoveGrantedPerks(unigear.mountChar);
                modifiersUpdCharacter = unigear.mountChar;
                unigear.mountChar = null;
                slot.unigear.mountChar = null;
                ret = true;
                clamp = true;
                break;
            }
        }
        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.unigear.uid == unigear.uid)
            {
                slot.unigear = null;
                clamp = true;
                // NOTICE: can't break here, because UniGear might be set in multiple slots
            }
        }

        // Clamping happens once after all slots are cleared, rather than once per slot.
        if (clamp) Property.ClampAll();

        // if something was removed, update
        if (ret)
        {
            UpdateCharacterModifiers(modifiersUpdCharacter);
        }

        return ret;
	}
    
    // remove mount from character+index slot
    public void Unmount(Character character, int mountIdx)
    {
        if (!character) { return; }

        // may affect available gear effects
        game.caravan.InvalidateUI();

        bool clamp = false; // update ClampAll

        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.character == character && slot.idx == mountIdx)
            {
                slot.unigear.mountChar = null;
                // The link is cleared before perks are removed, and RemoveGrantedPerks is given
                // the character explicitly for that reason.
                slot.unigear.gear.RemoveGrantedPerks(character);
                slot.unigear = null;
                clamp = true;
                // NOTICE: can't break here, because UniGear might be set in multiple slots
            }
        }

        if (clamp) Property.ClampAll();
        UpdateCharacterModifiers(character);
    }
    
    // remove all mounts for gear considering only character
    public void Unmount(Character character, Gear gear)
    {
        if (!character || !gear) { return; }

        // may affect available gear effects
        game.caravan.InvalidateUI();

        bool clamp = false; // update ClampAll
        
        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.character == character && slot.unigear.gear == gear)
            {
                slot.unigear.mountChar = null;
                slot.unigear.gear.RemoveGrantedPerks(character);
                slot.unigear = null;
                clamp = true;
                // NOTICE: can't break here, because gear might appear in multiple slots
            }
        }

        if (clamp) Property.ClampAll();
        UpdateCharacterModifiers(character);
    }

    // remove all mounts for character (like moving all gear to more available storage (e.g. cemetary during River Crossing) )
    public void UnmountAll(Character character)
    {
        if (!character) { return; }

        // may affect available gear effects
        game.caravan.InvalidateUI();

        bool clamp = false;

        foreach (GearMountSlot slot in mounts)
        {
            if (slot.unigear != null && slot.character == character)
            {
                // The gear's mountChar, the slot and the perks are all cleared.
                slot.unigear.mountChar = null;
                slot.unigear.gear.RemoveGrantedPerks(character);
                slot.unigear = null;
                clamp = true;
                // NOTICE: can't break here, because gear might appear in multiple slots
            }
        }

        if (clamp) Property.ClampAll();
        UpdateCharacterModifiers(character);
    }


    //############################ mount (equip) ends





    public bool Add(string name)
    {
        return Add(Gear.FindByName(name));
    }
    // adds new item of gear inventory
    // NOTICE: grants perks; ensure Property.ClampAll() is called after mounting
    public bool Add(Gear gear)
    {
        if (!gear) { return false; }

        // may affect available gear effects
        game.caravan.InvalidateUI();
        // point at which inventory changes are allowed to be applied
        Property.ClampAll();

        slots.Add(CreateGearSlot(gear));

        // for achievements AirTableID for each gear in the game:
        List<string> temp = new List<string>();
        // Counts distinct gear kinds by their airtable UID, so duplicate copies do not count
        // toward the collection.
        foreach (GearSlot slot in slots)
        {
            if (!temp.Contains(slot.unigear.gear.airtableUID))
            {
                temp.Add(slot.unigear.gear.airtableUID);
            }
        }

        // The collection achievement unlocks at 40 or more distinct gears held at once.
        if (temp.Count >= 40) { Achievement.Unlock("Vanilla_GearCollection"); }

        // Unlocks once all six listed gears are held at the same time.
        if (temp.Contains("recYT0F6y9HpR05bp") && temp.Contains("recSX971XA08Fut7Z") && 
            temp.Contains("recdURvunctsLeYtg") && temp.Contains("recCyOJOtHkhrLYcS") && 
            temp.Contains("reccBW4Ms0eLNuOHA") && temp.Contains("recJu84tO72TndPZ9"))
        { Achievement.Unlock("Vanilla_LegendaryEquipment"); }

        return true;
    }
    public bool Remove(string name)
    {
        return Remove(Gear.FindByName(name));
    }
    // remove item of gear from inventory
    // WARNING: must call Property.ClampAll() after
    public bool Remove(Gear gear)
    {
        if (!gear) { return false; }

        // may affect available gear effects
        game.caravan.InvalidateUI();
        // point at which inventory changes are allowed to be applied
        Property.ClampAll();

        // Removes only the first matching copy of the gear.
        GearSlot slot = FindSlot(gear);
        if (slot == null) { return false; }
        return Remove(slot.unigear);
    }

    public bool Remove(UniGear unigear)
    {
        // may affect available gear effects
        game.caravan.InvalidateUI();
        // point at which inventory changes are allowed to be applied
        Property.ClampAll();

        // Unmounts first so granted perks are revoked while the item is still tracked. An
        // unmounted item leaves no mount slot pointing at removed gear.
        Unmount(unigear);

        GearSlot slot = FindSlot(unigear);
        if (slot == null) { return false; }

        slots.Remove(slot);
        return true;
    }

    public bool RemoveAll(Gear gear)
    {
        if (!gear) { return false; }
        bool ret = false;

        // Loops until no copy remains. Each pass removes exactly one slot, so the loop ends.
        while (true)
        {
            GearSlot slot = FindSlot(gear);
            if (slot == null) { break; }
            Remove(slot.unigear);
            ret = true;
        }
        return ret;
    }

    public void RemoveAll()
    {
        foreach (Gear gear in Gear.GetPool(false)) { RemoveAll(gear); }
    }

}
