/*
 * Runs a quantity-picker popup built from a prefab, in one of two modes set by the Initialize
 * overload that is called. In General mode the caller gives the bounds and receives the quantity
 * on every refresh. In Market mode the bounds come from cargo space, money, market stock or slot
 * contents, read from a GoodsDrag under a CargoAction. Each frame, Update calls Refresh, which
 * lets ESC close the popup when it is topmost and then redraws the texts and button states. Input
 * edits and button clicks change qty, clamp it through LimitQty and re-preview market prices
 * through UpdatePrices, and Kill runs the callback, resets the preview and destroys the popup.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using TMPro;

public class MarketQtyUI : MonoBehaviour
{
	public static Game game;

	private GameObject prefab;
	private GameObject instance;
	public Canvas canvas;
	public GameObject holder;

	public GoodsDrag goodsDrag;
	private int generalMinQty;
	private int generalMaxQty;
	/// <summary>
	/// Current quantity; it is 0 while the input field is empty or unparsable, and it stays out of
	/// bounds until LimitQty clamps it.
	/// </summary>
	private int qty;
	/// <summary>
	/// Per-unit price read back from the product after the preview in UpdatePrices;
	/// GetMaxQtyForPrice raises it to at least 1.
	/// </summary>
	private int price;
	private bool confirmed;
	/// <summary>
	/// Static, so every instance shares it and the stack-step toggle keeps its state from one popup
	/// to the next; FindComponents restores the button's selection from it.
	/// </summary>
	private static bool massSelected;

	private ButtonUI buttonClose;
	private ButtonUI buttonCheck;
	private ButtonUI buttonMinus;
	private ButtonUI buttonPlus;
	private ButtonUI buttonMax;
	private ButtonUI buttonMin;
	private ButtonUI buttonMass;

	private Sprite checkActive;
	private Sprite checkInactive;

	private GameObject cargoBox;
	private GameObject cargoDivider;
	private GameObject cargoIcon;
	private TMP_InputField qtyInput;
	private TextMeshProUGUI priceText;
	private TextMeshProUGUI generalText;
	private TextMeshProUGUI leftCargoText;
	private TextMeshProUGUI rightCargoText;
	private TextMeshProUGUI supplyDaysText;
	private TextMeshProUGUI fullCargoText;
	private TextMeshProUGUI titleText;

	private Action callback;
	private Action<int> updateQtyCall;
	private CargoAction cargoAction;
	private QtyType qtyType;
	
	private Tooltip tooltip;

	public bool IsMouseOver()
	{
		return game.IsMouseOverUI(instance, null);
	}

	void Awake()
	{
		LoadResources();

		// The popup starts at alpha 0 and Update sets it to 1, so the prefab stays invisible until
		// the first Update.
		instance = GameObject.Instantiate(prefab);
		instance.GetComponent<CanvasGroup>().alpha = 0f;

		canvas = instance.GetComponent<Canvas>();
		// Takes the next UI sorting order; IsTop treats the popup as topmost only while this
		// equals BaseUI.order - 1, and Kill releases it with DecreaseOrder(1).
		canvas.sortingOrder = BaseUI.GetIncrementOrder(1);

        tooltip = this.gameObject.AddComponent<Tooltip>();

		FindComponents();
	}

	void Start()
	{
		Refresh();
	}

	public void SetVisible(bool show)
	{
		instance.SetActive(show);
	}

	private void LoadResources()
	{
		string prefabPath = "UI/MarketQty/Prefab/MarketQty";
		prefab = Resources.Load(prefabPath) as GameObject;

		checkActive = Game.LoadSprite("UI/Buttons/Confirm/", "btn-confirm-active", true);
		checkInactive = Game.LoadSprite("UI/Buttons/Confirm/", "btn-confirm-inactive", true);
	}

	private void FindComponents()
	{
		holder = instance.transform.Find("Holder").gameObject;

		var back = holder.transform.Find("Back").gameObject;

		buttonClose = back.transform.Find("BtnClose").gameObject.GetComponent<ButtonUI>();
		buttonClose.SetClickMethod(ButtonClose);

		buttonCheck = back.transform.Find("BtnCheck").gameObject.GetComponent<ButtonUI>();
		buttonCheck.SetClickMethod(ButtonCheck);

		buttonMinus = back.transform.Find("BtnMinus").gameObject.GetComponent<ButtonUI>();
		buttonMinus.SetClickMethod(ButtonMinus);
		buttonMinus.InitializeTooltip("marketqty", true);

		buttonPlus = back.transform.Find("BtnPlus").gameObject.GetComponent<ButtonUI>();
		buttonPlus.SetClickMethod(ButtonPlus);
		buttonPlus.InitializeTooltip("marketqty", true);

		buttonMin = back.transform.Find("BtnMin").gameObject.GetComponent<ButtonUI>();
		buttonMin.SetClickMethod(ButtonMinQty);
		buttonMin.InitializeTooltip("marketqty", true);

		buttonMax = back.transform.Find("BtnMax").gameObject.GetComponent<ButtonUI>();
		buttonMax.SetClickMethod(ButtonMaxQty);
		buttonMax.InitializeTooltip("marketqty", true);

        buttonMass = back.transform.Find("BtnMass").gameObject.GetComponent<ButtonUI>();
        buttonMass.SetToggleMode(true, null);
        buttonMass.SetClickMethod(ButtonMass);
        buttonMass.InitializeTooltip("marketqty", true);
        buttonMass.Select(massSelected);

        cargoBox = back.transform.Find("CargoBox").gameObject;
		cargoDivider = cargoBox.transform.Find("CargoDivider").gameObject;
		cargoIcon = cargoBox.transform.Find("CargoIcon").gameObject;
		priceText = cargoBox.transform.Find("Price").gameObject.GetComponent<TextMeshProUGUI>();
		leftCargoText = cargoBox.transform.Find("LeftCargo").gameObject.GetComponent<TextMeshProUGUI>();
		rightCargoText = cargoBox.transform.Find("RightCargo").gameObject.GetComponent<TextMeshProUGUI>();
		supplyDaysText = cargoBox.transform.Find("SupplyDays").gameObject.GetComponent<TextMeshProUGUI>();
		fullCargoText = cargoBox.transform.Find("FullCargo").gameObject.GetComponent<TextMeshProUGUI>();

		titleText = back.transform.Find("Title").gameObject.GetComponent<TextMeshProUGUI>();
		generalText = back.transform.Find("GeneralText").gameObject.GetComponent<TextMeshProUGUI>();
		qtyInput = back.transform.Find("QtyInput").gameObject.GetComponent<TMP_InputField>();
		// onValueChanged has two listeners, run in the order added: InputSubmit stores the parsed
		// value, then InputOnValueChange clamps it unless the text is empty, so clearing the field
		// leaves qty at 0 until a digit is typed or the field is deselected.
		qtyInput.onSubmit.AddListener(InputSubmit);
		qtyInput.onValueChanged.AddListener(InputSubmit);
		qtyInput.onSelect.AddListener(InputOnSelect);
		qtyInput.onDeselect.AddListener(InputOnDeselect);
		qtyInput.onValueChanged.AddListener(InputOnValueChange);
		// Activates the field so typing goes straight into it without a click.
		qtyInput.ActivateInputField();
		qtyInput.placeholder.gameObject.SetActive(false);
	}

	private void InputSubmit(string text)
	{
		UpdateQtyFromText(text);
	}

	private void InputOnSelect(string text)
	{
	}

	private void InputOnDeselect(string text)
	{
		// Deselecting always clamps, which covers the empty-field case that InputOnValueChange
		// skips.
		UpdateQtyFromText(text);
		LimitQty();
	}

	private void InputOnValueChange(string text)
	{
		if (text.Length == 0)
			return;

		UpdateQtyFromText(text);
		LimitQty();
	}

	private void UpdateInputTextFromQty()
	{
		qtyInput.text = qty.ToString();
	}

	private void UpdateQtyFromText(string text)
	{
		// Text that does not parse leaves value at 0, and a negative number is flipped, so "-5"
		// gives 5. The value is stored unclamped, and only the price preview is refreshed.
		int value;
		int.TryParse(text, out value);

		if (value < 0)
			value *= -1;

		qty = value;

		UpdatePrices();
	}

	private bool IsMarketAction()
	{
		// Titles beginning with Liberate, Discipline or Butcher count as non-market: UpdatePrices
		// then does nothing, and the mass toggle no longer changes the plus and minus steps.
		if (String.Sub(titleText.text, 0, 8) == "Liberate" || 
			String.Sub(titleText.text, 0, 10) == "Discipline" ||
			String.Sub(titleText.text, 0, 7) == "Butcher")
			return false;

		return true;
	}

	/// <summary>
	/// Picks the product with the same action rules as UpdateMarketValues, then asks the market UI
	/// to preview the price for qty units and reads the resulting price back.
	/// </summary>
	private void UpdatePrices(bool reset = false)
	{
		if (!IsMarketAction())
			return;

		MarketProduct product = null;
		bool isBuy = true;
		if(cargoAction == CargoAction.DragBuy && goodsDrag.marketBox.product.category == MarketCategory.Cargo)
			product = goodsDrag.marketBox.product;
		else if(cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
		{
			product = game.caravan.curNode.FindProduct(goodsDrag.goodsBox.slot.goods);
			isBuy = false;
		}
		else if(cargoAction == CargoAction.Add || cargoAction == CargoAction.MassSell)
		{
			product = goodsDrag.marketBox.product;
			if(cargoAction == CargoAction.MassSell)
				isBuy = false;
		}

		if (product != null)
		{
			// A buy passes -qty and a sell +qty, so buying 10 gives -10; in reset mode the
			// modifier is int.MaxValue and the last argument becomes false.
			int modifier = reset ? int.MaxValue : (isBuy ? -1 : 1) * qty;
			game.caravan.marketUI.UpdateGoodsPrice(product, modifier, false, !reset);

            // Read after the preview call, so price reflects the quantity just passed in.
            price = isBuy ? product.buyPrice : product.sellPrice;
        }
	}

	private void UpdateMarketValues()
	{
		Goods goods = null;
		if (cargoAction == CargoAction.DragBuy && goodsDrag.marketBox.product.category == MarketCategory.Cargo)
			goods = goodsDrag.marketBox.product.goods;
		else if (cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
			goods = goodsDrag.goodsBox.slot.goods;
		else if (cargoAction == CargoAction.Add || cargoAction == CargoAction.MassSell)
			goods = goodsDrag.marketBox.product.goods;

		// Move, Offer and CancelOffer show no price. Otherwise qty 4 at price 25 shows the total
		// of 100 followed by the average of 25.
		if (cargoAction == CargoAction.Move ||
			cargoAction == CargoAction.Offer ||
			cargoAction == CargoAction.CancelOffer)
			priceText.text = "";
		else
			priceText.text = game.caravan.FormatMoney((qty * price), true, false, 3, "") + " (Avg " + game.caravan.FormatMoney(price, true, false, 3, "") + ")";

		bool noCargo = false;
		if (goods != null)
		{
			// Slot counts round up: qty 25 at 10 per slot needs 3 slots. Free quantity is rounded
			// the same way, so partly free room counts as a whole slot.
			int neededSlot = qty / goods.qtyPerSlot;
			if (qty % goods.qtyPerSlot > 0)
				neededSlot++;

			int freeQty = game.caravan.cargo.GetFreeQtyForGoods(goods, false);
			int freeSlot = freeQty / goods.qtyPerSlot;
			if (freeQty % goods.qtyPerSlot > 0)
				freeSlot++;

            // No free slot means a full hold; in buy actions this swaps the slot counts for the
            // full-cargo text.
            noCargo = (freeSlot == 0);
			leftCargoText.text = neededSlot.ToString();
			rightCargoText.text = freeSlot.ToString(); 

			if (goods.IsSupply())
			{
				// Each unit counts as Goods.StackOfSupply supply; the sign is + for DragBuy and
				// Add and - for every other action.
				int newSupply = qty * Goods.StackOfSupply;
                string sign = (cargoAction == CargoAction.DragBuy || cargoAction == CargoAction.Add) ? "+" : "-";
				supplyDaysText.text = "(" + sign + game.caravan.GetSupplyDays(newSupply) + " days)";
			}
			else
				supplyDaysText.text = "";
		}
		else
		{
			leftCargoText.text = "";
			rightCargoText.text = "";
			supplyDaysText.text = "";
		}

		if (cargoAction == CargoAction.DragBuy || cargoAction == CargoAction.Add)
		{
			leftCargoText.gameObject.SetActive(!noCargo);
			rightCargoText.gameObject.SetActive(!noCargo);
			fullCargoText.gameObject.SetActive(noCargo);
			supplyDaysText.gameObject.SetActive(goods != null && !noCargo);
			cargoDivider.SetActive(goods != null && !noCargo);
			cargoIcon.SetActive(goods != null && !noCargo);
		}
		else
		{
			fullCargoText.gameObject.SetActive(false);
			supplyDaysText.gameObject.SetActive(goods != null);
			cargoDivider.SetActive(goods != null);
			cargoIcon.SetActive(goods != null);
		}
	}

    public void UpdateGeneralText(string text)
    {
		generalText.text = text;
	}

	private void UpdateValues()
	{
		// In General mode updateQtyCall receives qty on every refresh, which runs every frame, so
		// the caller always sees the live value.
		if (qtyType == QtyType.Market)
			UpdateMarketValues();
		else if (qtyType == QtyType.General)
		{
			if (updateQtyCall != null)
				updateQtyCall.Invoke(qty);
		}

		// Every button needs IsTop, so nothing is clickable while another popup, the console or
		// the bug report is above this one.
		buttonClose.Enable(IsButtonCloseEnabled());
		buttonCheck.Enable(IsButtonCheckEnabled());
		buttonMinus.Enable(IsButtonMinusEnabled());
		buttonPlus.Enable(IsButtonPlusEnabled());
		buttonMin.Enable(IsButtonMinEnabled());
		buttonMax.Enable(IsButtonMaxEnabled());
        buttonMass.Enable(IsButtonMassEnabled());
    }

	private bool IsButtonCloseEnabled()
	{
		if (!IsTop())
			return false;

		return true;
	}

	/// <summary>
	/// Confirm needs qty above 0 and inside the current bounds. Because LimitQty can push qty down
	/// to a max of 0, an empty market or a full hold leaves it disabled.
	/// </summary>
	private bool IsButtonCheckEnabled()
	{
		if (!IsTop())
			return false;

		if (qty == 0)
			return false;

		if (qty < GetMinQty())
			return false;

		if (qty > GetMaxQty())
			return false;

		return true;
	}

	private bool IsButtonMinusEnabled()
	{
		if (!IsTop())
			return false;

		if (qty <= GetMinQty())
			return false;

		return true;
	}

	private bool IsButtonPlusEnabled()
	{
		if (!IsTop())
			return false;

		if (qty >= GetMaxQty())
			return false;

		return true;
	}

	private bool IsButtonMinEnabled()
	{
		if (!IsTop())
			return false;

		return true;
	}

	private bool IsButtonMaxEnabled()
	{
		if (!IsTop())
			return false;

		return true;
	}

    private bool IsButtonMassEnabled()
    {
        if (!IsTop())
            return false;

        return true;
    }

    private void ButtonMinQty()
	{
		game.sound.ClickSfx();
		qty = GetMinQty();
		LimitQty();
		UpdatePrices();

		Console.ClickLog("qty.MinQty " + qty);
	}

	private void ButtonMaxQty()
	{
		game.sound.ClickSfx();
		qty = GetMaxQty();
		LimitQty();
		UpdatePrices();

		Console.ClickLog("qty.MaxQty " + qty);
	}

	private void ButtonMass()
	{
		game.sound.ClickSfx();
		// Stores the toggle in the shared static flag, which sets the size of later plus and minus
		// steps in market actions.
		massSelected = buttonMass.IsSelected();
		UpdatePrices();

		Console.ClickLog("qty.MaxQty " + qty);
	}

	private void ButtonMinus()
	{
		int add = -1;
		// With the mass toggle on in a market action, the step becomes one whole stack down, such
		// as -10 at 10 per slot; ButtonChangeQty still replaces it when Shift is held.
		if (IsMarketAction() && massSelected)
		{
			add *= GetStackSize();
		}
		ButtonChangeQty(add);
		UpdatePrices();

		Console.ClickLog("qty.Minus " + qty);
	}

	private void ButtonPlus()
	{
		int add = 1;
		if (IsMarketAction() && massSelected)
		{
			// Rounds up to the next stack boundary: qty 7 with stack 10 adds 3 to reach 10, while
			// qty 10 adds a full 10 to reach 20.
			int mod = GetQty() % GetStackSize();
			add = GetStackSize() - mod;
		}
		ButtonChangeQty(add);
		UpdatePrices();

		Console.ClickLog("qty.Plus " + qty);
	}

	public void ShowCargoBox(bool visible)
	{
		cargoBox.SetActive(visible);
		generalText.gameObject.SetActive(!visible);
	}

	public void ShowButtonMax(bool visible)
	{
		buttonMax.Visible(visible);
	}

	public void ShowButtonMin(bool visible)
	{
		buttonMin.Visible(visible);
	}

	public void ShowButtonMass(bool visible)
	{
		buttonMass.Visible(visible);
	}

	/// <summary>
	/// In Market mode, holding Shift replaces the incoming step with a slot-aligned one, ignoring
	/// its size and keeping only its sign; the result is then clamped and the prices are
	/// re-previewed.
	/// </summary>
	private void ButtonChangeQty(int _add)
	{
        game.sound.ClickSfx();

		int add = _add;
        if (qtyType == QtyType.Market && Game.IsShiftKey())
        {
            Goods goods = null;
            if (cargoAction == CargoAction.DragBuy && goodsDrag.marketBox.product.category == MarketCategory.Cargo)
                goods = goodsDrag.marketBox.product.goods;
            else if (cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
                goods = goodsDrag.goodsBox.slot.goods;
            else if (cargoAction == CargoAction.Add || cargoAction == CargoAction.MassSell)
                goods = goodsDrag.marketBox.product.goods;

            if (goods != null)
            {
                // At 10 per slot, qty 23 goes to 30 on plus and to 20 on minus; qty 20 goes to 30
                // or to 10.
                int mod = qty % goods.qtyPerSlot;
                if (_add > 0)
                    add = mod == 0 ? goods.qtyPerSlot : goods.qtyPerSlot - mod;
                else
                    add = mod == 0 ? -goods.qtyPerSlot : -mod;
            }
        }

        qty += add;
		LimitQty();
		UpdatePrices();
    }

	/// <summary>
	/// Min is applied before max, so when the max is below the min the max wins and qty can end at
	/// 0. The field text is rewritten from qty either way.
	/// </summary>
	private void LimitQty()
	{
		if (qty < GetMinQty())
			qty = GetMinQty();

		if (qty > GetMaxQty())
			qty = GetMaxQty();

		UpdateInputTextFromQty();
	}

	private void ButtonClose()
	{
		Console.ClickLog("qty.Close");
		game.sound.ClickSfx();
        Kill(true);
    }

	private void ButtonCheck()
	{
		// The guard repeats the enable test. confirmed is set before Kill, which runs the callback
		// first, so the callback sees IsConfirmed return true.
		if (!IsButtonCheckEnabled())
			return;

		Console.ClickLog("qty.Check");
		game.sound.ClickSfx();
        confirmed = true;
        Kill(true);
	}

	void Update()
	{
		instance.GetComponent<CanvasGroup>().alpha = 1.0f;

		// The tooltip page for this popup is active only while it is topmost.
		Tooltip.ActivatePage("marketqty", IsTop());

		Refresh();
	}

	private bool IsTop()
	{
		// Topmost means this canvas holds the last order handed out and neither the console nor
		// the bug report is open.
		if (canvas.sortingOrder != BaseUI.order - 1 || Console.open || BugReport.open)
			return false;

		return true;
	}

	private void Refresh()
	{
		if (IsTop())
		{
			// ESC closes the popup like the close button, so the callback runs with confirmed
			// still false.
			if (Game.IsEscapeSafe(true, true))
			{
				Console.KeyLog("qty.ESC");
				ButtonClose();
			}
		}

		UpdateValues();
	}

	/// <summary>
	/// Refreshes the price preview first, which also updates price, then returns how many units the
	/// money covers. A price below 1 is raised to 1 so the division cannot be by zero; 100 money at
	/// price 30 gives 3.
	/// </summary>
	private int GetMaxQtyForPrice()
	{
		UpdatePrices();

		if (price < 1)
			price = 1;

		return game.caravan.GetMoney() / price;
	}

	/// <summary>
	/// Starts from the product's normalized price and lets the current node adjust it by reference,
	/// using the product's stock, market range and source level; it returns 0 when no product
	/// matches.
	/// </summary>
	private int GetNormalPrice()
	{
		MarketProduct product = null;
		if (cargoAction == CargoAction.DragBuy && goodsDrag.marketBox.product.category == MarketCategory.Cargo)
			product = goodsDrag.marketBox.product;
		else if (cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
			product = game.caravan.curNode.FindProduct(goodsDrag.goodsBox.slot.goods);
		else if (cargoAction == CargoAction.Add || cargoAction == CargoAction.MassSell)
			product = goodsDrag.marketBox.product;

		int normalPrice = 0; 
		if (product != null)
		{
			normalPrice = product.normalizedPrice;
			Node node = game.caravan.curNode;
			node.GetDynamicPrice(product.goods.GetID(), ref normalPrice, product.qty, product.defMarketRange, product.goods.GetSourceLevelCategory(node));
		}
		return normalPrice;
	}

	private Goods GetGoods()
	{
		if (goodsDrag == null)
			return null;

		// The market box wins over the goods box when both are set.
		if (goodsDrag.marketBox != null)
			return goodsDrag.marketBox.product.goods;
		else if (goodsDrag.goodsBox != null)
			return goodsDrag.goodsBox.slot.goods;

		return null;
	}

	private int GetStackSize()
	{
		var goods = GetGoods();
		// With no goods the stack size is 1, so mass steps fall back to single units.
		if (!goods)
			return 1;

		return goods.qtyPerSlot;
	}

	/// <summary>
	/// In Market mode the minimum is 1, except for a buy of cargo goods. There it drops to the
	/// smallest of free room, affordable units and market stock when that is below 1, for example 0
	/// when the hold is full.
	/// </summary>
	private int GetMinQty()
	{
		if (qtyType == QtyType.General)
			return generalMinQty;

		int minQty = 1;

		if (cargoAction == CargoAction.DragBuy || cargoAction == CargoAction.Add)
		{
			if (goodsDrag.marketBox.product.category == MarketCategory.Cargo)
			{
				Goods goods = goodsDrag.marketBox.product.goods;
				int freeQty = game.caravan.cargo.GetFreeQtyForGoods(goods, false);
				int maxByPrice = GetMaxQtyForPrice();
				int marketQty = goodsDrag.marketBox.product.qty;

				minQty = Mathf.Min(freeQty, maxByPrice, marketQty);
				if (minQty > 1)
					minQty = 1;
			}
		}
		else if (cargoAction == CargoAction.DragSell || cargoAction == CargoAction.MassSell)
		{
			if (goodsDrag.goodsBox != null)
				minQty = 1;
		}
		else if (cargoAction == CargoAction.Move && goodsDrag.goodsBox != null)
			minQty = 1;
		else if (cargoAction == CargoAction.Offer && goodsDrag.goodsBox != null)
			minQty = 1;
		else if (cargoAction == CargoAction.CancelOffer && goodsDrag.goodsBox != null)
			minQty = 1;

		return minQty;
	}

	/// <summary>
	/// Defaults to 0, so an action matching no branch, or a buy of non-cargo goods, allows nothing.
	/// A buy is capped by free room, money and stock; DragSell and MassSell by the goods held in
	/// cargo; Move, Offer and CancelOffer by the dragged slot's quantity.
	/// </summary>
	private int GetMaxQty()
	{
		if (qtyType == QtyType.General)
			return generalMaxQty;

		int maxQty = 0;
		Goods goods;

        if (cargoAction == CargoAction.DragBuy || cargoAction == CargoAction.Add)
        {
            if (goodsDrag.marketBox.product.category == MarketCategory.Cargo)
            {
                goods = goodsDrag.marketBox.product.goods;
                int freeQty = game.caravan.cargo.GetFreeQtyForGoods(goods, false);
                int maxByPrice = GetMaxQtyForPrice();
                int marketQty = goodsDrag.marketBox.product.qty;

                maxQty = Mathf.Min(freeQty, maxByPrice, marketQty);
            }
        }
        else if (cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
        {
            goods = goodsDrag.goodsBox.slot.goods;
            maxQty = game.caravan.cargo.CountGoodsQty(goods, true, false, false);
        }
        else if (cargoAction == CargoAction.MassSell)
        {
            goods = goodsDrag.marketBox.product.goods;
            maxQty = game.caravan.cargo.CountGoodsQty(goods, true, false, false);
        }
		else if (cargoAction == CargoAction.Move && goodsDrag.goodsBox != null)
			maxQty = goodsDrag.goodsBox.slot.qty;
		else if (cargoAction == CargoAction.Offer && goodsDrag.goodsBox != null)
			maxQty = goodsDrag.goodsBox.slot.qty;
		else if (cargoAction == CargoAction.CancelOffer && goodsDrag.goodsBox != null)
			maxQty = goodsDrag.goodsBox.slot.qty;

		return maxQty;
	}

	/// <summary>
	/// The bounds default to 0 and int.MaxValue, the title comes from a text template or falls back
	/// to Change Qty, and the cargo box is swapped for the general text.
	/// </summary>
	public void Initialize(Action callback, Action<int> updateQtyCall, string titleTemplate = null, int minqty = 0, int maxqty = int.MaxValue)
	{
		qtyType = QtyType.General;
		this.callback = callback;
		this.updateQtyCall = updateQtyCall;
		generalMinQty = minqty;
		generalMaxQty = maxqty;

		if (titleTemplate != null)
			titleText.text = TextTemplate.GetText(TextTemplateType.General, titleTemplate, true);
		else
			titleText.text = "Change Qty";

		UpdatePrices();
		LimitQty();
		ShowCargoBox(false);
	}

	/// <summary>
	/// The starting qty comes from the drag. For a cargo buy or a sell, the price preview is
	/// applied once here and the matching price is read back, before LimitQty clamps qty to the
	/// bounds.
	/// </summary>
	public void Initialize(GoodsDrag goodsDrag, Action callback, CargoAction cargoAction)
	{
		qtyType = QtyType.Market;
		this.goodsDrag = goodsDrag;
		this.callback = callback;
		this.cargoAction = cargoAction;

		// The template key is MarketQty followed by the action's name.
		titleText.text = TextTemplate.GetText(TextTemplateType.Market, "MarketQty" + cargoAction.ToString(), true);

		if (cargoAction == CargoAction.DragBuy || cargoAction == CargoAction.Add)
		{
			if (goodsDrag.marketBox.product.category == MarketCategory.Cargo)
			{
				qty = goodsDrag.qty;
				MarketProduct product = goodsDrag.marketBox.product;
				game.caravan.marketUI.UpdateGoodsPrice(product, -goodsDrag.qty, false, true);
				price = goodsDrag.marketBox.product.buyPrice;
			}
		}
		else if (cargoAction == CargoAction.DragSell && goodsDrag.goodsBox != null)
		{
			qty = goodsDrag.qty;
			MarketProduct product = game.caravan.curNode.FindProduct(goodsDrag.goodsBox.slot.goods);
			game.caravan.marketUI.UpdateGoodsPrice(product, goodsDrag.qty, false, true);
			price = product.sellPrice;
		}
		else if (cargoAction == CargoAction.MassSell)
		{
			if (goodsDrag != null)
				qty = goodsDrag.qty;
		}
		else if (cargoAction == CargoAction.Move && goodsDrag.goodsBox != null)
			qty = goodsDrag.qty;
		else if (cargoAction == CargoAction.Offer && goodsDrag.goodsBox != null)
			qty = goodsDrag.qty;
		else if (cargoAction == CargoAction.CancelOffer && goodsDrag.goodsBox != null)
			qty = goodsDrag.qty;

		LimitQty();
		ShowCargoBox(true);

        buttonMinus.UpdateTooltip(Tooltip.GetDescription("MarketQtyMinus"));
        buttonPlus.UpdateTooltip(Tooltip.GetDescription("MarketQtyPlus"));
        buttonMin.UpdateTooltip(Tooltip.GetDescription("MarketQtyMin"));
        buttonMax.UpdateTooltip(Tooltip.GetDescription("MarketQtyMax"));
        buttonMass.UpdateTooltip(Tooltip.GetDescription("MarketQtyMass"));
    }

	public bool IsConfirmed()
	{
		return confirmed;
	}

	public int GetQty()
	{
		return qty;
	}

	/// <summary>
	/// The callback runs first, while the popup is still intact, so it can read IsConfirmed and
	/// GetQty. Then the price preview is reset if the market UI still exists, the sorting order
	/// taken in Awake is released, both objects are destroyed and the caravan's reference is
	/// cleared.
	/// </summary>
	public void Kill(bool withCallback = true)
	{
		if (withCallback)
			callback();

		if (game.caravan.marketUI)
			UpdatePrices(true);

		Tooltip.ActivatePage("marketqty", false);

		BaseUI.DecreaseOrder(1);
		GameObject.Destroy(instance);
		GameObject.Destroy(this);
		game.caravan.InvalidateUI();
		game.caravan.marketQtyUI = null;
	}
}
