/*
 * Holds small runtime data classes: item stacks and character roles rebuilt from save records by
 * UID lookup, mounted gear, event lists grouped by priority, an editable snapshot of caravan stats
 * and perk levels, and sound effect pools. VirtualVagrus needs Initialize before Reset, because
 * Reset reads the menu type and leader flag stored there. SfxPool loads every AudioClip under one
 * Resources folder at construction, turns each into an AudioSource through the game's sound
 * system, and hands out an idle one per play until Destroy releases them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ItemSlot
{
	public Item item;
	public int qty;

	public ItemSlot(Item item, int qty)
	{
		this.item = item;
		this.qty = qty;
	}

	public ItemSlot(ItemSlotSave slot)
	{
		// The item is looked up by the UID kept in the save record.
		this.item = Item.FindByUID(slot.item);
		this.qty = slot.qty;
	}

	/// <summary>
	/// Builds a string by appending each filled slot's quantity followed by its item ID, skipping
	/// slots with no item. For example, slots (3, id "a") and (1, id "b") give "3a1b". An empty
	/// list gives "".
	/// </summary>
	public static string GetHash(ref List<ItemSlot> slots)
	{
		string str = "";
		foreach (ItemSlot slot in slots)
		{
			if (slot.item)
			{
				str += slot.qty.ToString() + slot.item.GetID();
			}
		}
		return str;
	}
}

public class UniGear
{
	public Gear gear;
	public int uid;
	public Character mountChar;

	public UniGear(Gear gear, int uid, Character mountChar)
	{
		this.gear = gear;
		this.uid = uid;
		this.mountChar = mountChar;
	}

	public string GetName()
	{
		// A slot with no gear shows "?" rather than a name.
		if (!gear) return "?";
		return gear.GetName();
	}
}

public class CaravanRole
{
	public Character character;
	public RoleType type;

	public CaravanRole(Character character, RoleType type)
	{
		this.character = character;
		this.type = type;
	}

	public CaravanRole(CaravanRoleSave roleSave)
	{
		this.character = Character.FindByUID(roleSave.character);
		this.type = roleSave.type;
	}
}

public class VirtualVagrus
{
	public bool initialized = false;
	MenuType menuType;
	public string ui;
	public bool leader;

	public int insight;
	public int authority;
	public int resourcefulness;
	public int maxresourcefulness;

	public int initialInsight;
	public int initialAuthority;
	public int initialResourcefulness;
	public int initialMaxResourcefulness;

	public List<PerkLevel> perkLevels;

	public VirtualVagrus()
	{
		this.perkLevels = new List<PerkLevel>();
		this.initialized = false;
	}

	public void Initialize(MenuType menuType)
	{
		this.menuType = menuType;
		this.ui = menuType.ToString().ToLower();
		// Only the creation and leader menus count as the leader, and that flag is passed on to
		// the perk level lookup in Reset.
		this.leader = menuType == MenuType.VagrusCreation || menuType == MenuType.Leader;
		this.initialized = true;
	}

	/// <summary>
	/// Reads the caravan's current stats as the editable values and rebuilds perkLevels from the
	/// leader's perks.
	/// </summary>
	public void Reset()
	{
		insight = Game.game.caravan.GetProperty(Prop.Insight, true);
		authority = Game.game.caravan.GetProperty(Prop.Authority);
		resourcefulness = Game.game.caravan.GetProperty(Prop.Resourcefulness);
		maxresourcefulness = Game.game.caravan.GetProperty(Prop.MaxResourcefulness);

		InitialMix initialMix;
		// Other menu types leave the initial values from an earlier Reset unchanged. So IsChanged
		// compares against those old values.
		switch (menuType)
		{
			// For the leader menu, the baseline is the caravan's current stats, so IsChanged is
			// false right after Reset.
			case MenuType.Leader:
				initialInsight = insight;
				initialAuthority = authority;
				initialResourcefulness = resourcefulness;
				initialMaxResourcefulness = maxresourcefulness;
				break;
			case MenuType.VagrusCreation:
				// For creation, the baseline comes from the initial mix and not the caravan, so
				// IsChanged can be true straight away.
				initialMix = new InitialMix(Initial.GetList(true));
				initialInsight = initialMix.insight;
				initialAuthority = initialMix.authority;
				initialResourcefulness = initialMix.resourcefulness;
				initialMaxResourcefulness = initialMix.resourcefulness;
				break;
		}

		perkLevels.Clear();
		foreach (Perk perk in Perk.GetPool())
		{
			int perkLevel = Game.game.leader.GetPerkLevel(perk, false, leader, false, false, false, true);
			PerkLevel.Add(ref perkLevels, perk, perkLevel);
		}
	}

	/// <summary>
	/// Returns the level of the first entry for this perk, or 0 if the perk has no entry.
	/// </summary>
	public int LoadPerkLevel(Perk perk)
	{
		foreach (PerkLevel perkLevel in perkLevels)
		{
			if (perkLevel.perk == perk) return perkLevel.level;
		}

		return 0;
	}

	public void SavePerkLevel(Perk perk, int level) => PerkLevel.Set(ref perkLevels, perk, level);

	/// <summary>
	/// Only the four stats are compared. Perk level changes do not count.
	/// </summary>
	public bool IsChanged()
	{
		if (insight != initialInsight) return true;
		if (authority != initialAuthority) return true;
		if (resourcefulness != initialResourcefulness) return true;
		if (maxresourcefulness != initialMaxResourcefulness) return true;
		return false;
	}

	/// <summary>
	/// Adds up the levels, not the number of perks. Two perks of the type at levels 2 and 1 give 3.
	/// </summary>
	public int CountPerkTypeLevel(PerkType perkType)
	{
		int ct = 0;
		foreach (PerkLevel perkLevel in perkLevels)
		{
			if (perkLevel.perk.type == perkType) ct += perkLevel.level;
		}
		return ct;
	}

	public bool IsInitialized() => initialized;
}

public class EventPriorityGroups
{
	public List<GameEvent> highPriorityEvents;
	public List<GameEvent> priorityEvents;
	public List<GameEvent> preferredEvents;
	public List<GameEvent> commonEvents;
	public List<GameEvent> rareEvents;
	public List<GameEvent> veryRareEvents;

	public EventPriorityGroups()
	{
		this.highPriorityEvents = new List<GameEvent>();
		this.priorityEvents = new List<GameEvent>();
		this.preferredEvents = new List<GameEvent>();
		this.commonEvents = new List<GameEvent>();
		this.rareEvents = new List<GameEvent>();
		this.veryRareEvents = new List<GameEvent>();
	}
}

public class SfxPool
{
	/// <summary>
	/// Shared across all pools.
	/// </summary>
	public static List<string> missingFolders = new List<string>();

	public SfxCategory category;
	public string folder;
	List<AudioSource> audios;

	public SfxPool(SfxRoot sfxRoot, SfxCategory category = SfxCategory.None, SfxAsset asset = SfxAsset.None)
	{
		// With no asset, nothing is loaded and audios stays null, so PlaySfx returns null.
		if (asset == SfxAsset.None) return;
		Initialize(sfxRoot, category, asset.ToString());
	}

	public SfxPool(SfxRoot sfxRoot, SfxCategory category = SfxCategory.None, string asset = "")
		=> Initialize(sfxRoot, category, asset);

	void Initialize(SfxRoot sfxRoot, SfxCategory category, string folder)
	{
		this.folder = folder.Trim();
		// A blank folder leaves audios null.
		if (this.folder.Length == 0) return;
		this.category = category;

		// With sfxRoot R, category C and folder F, the path is "Big/Sound/R/C/F". With no
		// category, it is "Big/Sound/R/F".
		string subfolder = category == SfxCategory.None ? "" : category.ToString() + "/";
		string path = "Big/Sound/" + sfxRoot.ToString() + "/" + subfolder + folder;
		UnityEngine.Object[] clips = Resources.LoadAll(path, typeof(AudioClip));
		this.audios = new List<AudioSource>();
		foreach (AudioClip clip in clips)
		{
			this.audios.Add(Game.game.sound.LoadSfx(clip));
		}
	}

	/// <summary>
	/// Calls Shuffle on the list and returns the first source that is not playing. Returns null
	/// when every source is busy or none were loaded.
	/// </summary>
	AudioSource GetRandomAudioSource()
	{
		if (audios == null || audios.Count == 0) return null;
		List<AudioSource> copy = audios;
		copy.Shuffle();
		foreach (AudioSource audio in copy) if (!audio.isPlaying) return audio;
		return null;
	}

	public AudioSource PlaySfx(AudioGroup group, float delay = 0f, bool loop = false, float volume = 1f)
	{
		AudioSource audio = GetRandomAudioSource();
		if (audio)
		{
			Game.game.sound.PlaySfx(audio, group, delay, loop, volume);
			return audio;
		}
		// Reports whether the list was never loaded (NULL) or how many sources it holds, to tell a
		// missing folder apart from all sources being busy.
		if (Sound.audiowarning) Debug.LogWarning("Cannot play sfx category: " + category.ToString() + ", audios: " + (audios == null ? "NULL" : audios.Count.ToString()) + ", path: '" + folder + "'");
		return null;
	}

	public void Destroy()
	{
		if (audios == null) return;
		foreach (AudioSource audio in audios) Game.game.sound.DestroySfx(audio);
		// Clearing the list makes a second Destroy return at once, and later PlaySfx calls return
		// null.
		audios = null;
	}
}
