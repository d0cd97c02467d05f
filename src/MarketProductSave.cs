using UnityEngine;

// Save /load state of MarketProduct
[System.Serializable]
public class MarketProductSave
{
	public MarketCategory category; // Category
	public string goods; // Goods
	public string equipment; // Equipment
	public int qty; // Available quantity
	public MinMax defQtyRange; // Default  quantity range
	public MinMax defMarketRange; // Default buy/sell range
	public int buyPrice; // Buy price - price to sell product to the market
	public int sellPrice; // Sell price - price to buy product from the market
	public int normalizedPrice; // Normalized price (from minrange to maxrange) which was used to defince the price at this or near to this market

	// Faction product properties
	public string faction; // Offering faction (or "" if non faction product)
	public bool buy; // Buy = true (Faction offering to buy this product), Buy = false (Fraction offering to sell). Valid for faction products only
	public int offerTier; // How good offer for player. Valid for faction products only

	// Save
	public MarketProductSave(MarketProduct product)
	{
		// Exactly one of goods and equipment is expected to be set. The unused one is saved as an
		// empty string.
		this.category = product.category;
		this.goods = product.goods ? product.goods.GetID() : "";
		this.equipment = product.equipment ? product.equipment.GetID() : "";
		this.qty = product.qty;
		this.defQtyRange = product.defQtyRange;
		this.defMarketRange = product.defMarketRange;
		this.buyPrice = product.buyPrice;
		this.sellPrice = product.sellPrice;
		// This is saved as is. A value of 0 here is read back as buyPrice on load.
		this.normalizedPrice = product.normalizedPrice;
		// An empty string marks a product that does not belong to a faction.
		this.faction = product.faction ? product.faction.GetUID() : "";
		this.buy = product.buy;
		this.offerTier = product.offerTier;
	}
}
