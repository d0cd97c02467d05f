using UnityEngine;

//Game market product
public class MarketProduct
{
    /// <summary>
    /// The category decides whether goods or equipment is the relevant field. The other one is
    /// normally null.
    /// </summary>
    public MarketCategory category; // Category

	public Goods goods; // Goods
	public Equipment equipment; // Equipment

    public int qty; // Available quantity
	public MinMax defQtyRange; // Default  quantity range

	public MinMax defMarketRange; // Default buy/sell range

	public int buyPrice; // Buy price - price to sell product to the market
	public int sellPrice; // Sell price - price to buy product from the market
	public int normalizedPrice; // Normalized price (from minrange to maxrange) which was used to defince the price at this or near to this market

    // Faction product properties
    // null for no faction products
	public Faction faction; // Offering faction (or null if non faction product)
    /// <summary>
    /// buy and offerTier are only meaningful when faction is set.
    /// </summary>
    public bool buy; // Buy = true (Faction offering to buy this product), Buy = false (Fraction offering to sell). Valid for faction products only
    public int offerTier; // How good offer for player. Valid for faction products only


    //Get name
    public string GetName()
    {
        string result = "?";
        // Cargo and Faction both use goods. An unknown category gives "?".
        switch (category)
        {
            case MarketCategory.Cargo:
            case MarketCategory.Faction: result = goods.GetName(); break;
            case MarketCategory.Equipment: result = equipment.GetName(); break;
        }
        return result;
    }

    // Get icon
    public Sprite GetIcon()
    {
        // Returns null for an unhandled category.
        Sprite result = null;
        switch (category)
        {
            case MarketCategory.Cargo:
            case MarketCategory.Faction: result = goods.GetIcon(); break;
            case MarketCategory.Equipment: result = equipment.GetIcon(); break;
        }
        return result;
    }

    // Get source level
    public SourceLevelCategory GetSourceLevelCategory()
    {
        // Equipment has no source level.
        switch (category)
        {
            case MarketCategory.Cargo:
            case MarketCategory.Faction: return goods.GetSourceLevelCategory();
            case MarketCategory.Equipment: return SourceLevelCategory.None;
        }
        return SourceLevelCategory.None;
    }

    // Get contraband status: true if product is contraband
    public bool GetContraband()
    {
        switch (category)
        {
            case MarketCategory.Cargo:
            case MarketCategory.Faction: return goods.contraband;
            case MarketCategory.Equipment: return false;
        }
        return false;        
	}

	// Get available slot
	public bool GetAvailSlot()
	{
		// Equipment never takes up a cargo slot, so it always counts as available.
		switch (category)
		{
			case MarketCategory.Cargo:
			case MarketCategory.Faction: return Game.game.caravan.cargo.IsAvailableSlotsForGoods(goods, 1);
			case MarketCategory.Equipment: return true;
		}
		return true;
	}


    // Get caravan current cargo quantity for the product
    public int GetCargoQty()
    {
        switch (category)
        {
            case MarketCategory.Cargo:
            case MarketCategory.Faction: return Game.game.caravan.cargo.CountGoodsQty(goods);
            // Equipment is counted as owned or not owned, so this gives only 0 or 1.
            case MarketCategory.Equipment: return Game.game.caravan.equipmentHolder.Find(equipment) ? 1 : 0;
        }
        return 0;
    }

    // Is supply
    public bool IsSupply()
    {
		// Only Cargo goods can be supply. Faction goods always return false here.
		if (category == MarketCategory.Cargo) return goods.IsSupply();
		return false;
    }

    // Is a faction product
    public bool IsFaction()
    {
        return category == MarketCategory.Faction;
    }


	// Load save
	public MarketProduct(MarketProductSave productSave)
	{
		category = productSave.category;
		// The lookups may fail. IsValid reports a missing goods or equipment item.
		goods = Goods.FindByUID(productSave.goods);
		equipment = Equipment.FindByUID(productSave.equipment);
		qty = productSave.qty;
		defQtyRange = productSave.defQtyRange;
		defMarketRange = productSave.defMarketRange;
		// A saved normalizedPrice of 0 is treated as unset and replaced by buyPrice.
		normalizedPrice = productSave.normalizedPrice == 0 ? productSave.buyPrice : productSave.normalizedPrice; // Fix old savings
		buyPrice = productSave.buyPrice;
		sellPrice = productSave.sellPrice;
		faction = Faction.FindByUID(productSave.faction);
		buy = productSave.buy;
		offerTier = productSave.offerTier;
	}

    // Make for cargo or faction
    public MarketProduct(MarketCategory category, Goods goods, int qty, MinMax defQtyRange, MinMax defMarketRange
		, int buyPrice = 0, int sellPrice = 0, int normalizedPrice = 0)
    {
        this.category = category;
        this.goods = goods;
        this.qty = qty;
        this.defQtyRange = defQtyRange;
		this.defMarketRange = defMarketRange;
        this.buyPrice = buyPrice;
        this.sellPrice = sellPrice;
		this.normalizedPrice = normalizedPrice;
    }

    // Make for  equipment
    public MarketProduct(MarketCategory category, Equipment equipment, int qty, MinMax defQtyRange, int buyPrice = 0, int sellPrice = 0)
    {
        this.category = category;
        this.equipment = equipment;
        this.qty = qty;
        this.defQtyRange = defQtyRange;
        this.buyPrice = buyPrice;
        this.sellPrice = sellPrice;
		this.normalizedPrice = buyPrice;
    }

    // Is valid
    public bool IsValid()
    {
        if ((category == MarketCategory.Cargo || category == MarketCategory.Faction) && goods == null) return false;
        if (category == MarketCategory.Equipment && equipment == null) return false;
        return true;
    }


    // Setup faction data
    public void SetFaction(Faction faction, bool buy, int offerTier)
    {
        this.faction = faction;
        this.buy = buy;
        this.offerTier = offerTier;
    }

	// Update trader market offer
	public void UpdateOffer(MinMax defQtyRange, MinMax defMarketRange, int buyPrice = 0, int sellPrice = 0, int normalizedPrice = 0)
	{
		this.defQtyRange = defQtyRange;
		this.defMarketRange = defMarketRange;
		this.buyPrice = buyPrice;
		this.sellPrice = sellPrice;
		this.normalizedPrice = normalizedPrice;
	}		
}
