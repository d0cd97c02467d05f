using System;

/// <summary>
/// The mansio's offer of one crew kind (a beast kind for mounts and beasts): stock, upkeep and
/// prices. Prop.None is the beast-kind swap, priced by MansioUI. Saved with the game.
/// </summary>
[Serializable]
public class MansioProduct
{
	public Prop prop;
	public BeastType beastType;
	public int qty;
	public int upkeep;
	public int buyPrice;
	public int sellPrice;
}
