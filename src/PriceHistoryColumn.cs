using TMPro;
using UnityEngine;

/// <summary>
/// One cell of a price history row: the last known price of the row's goods at the column's
/// settlement, per piece or per stack, or its difference from column 0. The "BorderHigher" and
/// "BorderLower" frames mark the sign where PriceHistoryTweak asks for it.
/// </summary>
public class PriceHistoryColumn
{
	GameObject holder;
	TextMeshProUGUI price;
	GameObject borderHigher;
	GameObject borderLower;
	Vector3 origpos;

	public PriceHistoryColumn(GameObject holder)
	{
		this.holder = holder;
		price = holder.transform.Find("Price").GetComponent<TextMeshProUGUI>();
		borderHigher = holder.transform.Find("BorderHigher").gameObject;
		borderLower = holder.transform.Find("BorderLower").gameObject;
		origpos = holder.transform.localPosition;
	}

	public void AdjustPosition(float adjust)
	{
		holder.transform.localPosition = origpos + new Vector3(adjust, 0, 0);
	}

	/// <summary>
	/// price is -1 where the settlement or its price is unknown; basePrice is column 0's price, -1
	/// when unknown, and the difference is shown only against a known one.
	/// </summary>
	public void Update(int value, int basePrice, bool difference)
	{
		borderHigher.SetActive(false);
		borderLower.SetActive(false);
		if (value < 0)
		{
			price.text = "-";
			return;
		}
		if (!difference || basePrice < 0)
		{
			price.text = Game.game.caravan.FormatMoney(value, true, false, 3, "");
			if (!PriceHistoryTweak.FullPriceBorderColored || basePrice < 0 || value == basePrice)
				return;
		}
		int diff = value - basePrice;
		// A higher price than at column 0 is green: selling there pays more.
		bool good = (diff > 0) != PriceHistoryTweak.SwapDiffPriceColors;
		if (difference && basePrice >= 0)
		{
			string color = good ? String.GreenColorize(Colorize.Paper) : String.RedColorize(Colorize.Paper);
			price.text = diff == 0 ? "0" : "<color=" + color + ">" + String.Sign(diff) + "</color>";
			if (!PriceHistoryTweak.DiffPriceBorderColored || diff == 0)
				return;
		}
		borderHigher.SetActive(good);
		borderLower.SetActive(!good);
	}
}
