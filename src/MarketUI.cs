using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The settlement's market tab: the node's products of one category (goods, equipment or faction
/// offers; goods also by category group) as rows with buy and sell buttons. Goods go through the
/// quantity dialog, or are dragged from a row onto the cargo panel; selling by drag is done on
/// the cargo panel, over productHolder. Goods prices follow the stock.
/// </summary>
public class MarketUI : BaseUI
{
	private const float rowHeight = 110f;

	/// <summary>
	/// The filters are kept between openings; ResetFilters puts them back on entering a settlement.
	/// </summary>
	private static MarketCategory activeCategory = MarketCategory.Cargo;
	private static GoodsCatGroup goodsCatGroup = GoodsCatGroup.All;

	public MarketCategory category { get { return activeCategory; } }

	public GameObject productHolder { get; private set; }
	public ButtonUI btnEquipments { get; private set; }

	private Node node;
	private GameObject rowPrefab;
	private GameObject goodsPrefab;
	private TextMeshProUGUI titleText;
	private GameObject productMask;
	private Scroller scroller;
	private ButtonUI btnGoods;
	private ButtonUI btnFactions;
	private GameObject goodsFilter;
	private List<ButtonUI> btnCatFilters = new List<ButtonUI>();
	private List<MarketBox> marketBoxes = new List<MarketBox>();

	private GoodsDrag goodsDrag;
	private GoodsBox goodsBoxDrag;

	private void Awake()
	{
		LoadResources();
		instance = gameObject;
		instance.GetComponent<CanvasGroup>().alpha = 0f;
		canvas = instance.GetComponent<Canvas>();
		tooltip = gameObject.AddComponent<Tooltip>();
		tooltip.InstanceTransform.localScale = Vector3.one;
	}

	private void Start()
	{
		FindBaseComponents(-1);
		if (!productHolder)
			FindComponents();
	}

	private void OnDisable()
	{
		game.sound.StopMarketUISFx();
	}

	private void LoadResources()
	{
		prefab = Resources.Load("Settlement/Prefab/MarketUI") as GameObject;
		rowPrefab = Resources.Load("Settlement/Prefab/MarketRow") as GameObject;
		goodsPrefab = Resources.Load("UI/Prefab/Goods") as GameObject;
	}

	protected override void FindComponents()
	{
		GameObject back = holder.transform.Find("Back").gameObject;
		titleText = back.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		productMask = back.transform.Find("ProductMask").gameObject;
		productHolder = productMask.transform.Find("Content").gameObject;
		scroller = new Scroller(canvas, productMask, -1, rowHeight, .04f, null);
		scroller.Initialize();

		btnGoods = FindCategoryButton(back, "BtnGoods", MarketCategory.Cargo, "MarketGoodsButton");
		btnEquipments = FindCategoryButton(back, "BtnEquipments", MarketCategory.Equipment, "MarketEquipmentButton");
		btnFactions = FindCategoryButton(back, "BtnFactions", MarketCategory.Faction, "MarketFactionButton");

		goodsFilter = back.transform.Find("GoodsFilter").gameObject;
		btnCatFilters.Add(FindFilterButton("ButtonCatAll", GoodsCatGroup.All, "MarketAllButton"));
		btnCatFilters.Add(FindFilterButton("ButtonCatFood", GoodsCatGroup.Foods, "MarketFoodButton"));
		btnCatFilters.Add(FindFilterButton("ButtonCatRaw", GoodsCatGroup.Raw, "MarketRawButton"));
		btnCatFilters.Add(FindFilterButton("ButtonCatMetal", GoodsCatGroup.Metals, "MarketMetalButton"));
		btnCatFilters.Add(FindFilterButton("ButtonCatCraft", GoodsCatGroup.Crafted, "MarketCraftButton"));
	}

	private ButtonUI FindCategoryButton(GameObject back, string name, MarketCategory marketCategory, string tooltipName)
	{
		ButtonUI button = back.transform.Find("Categories/" + name).GetComponent<ButtonUI>();
		button.SetToggleMode(true, "marketcategory");
		button.SetClickMethod(ClickCategory, (int)marketCategory);
		button.InitializeTooltip("market", true);
		button.UpdateTooltip(Tooltip.GetDescription(tooltipName));
		return button;
	}

	private ButtonUI FindFilterButton(string name, GoodsCatGroup group, string tooltipName)
	{
		ButtonUI button = goodsFilter.transform.Find(name).GetComponent<ButtonUI>();
		button.SetToggleMode(true, "marketfilter");
		button.SetClickMethod(ClickCatFilter, (int)group);
		button.InitializeTooltip("market", true);
		button.UpdateTooltip(Tooltip.GetDescription(tooltipName));
		return button;
	}

	public static void ResetFilters()
	{
		activeCategory = MarketCategory.Cargo;
		goodsCatGroup = GoodsCatGroup.All;
	}

	public void Init(Node node)
	{
		if (!productHolder)
			FindComponents();
		this.node = node ? node : game.caravan.curNode;
		titleText.text = this.node.GetName();
		RefreshMarket();
	}

	public override void SelectTab()
	{
		base.SelectTab();
		game.sound.MarketUISFx();
		RefreshMarket();
	}

	public bool IsTop()
	{
		return BaseUIEx.IsTop() && !Console.open && !BugReport.open;
	}

	public bool OnTop()
	{
		return BaseUIEx.IsOpenMarketUI;
	}

	#region Rules
	/// <summary>
	/// Whether the caravan can buy some of the product now. A faction's buy offer sells one stack at
	/// its reputation price; its sell offers are only sold to.
	/// </summary>
	public static bool IsBuyEnabled(MarketProduct product)
	{
		if (product == null || product.qty <= 0 || IsContrabandBlocked(product))
			return false;
		Caravan caravan = Game.game.caravan;
		switch (product.category)
		{
			case MarketCategory.Cargo:
				return product.buyPrice > 0 && caravan.GetMoney() >= product.buyPrice && caravan.cargo.GetFreeQtyForGoods(product.goods) > 0;
			case MarketCategory.Equipment:
				return product.buyPrice > 0 && caravan.GetMoney() >= product.buyPrice;
			case MarketCategory.Faction:
				return product.buy && caravan.GetMoney() >= product.sellPrice && caravan.cargo.IsAvailableSlotsForGoods(product.goods, product.goods.GetStackSize());
		}
		return false;
	}

	/// <summary>
	/// Whether the caravan has some of the product to sell here; a faction's sell offer takes one
	/// whole stack.
	/// </summary>
	public static bool IsSellEnabled(MarketProduct product)
	{
		if (product == null || product.sellPrice <= 0 || IsContrabandBlocked(product))
			return false;
		if (product.category == MarketCategory.Faction)
			return !product.buy && product.qty > 0 && product.GetCargoQty() >= product.goods.GetStackSize();
		return product.GetCargoQty() > 0;
	}

	/// <summary>
	/// A contraband value of 1 closes the settlement's market to contraband, both ways.
	/// </summary>
	private static bool IsContrabandBlocked(MarketProduct product)
	{
		return product.GetContraband() && Game.game.caravan.curNode.GetContraband() == 1;
	}

	/// <summary>
	/// Sets the goods' prices for its stock. With preview, the prices are the average over a trade
	/// of qty units (negative for buying, positive for selling), so the dialogs can show what the
	/// whole trade costs; qty int.MaxValue without preview puts the stock's prices back. With
	/// updateHistory the node's last known prices of the goods take the new prices.
	/// </summary>
	public void UpdateGoodsPrice(MarketProduct product, int qty = int.MaxValue, bool updateHistory = false, bool preview = false)
	{
		if (product == null || product.category != MarketCategory.Cargo)
			return;
		Node market = FindMarketNode(product);
		if (!market)
			return;
		int price = GetDynamicPrice(market, product, product.qty);
		// Example: buying 20 of a stock of 30 averages the prices at stocks 30 and 10.
		if (preview && qty != int.MaxValue)
			price = Mathf.RoundToInt((price + GetDynamicPrice(market, product, Mathf.Max(0, product.qty + qty))) / 2f);
		product.buyPrice = price;
		product.sellPrice = MarketTweak.GetSellPrice(price, market, product.goods.GetID(), false, product.goods.GetSourceLevelCategory(market), market.GetSettlementLevel(), false);
		if (updateHistory)
		{
			LastMarket lastMarket = market.FindLastMarket(product.goods.GetID());
			if (lastMarket != null)
				lastMarket.Refresh(game.calendar.GetDayStamp(), product.buyPrice, product.sellPrice, product.qty);
		}
	}

	private static int GetDynamicPrice(Node market, MarketProduct product, int stock)
	{
		int price = product.normalizedPrice;
		market.GetDynamicPrice(product.goods.GetID(), ref price, stock, product.defMarketRange, product.goods.GetSourceLevelCategory(market));
		return price;
	}

	/// <summary>
	/// Products are mostly the current node's, but a node refreshing its own market elsewhere (as a
	/// price refresh does) prices its products too.
	/// </summary>
	private static Node FindMarketNode(MarketProduct product)
	{
		Node curNode = Game.game.caravan.curNode;
		if (curNode && curNode.GetMarketProducts().Contains(product))
			return curNode;
		foreach (Node node in Node.GetPool())
			if (node.GetMarketProducts() != null && node.GetMarketProducts().Contains(product))
				return node;
		return null;
	}
	#endregion

	#region Rows
	/// <summary>
	/// Rebuilds the rows from the node's products, which the node keeps sorted.
	/// </summary>
	public void RefreshMarket()
	{
		if (!productHolder || !node)
			return;
		DestroyRows();
		int row = 0;
		foreach (MarketProduct product in node.GetMarketProducts())
		{
			if (product.category != activeCategory || !product.IsValid())
				continue;
			if (activeCategory == MarketCategory.Cargo && goodsCatGroup != GoodsCatGroup.All && product.goods.GetCategoryGroup() != goodsCatGroup)
				continue;
			marketBoxes.Add(CreateMarketBox(product, row++));
		}
		scroller.UpdateHeight(row * rowHeight);
		scroller.ScrollToTop(true);
		UpdateButtons();
		game.caravan.InvalidateUI();
	}

	private MarketBox CreateMarketBox(MarketProduct product, int row)
	{
		GameObject rowInstance = Instantiate(rowPrefab);
		GameObject rowHolder = rowInstance.transform.Find("Holder").gameObject;
		rowInstance.transform.SetParent(productHolder.transform);
		rowInstance.transform.localPosition = new Vector3(0, -row * rowHeight, 0);
		rowInstance.transform.localScale = Vector3.one;

		MarketBox box = new MarketBox();
		box.row = row;
		box.product = product;
		box.goodsBox = new GoodsBox();
		box.goodsBox.instance = rowInstance;
		box.goodsBox.holder = rowHolder;
		box.goodsBox.icon = rowHolder.transform.Find("Icon").gameObject;
		Game.UpdateSprite(box.goodsBox.icon.GetComponent<Image>(), product.GetIcon());
		box.title = rowHolder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		box.tradeBuy = new TradeBox(rowHolder.transform.Find("Buy").gameObject, ButtonBuy, row);
		box.tradeBuy.SetTitle("Buy");
		box.tradeSell = new TradeBox(rowHolder.transform.Find("Sell").gameObject, ButtonSell, row);
		box.tradeSell.SetTitle("Sell");
		// Faction offers go one way only.
		if (product.category == MarketCategory.Faction)
		{
			box.tradeBuy.button.transform.parent.gameObject.SetActive(product.buy);
			box.tradeSell.button.transform.parent.gameObject.SetActive(!product.buy);
		}
		box.tooltiplink = "market_row" + row;
		tooltip.AddLink("market", box.tooltiplink, "", rowInstance, box.goodsBox.icon);
		UpdateMarketBox(box);
		return box;
	}

	private void DestroyRows()
	{
		foreach (MarketBox box in marketBoxes)
		{
			tooltip.RemoveLink(box.tooltiplink);
			Destroy(box.goodsBox.instance);
		}
		marketBoxes.Clear();
	}

	private void UpdateMarketBox(MarketBox box)
	{
		MarketProduct product = box.product;
		string owned = product.GetCargoQty() > 0 ? " <size=75%>(" + product.GetCargoQty() + ")</size>" : "";
		string tooltipText;
		if (product.category == MarketCategory.Faction)
		{
			box.title.text = product.GetName() + " - " + product.faction.GetName() + owned;
			// Faction offers trade a stack at a time, paid in money and reputation.
			box.tradeBuy.price.text = game.caravan.FormatMoney(product.sellPrice, true, false, 3, "");
			box.tradeSell.price.text = game.caravan.FormatMoney(product.sellPrice, true, false, 3, "");
			tooltipText = product.goods.GetTooltip(false) + "\n" + product.goods.GetStackSize() + " per offer, " + product.qty / product.goods.GetStackSize() + " left\nReputation: -" + product.normalizedPrice;
		}
		else
		{
			box.title.text = product.GetName() + " x" + product.qty + owned;
			box.tradeBuy.price.text = game.caravan.FormatMoney(product.buyPrice, true, false, 3, "");
			box.tradeSell.price.text = game.caravan.FormatMoney(product.sellPrice, true, false, 3, "");
			tooltipText = product.category == MarketCategory.Equipment ? product.equipment.GetTooltip(true, true) : product.goods.GetTooltip(true);
		}
		box.tradeBuy.Enable(OnTop() && IsBuyEnabled(product));
		box.tradeSell.Enable(OnTop() && IsSellEnabled(product));
		if (goodsDrag == null)
			tooltip.UpdateLink(box.tooltiplink, tooltipText);
	}

	private MarketBox GetMarketBox(int row)
	{
		foreach (MarketBox box in marketBoxes)
			if (box.row == row)
				return box;
		return null;
	}

	/// <summary>
	/// The buy button of the product's row, for the tutorial's pointer; null while not listed.
	/// </summary>
	public GameObject FindProductBuyButton(Goods goods)
	{
		foreach (MarketBox box in marketBoxes)
			if (box.product.category == MarketCategory.Cargo && box.product.goods == goods)
				return box.tradeBuy.button.gameObject;
		return null;
	}

	public GameObject FindProductBuyButton(Equipment equipment)
	{
		foreach (MarketBox box in marketBoxes)
			if (box.product.category == MarketCategory.Equipment && box.product.equipment == equipment)
				return box.tradeBuy.button.gameObject;
		return null;
	}

	private bool HasFactionOffers()
	{
		foreach (MarketProduct product in node.GetMarketProducts())
			if (product.category == MarketCategory.Faction)
				return true;
		return false;
	}

	private void UpdateButtons()
	{
		btnGoods.Enable(OnTop());
		// The prologue opens the equipment list only when its tutorial gets there.
		btnEquipments.Enable(OnTop() && (!Game.IsPrologueTutorial() || Tutorial.status.equipmentMarketEnabled));
		btnFactions.Enable(OnTop() && HasFactionOffers());
		btnGoods.Select(activeCategory == MarketCategory.Cargo);
		btnEquipments.Select(activeCategory == MarketCategory.Equipment);
		btnFactions.Select(activeCategory == MarketCategory.Faction);
		goodsFilter.SetActive(activeCategory == MarketCategory.Cargo);
		GoodsCatGroup[] groups = { GoodsCatGroup.All, GoodsCatGroup.Foods, GoodsCatGroup.Raw, GoodsCatGroup.Metals, GoodsCatGroup.Crafted };
		for (int i = 0; i < btnCatFilters.Count; i++)
		{
			btnCatFilters[i].Enable(OnTop());
			btnCatFilters[i].Select(groups[i] == goodsCatGroup);
		}
	}
	#endregion

	#region Clicks
	private void ClickCategory(int value)
	{
		if (!OnTop())
			return;
		Console.ClickLog("market.Category " + (MarketCategory)value);
		game.sound.ClickSfx();
		activeCategory = (MarketCategory)value;
		if (activeCategory == MarketCategory.Faction && Game.IsVanillaTutorial())
			game.caravan.ShowTutorialMarketFactionOffers();
		RefreshMarket();
	}

	public void ButtonEquipment()
	{
		ClickCategory((int)MarketCategory.Equipment);
	}

	private void ClickCatFilter(int value)
	{
		if (!OnTop())
			return;
		Console.ClickLog("market.Filter " + (GoodsCatGroup)value);
		game.sound.ClickSfx();
		goodsCatGroup = (GoodsCatGroup)value;
		RefreshMarket();
	}

	private void ButtonBuy(int row)
	{
		MarketBox box = GetMarketBox(row);
		if (!OnTop() || box == null || !IsBuyEnabled(box.product))
			return;
		MarketProduct product = box.product;
		Console.ClickLog("market.Buy " + product.GetName());
		game.sound.ClickSfx();
		if (product.category == MarketCategory.Cargo)
		{
			GoodsDrag gd = new GoodsDrag();
			gd.marketBox = box;
			gd.qty = Mathf.Min(product.qty, product.goods.GetStackSize());
			game.caravan.OpenMarketQtyUI(gd, QtyBuyCallBack, CargoAction.Add);
		}
		else if (product.category == MarketCategory.Equipment)
			BuyEquipment(product);
		else
			TradeOffer(product);
	}

	private void ButtonSell(int row)
	{
		MarketBox box = GetMarketBox(row);
		if (!OnTop() || box == null || !IsSellEnabled(box.product))
			return;
		MarketProduct product = box.product;
		Console.ClickLog("market.Sell " + product.GetName());
		game.sound.ClickSfx();
		if (product.category == MarketCategory.Cargo)
		{
			GoodsDrag gd = new GoodsDrag();
			gd.marketBox = box;
			gd.qty = Mathf.Min(product.GetCargoQty(), product.goods.GetStackSize());
			game.caravan.OpenMarketQtyUI(gd, QtySellCallBack, CargoAction.MassSell);
		}
		else if (product.category == MarketCategory.Equipment)
		{
			// Selling gear that holds cargo may overflow it, so that waits for confirmation.
			if (game.caravan.IsCargoOverflowIfEquipmentSell(product.equipment))
				game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning"), () => SellEquipment(product));
			else
				SellEquipment(product);
		}
		else
			TradeOffer(product);
	}
	#endregion

	#region Trade
	/// <summary>
	/// Buys qty goods at the average price of the trade, into the slot when given; the stock drops
	/// by what was bought. Returns the number bought.
	/// </summary>
	private int BuyGoods(MarketProduct product, int qty, CargoSlot slot)
	{
		UpdateGoodsPrice(product, -qty, false, true);
		int bought = game.caravan.cargo.Buy(product.goods, qty, product.buyPrice, slot, true);
		product.qty -= bought;
		UpdateGoodsPrice(product);
		game.caravan.InvalidateUI();
		return bought;
	}

	/// <summary>
	/// The quantity dialog's callback for a buy button (Add) or a shift-drag (DragBuy).
	/// </summary>
	private void QtyBuyCallBack()
	{
		if (!game.caravan.marketQtyUI.IsConfirmed())
			return;
		GoodsDrag gd = game.caravan.marketQtyUI.goodsDrag;
		if (BuyGoods(gd.marketBox.product, game.caravan.marketQtyUI.GetQty(), gd.targetslot) > 0)
			game.sound.DragDropSfx();
	}

	private void QtySellCallBack()
	{
		if (!game.caravan.marketQtyUI.IsConfirmed())
			return;
		MarketProduct product = game.caravan.marketQtyUI.goodsDrag.marketBox.product;
		int qty = game.caravan.marketQtyUI.GetQty();
		UpdateGoodsPrice(product, qty, false, true);
		int sold = game.caravan.cargo.Sell(product.goods, qty, product.sellPrice);
		product.qty += sold;
		UpdateGoodsPrice(product);
		game.caravan.InvalidateUI();
	}

	private bool BuyEquipment(MarketProduct product)
	{
		if (!game.caravan.equipmentHolder.Buy(product.equipment, product.buyPrice))
			return false;
		product.qty--;
		game.caravan.InvalidateUI();
		return true;
	}

	private void SellEquipment(MarketProduct product)
	{
		if (game.caravan.equipmentHolder.Sell(product))
			product.qty++;
		game.caravan.InvalidateUI();
	}

	/// <summary>
	/// Takes one stack of a faction offer: bought on a buy offer, sold on a sell offer, at the
	/// offer's price and its reputation cost.
	/// </summary>
	private void TradeOffer(MarketProduct product)
	{
		int stack = product.goods.GetStackSize();
		int traded = product.buy
			? game.caravan.cargo.Buy(product.goods, stack, product.sellPrice, null, false, true)
			: game.caravan.cargo.Sell(product.goods, stack, product.sellPrice, null, false, true);
		if (traded == 0)
			return;
		product.qty -= stack;
		product.faction.AddReputation(-product.normalizedPrice);
		game.caravan.InvalidateUI();
	}
	#endregion

	#region Drag
	/// <summary>
	/// A goods or equipment row's icon can be dragged onto the cargo panel to buy: a stack (or as
	/// much as fits and is paid for), into the nearest free slot; with Shift the quantity dialog
	/// asks first. A drag that is not dropped there jumps back.
	/// </summary>
	private void UpdateDrag()
	{
		if (goodsDrag == null)
		{
			if (!Input.GetMouseButtonDown(0) || game.caravan.marketQtyUI)
				return;
			foreach (MarketBox box in marketBoxes)
				if (box.product.category != MarketCategory.Faction && IsBuyEnabled(box.product) && game.IsMouseOverUI(box.goodsBox.instance, box.goodsBox.icon))
				{
					StartDrag(box);
					break;
				}
			return;
		}

		GameObject dragHolder = goodsBoxDrag.holder;
		if (goodsDrag.jumpback)
		{
			dragHolder.transform.position = Game.SmoothVector(dragHolder.transform.position, goodsDrag.startholderpos, Game.jumpSmoothTime);
			if (Vector3.Distance(dragHolder.transform.position, goodsDrag.startholderpos) < 1)
				EndDrag();
			return;
		}
		if (Input.GetMouseButtonUp(0))
		{
			if (DropDrag())
				EndDrag();
			else
				goodsDrag.jumpback = true;
			return;
		}
		if (Vector3.Distance(Input.mousePosition, goodsDrag.startmousepos) > CargoUI.dragMinMoveDistance * canvas.scaleFactor)
			goodsDrag.moved = true;
		if (!goodsDrag.moved)
			return;
		dragHolder.SetActive(true);
		dragHolder.transform.position = goodsDrag.startholderpos + (Input.mousePosition - goodsDrag.startmousepos);
	}

	private void StartDrag(MarketBox box)
	{
		MarketProduct product = box.product;
		goodsDrag = new GoodsDrag();
		goodsDrag.marketBox = box;
		goodsDrag.startmousepos = Input.mousePosition;
		goodsDrag.startholderpos = box.goodsBox.icon.transform.position;
		goodsDrag.shift = Game.IsShiftKey();
		goodsDrag.qty = 1;
		if (product.category == MarketCategory.Cargo)
			goodsDrag.qty = Mathf.Max(1, Mathf.Min(product.qty, product.goods.GetStackSize(), game.caravan.cargo.GetFreeQtyForGoods(product.goods), game.caravan.GetMoney() / product.buyPrice));
		Console.ClickLog("market.Drag " + goodsDrag.qty + " " + product.GetName());

		goodsBoxDrag = CargoUI.CreateGoodsBox("market", goodsPrefab, holder, null, null, tooltip, null);
		goodsBoxDrag.empty.SetActive(false);
		goodsBoxDrag.notavail.SetActive(false);
		goodsBoxDrag.holder.SetActive(false);
		goodsBoxDrag.icon.SetActive(true);
		goodsBoxDrag.icon.GetComponent<Image>().sprite = product.GetIcon();
		goodsBoxDrag.qty.SetActive(goodsDrag.qty > 1);
		goodsBoxDrag.text.text = CargoUI.GetQtyString(goodsDrag.qty);
	}

	private void EndDrag()
	{
		if (goodsBoxDrag.instance)
			Destroy(goodsBoxDrag.instance);
		goodsDrag = null;
		goodsBoxDrag = null;
	}

	/// <summary>
	/// True when the drop bought something or opened the quantity dialog.
	/// </summary>
	private bool DropDrag()
	{
		goodsDrag.finish = true;
		CargoUI cargoUI = game.caravan.cargoUI;
		if (!goodsDrag.moved || !BaseUIEx.IsOpenCargoUI || !game.IsMouseOverUI(cargoUI.instance))
			return false;
		MarketProduct product = goodsDrag.marketBox.product;
		bool ok;
		if (product.category == MarketCategory.Equipment)
			ok = BuyEquipment(product);
		else
		{
			float shortestDistance = CargoUI.dragNearDistance * canvas.scaleFactor;
			foreach (GoodsBox box in cargoUI.goodsBoxes)
			{
				float distance = Vector3.Distance(box.holder.transform.position, goodsBoxDrag.holder.transform.position);
				if (distance < shortestDistance && Cargo.IsSlotAvailable(box.slot))
				{
					shortestDistance = distance;
					goodsDrag.targetslot = box.slot;
				}
			}
			if (goodsDrag.shift)
			{
				game.caravan.OpenMarketQtyUI(goodsDrag, QtyBuyCallBack, CargoAction.DragBuy);
				return true;
			}
			ok = BuyGoods(product, goodsDrag.qty, goodsDrag.targetslot) > 0;
		}
		if (ok)
			game.sound.DragDropSfx();
		return ok;
	}
	#endregion

	private void Update()
	{
		// Awake hides the canvas with alpha 0; the first Update shows it, once the parts are found.
		instance.GetComponent<CanvasGroup>().alpha = 1f;
		UpdateTab();
		Tooltip.ActivatePage("market", OnTop());
		if (!OnTop() || !node)
			return;
		if (game.caravan.IsNeedRefresh())
		{
			UpdateButtons();
			foreach (MarketBox box in marketBoxes)
				UpdateMarketBox(box);
		}
		if (IsTop())
		{
			scroller.Update();
			UpdateDrag();
		}
	}
}
