/// <summary>
/// The mansio product a buy or sell button was pressed for, kept while a cargo warning waits.
/// </summary>
public class TradeProduct
{
	public MansioProduct product;
	public Prop prop;

	public TradeProduct(MansioProduct product, Prop prop)
	{
		this.product = product;
		this.prop = prop;
	}
}
