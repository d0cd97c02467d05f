/*
 * Keeps the caravan's equipment as owned copies in slots and a fixed set of category mounts that
 * hold the equipment in use. Items enter and leave through Add, Remove, Buy and Sell, and are put
 * on or taken off through Mount, TryMount and Unmount. A user-driven mount change first snapshots
 * slots and mounts with SaveEquipments. MountChanged then either confirms the change or, when it
 * would overflow cargo, asks the player, and on refusal RestoreEquipments rolls back to the
 * snapshot, including any pending sale. Confirming grants or removes perks by comparing the
 * snapshot with the current mounts, then rebuilds the cached per-property effect sources.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EquipmentHolder
{
	/// <summary>
	/// Owned copies, one slot per copy; a slot can remain with filled false after removal, and its
	/// mounted flag tracks whether its equipment sits in a mount.
	/// </summary>
	private List<EquipmentSlot> slots = new List<EquipmentSlot>();

	/// <summary>
	/// Mounts are looked up by the pair (category, slotIndex); CreateDefaults gives every category
	/// index 0 plus a few higher indices.
	/// </summary>
	private List<EquipmentMountSlot> mounts = new List<EquipmentMountSlot>();

	public static Game game;

	/// <summary>
	/// Effect sources of mounted equipment grouped by property; only
	/// CollectMountedEquipmentsWithEffects fills it, so it stays stale until that runs.
	/// </summary>
	private Dictionary<Prop, List<EffectSource>> effectSrcD = new Dictionary<Prop, List<EffectSource>>();

	public static int slotuid;

	/// <summary>
	/// Snapshot copies taken by SaveEquipments; RestoreEquipments matches them back by slotuid, and
	/// ApplyPerkChanges compares saveMounts against mounts.
	/// </summary>
	private List<EquipmentSlot> saveSlots = new List<EquipmentSlot>();

	private List<EquipmentMountSlot> saveMounts = new List<EquipmentMountSlot>();

	private List<Equipment> mountedEquipmentsWithEffects = new List<Equipment>();

	/// <summary>
	/// CreateDefaults and ConfirmEquipments set this back to true; while it is true and the cargo
	/// UI is not in throw-out mode, an overflowing mount change asks for confirmation.
	/// </summary>
	public bool needThrowOutWarning;

	/// <summary>
	/// Pending sale recorded by Sell(MarketProduct) so RestoreEquipments can undo it; null and -1
	/// mean none, and ConfirmEquipments clears both.
	/// </summary>
	private MarketProduct currentSellingProduct;

	private int currentSellingPrice = -1;

	public EquipmentHolder()
	{
		CreateDefaults();
	}

	public void Reset()
	{
		// Both lists are emptied without recreating defaults, so mount lookups return null until
		// CreateDefaults runs again.
		slots.Clear();
		mounts.Clear();
		CollectMountedEquipmentsWithEffects();
	}

	public void CreateDefaults()
	{
		needThrowOutWarning = true;
		slots.Clear();
		mounts.Clear();
		// Index 0 for every category except Unknown; the extra mounts below give Miscellaneous
		// three mounts (0, 1, 2) and Sorcery, Animals and Navigation two each.
		foreach (EquipmentCategory equipmentCategory in (EquipmentCategory[])Enum.GetValues(typeof(EquipmentCategory)))
		{
			if (equipmentCategory != EquipmentCategory.Unknown)
			{
				mounts.Add(new EquipmentMountSlot(equipmentCategory, 0));
			}
		}
		mounts.Add(new EquipmentMountSlot(EquipmentCategory.Miscellaneous, 1));
		mounts.Add(new EquipmentMountSlot(EquipmentCategory.Miscellaneous, 2));
		mounts.Add(new EquipmentMountSlot(EquipmentCategory.Sorcery, 1));
		mounts.Add(new EquipmentMountSlot(EquipmentCategory.Animals, 1));
		mounts.Add(new EquipmentMountSlot(EquipmentCategory.Navigation, 1));
		SetDefaultSlotLocks();
	}

	private void SetDefaultSlotLocks()
	{
		// Every mount is locked first, then only index 0 of the categories listed below is
		// unlocked; all higher indices and any unlisted category stay locked.
		foreach (EquipmentMountSlot mount in mounts)
		{
			mount.unlocked = false;
		}
		SetSlotLock(EquipmentCategory.Cargo, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Harnesses, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Arms, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Tools, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Miscellaneous, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Sorcery, 0, unlocked: true);
		SetSlotLock(EquipmentCategory.Navigation, 0, unlocked: true);
	}

	public List<EquipmentSlot> GetSlots()
	{
		return slots;
	}

	public List<EquipmentMountSlot> GetMounts()
	{
		return mounts;
	}

	public void LoadSlots(List<EquipmentSlotSave> slotSaves, List<EquipmentMountSlotSave> mslotSaves)
	{
		// Mount objects and their lock state are kept and only emptied; slots is not cleared, so
		// loaded slots are appended to whatever it already holds.
		foreach (EquipmentMountSlot mount in mounts)
		{
			mount.equipment = null;
		}
		foreach (EquipmentSlotSave slotSafe in slotSaves)
		{
			EquipmentSlot equipmentSlot = new EquipmentSlot(slotSafe);
			// A save whose equipment no longer resolves is dropped.
			if ((bool)equipmentSlot.equipment)
			{
				slots.Add(equipmentSlot);
			}
		}
		foreach (EquipmentMountSlotSave mslotSafe in mslotSaves)
		{
			// Assumes every saved (category, slotIndex) pair exists among the current mounts.
			GetMountSlot(mslotSafe.category, mslotSafe.slotIndex).Load(mslotSafe);
		}
		CollectMountedEquipmentsWithEffects();
	}

	public List<EquipmentSlot> GetFilledSlots(List<EquipmentCategory> categories)
	{
		// A null list, or one containing Unknown, disables category filtering; the result is
		// sorted by display name.
		bool noFilter = categories == null || categories.Contains(EquipmentCategory.Unknown);
		List<EquipmentSlot> list = new List<EquipmentSlot>();
		foreach (EquipmentSlot slot in slots)
		{
			if (slot.filled && (noFilter || slot.equipment.HasMatchingCategory(categories)))
			{
				list.Add(slot);
			}
		}
		list.Sort((EquipmentSlot a, EquipmentSlot b) => a.equipment.GetName().CompareTo(b.equipment.GetName()));
		return list;
	}

	public void ApplySlotUnlocks()
	{
		List<CaravanRole> roles = game.caravan.role.GetRoles();
		// Locks are recomputed from scratch on each call: defaults first, then each role with a
		// deputy category unlocks the lowest-index locked mount of that category. Two roles
		// mapping to Miscellaneous unlock index 1, then index 2.
		SetDefaultSlotLocks();
		foreach (CaravanRole item in roles)
		{
			EquipmentCategory deputyEquipmentUnlock = TweakFunctions.GetDeputyEquipmentUnlock(item.type);
			if (deputyEquipmentUnlock != EquipmentCategory.Unknown)
			{
				SetLastSlotLock(deputyEquipmentUnlock, unlocked: true);
			}
		}
		// Equipment left in a mount that is now locked is logged and unmounted; each such Unmount
		// takes its own snapshot and runs MountChanged.
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.equipment != null && !mount.unlocked)
			{
				string text = TextTemplate.GetText(TextTemplateType.GameLog, "DeputyChangeEquipmentUnmounted");
				text = text.Replace("%equipment%", mount.equipment.GetName());
				text = text.Replace("%slot%", mount.category.ToString());
				GameLogUI.Add(GameLogType.Gear, text);
				Unmount(mount.category, mount.slotIndex);
			}
		}
	}

	private void SetSlotLock(EquipmentCategory category, int slotIndex, bool unlocked)
	{
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.category == category && mount.slotIndex == slotIndex)
			{
				mount.unlocked = unlocked;
			}
		}
	}

	private void SetLastSlotLock(EquipmentCategory category, bool unlocked)
	{
		List<EquipmentMountSlot> list = new List<EquipmentMountSlot>();
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.category == category)
			{
				list.Add(mount);
			}
		}
		// Ascending order by index: unlocking takes the first locked mount, and locking takes the
		// first unlocked one.
		list.Sort((EquipmentMountSlot s1, EquipmentMountSlot s2) => s1.slotIndex - s2.slotIndex);
		if (unlocked)
		{
			{
				foreach (EquipmentMountSlot item in list)
				{
					if (!item.unlocked)
					{
						item.unlocked = true;
						break;
					}
				}
				return;
			}
		}
		foreach (EquipmentMountSlot mountSlot in list)
		{
			if (mountSlot.unlocked)
			{
				mountSlot.unlocked = false;
				break;
			}
		}
	}

	/// <summary>
	/// An unknown (category, slotIndex) pair counts as locked.
	/// </summary>
	public bool IsMountSlotUnlocked(EquipmentCategory category, int slotIndex)
	{
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.category == category && mount.slotIndex == slotIndex)
			{
				return mount.unlocked;
			}
		}
		return false;
	}

	public List<Equipment> GetEquipments()
	{
		List<Equipment> list = new List<Equipment>();
		foreach (EquipmentSlot slot in slots)
		{
			if (slot.filled)
			{
				list.Add(slot.equipment);
			}
		}
		return list;
	}

	public List<Equipment> GetMountedEquipments()
	{
		List<Equipment> list = new List<Equipment>();
		foreach (EquipmentSlot slot in slots)
		{
			// Each equipment appears once, even when several copies are owned.
			if (slot.filled && IsMounted(slot.equipment) && !list.Contains(slot.equipment))
			{
				list.Add(slot.equipment);
			}
		}
		return list;
	}

	public void CollectMountedEquipmentsWithEffects()
	{
		Property.ClampAll();
		mountedEquipmentsWithEffects = new List<Equipment>();
		if (effectSrcD == null)
		{
			effectSrcD = new Dictionary<Prop, List<EffectSource>>();
		}
		effectSrcD.Clear();
		// Effects without a property are skipped; an item with two effects on the same Prop adds
		// two entries under it.
		foreach (Equipment mountedEquipment in GetMountedEquipments())
		{
			if (mountedEquipment.effects.Count <= 0)
			{
				continue;
			}
			mountedEquipmentsWithEffects.Add(mountedEquipment);
			foreach (Effect effect in mountedEquipment.effects)
			{
				if (effect.property == null)
				{
					continue;
				}
				if (effectSrcD.ContainsKey(effect.property.prop))
				{
					effectSrcD[effect.property.prop].Add(new EffectSource(effect, mountedEquipment.GetName(), 1));
					continue;
				}
				effectSrcD.Add(effect.property.prop, new List<EffectSource>());
				effectSrcD[effect.property.prop].Add(new EffectSource(effect, mountedEquipment.GetName(), 1));
			}
		}
	}

	public List<Equipment> GetMountedEquipmentsWithEffects()
	{
		return mountedEquipmentsWithEffects;
	}

	/// <summary>
	/// Returns null, not an empty list, when no mounted equipment affects the property.
	/// </summary>
	public List<EffectSource> GetEffectSourcesForProp(Prop prop)
	{
		if (effectSrcD.ContainsKey(prop))
		{
			return effectSrcD[prop];
		}
		return null;
	}

	public int GetTotalWorth(PriceMode mode)
	{
		int totalWorth = 0;
		// Every filled copy is priced, so duplicates count once per copy.
		foreach (Equipment equipment in GetEquipments())
		{
			totalWorth += equipment.GetPrice(mode);
		}
		return totalWorth;
	}

	public bool Find(Equipment equipment)
	{
		if (!equipment)
		{
			return false;
		}
		// Only the first slot for this equipment is checked, and it must be filled.
		EquipmentSlot equipmentSlot = FindSlot(equipment);
		if (equipmentSlot != null)
		{
			return equipmentSlot.filled;
		}
		return false;
	}

	public bool IsSlotFilled(EquipmentSlot slot)
	{
		return slot.filled;
	}

	public EquipmentSlot FindSlot(Equipment equipment)
	{
		if (!equipment)
		{
			return null;
		}
		foreach (EquipmentSlot slot in slots)
		{
			if (slot.equipment == equipment)
			{
				return slot;
			}
		}
		return null;
	}

	public int GetCount(Equipment equipment)
	{
		if (!equipment)
		{
			return 0;
		}
		int count = 0;
		foreach (EquipmentSlot slot in slots)
		{
			if (slot.filled && slot.equipment == equipment)
			{
				count++;
			}
		}
		return count;
	}

	public List<Equipment> GetMountEquipments()
	{
		List<Equipment> list = new List<Equipment>();
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.equipment != null)
			{
				list.Add(mount.equipment);
			}
		}
		return list;
	}

	/// <summary>
	/// Returns the given equipment only if it is mounted at that index in any category; otherwise
	/// null.
	/// </summary>
	public Equipment GetMountEquipment(Equipment equipment, int slotIndex)
	{
		if (!equipment)
		{
			return null;
		}
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.equipment == equipment && mount.slotIndex == slotIndex)
			{
				return mount.equipment;
			}
		}
		return null;
	}

	public Equipment GetMountEquipment(EquipmentCategory category, int slotIndex)
	{
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.category == category && mount.slotIndex == slotIndex)
			{
				return mount.equipment;
			}
		}
		return null;
	}

	public EquipmentMountSlot GetMountSlot(Equipment equipment)
	{
		if (!equipment)
		{
			return null;
		}
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.equipment == equipment)
			{
				return mount;
			}
		}
		return null;
	}

	public EquipmentMountSlot GetEmptySlot(List<EquipmentCategory> categories)
	{
		// Returns the first empty mount in list order whose category is listed, without looking at
		// the unlocked flag.
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (categories.Contains(mount.category) && mount.equipment == null)
			{
				return mount;
			}
		}
		return null;
	}

	public EquipmentMountSlot GetMountSlot(EquipmentCategory category, int slotIndex)
	{
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.category == category && mount.slotIndex == slotIndex)
			{
				return mount;
			}
		}
		return null;
	}

	public bool IsMounted(Equipment equipment)
	{
		if (!equipment)
		{
			return false;
		}
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (mount.equipment == equipment)
			{
				return true;
			}
		}
		return false;
	}

	public bool CheckMountRequirements(Equipment equipment, bool checkDependencies = true)
	{
		if (!equipment)
		{
			return false;
		}
		// While a save is loading every item passes, so loaded mounts are not rejected.
		if (game.saveGame.IsLoading())
		{
			return true;
		}
		if (checkDependencies)
		{
			foreach (Dependency dependency in equipment.dependencies)
			{
				if (!dependency.IsMet(null, null))
				{
					return false;
				}
			}
		}
		// Perk requirements are always checked; only the dependency check can be switched off.
		foreach (Perk perkRequirement in equipment.perkRequirements)
		{
			if (!game.leader.HasPerkSummary(perkRequirement, 1, false, true))
			{
				return false;
			}
		}
		return true;
	}

	public bool TryMount(Equipment equipment)
	{
		EquipmentMountSlot equipmentMountSlot = null;
		// Takes the first empty mount of a matching category and mounts without forcing, so an
		// item that is already mounted is refused.
		foreach (EquipmentMountSlot mount in mounts)
		{
			if (equipment.categories.Contains(mount.category) && mount.equipment == null)
			{
				equipmentMountSlot = mount;
				break;
			}
		}
		if (equipmentMountSlot == null)
		{
			return false;
		}
		if (Mount(equipment, equipmentMountSlot.slotIndex, forceMount: false, equipmentMountSlot.category))
		{
			return true;
		}
		return false;
	}

	public bool Mount(Equipment equipment, int slotIndex, bool forceMount = true, EquipmentCategory forceCategory = EquipmentCategory.Unknown, bool checkDependencies = true)
	{
		if (!equipment)
		{
			return false;
		}
		// Requirements are always evaluated with dependencies; checkDependencies false only
		// ignores a failed check.
		if (!CheckMountRequirements(equipment) && checkDependencies)
		{
			return false;
		}
		EquipmentSlot equipmentSlot = FindSlot(equipment);
		if (equipmentSlot == null)
		{
			return false;
		}
		// An item that is already mounted is refused unless forceMount is set.
		if (equipmentSlot.mounted && !forceMount)
		{
			return false;
		}
		// The snapshot comes before any change so a declined cargo warning can roll back to it;
		// the early returns below leave a snapshot taken but change nothing.
		SaveEquipments();
		// Unknown means the first empty compatible mount is used and slotIndex is ignored.
		if (forceCategory == EquipmentCategory.Unknown)
		{
			EquipmentMountSlot emptySlot = GetEmptySlot(equipment.categories);
			if (emptySlot == null)
			{
				return false;
			}
			emptySlot.equipment = equipment;
			equipmentSlot.mounted = true;
		}
		else
		{
			EquipmentMountSlot sourceSlot = GetMountSlot(equipment);
			EquipmentMountSlot targetSlot = GetMountSlot(forceCategory, slotIndex);
			if (targetSlot == null)
			{
				return false;
			}
			// Swap case: if the item already sits in another mount and the target's occupant also
			// fits the source's category, the occupant moves to the source. With A in Arms 0 and B
			// in Tools 0, mounting A to Tools 0 with B fitting Arms puts B in Arms 0 and A in
			// Tools 0.
			if (targetSlot.equipment != null && sourceSlot != null && sourceSlot.equipment != null && targetSlot.equipment.categories.Contains(sourceSlot.category))
			{
				sourceSlot.equipment = targetSlot.equipment;
			}
			else
			{
				if (sourceSlot != null)
				{
					// Moving an item out of another mount, or displacing an occupant, needs
					// forceMount; the inner unmounts skip MountChanged so it runs once, at the
					// end.
					if (!forceMount)
					{
						return false;
					}
					Unmount(equipment, callMountChanged: false, dependencyUnmount: false);
				}
				if ((bool)targetSlot.equipment)
				{
					if (!forceMount)
					{
						return false;
					}
					Unmount(forceCategory, slotIndex, callMountChanged: false);
				}
			}
			targetSlot.equipment = equipment;
			equipmentSlot.mounted = true;
		}
		MountChanged();
		return true;
	}

	private bool IsNeedThrowOutWarning()
	{
		if (needThrowOutWarning)
		{
			// Without a cargo UI no warning is shown.
			if (Game.game.caravan.cargoUI != null)
			{
				return !Game.game.caravan.cargoUI.throwOutMode;
			}
			return false;
		}
		return false;
	}

	private void MountChanged()
	{
		CollectMountedEquipmentsWithEffects();
		if (IsNeedThrowOutWarning() && game.caravan.IsCargoOverflowIfEquipmentMountChanged())
		{
			// The player's answer decides between ConfirmEquipments and RestoreEquipments.
			game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), ConfirmEquipments, RestoreEquipments);
		}
		else
		{
			ConfirmEquipments();
		}
	}

	private void ApplyPerkChanges()
	{
		// Perks are granted for items that are mounted now but not in the snapshot, and removed
		// for the reverse. GetEquipments yields every filled copy, so the list makes sure each
		// item is applied once.
		List<Equipment> list = new List<Equipment>();
		foreach (Equipment equipment in GetEquipments())
		{
			bool wasMounted = false;
			foreach (EquipmentMountSlot saveMount in saveMounts)
			{
				if (saveMount.equipment == equipment)
				{
					wasMounted = true;
				}
			}
			bool isMounted = false;
			foreach (EquipmentMountSlot mount in mounts)
			{
				if (mount.equipment == equipment)
				{
					isMounted = true;
				}
			}
			if (!wasMounted && isMounted)
			{
				if (!list.Contains(equipment))
				{
					equipment.AddGrantedPerks();
				}
				list.Add(equipment);
			}
			else if (wasMounted && !isMounted)
			{
				if (!list.Contains(equipment))
				{
					equipment.RemoveGrantedPerks();
				}
				list.Add(equipment);
			}
		}
	}

	public Dictionary<Equipment, int> FindEquipmentsByGrantedPerk(Perk perk, out int count)
	{
		Dictionary<Equipment, int> grantedLevels = new Dictionary<Equipment, int>();
		count = 0;
		// count adds the level of each match: an item granting the perk at level 2 and another at
		// level 1 give 3, and the dictionary maps each item to its level.
		foreach (Equipment mountEquipment in GetMountEquipments())
		{
			foreach (Perk grantedPerk in mountEquipment.perkGranted)
			{
				if (grantedPerk == perk)
				{
					grantedLevels.Add(mountEquipment, 1);
					count++;
				}
			}
			foreach (Perk grantedPerk in mountEquipment.perkGrantedLevel2)
			{
				if (grantedPerk == perk)
				{
					grantedLevels.Add(mountEquipment, 2);
					count += 2;
				}
			}
		}
		return grantedLevels;
	}

	public void ConfirmEquipments()
	{
		needThrowOutWarning = true;
		ApplyPerkChanges();
		// checkDoRemove false unmounts items with failed requirements whatever the caravan
		// setting; those unmounts skip MountChanged, so effects are rebuilt right after.
		UnmountDependentEquipments(checkDoRemove: false);
		CollectMountedEquipmentsWithEffects();
		game.caravan.EquipmentMountChanged();
		currentSellingProduct = null;
		currentSellingPrice = -1;
	}

	public void SaveEquipments()
	{
		// Copies are made through the copy constructors, so later edits to live slots do not touch
		// the snapshot.
		saveMounts = new List<EquipmentMountSlot>();
		foreach (EquipmentMountSlot mount in mounts)
		{
			saveMounts.Add(new EquipmentMountSlot(mount));
		}
		saveSlots = new List<EquipmentSlot>();
		foreach (EquipmentSlot slot in slots)
		{
			saveSlots.Add(new EquipmentSlot(slot));
		}
	}

	public void RestoreEquipments()
	{
		foreach (EquipmentMountSlot saveMount in saveMounts)
		{
			{
				foreach (EquipmentMountSlot mount in mounts)
				{
					// Entries are matched by slotuid; live slots or mounts with no snapshot
					// counterpart are left as they are.
					if (saveMount.slotuid == mount.slotuid)
					{
						mount.category = saveMount.category;
						mount.equipment = saveMount.equipment;
					}
				}
				continue;
			}
		}
		foreach (EquipmentSlot saveSlot in saveSlots)
		{
			{
				foreach (EquipmentSlot slot in slots)
				{
					if (saveSlot.slotuid == slot.slotuid)
					{
						slot.filled = saveSlot.filled;
						slot.mounted = saveSlot.mounted;
						slot.equipment = saveSlot.equipment;
					}
				}
				continue;
			}
		}
		// Undoes a sale recorded by Sell(MarketProduct): the money is taken back and the product's
		// quantity is decremented.
		if (currentSellingPrice > 0)
		{
			game.caravan.AddMoney(-currentSellingPrice, true);
			currentSellingPrice = -1;
		}
		if (currentSellingProduct != null)
		{
			currentSellingProduct.qty--;
			currentSellingProduct = null;
		}
		CollectMountedEquipmentsWithEffects();
	}

	public void UnmountDependentEquipments(bool checkDoRemove = true)
	{
		if (checkDoRemove && !game.caravan.doRemoveDependentEquipments)
		{
			return;
		}
		foreach (Equipment mountedEquipment in GetMountedEquipments())
		{
			// Mounted items that fail their requirements are unmounted and logged, except those
			// carrying the dependency with this UID.
			if (!CheckMountRequirements(mountedEquipment) && !mountedEquipment.dependencies.Contains(Dependency.FindByUID("recnUeNOSYSbCEyBO")))
			{
				Unmount(mountedEquipment, callMountChanged: false, dependencyUnmount: true);
			}
		}
	}

	public bool Unmount(Equipment equipment, bool callMountChanged = true, bool dependencyUnmount = false)
	{
		if (!equipment)
		{
			return false;
		}
		EquipmentMountSlot mountSlot = GetMountSlot(equipment);
		if (mountSlot == null)
		{
			return false;
		}
		if (!mountSlot.equipment)
		{
			return false;
		}
		// A snapshot is taken only when this call runs MountChanged itself; callers that pass
		// false rely on their own snapshot.
		if (callMountChanged)
		{
			SaveEquipments();
		}
		// True only when at least one slot's mounted flag was cleared.
		bool result = false;
		foreach (EquipmentSlot slot in slots)
		{
			if (slot.equipment == equipment && slot.mounted)
			{
				slot.mounted = false;
				result = true;
			}
		}
		if (dependencyUnmount)
		{
			string text = TextTemplate.GetText(TextTemplateType.GameLog, "EquipmentUnmount").Replace("%equipment%", equipment.GetName());
			GameLogUI.Add(GameLogType.Gear, text);
		}
		if (mountSlot.equipment == equipment)
		{
			mountSlot.equipment = null;
		}
		if (callMountChanged)
		{
			MountChanged();
		}
		return result;
	}

	public bool Unmount(EquipmentCategory category, int slotIndex, bool callMountChanged = true)
	{
		EquipmentMountSlot mountSlot = GetMountSlot(category, slotIndex);
		if (mountSlot == null)
		{
			return false;
		}
		if (!mountSlot.equipment)
		{
			return false;
		}
		if (callMountChanged)
		{
			SaveEquipments();
		}
		bool result = false;
		foreach (EquipmentSlot slot in slots)
		{
			// Clears the mounted flag on every slot holding the equipment in this mount.
			if (slot.equipment == mountSlot.equipment && slot.mounted)
			{
				slot.mounted = false;
				result = true;
			}
		}
		mountSlot.equipment = null;
		if (callMountChanged)
		{
			MountChanged();
		}
		return result;
	}

	public bool Add(string name)
	{
		return Add(Equipment.FindByName(name));
	}

	public bool Add(Equipment equipment, bool enableDuplicate = true)
	{
		if (!equipment)
		{
			return false;
		}
		game.caravan.InvalidateUI();
		Property.ClampAll();
		// The first copy creates a slot; an existing unfilled slot is reused; when the first slot
		// is already filled, a duplicate gets its own new slot.
		EquipmentSlot equipmentSlot = FindSlot(equipment);
		if (equipmentSlot == null)
		{
			slots.Add(new EquipmentSlot(equipment, true));
			CheckForEquipmentAchievement();
			return true;
		}
		// With enableDuplicate false an item that is already owned is refused.
		if (!enableDuplicate && equipmentSlot.filled)
		{
			return false;
		}
		if (equipmentSlot.filled)
		{
			slots.Add(new EquipmentSlot(equipment, true));
		}
		else
		{
			equipmentSlot.filled = true;
		}
		CheckForEquipmentAchievement();
		return true;
	}

	private void CheckForEquipmentAchievement()
	{
		List<string> list = new List<string>();
		foreach (EquipmentSlot slot in slots)
		{
			// Counts distinct equipment identifiers among filled slots; 45 or more unlocks the
			// achievement.
			if (slot.filled && !list.Contains(slot.equipment.airtableUID))
			{
				list.Add(slot.equipment.airtableUID);
			}
		}
		if (list.Count >= 45)
		{
			Achievement.Unlock("Vanilla_EquipmentCollection");
		}
	}

	public bool Buy(Equipment equipment, int price, int qty = 1)
	{
		if (!equipment || price <= 0 || qty <= 0)
		{
			return false;
		}
		// price is the total for all copies, so the money check and the single debit both use it.
		if (game.caravan.GetMoney() < price)
		{
			return false;
		}
		bool result = false;
		for (int i = 0; i < qty; i++)
		{
			result |= Add(equipment);
		}
		game.caravan.AddMoney(-price, true);
		// The per-unit price uses integer division: 10 for 3 copies records 3 each.
		equipment.AddTradeHistory(price / qty, qty);
		return result;
	}

	public bool Sell(Equipment equipment, int price, int qty = 1)
	{
		if (!equipment || price <= 0 || qty <= 0)
		{
			return false;
		}
		if (!Find(equipment))
		{
			return false;
		}
		game.caravan.InvalidateUI();
		Property.ClampAll();
		bool result = false;
		// Copies are removed one by one, and the money is credited once for the whole sale.
		for (int i = 0; i < qty; i++)
		{
			result |= Remove(equipment);
		}
		game.caravan.AddMoney(price, true);
		return result;
	}

	public bool Sell(MarketProduct product, int qty = 1)
	{
		if (!product.equipment || product.sellPrice <= 0 || qty <= 0)
		{
			return false;
		}
		if (!Find(product.equipment))
		{
			return false;
		}
		game.caravan.InvalidateUI();
		Property.ClampAll();
		bool result = false;
		// Remembered before the removal so a declined cargo warning from the unmount can refund
		// the sale; only recorded when the removal will unmount the last copy.
		if (IsMounted(product.equipment) && GetCount(product.equipment) <= qty)
		{
			currentSellingPrice = product.sellPrice;
			currentSellingProduct = product;
		}
		for (int i = 0; i < qty; i++)
		{
			result |= Remove(product.equipment);
		}
		game.caravan.AddMoney(product.sellPrice, true);
		return result;
	}

	public bool Remove(string name)
	{
		return Remove(Equipment.FindByName(name));
	}

	public bool Remove(Equipment equipment, bool removeDuplicates = false)
	{
		if (!equipment)
		{
			return false;
		}
		game.caravan.InvalidateUI();
		Property.ClampAll();
		// The last copy is unmounted first, through the full snapshot and MountChanged flow.
		if (GetCount(equipment) == 1)
		{
			Unmount(equipment, callMountChanged: true, dependencyUnmount: false);
		}
		bool result = false;
		int remainingCount = GetCount(equipment);
		// Scans from the end, marking matching slots unfilled; a slot is removed from the list
		// only while more than one copy is still counted. Three filled copies with
		// removeDuplicates: two slots are removed and the first is kept unfilled.
		for (int i = slots.Count - 1; i >= 0; i--)
		{
			EquipmentSlot equipmentSlot = slots[i];
			if (equipmentSlot.equipment == equipment)
			{
				equipmentSlot.filled = false;
				result = true;
				if (remainingCount > 1)
				{
					remainingCount--;
					slots.Remove(equipmentSlot);
				}
				// Without removeDuplicates only the last matching slot is affected.
				if (!removeDuplicates)
				{
					break;
				}
			}
		}
		return result;
	}

	public void RemoveAll()
	{
		// Every pool equipment is removed with duplicates, which also unmounts each last copy.
		foreach (Equipment item in Equipment.GetPool(false))
		{
			Remove(item, removeDuplicates: true);
		}
	}
}
