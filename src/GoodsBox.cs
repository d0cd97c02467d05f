/*
 * Plain data holders for UI. CampVirtualRow keeps a label with two text values, while MarketBox
 * and GoodsBox group the widgets, model objects and tooltip link id of one market row or cargo box
 * for the code that builds them.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CampVirtualRow {
	public string prop;
	public string val;
	public string val2;
	public CampVirtualRow (string prop="", string val="", string val2="") {
		this.prop = prop;
		this.val = val;
		this.val2 = val2;
	}
	/// <summary>
	/// Numbers are stored as text. Both constructors have only default parameters, so a call must
	/// pass val to choose one.
	/// </summary>
	public CampVirtualRow (string prop="", int val=0, int val2=0) {
		this.prop = prop;
		this.val = val.ToString();
		this.val2 = val2.ToString();
	}
}

public class MarketBox {
	public int row;
	public GoodsBox goodsBox;
	public TextMeshProUGUI title;
	public TradeBox tradeBuy;
	public TradeBox tradeSell;
	public MarketProduct product;
	public string tooltiplink;
}

public class GoodsBox {
	public Canvas canvas;
	public GameObject instance;
	public GameObject holder;
	public GameObject box;
	public GameObject icon;
	public GameObject empty;
	public GameObject stash;
	public GameObject filled;
	public GameObject filleddrag;
	public GameObject notavail;
	public GameObject qty;
	public TextMeshProUGUI text;
	public CargoSlot slot;
	public Image factionIcon;
	public TextMeshProUGUI factionLevel;
	public string tooltiplink;
}
