/*
 * Runs the settlement post panel. It trades crew, mounts and beasts, swaps the caravan's beast
 * type, sells rumors, offers passengers, exchanges news and opens the camp menu. Awake loads the
 * icons and hides the panel. Start or Init then calls FindComponents, which binds the rows and
 * toggles, and Init refills the stock for nodes that are not outposts. Each frame Update redraws
 * every row, but only while the panel is open and the caravan reports that a refresh is needed.
 * The static product list holds stock and prices that trades change in place, and selectBeastType
 * decides which mount and beast entries the lookups, checks and tooltips use.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class MansioUI : BaseUI
{
	/// <summary>
	/// Returns the static list itself, so callers see the same entries that trades change and that
	/// LoadSavedMansio may replace.
	/// </summary>
	public static List<MansioProduct> Products
	{
		get
		{
			return MansioUI.products;
		}
	}

	/// <summary>
	/// Order matters here: the tooltip must exist before FindComponents registers links on it.
	/// Alpha 0 keeps the panel invisible until the first Update sets it back to 1.
	/// </summary>
	private void Awake()
	{
		this.LoadResources();
		this.instance = base.gameObject;
		this.instance.GetComponent<CanvasGroup>().alpha = 0f;
		this.canvas = this.instance.GetComponent<Canvas>();
		this.tooltip = base.gameObject.AddComponent<Tooltip>();
		this.tooltip.InstanceTransform.localScale = Vector3.one;
	}

	private void Start()
	{
		this.FindBaseComponents(-1);
		this.FindComponents();
	}

	/// <summary>
	/// A null argument keeps the current stock. Otherwise the static list is replaced by the given
	/// list object, and later trades change that list.
	/// </summary>
	public static void LoadSavedMansio(List<MansioProduct> products)
	{
		if (products != null)
		{
			MansioUI.products = products;
		}
	}

	/// <summary>
	/// The list is rebuilt only when forced, when it is empty, or when the node asks for
	/// regeneration. Mount and Beast get one entry per beast type, and every other market prop gets
	/// one Unknown entry. For example, four plain crew props plus Mount and Beast give 4 + 3 + 3 =
	/// 10 entries. The swap entry comes last, so its price can be worked out from the mount and
	/// beast entries already in the list.
	/// </summary>
	public void FillMansioProducts(bool force = false)
	{
		if (!force && MansioUI.products.Count > 0 && !game.caravan.curNode.IsNeedGenerateMansioProducts())
		{
			return;
		}
		// The generation day is stamped before the list is cleared and refilled. Any early return
		// above leaves both the day and the stock unchanged.
		game.caravan.curNode.UpdateMansioGenerateDay();
		MansioUI.products.Clear();
		foreach (Prop prop in PropList.CrewMarketUI)
		{
			if (prop == Prop.Mount || prop == Prop.Beast)
			{
				this.InitCrew(prop, BeastType.Mammal);
				this.InitCrew(prop, BeastType.Reptile);
				this.InitCrew(prop, BeastType.Insectoid);
			}
			else
			{
				this.InitCrew(prop, BeastType.Unknown);
			}
		}
		this.InitCrew(Prop.None, this.selectBeastType);
	}

	/// <summary>
	/// The prefab is loaded again on every Awake, while the six sprites are static and loaded once.
	/// Unity's bool check on a destroyed sprite is false, so such a sprite gets loaded again.
	/// </summary>
	private void LoadResources()
	{
		this.prefab = (Resources.Load("Settlement/Prefab/MansioUI") as GameObject);
		if (!MansioUI.beastMammalIcon)
		{
			MansioUI.beastMammalIcon = Game.LoadSprite("Caravan/Crew/", "beast-mammal", true);
		}
		if (!MansioUI.beastReptileIcon)
		{
			MansioUI.beastReptileIcon = Game.LoadSprite("Caravan/Crew/", "beast-reptile", true);
		}
		if (!MansioUI.beastInsectoidIcon)
		{
			MansioUI.beastInsectoidIcon = Game.LoadSprite("Caravan/Crew/", "beast-insectoid", true);
		}
		if (!MansioUI.mountMammalIcon)
		{
			MansioUI.mountMammalIcon = Game.LoadSprite("Caravan/Crew/", "mount-mammal", true);
		}
		if (!MansioUI.mountReptileIcon)
		{
			MansioUI.mountReptileIcon = Game.LoadSprite("Caravan/Crew/", "mount-reptile", true);
		}
		if (!MansioUI.mountInsectoidIcon)
		{
			MansioUI.mountInsectoidIcon = Game.LoadSprite("Caravan/Crew/", "mount-insectoid", true);
		}
	}

	protected override void FindComponents()
	{
		GameObject gameObject = this.holder.transform.Find("Back").gameObject;
		this.exchangeText = gameObject.transform.Find("Exchange/ExchangeText").gameObject.GetComponent<TextMeshProUGUI>();
		this.exchangeText.text = "";
		this.btnExchangeNews = gameObject.transform.Find("Exchange/BtnExchangeNews").GetComponent<Button>();
		this.btnExchangeNewsTitle = this.btnExchangeNews.transform.GetComponentInChildren<TextMeshProUGUI>();
		this.tooltip.AddLink("mansio", "ExchangeNewsButton", "", this.tooltip.gameObject, this.btnExchangeNews.gameObject, false);
		// The listeners are added only once. Both the settle button and the rest button go to
		// ButtonSettle, which checks OnTop and the camp conditions itself.
		if (this.btnSettle == null)
		{
			this.btnSettle = gameObject.transform.Find("Settle/BtnSettle").gameObject.GetComponent<Button>();
			this.btnSettle.onClick.AddListener(delegate()
			{
				this.ButtonSettle();
			});
			this.restButton = gameObject.transform.Find("BtnRest").GetComponent<Button>();
			this.restButton.onClick.AddListener(this.ButtonSettle);
		}
		this.tooltip.AddLink("mansio", "RestButton", "", this.tooltip.gameObject, this.restButton.gameObject, true);
		this.titleText = gameObject.transform.Find("Title").gameObject.GetComponent<TextMeshProUGUI>();
		this.typeText = gameObject.transform.Find("Type").gameObject.GetComponent<TextMeshProUGUI>();
		this.locationGO = gameObject.transform.Find("LocationMask/Location").gameObject;
		if (this.crewButton == null)
		{
			this.crewButton = gameObject.transform.Find("CrewBeastFrame/BtnCrew").GetComponent<Toggle>();
			this.beastButton = gameObject.transform.Find("CrewBeastFrame/BtnBeasts").GetComponent<Toggle>();
			this.crewButton.onValueChanged.AddListener(new UnityAction<bool>(this.CrewButtonClick));
			this.beastButton.onValueChanged.AddListener(new UnityAction<bool>(this.BeastButtonClick));
			this.rumorButton = gameObject.transform.Find("RumorPassFrame/BtnRumor").GetComponent<Toggle>();
			this.passButton = gameObject.transform.Find("RumorPassFrame/BtnPass").GetComponent<Toggle>();
			this.rumorButton.onValueChanged.AddListener(new UnityAction<bool>(this.RumorButtonClick));
			this.passButton.onValueChanged.AddListener(new UnityAction<bool>(this.PassButtonClick));
		}
		this.crewHolder = gameObject.transform.Find("Crew").gameObject;
		this.beastHolder = gameObject.transform.Find("Beasts").gameObject;
		this.mountImage = this.beastHolder.transform.Find("Mounts/Icon").GetComponent<Image>();
		this.beastImage = this.beastHolder.transform.Find("Beasts/Icon").GetComponent<Image>();
		// The toggles are wired only once, because Init calls FindComponents again. The crew,
		// rumor and passenger lists below are likewise filled only once.
		if (this.btnInsectiod == null)
		{
			this.btnInsectiod = this.beastHolder.transform.Find("ButtonInsectoid").GetComponent<Toggle>();
			this.btnInsectiod.onValueChanged.AddListener(new UnityAction<bool>(this.ButtonSelectInsectoidType));
			this.tooltip.AddLink("mansio", "InsectoidButton", Tooltip.GetDescription("InsectoidButton"), this.tooltip.gameObject, this.btnInsectiod.gameObject, false);
		}
		if (this.btnMammal == null)
		{
			this.btnMammal = this.beastHolder.transform.Find("ButtonMammal").GetComponent<Toggle>();
			this.btnMammal.onValueChanged.AddListener(new UnityAction<bool>(this.ButtonSelectMammalType));
			this.tooltip.AddLink("mansio", "MammalButton", Tooltip.GetDescription("MammalButton"), this.tooltip.gameObject, this.btnMammal.gameObject, false);
		}
		if (this.btnReptile == null)
		{
			this.btnReptile = this.beastHolder.transform.Find("ButtonReptile").GetComponent<Toggle>();
			this.btnReptile.onValueChanged.AddListener(new UnityAction<bool>(this.ButtonSelectReptileType));
			this.tooltip.AddLink("mansio", "ReptileButton", Tooltip.GetDescription("ReptileButton"), this.tooltip.gameObject, this.btnReptile.gameObject, false);
		}
		// Picks a beast toggle. The caravan's own type wins if the node offers it. Otherwise the
		// first type offered, in the order Mammal, Reptile, Insectoid, is used and stored. If the
		// node offers none, selectBeastType stays at the caravan's type and no toggle is switched
		// on.
		BeastType beastType = game.caravan.GetBeastType();
		this.selectBeastType = beastType;
		if (this.IsButtonInsectoidEnabled() && this.IsButtonInsectoidVisible() && this.selectBeastType == BeastType.Insectoid)
		{
			this.btnInsectiod.isOn = true;
		}
		else if (this.IsButtonMammalEnabled() && this.IsButtonMammalVisible() && this.selectBeastType == BeastType.Mammal)
		{
			this.btnMammal.isOn = true;
		}
		else if (this.IsButtonReptileEnabled() && this.IsButtonReptileVisible() && this.selectBeastType == BeastType.Reptile)
		{
			this.btnReptile.isOn = true;
		}
		else if (this.IsButtonMammalEnabled() && this.IsButtonMammalVisible())
		{
			this.btnMammal.isOn = true;
			this.selectBeastType = BeastType.Mammal;
		}
		else if (this.IsButtonReptileEnabled() && this.IsButtonReptileVisible())
		{
			this.btnReptile.isOn = true;
			this.selectBeastType = BeastType.Reptile;
		}
		else if (this.IsButtonInsectoidEnabled() && this.IsButtonInsectoidVisible())
		{
			this.btnInsectiod.isOn = true;
			this.selectBeastType = BeastType.Insectoid;
		}
		// Each row is tied to one prop, and lookups by prop return the first match. The hire-only
		// rows pass null as the second box name. The swap row uses Prop.None, which GetProduct
		// matches to the swap entry whatever the beast type.
		if (this.mansioCrewList.Count == 0)
		{
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "slaveLink", this.instance, this.crewHolder.transform.Find("Slave").gameObject, Prop.Slave, "BuyButtonBox", "SellButtonBox", this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "workerLink", this.instance, this.crewHolder.transform.Find("Worker").gameObject, Prop.Worker, "HireButtonBox", null, this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "scoutLink", this.instance, this.crewHolder.transform.Find("Scout").gameObject, Prop.Scout, "HireButtonBox", null, this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "fighterLink", this.instance, this.crewHolder.transform.Find("Fighter").gameObject, Prop.Fighter, "HireButtonBox", null, this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "mountLink", this.instance, this.beastHolder.transform.Find("Mounts").gameObject, Prop.Mount, "BuyButtonBox", "SellButtonBox", this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "beastLink", this.instance, this.beastHolder.transform.Find("Beasts").gameObject, Prop.Beast, "BuyButtonBox", "SellButtonBox", this.MansioTradeBuyButton, this.MansioTradeSellButton));
			this.mansioCrewList.Add(new MansioCrew(this.tooltip, "swapLink", this.instance, this.beastHolder.transform.Find("Change").gameObject, Prop.None, "ChangeButtonBox", null, this.MansioTradeBuyButton, this.MansioTradeSellButton));
		}
		this.rumorHolder = gameObject.transform.Find("Rumors").gameObject;
		this.passHolder = gameObject.transform.Find("Passengers").gameObject;
		if (this.mansioRumors.Count == 0)
		{
			// Rumor rows are children named "1" upward, up to 15. Collection stops at the first
			// missing name. Each row keeps its 1-based index, which later selects
			// GetAvailRumors()[idx - 1].
			for (int i = 1; i < 16; i++)
			{
				Transform transform = this.rumorHolder.transform.Find(i.ToString());
				if (!transform)
				{
					break;
				}
				this.mansioRumors.Add(new MansioRumor(this.tooltip, "rumorLink", this.instance, transform.gameObject, "BuyButtonBox", this.BuyRumorButton, i));
			}
		}
		if (this.mansioPassengers.Count == 0)
		{
			for (int j = 1; j < 16; j++)
			{
				// Passenger rows follow the same naming and stop rule as the rumor rows. Their
				// index picks GetAvailPassengers()[idx - 1].
				Transform passengerRow = this.passHolder.transform.Find(j.ToString());
				if (!passengerRow)
				{
					break;
				}
				this.mansioPassengers.Add(new MansioPassenger(this.tooltip, "passengerLink", this.instance, passengerRow.gameObject, "BuyButtonBox", this.TakePassengerButton, j));
			}
		}
		this.SelectCrew();
		this.SelectRumor();
	}

	/// <summary>
	/// Turning these toggles on fires their click handlers when the state changes. This brings the
	/// crew and rumor lists to the front whenever the tab is selected.
	/// </summary>
	public override void SelectTab()
	{
		base.SelectTab();
		game.sound.MansioUISFx();
		this.crewButton.isOn = true;
		this.rumorButton.isOn = true;
	}

	/// <summary>
	/// Stops the ambient sound that SelectTab starts.
	/// </summary>
	private void OnDisable()
	{
		game.sound.StopMansioUISFx();
	}

	private void ButtonSelectBeastType(int _selectBeastType)
	{
		this.selectBeastType = (BeastType)_selectBeastType;
	}

	/// <summary>
	/// Toggles also report being switched off, and that event is ignored. Only the toggle that
	/// turns on sets the type.
	/// </summary>
	private void ButtonSelectMammalType(bool isOn)
	{
		if (!isOn)
		{
			return;
		}
		game.caravan.InvalidateUI();
		this.selectBeastType = BeastType.Mammal;
	}

	private void ButtonSelectReptileType(bool isOn)
	{
		if (!isOn)
		{
			return;
		}
		game.caravan.InvalidateUI();
		this.selectBeastType = BeastType.Reptile;
	}

	private void ButtonSelectInsectoidType(bool isOn)
	{
		if (!isOn)
		{
			return;
		}
		game.caravan.InvalidateUI();
		this.selectBeastType = BeastType.Insectoid;
	}

	/// <summary>
	/// A linear search that returns the first row with this prop, or null when there is none.
	/// InitCrew and UpdateMansioCrew treat null as "no row for this prop".
	/// </summary>
	private MansioCrew GetMansioCrew(Prop prop)
	{
		foreach (MansioCrew mansioCrew in this.mansioCrewList)
		{
			if (mansioCrew.prop == prop)
			{
				return mansioCrew;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the rumor row whose 1-based index matches, or null past the last row.
	/// </summary>
	private MansioRumor GetMansioRumor(int idx)
	{
		foreach (MansioRumor mansioRumor in this.mansioRumors)
		{
			if (mansioRumor.idx == idx)
			{
				return mansioRumor;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the passenger row whose 1-based index matches. CheckDestinationClick stops its scan
	/// at the first null.
	/// </summary>
	private MansioPassenger GetMansioPassenger(int idx)
	{
		foreach (MansioPassenger mansioPassenger in this.mansioPassengers)
		{
			if (mansioPassenger.idx == idx)
			{
				return mansioPassenger;
			}
		}
		return null;
	}

	/// <summary>
	/// The net price is the cost of the new type's mounts and beasts minus what the old ones sell
	/// for, with each count capped by the new type's stock. Example: 3 mounts and 2 beasts; new
	/// mount 50 minus old mount sell 30, and new beast 80 minus old beast sell 60, gives 20 × 3 +
	/// 20 × 2 = 100. When the types match the price is 0, and a negative result is possible.
	/// </summary>
	private void UpdateSwapPrice(out int swapPrice)
	{
		swapPrice = 0;
		BeastType beastType = game.caravan.GetBeastType();
		if (this.selectBeastType != beastType)
		{
			MansioProduct product_Mount = this.GetProduct(Prop.Mount, this.selectBeastType);
			MansioProduct product_Beast = this.GetProduct(Prop.Beast, this.selectBeastType);
			MansioProduct product_Mount2 = this.GetProduct(Prop.Mount, beastType);
			MansioProduct product_Beast2 = this.GetProduct(Prop.Beast, beastType);
			// If the caravan's own type has no entries, the method returns before the write below,
			// so the swap entry keeps its previous price.
			if (product_Mount2 == null || product_Beast2 == null)
			{
				return;
			}
			int beastQty = Mathf.Min(game.caravan.GetProperty(Prop.Beast, true), product_Beast.qty);
			int mountQty = Mathf.Min(game.caravan.GetProperty(Prop.Mount, true), product_Mount.qty);
			swapPrice = (product_Mount.buyPrice - product_Mount2.sellPrice) * mountQty + (product_Beast.buyPrice - product_Beast2.sellPrice) * beastQty;
		}
		// The result is also stored in the swap entry. During FillMansioProducts the swap entry is
		// not yet in the list, so only the out value is used there.
		MansioProduct product = this.GetProduct(Prop.None, BeastType.Unknown);
		if (product != null)
		{
			product.buyPrice = swapPrice;
		}
	}

	/// <summary>
	/// Props without a UI row add no product. This is why FindComponents must have built the rows
	/// before the list is filled.
	/// </summary>
	private void InitCrew(Prop prop, BeastType beastType = BeastType.Unknown)
	{
		if (this.GetMansioCrew(prop) == null)
		{
			return;
		}
		Crew crew = null;
		if (prop != Prop.None)
		{
			crew = Crew.FindByProperty(prop, beastType);
		}
		int crewQty = 0;
		int crewPrice = 0;
		int upkeep = 0;
		// Only a real crew type reads price and stock from the node. The swap entry (no crew) gets
		// quantity 0, upkeep 0 and the net swap price.
		if (crew != null)
		{
			upkeep = crew.upkeep;
			game.caravan.curNode.GetCrew(crew, prop, out crewPrice, out crewQty, beastType);
		}
		else
		{
			this.UpdateSwapPrice(out crewPrice);
		}
		// The sell price comes from the buy price and the settlement level. Mounts and beasts pass
		// true to MarketTweak, and every other prop passes false.
		MansioProduct item = new MansioProduct
		{
			prop = prop,
			beastType = beastType,
			qty = crewQty,
			upkeep = upkeep,
			buyPrice = crewPrice,
			sellPrice = ((prop == Prop.Beast || prop == Prop.Mount) ? MarketTweak.GetSellPrice(crewPrice, true, game.caravan.curNode.GetSettlementLevel()) : MarketTweak.GetSellPrice(crewPrice, false, game.caravan.curNode.GetSettlementLevel()))
		};
		MansioUI.products.Add(item);
	}

	/// <summary>
	/// The beast type is used as a filter only for Beast and Mount, and only when it is not
	/// Unknown. Otherwise the first entry with the prop is returned. For example, GetProduct(Mount,
	/// Unknown) returns whichever mount entry was added first, and GetProduct(None, anything)
	/// returns the swap entry.
	/// </summary>
	private MansioProduct GetProduct(Prop prop, BeastType beastType = BeastType.Unknown)
	{
		foreach (MansioProduct mansioProduct in MansioUI.products)
		{
			if ((prop != Prop.Beast && prop != Prop.Mount) || beastType == BeastType.Unknown || mansioProduct.beastType == beastType)
			{
				if (mansioProduct.prop == prop)
				{
					return mansioProduct;
				}
			}
		}
		return null;
	}

	/// <summary>
	/// The checks run in order and the first failing one blocks. Money and the slavery rule apply
	/// to every product, including the swap.
	/// </summary>
	private bool IsBuyProductAllowed(MansioProduct product)
	{
		if (product == null)
		{
			return false;
		}
		if (game.caravan.curNode == null)
		{
			return false;
		}
		// A swap needs all of these: the node offers a type other than the caravan's, the tweak
		// flag is on, the chosen type differs from the caravan's, and there is enough stock of the
		// chosen type. For example, 5 mounts in the caravan against a stock of 4 blocks the swap.
		// This bound also keeps SetBeastType from driving the stock below zero.
		if (product.prop == Prop.None)
		{
			if (game.caravan.curNode.GetRandomDifferentMansioBeast(game.caravan.GetBeastType()) == BeastType.Unknown)
			{
				return false;
			}
			if (!MansioTweak.BeastChangeEnabled)
			{
				return false;
			}
			if (game.caravan.GetBeastType() == this.selectBeastType)
			{
				return false;
			}
			MansioProduct newMountProduct = this.GetProduct(Prop.Mount, this.selectBeastType);
			MansioProduct newBeastProduct = this.GetProduct(Prop.Beast, this.selectBeastType);
			if (newMountProduct != null && game.caravan.GetProperty(Prop.Mount, true) > newMountProduct.qty)
			{
				return false;
			}
			if (newBeastProduct != null && game.caravan.GetProperty(Prop.Beast, true) > newBeastProduct.qty)
			{
				return false;
			}
		}
		else
		{
			// Mounts and beasts of another type can only be viewed, not bought. A regular product
			// needs stock above zero.
			if (product.prop == Prop.Mount || product.prop == Prop.Beast)
			{
				if (game.caravan.GetBeastType() != this.selectBeastType)
				{
					return false;
				}
			}
			if (product.qty == 0)
			{
				return false;
			}
		}
		if (product.buyPrice > game.caravan.GetMoney())
		{
			return false;
		}
		if (product.prop == Prop.Slave && game.caravan.curNode.GetSlavery() == 1)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The swap entry can never be sold. Mounts and beasts are sold only while the view shows the
	/// caravan's own type, and the caravan must hold at least one.
	/// </summary>
	private bool IsSellProductAllowed(MansioProduct product)
	{
		if (product == null)
		{
			return false;
		}
		if (product.prop == Prop.None)
		{
			return false;
		}
		if (product.prop == Prop.Mount || product.prop == Prop.Beast)
		{
			if (game.caravan.GetBeastType() != this.selectBeastType)
			{
				return false;
			}
		}
		if (game.caravan.GetProperty(product.prop, true) == 0)
		{
			return false;
		}
		if (product.prop == Prop.Slave && game.caravan.curNode.GetSlavery() == 1)
		{
			return false;
		}
		return true;
	}

	/// <summary>
	/// The swap tooltip shows the sell side and the buy side separately, with the same capped
	/// counts as UpdateSwapPrice, so their difference is the price on the button. For other props,
	/// text appears only when buying is blocked.
	/// </summary>
	private string GetBuyTooltip(MansioProduct product, Prop prop, bool enabled)
	{
		string text = "";
		if (prop == Prop.None)
		{
			MansioProduct newMountProduct = this.GetProduct(Prop.Mount, this.selectBeastType);
			MansioProduct newBeastProduct = this.GetProduct(Prop.Beast, this.selectBeastType);
			BeastType beastType = game.caravan.GetBeastType();
			if (enabled)
			{
				MansioProduct oldMountProduct = this.GetProduct(Prop.Mount, beastType);
				MansioProduct oldBeastProduct = this.GetProduct(Prop.Beast, beastType);
				text += "Swap from " + beastType.ToString() + " to " + this.selectBeastType.ToString() + " Beast Type\n\n";
				int beastQty = Mathf.Min(game.caravan.GetProperty(Prop.Beast, true), newBeastProduct.qty);
				int mountQty = Mathf.Min(game.caravan.GetProperty(Prop.Mount, true), newMountProduct.qty);
				text = text + "Sell price: " + game.caravan.FormatMoneyTwoCoins((oldMountProduct.sellPrice * mountQty + oldBeastProduct.sellPrice * beastQty), 2) + "\n";
				text = text + "Buy price: " + game.caravan.FormatMoneyTwoCoins((newMountProduct.buyPrice * mountQty + newBeastProduct.buyPrice * beastQty), 2) + "\n";
			}
			else
			{
				// Reasons are added one after another, so a blocked swap can list money and both
				// stock shortfalls together.
				text += "Swap not available.\n\n";
				if (beastType == this.selectBeastType)
				{
					text += "Current Beast Type\n";
				}
				else
				{
					if (product.buyPrice > game.caravan.GetMoney())
					{
						text += "Not enough money\n";
					}
					if (newMountProduct != null && game.caravan.GetProperty(Prop.Mount, true) > newMountProduct.qty)
					{
						text = text + "Not enough Mounts to swap (" + newMountProduct.qty.ToString() + " vs " + game.caravan.GetProperty(Prop.Mount, true).ToString() + " in your comitatus)\n";
					}
					if (newBeastProduct != null && game.caravan.GetProperty(Prop.Beast, true) > newBeastProduct.qty)
					{
						text = text + "Not enough Beasts to swap (" + newBeastProduct.qty.ToString() + " vs " + game.caravan.GetProperty(Prop.Beast, true).ToString() + " in your comitatus)\n";
					}
				}
			}
		}
		else if (!enabled)
		{
			if (prop == Prop.Beast || prop == Prop.Mount)
			{
				if (this.selectBeastType != game.caravan.GetBeastType())
				{
					text += Tooltip.GetDescription("MansioDifferentBeastType");
				}
			}
			else if (product.prop == Prop.Slave && game.caravan.curNode.GetSlavery() == 1)
			{
				text += Tooltip.GetDescription("MansioNoSlaves");
			}
			else
			{
				text += ((product != null && product.qty == 0) ? "Not available at the moment" : "Not enough money");
			}
		}
		return text;
	}

	/// <summary>
	/// Gives text only when selling is blocked. The order of reasons matches IsSellProductAllowed,
	/// except that the holding check appears as the final fallback.
	/// </summary>
	private string GetSellTooltip(Prop prop, bool enabled)
	{
		string text = "";
		if (!enabled)
		{
			if (prop == Prop.Beast || prop == Prop.Mount)
			{
				if (this.selectBeastType != game.caravan.GetBeastType())
				{
					text += Tooltip.GetDescription("MansioDifferentBeastType");
				}
			}
			else if (prop == Prop.Slave && game.caravan.curNode.GetSlavery() == 1)
			{
				text += Tooltip.GetDescription("MansioNoSlaves");
			}
			else
			{
				text += "You do not have any";
			}
		}
		return text;
	}

	/// <summary>
	/// Refreshes one row from its product. For props other than Beast and Mount, the selected beast
	/// type has no effect on which entry is found.
	/// </summary>
	private void UpdateMansioCrew(Prop prop)
	{
		MansioCrew mansioCrew = this.GetMansioCrew(prop);
		if (mansioCrew == null)
		{
			return;
		}
		MansioProduct product = this.GetProduct(prop, this.selectBeastType);
		if (product == null)
		{
			return;
		}
		// The swap price is worked out again here so that the button follows changes in the
		// caravan's counts and money since the list was built.
		if (prop == Prop.None)
		{
			int swapPrice;
			this.UpdateSwapPrice(out swapPrice);
		}
		if (prop == Prop.Beast)
		{
			switch (this.selectBeastType)
			{
			case BeastType.Mammal:
				Game.UpdateSprite(this.beastImage, MansioUI.beastMammalIcon, false, false, 1f);
				break;
			case BeastType.Reptile:
				Game.UpdateSprite(this.beastImage, MansioUI.beastReptileIcon, false, false, 1f);
				break;
			case BeastType.Insectoid:
				Game.UpdateSprite(this.beastImage, MansioUI.beastInsectoidIcon, false, false, 1f);
				break;
			}
		}
		else if (prop == Prop.Mount)
		{
			switch (this.selectBeastType)
			{
			case BeastType.Mammal:
				Game.UpdateSprite(this.mountImage, MansioUI.mountMammalIcon, false, false, 1f);
				break;
			case BeastType.Reptile:
				Game.UpdateSprite(this.mountImage, MansioUI.mountReptileIcon, false, false, 1f);
				break;
			case BeastType.Insectoid:
				Game.UpdateSprite(this.mountImage, MansioUI.mountInsectoidIcon, false, false, 1f);
				break;
			}
		}
		bool buyAllowed = this.IsBuyProductAllowed(product);
		bool sellAllowed = this.IsSellProductAllowed(product);
		if (mansioCrew.qty)
		{
			mansioCrew.qty.text = product.qty.ToString();
		}
		if (mansioCrew.upkeep)
		{
			mansioCrew.upkeep.text = "Upkeep " + game.caravan.FormatMoneySingle(product.upkeep);
		}
		if (mansioCrew.trade1 != null)
		{
			string text = "";
			// Prices below -9999 are rounded to whole hundreds, and the rounded value is written
			// back into the product. Example: -12345 / 100 = -123.45, which rounds to -123, giving
			// -12300. In either branch the minus sign is moved to the front of the formatted
			// string.
			if (product.buyPrice < -9999)
			{
				product.buyPrice = Mathf.RoundToInt((float)product.buyPrice / 100f) * 100;
				text = game.caravan.FormatMoney(product.buyPrice, false, false, 3, "");
				if (text.Contains("-"))
				{
					text = text.Replace("-", "");
					text = "-" + text;
				}
				mansioCrew.trade1.price.text = text;
			}
			else
			{
				text = game.caravan.FormatMoneyTwoCoins(product.buyPrice, 2);
				if (text.Contains("-"))
				{
					text = text.Replace("-", "");
					text = "-" + text;
				}
				mansioCrew.trade1.price.text = text;
			}
			// The layout is rebuilt right after the text changes, so the box fits the new price
			// width in the same frame.
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)mansioCrew.trade1.price.transform.parent);
			mansioCrew.trade1.Enable(buyAllowed, 0);
			// Hire-only rows have no second box, so their sell state is index 1 of the first box.
			if (mansioCrew.trade2 == null)
			{
				mansioCrew.trade1.Enable(sellAllowed, 1);
			}
			mansioCrew.trade1.UpdateTooltip(this.GetBuyTooltip(product, prop, buyAllowed));
		}
		if (mansioCrew.stats != null)
		{
			mansioCrew.stats.text = this.FormatCrewStats(product, prop);
			// The stat text is registered as a tooltip source. Update clears these sources before
			// rebuilding the rows, so they do not pile up.
			this.tooltip.AddSourceText(mansioCrew.stats);
		}
		if (mansioCrew.trade2 != null)
		{
			mansioCrew.trade2.price.text = game.caravan.FormatMoneyTwoCoins(product.sellPrice, 2);
			mansioCrew.trade2.Enable(sellAllowed, 0);
			LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)mansioCrew.trade2.price.transform.parent);
			mansioCrew.trade2.UpdateTooltip(this.GetSellTooltip(prop, sellAllowed));
		}
	}

	/// <summary>
	/// Change is val2 minus val. It shows green when it rises, or when it falls if swapColors is
	/// set, for stats where lower is better. Example: val 10, val2 8 with swapColors gives change
	/// -2 shown in green. A zero change gives an empty sign text. The link's tooltip is registered
	/// again on every call.
	/// </summary>
	private string GetStatBlock(string linkid, Prop prop, int indent, int spriteidx, string tooltipstat, int val, int val2, bool swapColors = false)
	{
		string result = "";
		int change = val2 - val;
		bool improved;
		if (swapColors)
		{
			improved = (change < 0);
		}
		else
		{
			improved = (change > 0);
		}
		int signIndent = indent + 20;
		string changeColor = improved ? String.GreenColorize(Colorize.Paper) : String.RedColorize(Colorize.Paper);
		string changeText = (change != 0) ? String.Sign(change, false) : "";
		int sizePercent = 100;
		if (spriteidx == 13)
		{
			sizePercent = 75;
		}
		else if (spriteidx == 26)
		{
			sizePercent = 120;
		}
		else if (spriteidx == 41)
		{
			sizePercent = 85;
		}
		result = result + "<link=" + linkid + ">";
		result = result + "<indent=" + indent.ToString() + "%><size=" + sizePercent.ToString() + "%><sprite=\"icon_collector\" index=" + spriteidx.ToString() + "></size>" + val.ToString() + "</indent>";
		result = result + "<indent=" + signIndent.ToString() + "%><color=" + changeColor + ">" + changeText + "</color></indent>";
		result += "</link>";
		this.tooltip.AddLink("mansio", linkid, this.GetStatTooltip(prop, tooltipstat, val.ToString(), val2.ToString(), change.ToString()), null, null, false);
		return result;
	}

	private string GetStatBlock(string linkid, Prop prop, int indent, int spriteidx, string tooltipstat, float val, float val2, bool swapColors = false)
	{
		string result = "";
		// The change is rounded to one decimal with Math.Round's default to-even rule. Example:
		// 1.25 - 1.0 = 0.25, which becomes 0.2. Only sprite 41 is resized in this overload.
		float change = (float)Math.Round((double)(val2 - val), 1);
		bool improved;
		if (swapColors)
		{
			improved = (change < 0f);
		}
		else
		{
			improved = (change > 0f);
		}
		int signIndent = indent + 20;
		string changeColor = improved ? String.GreenColorize(Colorize.Paper) : String.RedColorize(Colorize.Paper);
		string changeText = (change != 0f) ? String.Sign(change, false, 2) : "";
		int sizePercent = 100;
		if (spriteidx == 41)
		{
			sizePercent = 80;
		}
		result += "<link=" + linkid + ">";
		result = result + "<indent=" + indent.ToString() + "%><size=" + sizePercent.ToString() + "%><sprite=\"icon_collector\" index=" + spriteidx.ToString() + "></size>" + val.ToString() + "</indent>";
		result = result + "<indent=" + signIndent.ToString() + "%><color=" + changeColor + ">" + changeText + "</color></indent>";
		result += "</link>";
		this.tooltip.AddLink("mansio", linkid, this.GetStatTooltip(prop, tooltipstat, val.ToString(), val2.ToString(), change.ToString()), null, null, false);
		return result;
	}

	/// <summary>
	/// Returns "?" when the caravan has no instance of the prop, so no tooltip can be built.
	/// </summary>
	private string GetStatTooltip(Prop prop, string tooltipstat, string v1, string v2, string change)
	{
		PropInstance propInstance = game.caravan.FindProperty(prop);
		if (propInstance == null)
		{
			return "?";
		}
		return propInstance.GetTooltip(0, false, false, false) + "\n" + tooltipstat + "\nvalue:" + v1 + "\nchange:" + change;
	}

	/// <summary>
	/// Compares the Unknown-type crew with the crew of the selected beast type in three lines, at
	/// column indents of 0, 33 and 66 percent. The link ids end in the prop name, so each row's
	/// seven links stay separate. Workforce need and consumption are the two stats where a drop
	/// shows green.
	/// </summary>
	private string FormatCrewStats(MansioProduct product, Prop prop)
	{
		string text = "";
		int leftIndent = 0;
		int middleIndent = 33;
		int rightIndent = 66;
		Crew crew = Crew.FindByProperty(prop, BeastType.Unknown);
		Crew crew2 = Crew.FindByProperty(prop, this.selectBeastType);
		int movementBase = crew.movementBase;
		int marchBase = crew.marchBase;
		int cargo = crew.cargo;
		float workforceNeed = crew.workforceNeed;
		int consumption = crew.consumption;
		int combatStrength = crew.combatStrength;
		int defense = crew.defense;
		int movementBase2 = crew2.movementBase;
		int marchBase2 = crew2.marchBase;
		int cargo2 = crew2.cargo;
		float workforceNeed2 = crew2.workforceNeed;
		int consumption2 = crew2.consumption;
		int combatStrength2 = crew2.combatStrength;
		int defense2 = crew2.defense;
		return text + this.GetStatBlock("link1" + prop.ToString(), prop, leftIndent, 50, "Movement points", movementBase, movementBase2, false) + this.GetStatBlock("link2" + prop.ToString(), prop, middleIndent, 51, "March points", marchBase, marchBase2, false) + "\n"
			+ this.GetStatBlock("link3" + prop.ToString(), prop, leftIndent, 26, "Cargo", cargo, cargo2, false) + this.GetStatBlock("link4" + prop.ToString(), prop, middleIndent, 19, "Workforce Need", workforceNeed, workforceNeed2, true)
			+ this.GetStatBlock("link5" + prop.ToString(), prop, rightIndent, 41, "Consumption", consumption, consumption2, true) + "\n"
			+ this.GetStatBlock("link6" + prop.ToString(), prop, leftIndent, 13, "Combat Strength", combatStrength, combatStrength2, false) + this.GetStatBlock("link7" + prop.ToString(), prop, middleIndent, 47, "Combat Defense", defense, defense2, false) + "\n";
	}

	/// <summary>
	/// Buying is allowed when the money is at least the price.
	/// </summary>
	private bool CanBuyRumor(Rumor rumor)
	{
		return game.caravan.GetMoney() >= rumor.GetPrice();
	}

	/// <summary>
	/// Returns true for any passenger, so every shown passenger row is enabled.
	/// </summary>
	private bool CanTakePassenger(Passenger passenger)
	{
		return true;
	}

	/// <summary>
	/// Rows beyond the list of available rumors are hidden. For example, with 3 rumors, rows 1 to 3
	/// show and rows 4 to 15 are hidden.
	/// </summary>
	private void UpdateMansioRumor(int idx)
	{
		MansioRumor mansioRumor = this.GetMansioRumor(idx);
		if (mansioRumor == null)
		{
			return;
		}
		List<Rumor> availRumors = game.caravan.curNode.GetAvailRumors();
		Rumor rumor = (idx <= availRumors.Count) ? availRumors[idx - 1] : null;
		if (rumor == null)
		{
			mansioRumor.holder.SetActive(false);
			return;
		}
		mansioRumor.holder.SetActive(true);
		mansioRumor.trade.price.text = game.caravan.FormatMoneySingle(rumor.GetPrice());
		mansioRumor.trade.Enable(this.CanBuyRumor(rumor), 0);
		mansioRumor.name.text = rumor.GetTitle();
		mansioRumor.description.text = Game.FormatText(rumor.GetShortDescription(), false);
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)mansioRumor.trade.price.transform.parent);
	}

	/// <summary>
	/// Acts only when the panel is on top and the mouse is over the passenger list. It scans the
	/// rows for a hovered link that splits on '_' into exactly three parts, the first being "dest",
	/// and opens the chart at the third part. A name that contains '_' splits into more parts and
	/// is ignored. Only the first match is handled.
	/// </summary>
	private void CheckDestinationClick()
	{
		if (!this.IsTop())
		{
			return;
		}
		if (!Game.IsMouseOverObjectRect(this.canvas, this.passHolder, 1f))
		{
			return;
		}
		for (int i = 1; i < 16; i++)
		{
			MansioPassenger mansioPassenger = this.GetMansioPassenger(i);
			if (mansioPassenger == null)
			{
				break;
			}
			string hoverLink = RichText.GetHoverLink(mansioPassenger.description);
			if (hoverLink.Length != 0)
			{
				string[] linkParts = hoverLink.Split('_');
				if (linkParts.Length == 3 && linkParts[0] == "dest")
				{
					string nodeName = linkParts[2];
					game.sound.ClickSfx();
					List<Passenger> availPassengers = game.caravan.curNode.GetAvailPassengers();
					Passenger passenger = (i <= availPassengers.Count) ? availPassengers[i - 1] : null;
					game.caravan.OpenChartNode(nodeName, null, passenger);
					return;
				}
			}
		}
	}

	/// <summary>
	/// Same 1-based row rule as the rumors. The price text is cleared because taking a passenger
	/// shows no price.
	/// </summary>
	private void UpdateMansioPassenger(int idx)
	{
		MansioPassenger mansioPassenger = this.GetMansioPassenger(idx);
		if (mansioPassenger == null)
		{
			return;
		}
		List<Passenger> availPassengers = game.caravan.curNode.GetAvailPassengers();
		Passenger passenger = (idx <= availPassengers.Count) ? availPassengers[idx - 1] : null;
		if (passenger == null)
		{
			mansioPassenger.holder.SetActive(false);
			return;
		}
		mansioPassenger.holder.SetActive(true);
		mansioPassenger.trade.price.text = "";
		mansioPassenger.trade.Enable(this.CanTakePassenger(passenger), 0);
		mansioPassenger.name.text = passenger.GetTopLine();
		mansioPassenger.description.text = passenger.GetBottomLine(idx);
		LayoutRebuilder.ForceRebuildLayoutImmediate((RectTransform)mansioPassenger.trade.price.transform.parent);
	}

	/// <summary>
	/// tradeProduct is stored before any confirmation, because the message box later calls
	/// SetBeastType or BuyCrew without arguments and they read it. Declining the cargo warning
	/// leaves the stock and money untouched.
	/// </summary>
	private void MansioTradeBuyButton(Prop prop)
	{
		if (!this.OnTop())
		{
			return;
		}
		MansioProduct product = this.GetProduct(prop, this.selectBeastType);
		if (product == null)
		{
			return;
		}
		if (!this.IsBuyProductAllowed(product))
		{
			return;
		}
		Console.ClickLog("mansio.Buy " + prop.ToString());
		game.sound.ClickSfx();
		this.tradeProduct = new TradeProduct(product, prop);
		if (prop == Prop.None)
		{
			if (game.caravan.IsCargoOverflowIfChangeCrewMember(Prop.None, game.caravan.curNode.GetRandomDifferentMansioBeast(game.caravan.GetBeastType()), 0))
			{
				game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning", true), this.SetBeastType, null, "");
				return;
			}
			this.SetBeastType();
			game.caravan.InvalidateUI();
			return;
		}
		else
		{
			if (game.caravan.IsCargoOverflowIfChangeCrewMember(prop, BeastType.Unknown, 1))
			{
				game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning", true), this.BuyCrew, null, "");
				return;
			}
			this.BuyCrew();
			return;
		}
	}

	/// <summary>
	/// The caravan's mounts and beasts come out of the chosen type's stock and go back into the old
	/// type's stock. For example, with 3 mounts, a new-type stock of 5 becomes 2 and an old-type
	/// stock of 1 becomes 4. The charge is the net swap price stored in the swap entry.
	/// </summary>
	private void SetBeastType()
	{
		BeastType beastType = game.caravan.GetBeastType();
		MansioProduct newMountProduct = this.GetProduct(Prop.Mount, this.selectBeastType);
		MansioProduct newBeastProduct = this.GetProduct(Prop.Beast, this.selectBeastType);
		MansioProduct oldMountProduct = this.GetProduct(Prop.Mount, beastType);
		MansioProduct oldBeastProduct = this.GetProduct(Prop.Beast, beastType);
		int beastQty = game.caravan.GetProperty(Prop.Beast, true);
		int mountQty = game.caravan.GetProperty(Prop.Mount, true);
		newMountProduct.qty -= mountQty;
		oldMountProduct.qty += mountQty;
		newBeastProduct.qty -= beastQty;
		oldBeastProduct.qty += beastQty;
		game.caravan.SetBeastType(this.selectBeastType, false, false);
		game.caravan.AddMoney(-this.tradeProduct.product.buyPrice, true);
	}

	/// <summary>
	/// Shift buys up to 10, capped by stock and by how many whole units the money covers. Example:
	/// money 250, price 30, stock 7 gives min(min(10, 7), 250 / 30 = 8) = 7. Stock and money then
	/// change by the count AddCrew reports as actually added.
	/// </summary>
	private void BuyCrew()
	{
		if (this.tradeProduct.prop == Prop.Slave)
		{
			game.caravan.SlaveTradeAction(false);
		}
		int buyQty = 1;
		if (Game.IsShiftKey())
		{
			buyQty = Mathf.Min(Mathf.Min(10, this.tradeProduct.product.qty), game.caravan.GetProperty(Prop.Money, true) / this.tradeProduct.product.buyPrice);
		}
		int addedQty = game.caravan.AddCrew(this.tradeProduct.prop, buyQty, false, false, 0, 0, false);
		this.tradeProduct.product.qty -= addedQty;
		game.caravan.AddMoney(-this.tradeProduct.product.buyPrice * addedQty, true);
	}

	private void SellCrew()
	{
		if (this.tradeProduct.prop == Prop.Slave)
		{
			game.caravan.SlaveTradeAction(true);
		}
		// Selling takes 1, or 10 with Shift, never more than the caravan holds. AddCrew gets a
		// negative count and returns the size of the change. So soldQty is zero or positive here.
		int sellQty = Mathf.Min((!Game.IsShiftKey()) ? 1 : 10, game.caravan.GetProperty(this.tradeProduct.prop, true));
		int soldQty = game.caravan.AddCrew(this.tradeProduct.prop, -sellQty, false, false, 0, 0, false);
		// Only the props listed in HasSellingValue pay money, so dismissing workers, scouts or
		// fighters pays nothing, but the units still go back into the post's stock below.
		if (this.HasSellingValue(this.tradeProduct.prop))
		{
			game.caravan.AddMoney(this.tradeProduct.product.sellPrice * soldQty, true);
		}
		// soldQty is not negative here, so adding it raises the post's stock by the number sold. The
		// quantity shown and the buy limits read this same product object.
		this.tradeProduct.product.qty += soldQty;
	}

	/// <summary>
	/// The swap entry has no sell action. The flag on CargoUI is set only on this path, just before
	/// the cargo warning box opens.
	/// </summary>
	private void MansioTradeSellButton(Prop prop)
	{
		if (!this.OnTop())
		{
			return;
		}
		if (prop == Prop.None)
		{
			return;
		}
		MansioProduct product = this.GetProduct(prop, this.selectBeastType);
		if (product == null)
		{
			return;
		}
		if (!this.IsSellProductAllowed(product))
		{
			return;
		}
		Console.ClickLog("mansio.Sell " + prop.ToString());
		game.sound.ClickSfx();
		this.tradeProduct = new TradeProduct(product, prop);
		if (game.caravan.IsCargoOverflowIfChangeCrewMember(prop, BeastType.Unknown, -1))
		{
			CargoUI.ThrowOutWasUserInitiated = true;
			game.caravan.OpenMessageBoxUI(TextTemplate.GetText(TextTemplateType.General, "CargoThrowOutWarning", true), this.SellCrew, null, "");
			return;
		}
		this.SellCrew();
	}

	/// <summary>
	/// These props pay their sell price when removed. Any other prop gives no money.
	/// </summary>
	private bool HasSellingValue(Prop prop)
	{
		return prop == Prop.Beast || prop == Prop.Mount || prop == Prop.Slave || prop == Prop.Money || prop == Prop.Equipment;
	}

	/// <summary>
	/// All four tab handlers ignore the switch-off event and ignore clicks while the panel is not
	/// open, so each real tab change shows its list once.
	/// </summary>
	private void CrewButtonClick(bool isOn)
	{
		if (!this.OnTop())
		{
			return;
		}
		if (!isOn)
		{
			return;
		}
		Console.ClickLog("mansio.CrewButtonClick");
		game.sound.ClickSfx();
		this.SelectCrew();
	}

	private void BeastButtonClick(bool isOn)
	{
		if (!this.OnTop())
		{
			return;
		}
		if (!isOn)
		{
			return;
		}
		Console.ClickLog("mansio.BeastButtonClick");
		game.sound.ClickSfx();
		this.SelectBeast();
	}

	private void RumorButtonClick(bool isOn)
	{
		if (!this.OnTop())
		{
			return;
		}
		if (!isOn)
		{
			return;
		}
		Console.ClickLog("mansio.RumorButtonClick");
		game.sound.ClickSfx();
		this.SelectRumor();
	}

	private void PassButtonClick(bool isOn)
	{
		if (!this.OnTop())
		{
			return;
		}
		if (!isOn)
		{
			return;
		}
		Console.ClickLog("mansio.PassButtonClick");
		game.sound.ClickSfx();
		this.SelectPassenger();
	}

	/// <summary>
	/// Switching the toggle on fires CrewButtonClick, which calls this method again. The toggle is
	/// already on by then, so the second call does not recurse.
	/// </summary>
	private void SelectCrew()
	{
		this.crewHolder.SetActive(true);
		this.beastHolder.SetActive(false);
		if (!this.crewButton.isOn)
		{
			this.crewButton.isOn = true;
		}
	}

	/// <summary>
	/// Uses the same type-picking rule as FindComponents, so opening the beast list reselects an
	/// offered type when the stored one is not available here.
	/// </summary>
	private void SelectBeast()
	{
		this.beastHolder.SetActive(true);
		this.crewHolder.SetActive(false);
		if (this.IsButtonInsectoidEnabled() && this.IsButtonInsectoidVisible() && this.selectBeastType == BeastType.Insectoid)
		{
			this.btnInsectiod.isOn = true;
		}
		else if (this.IsButtonMammalEnabled() && this.IsButtonMammalVisible() && this.selectBeastType == BeastType.Mammal)
		{
			this.btnMammal.isOn = true;
		}
		else if (this.IsButtonReptileEnabled() && this.IsButtonReptileVisible() && this.selectBeastType == BeastType.Reptile)
		{
			this.btnReptile.isOn = true;
		}
		else if (this.IsButtonMammalEnabled() && this.IsButtonMammalVisible())
		{
			this.btnMammal.isOn = true;
			this.selectBeastType = BeastType.Mammal;
		}
		else if (this.IsButtonReptileEnabled() && this.IsButtonReptileVisible())
		{
			this.btnReptile.isOn = true;
			this.selectBeastType = BeastType.Reptile;
		}
		else if (this.IsButtonInsectoidEnabled() && this.IsButtonInsectoidVisible())
		{
			this.btnInsectiod.isOn = true;
			this.selectBeastType = BeastType.Insectoid;
		}
		if (!this.beastButton.isOn)
		{
			this.beastButton.isOn = true;
		}
	}

	private void SelectRumor()
	{
		this.rumorHolder.SetActive(true);
		this.passHolder.SetActive(false);
		if (!this.rumorButton.isOn)
		{
			this.rumorButton.isOn = true;
		}
	}

	private void SelectPassenger()
	{
		this.passHolder.SetActive(true);
		this.rumorHolder.SetActive(false);
		if (!this.passButton.isOn)
		{
			this.passButton.isOn = true;
		}
	}

	/// <summary>
	/// The row index is 1-based. A journal entry is logged with the rumor's name put into the
	/// template, and then the rumor is handed to the caravan's rumor holder.
	/// </summary>
	private void BuyRumorButton(int idx)
	{
		if (!this.OnTop())
		{
			return;
		}
		game.sound.ClickSfx();
		Rumor rumor = game.caravan.curNode.GetAvailRumors()[idx - 1];
		string text = TextTemplate.GetText(TextTemplateType.GameLog, "JournalUpdateRumors", true);
		text = text.Replace("%rumortitle%", rumor.GetName());
		GameLogUI.Add(GameLogType.Journal, text, "rumor_" + rumor.airtableUID);
		Console.ClickLog("mansio.BuyRumor " + rumor.GetName());
		game.caravan.rumorHolder.Add(rumor, false, false);
	}

	/// <summary>
	/// Takes the passenger at the 1-based row index and hands it to the caravan's passenger holder.
	/// </summary>
	private void TakePassengerButton(int idx)
	{
		if (!this.OnTop())
		{
			return;
		}
		game.sound.ClickSfx();
		Passenger passenger = game.caravan.curNode.GetAvailPassengers()[idx - 1];
		Console.ClickLog("mansio.TakePassenger " + passenger.GetName());
		game.caravan.passengerHolder.Add(passenger, false, false);
	}

	/// <summary>
	/// The reason from the camp check is not used here. UpdateButtonSettle turns it into tooltip
	/// text.
	/// </summary>
	private void ButtonSettle()
	{
		if (!this.OnTop())
		{
			return;
		}
		string text;
		if (!game.camp.IsSettlementCampEnabled(out text))
		{
			return;
		}
		Console.ClickLog("mansio.ButtonSettle");
		game.sound.ClickSfx();
		game.caravan.OpenUI(MenuType.Camp, false, false, -1);
	}

	private bool IsAvailNews()
	{
		return game.caravan.newsHolder.Add(null, 0, false, true);
	}

	private bool IsButtonInsectoidVisible()
	{
		return game.caravan.curNode.IsMansioBeastMatch(BeastType.Insectoid);
	}

	private bool IsButtonMammalVisible()
	{
		return game.caravan.curNode.IsMansioBeastMatch(BeastType.Mammal);
	}

	private bool IsButtonReptileVisible()
	{
		return game.caravan.curNode.IsMansioBeastMatch(BeastType.Reptile);
	}

	/// <summary>
	/// Enabled and visible are the same test, namely whether the node offers this beast type, for
	/// all three types.
	/// </summary>
	private bool IsButtonInsectoidEnabled()
	{
		return this.IsButtonInsectoidVisible();
	}

	private bool IsButtonMammalEnabled()
	{
		return this.IsButtonMammalVisible();
	}

	private bool IsButtonReptileEnabled()
	{
		return this.IsButtonReptileVisible();
	}

	/// <summary>
	/// Called three times in each Update, and each call runs newsHolder.Update(true) again.
	/// </summary>
	private bool IsExchangeNewsEnabled()
	{
		return this.OnTop() && (game.caravan.newsHolder.Update(true) || this.IsAvailNews() || game.caravan.newsHolder.GetTotalPrice() > 0);
	}

	/// <summary>
	/// Updates, adds and sells the news in that order, then counts the exchange. The unlock first
	/// fires on the 201st exchange and is called again on each exchange after that.
	/// </summary>
	public void ButtonExchangeNews()
	{
		if (!this.OnTop())
		{
			return;
		}
		Console.ClickLog("mansio.ExchangeNews");
		game.caravan.newsHolder.Update(false);
		game.caravan.newsHolder.Add(null, 0, false, false);
		game.caravan.newsHolder.Sell(false);
		game.caravan.newsExchanged++;
		if (game.caravan.newsExchanged > 200)
		{
			Achievement.Unlock("Vanilla_ExchangeNews");
		}
	}

	/// <summary>
	/// Example: with a price above 0 and local news the text reads "Receive: &lt;money&gt; and 1
	/// local news". With neither it reads "Nothing".
	/// </summary>
	private void UpdateExchangeNews()
	{
		string text = "<b>Trade news</b>\n";
		int totalPrice = game.caravan.newsHolder.GetTotalPrice();
		bool hasLocalNews = this.IsAvailNews();
		text += "<i>Receive:</i> ";
		if (totalPrice > 0)
		{
			text = text + game.caravan.FormatMoney(totalPrice, false, false, 3, "") + " ";
		}
		if (hasLocalNews)
		{
			text += "<i>";
			if (totalPrice > 0)
			{
				text += "and ";
			}
			text += "1 local news";
			text += "</i>";
		}
		if (totalPrice == 0 && !hasLocalNews)
		{
			text += "Nothing";
		}
		this.exchangeText.text = text;
	}

	/// <summary>
	/// A disabled camp dims the button to half alpha. A reason of "cost" picks the cost text, and
	/// any other reason picks the level text. %money% is filled with the minimum defense cost in
	/// both cases.
	/// </summary>
	private void UpdateButtonSettle()
	{
		string reason;
		bool campEnabled = game.camp.IsSettlementCampEnabled(out reason);
		float alpha = campEnabled ? 1f : 0.5f;
		this.btnSettle.GetComponent<CanvasGroup>().alpha = alpha;
		string description = Tooltip.GetDescription(campEnabled ? "RestButton" : ((reason == "cost") ? "RestButtonInactiveCost" : "RestButtonInactiveMansioLevel"));
		int defenenceMinimumCost = game.camp.GetDefenenceMinimumCost();
		String.Replace(ref description, "%money%", game.caravan.FormatMoney(defenenceMinimumCost, false, false, 3, ""));
		this.tooltip.UpdateLink("RestButton", description);
		if (this.restButton != null)
		{
			this.restButton.interactable = campEnabled;
		}
	}

	/// <summary>
	/// FindComponents runs first, so the rows exist before FillMansioProducts, which adds products
	/// only for props that have a row. Outposts keep whatever stock the static list already holds.
	/// </summary>
	public void Init(Node node)
	{
		this.FindComponents();
		if (node == null)
		{
			Debug.LogWarning("Mansio UI Init(node) invited while node == null");
			node = game.caravan.curNode;
		}
		this.node = node;
		this.titleText.text = node.GetName();
		this.typeText.text = node.FormatPOIType();
		this.locationGO.GetComponent<Image>().sprite = node.LoadRegionImageAsset(true);
		if (!node.IsOutpost())
		{
			this.FillMansioProducts(false);
		}
	}

	/// <summary>
	/// Stricter than OnTop: this also fails while the console or bug report is open. Only
	/// CheckDestinationClick uses it.
	/// </summary>
	public bool IsTop()
	{
		return BaseUIEx.IsTop() && !Console.open && !BugReport.open;
	}

	/// <summary>
	/// Setting alpha back to 1 shows the panel that Awake hid. The toggle states and tooltips are
	/// updated every frame, but the costly rebuild of the rows runs only when the caravan asks for
	/// a refresh.
	/// </summary>
	private void Update()
	{
		this.instance.GetComponent<CanvasGroup>().alpha = 1f;
		this.UpdateTab();
		Tooltip.ActivatePage("mansio", this.OnTop());
		this.btnExchangeNews.interactable = this.IsExchangeNewsEnabled();
		this.btnExchangeNewsTitle.color = (this.IsExchangeNewsEnabled() ? new Color(0.8867924f, 0.8404579f, 0.736205f, 1f) : new Color(0.49803922f, 0.29411766f, 0.011764706f, 0.5f));
		this.tooltip.UpdateLink("ExchangeNewsButton", this.IsExchangeNewsEnabled() ? Tooltip.GetDescription("ExchangeNewsButton") : Tooltip.GetDescription("ExchangeNewsDisabledButton"));
		this.tooltip.UpdateLink("ReptileButton", this.IsButtonReptileEnabled() ? Tooltip.GetDescription("ReptileButton") : Tooltip.GetDescription("ReptileDisabledButton"));
		this.tooltip.UpdateLink("InsectoidButton", this.IsButtonInsectoidEnabled() ? Tooltip.GetDescription("InsectoidButton") : Tooltip.GetDescription("InsectoidDisabledButton"));
		this.tooltip.UpdateLink("MammalButton", this.IsButtonMammalEnabled() ? Tooltip.GetDescription("MammalButton") : Tooltip.GetDescription("MammalDisabledButton"));
		this.btnInsectiod.gameObject.SetActive(this.IsButtonInsectoidVisible());
		this.btnMammal.gameObject.SetActive(this.IsButtonMammalVisible());
		this.btnReptile.gameObject.SetActive(this.IsButtonReptileVisible());
		this.btnInsectiod.interactable = this.IsButtonInsectoidEnabled();
		this.btnMammal.interactable = this.IsButtonMammalEnabled();
		this.btnReptile.interactable = this.IsButtonReptileEnabled();
		if (this.OnTop())
		{
			if (game.caravan.IsNeedRefresh())
			{
				this.UpdateButtonSettle();
				this.UpdateExchangeNews();
				// Stat sources are cleared before UpdateMansioCrew registers them again. The swap
				// row is updated after the market props.
				this.tooltip.ClearSourceTextList();
				foreach (Prop prop in PropList.CrewMarketUI)
				{
					this.UpdateMansioCrew(prop);
				}
				this.UpdateMansioCrew(Prop.None);
				for (int i = 1; i < 16; i++)
				{
					this.UpdateMansioRumor(i);
				}
				for (int j = 1; j < 16; j++)
				{
					this.UpdateMansioPassenger(j);
				}
			}
			if (Input.GetMouseButtonDown(0) && game.IsMouseOverUI(this.instance, null))
			{
				this.CheckDestinationClick();
			}
		}
	}

	/// <summary>
	/// True while the static flag on BaseUIEx says this panel is open. Every button handler checks
	/// it.
	/// </summary>
	public bool OnTop()
	{
		return BaseUIEx.IsOpenMansioUI;
	}

	/// <summary>
	/// Removes the stat texts that UpdateMansioCrew registered with the tooltip.
	/// </summary>
	public void KillUI()
	{
		if (this.tooltip)
		{
			this.tooltip.ClearSourceTextList();
		}
	}

	/// <summary>
	/// Set from the inspector, but FindComponents replaces it on the first call, inside the
	/// btnSettle guard.
	/// </summary>
	[SerializeField]
	private Button restButton;

	private Node node;

	private TextMeshProUGUI titleText;

	private TextMeshProUGUI typeText;

	private GameObject locationGO;

	private Toggle crewButton;

	private Toggle beastButton;

	private Toggle rumorButton;

	private Toggle passButton;

	private Button btnSettle;

	private GameObject crewHolder;

	private GameObject beastHolder;

	private GameObject rumorHolder;

	private GameObject passHolder;

	private Image mountImage;

	private Image beastImage;

	/// <summary>
	/// The product and prop of the last trade click, read by the deferred SetBeastType, BuyCrew and
	/// SellCrew.
	/// </summary>
	private TradeProduct tradeProduct;

	private Button btnExchangeNews;

	private TextMeshProUGUI btnExchangeNewsTitle;

	private TextMeshProUGUI exchangeText;

	private Toggle btnInsectiod;

	private Toggle btnMammal;

	private Toggle btnReptile;

	/// <summary>
	/// The beast type being viewed. It can differ from the caravan's type, and then buying and
	/// selling mounts and beasts is blocked while a swap becomes possible.
	/// </summary>
	private BeastType selectBeastType;

	private List<MansioCrew> mansioCrewList = new List<MansioCrew>();

	private List<MansioRumor> mansioRumors = new List<MansioRumor>();

	private List<MansioPassenger> mansioPassengers = new List<MansioPassenger>();

	/// <summary>
	/// Static, so the stock survives when the panel is rebuilt and is shared by all instances until
	/// FillMansioProducts or LoadSavedMansio replaces it.
	/// </summary>
	private static List<MansioProduct> products = new List<MansioProduct>();

	/// <summary>
	/// The six icons are static so each sprite is loaded once and reused by every panel instance.
	/// </summary>
	private static Sprite beastMammalIcon;

	private static Sprite beastReptileIcon;

	private static Sprite beastInsectoidIcon;

	private static Sprite mountMammalIcon;

	private static Sprite mountReptileIcon;

	private static Sprite mountInsectoidIcon;
}
