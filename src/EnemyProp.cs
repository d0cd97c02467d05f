/*
 * Holds an enemy's belongings for crew combat: cargo goods, items, counts of mounts, beasts,
 * slaves and crew, and money. Combat removes mounts, beasts, slaves and crew through TakeProp,
 * which spends accrued damage against a per-unit defense from GetPropDefense. The Update*Loot
 * methods scale current holdings by a factor into separate loot fields and leave the holdings
 * themselves unchanged. A factor of zero leaves earlier loot values in place. The constructor
 * calls Reset, so every field starts empty or zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class EnemyProp {
	public EnemyProp() {
		Reset();
	}

	/// <summary>
	/// Replaces the lists with new ones rather than clearing them, so lists handed out earlier keep
	/// their old contents.
	/// </summary>
	public void Reset() {
		goodsList = new List<GoodsQty>();
		itemList = new List<ItemQty>();
		mounts = 0;
		reclaimableMounts = 0;
		deadMounts = 0;
		beasts = 0;
		slaves = 0;
		crew = 0;
		money = 0;

		goodsLoot = new List<GoodsQty>();
		itemLoot = new List<ItemQty>();
		goodsExtraLoot = new List<GoodsQty>();
		itemExtraLoot = new List<ItemQty>();
		mountLoot = 0;
		reclaimedMountLoot = 0;
		beastLoot = 0;
		slaveLoot = 0;
		moneyLoot = 0;
	}

	public void Begin() {
	}

	List<GoodsQty> goodsList;

	List<ItemQty> itemList;

	public int GetSupply() {
		int supply = 0;
		foreach (GoodsQty pair in goodsList) {
			if (pair.goods.IsSupply())
				supply += pair.GetQty();
		}
		// Counts only supply goods and then multiplies by the stack size, so 3 supply units give 3
		// * StackOfSupply.
		return supply * Goods.StackOfSupply;
	}

	public int GetCargoWorth() {
		int worth = 0;
		foreach (GoodsQty pair in goodsList)
			worth += pair.goods.price * pair.GetQty();
		return worth;
	}

	public List<Goods> GetCargoList() {
		List<Goods> goods = new List<Goods>();
		// Collects distinct goods in first-seen order.
		foreach (GoodsQty pair in goodsList)
			if (!goods.Contains(pair.goods))
				goods.Add(pair.goods);
		return goods;
	}

	public List<GoodsQty> GetCargoQtyList() {
		// Returns the live list, so a caller that edits it edits this enemy's cargo.
		return goodsList;
	}

	// random cargo

	public List<GoodsQty> GetRandomCargo() {
		if (goodsList.Count == 0)
			return goodsList;
		List<GoodsQty> list = new List<GoodsQty>();
		int index = Game.GetRandom(0, goodsList.Count);
		// The result is a new one-entry list holding a single unit of the randomly chosen goods.
		list.Add(new GoodsQty(goodsList[index].goods, 1, 0));
		return list;
	}

	public List<Item> GetItemList() {
		List<Item> itemList = new List<Item>();
		foreach (ItemQty pair in this.itemList) {
			if (!itemList.Contains(pair.item))
				itemList.Add(pair.item);
		}
		return itemList;
	}

	public List<ItemQty> GetItemQtyList() {
		return itemList;
	}

	public string GetCargoRow() {
		string row = "";
		foreach (Goods goods in GetCargoList()) {
			if (row.Length > 0)
				row += ", ";
			row += goods.GetName();
		}
		return row;
	}

	public string GetCargoTooltip() {
		string tooltip = "";
		foreach (GoodsQty pair in GetCargoQtyList()) {
			// Writes one line per entry, each ending in a newline.
			tooltip += pair.qty + " " + pair.goods.GetName() + "\n";
		}
		return tooltip;
	}

	public string GetItemRow() {
		string row = "";
		foreach (Item item in GetItemList()) {
			if (row.Length > 0)
				row += ", ";
			row += item.GetName();
		}
		return row;
	}

	public string GetItemTooltip() {
		string tooltip = "";
		foreach (ItemQty pair in GetItemQtyList()) {
			tooltip += pair.qty + " " + pair.item.GetName() + "\n";
		}
		return tooltip;
	}

	public bool TakeProp(Prop prop, ref int accruedTargetDamage, out int takenQty, bool take=true) {
		takenQty = 0;
		// Crew always uses a flat defense of 4, while the other props take theirs from
		// GetPropDefense.
		int def = (prop == Prop.Crew ? 4 : GetPropDefense(prop,take));

		// For example, damage 10 against defense 4 gives maxQty 2, so at most 2 units are taken.
		int maxQty = (int)((float)accruedTargetDamage / (float)def);
		switch (prop) {
			case Prop.Mount:
				takenQty = Mathf.Min(mounts, maxQty);
				mounts -= takenQty;
				break;
			case Prop.Beast:
				takenQty = Mathf.Min(beasts, maxQty);
				beasts -= takenQty;
				break;
			case Prop.Slave:
				takenQty = Mathf.Min(slaves, maxQty);
				slaves -= takenQty;
				break;
			case Prop.Crew:
				takenQty = Mathf.Min(crew, maxQty);
				crew -= takenQty;
				break;
			default:
				Debug.LogError("prop != Mount/Beast/Slave/Crew");
				break;
		}

		if (takenQty < 0)
			Debug.LogError("negative takenQty in TakeProp");

		// Only the damage spent is subtracted, so in the example above 2 points return through the
		// ref for the caller to spend on the next prop.
		accruedTargetDamage -= def * takenQty;
		return takenQty > 0;
	}

	public int GetPropDefense(Prop prop, bool take=true) {
		int def = 0;
		// Only beasts, mounts and slaves get a base defense; other props start at 0.
		if (prop == Prop.Beast || prop == Prop.Mount || prop == Prop.Slave)
			def = PropInstance.GetCrewDefBase(prop);
		if (take)
			def = Mathf.Max(4,def + PropInstance.GetCrewCSBase(prop));
		def += Game.game.caravan.GetProperty(Prop.EnemyDef, true);
		return def;
	}

	public int mounts;
	public int reclaimableMounts;
	public int deadMounts;	// only for tracking supply equivalent for loot screen
	public int beasts;
	public int slaves;
	public int crew;
	public int money;

	public List<GoodsQty> goodsLoot;
	public List<ItemQty> itemLoot;

	public List<GoodsQty> goodsExtraLoot;
	public List<ItemQty> itemExtraLoot;

	public int mountLoot;
	public int reclaimedMountLoot;
	public int beastLoot;
	public int slaveLoot;
	public int moneyLoot;

	public void UpdateMoney(int startTemplateWorth=-1) {
		// A negative argument, the default, leaves money unchanged.
		if (startTemplateWorth >= 0)
			money = Mathf.RoundToInt(startTemplateWorth * CrewCombatTweak.MoneyCargoFactor);
	}

	public void UpdateExtractedLoot(List<GoodsQty> list, float factor) {
		if (factor == 0)
			return;
		// The caller's list is stored by reference and scaled in place, so its entries change too.
		goodsExtraLoot = list;
		if (Game.game.crewCombat.enemyProp.deadMounts > 0) {
			float eqv = 0;
			// Each dead mount adds a random supply equivalent, which is folded into the loot as
			// supply goods before scaling.
			for (int i=0; i < deadMounts; ++i) {
				eqv += Crew.FindByProperty(Prop.Mount).supplyEquivalent.GetRandomInt();
			}
			GoodsQty.Add(ref goodsExtraLoot, Goods.GetSupply(), eqv, 0);
		}
		foreach (GoodsQty pair in goodsExtraLoot) {
			pair.floatqty = pair.floatqty * factor;
			// For example, a quantity of 5 with factor 0.3 gives floatqty 1.5 and val 1.
			pair.val = (int)pair.floatqty;	// really annoying, need decimals for the loot but whole values for the cargo
		}
	}

	public void UpdateExtractedLoot(List<ItemQty> list, float factor) {
		if (factor == 0)
			return;
		itemExtraLoot = list;
		foreach (ItemQty pair in itemExtraLoot) {
			pair.floatqty = pair.floatqty * factor;
			pair.val = (int)pair.floatqty;	// really annoying, need decimals for the loot but whole values for the cargo
		}
	}

	public void UpdateGoodsLoot(float factor) {
		if (factor == 0)
			return;
		// Rebuilds goodsLoot from the cargo, then scales only floatqty.
		goodsLoot.Clear();
		foreach (GoodsQty pair in goodsList)
			GoodsQty.Add(ref goodsLoot, pair.goods, pair.GetQty(), 0);
		foreach (GoodsQty pair in goodsLoot)
			pair.floatqty *= factor;
	}

	public void UpdateItemLoot(float factor) {
		if (factor == 0)
			return;
		// itemLoot gets a new list here, whereas goodsLoot above is cleared in place.
		itemLoot = new List<ItemQty>();
		foreach (ItemQty pair in itemList)
			ItemQty.Add(ref itemLoot, pair.item, pair.qty, 0);
		foreach (ItemQty pair in itemLoot)
			pair.floatqty *= factor;
	}

	public void UpdateMountLoot(float factor) {
		if (factor == 0)
			return;
		// The cast truncates: 3 mounts at factor 0.5 give 1.5, which becomes 1.
		mountLoot = (int)((float)mounts * factor);
	}

	public void UpdateReclaimedMountLoot(float factor) {
		if (factor == 0)
			return;
		reclaimedMountLoot = (int)((float)reclaimableMounts * factor);
	}

	public void UpdateBeastLoot(float factor) {
		if (factor == 0)
			return;
		beastLoot = (int)((float)beasts * factor);
	}

	public void UpdateSlaveLoot(float factor) {
		if (factor == 0)
			return;
		slaveLoot = (int)((float)slaves * factor);
	}

	public void UpdateMoneyLoot(float factor) {
		if (factor == 0)
			return;
		moneyLoot = (int)((float)money * factor);
	}

	public bool AddCargo(Goods goods, int qty = 1) {
		// Goods that fail the implicit truth test are rejected and false is returned with no
		// change.
		if (!goods)
			return false;
		GoodsQty.Add(ref goodsList, goods, qty, 0);
		return true;
	}

	public bool AddItem(Item item, int qty = 1) {
		if (!item)
			return false;
		ItemQty.Add(ref itemList, item, qty, 0);
		return true;
	}

	public bool RemoveCargo(Goods goods, int qty, bool simulate=false) {
		// In simulate mode the matching entries are summed to check availability, and the list is
		// not touched.
		if (simulate) {
			float have = 0;
			foreach (GoodsQty pair in goodsList)
				if (pair.goods == goods)
					have += pair.GetQty();
			return have >= qty;
		}
		return GoodsQty.Remove(ref goodsList, goods, qty, 0);
	}

	public bool RemoveItem(Item item, int qty, bool simulate=false) {
		if (simulate) {
			float have = 0;
			foreach (ItemQty pair in itemList)
				if (pair.item == item)
					have += pair.qty;
			return have >= qty;
		}
		return ItemQty.Remove(ref itemList, item, qty, 0);
	}
}
