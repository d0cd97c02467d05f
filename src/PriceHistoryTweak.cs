/// <summary>
/// Static flags for price history features and their border colouring options.
/// </summary>
public class PriceHistoryTweak
{
	public static bool Enabled = true;
	public static bool SwapDiffPriceColors = false;
	public static bool FullPriceBorderColored = false;
	public static bool DiffPriceBorderColored = true;
}
