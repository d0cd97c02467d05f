/*
 * Drives a circle widget that shows a crew member's or a passenger's icon and title, with an
 * optional quantity box and minus/plus buttons. The constructor finds child objects by name and
 * wires the buttons. SetCrew picks what is shown from a Prop, and every quantity change goes
 * through Clamp, which bounds qty and rewrites its label. Update must be called regularly to push
 * the visibility flags to the children and to refresh the button states, which read
 * Game.game.crewCombat.CanAccept.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class CrewCircleLite
{
	GameObject holder;
	Image border;
	GameObject mask;
	GameObject backPlayer;
	Image icon;
	GameObject shadow;
	Sprite iconimg;
	TextMeshProUGUI title;
	GameObject decor;
	ButtonUI buttonMinus;
	ButtonUI buttonPlus;
	GameObject qtyBox;
	TextMeshProUGUI qtyValue;
	bool visibleQty;
	bool visibleQtyChange;
	bool enabled;
	bool visible;
	bool signedQty;
	int minqty;
	int maxqty;
	int qty;
	Crew crew;
	Prop prop;

	/// <summary>
	/// Each named child must exist, because Transform.Find returns null and the following member
	/// access would then throw. The defaults are: circle visible, quantity box shown, minus/plus
	/// hidden, unsigned display, and a range of 0 to Int32.MaxValue.
	/// </summary>
	public CrewCircleLite(GameObject root)
	{
		holder = root.transform.Find("Holder").gameObject;
		border = holder.transform.Find("Border").GetComponent<Image>();
		mask = holder.transform.Find("Mask").gameObject;
		backPlayer = mask.transform.Find("BackPlayer").gameObject;
		icon = mask.transform.Find("Icon").GetComponent<Image>();
		shadow = mask.transform.Find("Shadow").gameObject;
		title = holder.transform.Find("Title").GetComponent<TextMeshProUGUI>();
		decor = holder.transform.Find("Decor").gameObject;
		buttonMinus = holder.transform.Find("ButtonMinus").GetComponent<ButtonUI>();
		buttonMinus.SetClickMethod(ClickMinus);
		buttonPlus = holder.transform.Find("ButtonPlus").GetComponent<ButtonUI>();
		buttonPlus.SetClickMethod(ClickPlus);
		qtyBox = holder.transform.Find("QtyBox").gameObject;
		qtyValue = holder.transform.Find("QtyBox/Text").GetComponent<TextMeshProUGUI>();

		visible = true;
		visibleQty = true;
		visibleQtyChange = false;
		enabled = true;
		signedQty = false;

		minqty = 0;
		maxqty = Int32.MaxValue;

		// Applies those defaults to the child objects straight away.
		Update();
	}

	public GameObject GetHolder()
	{
		return holder;
	}

	public void Visible(bool visible = true)
	{
		this.visible = visible;
		holder.SetActive(visible);
	}

	public bool IsVisible()
	{
		return visible;
	}

	private void SetTitle(string val)
	{
		title.text = val;
	}

	/// <summary>
	/// A true enable picks the coloured icon and false picks the gray one; with no crew and a prop
	/// other than Passenger, a null sprite is passed on.
	/// </summary>
	private void UpdateImage(bool enable = true)
	{
		Sprite sprite = null;
		if (crew)
			sprite = enable ? crew.GetIcon() : crew.GetIconGray();
		else if(prop == Prop.Passenger)
			sprite = enable ? Passenger.GetIcon() : Passenger.GetIconGray();
		Game.UpdateSprite(icon, sprite, false);
	}

	public void SetCrew(Prop prop)
	{
		this.prop = prop;
		// For a passenger, crew is cleared. For any other prop the crew is looked up, and on
		// failure the error is logged and the method returns with prop stored but the icon and
		// title unchanged.
		if (prop == Prop.Passenger)
			this.crew = null;
		else
		{
			this.crew = Crew.FindByProperty(prop, BeastType.Unknown);
			if (!crew)
			{
				Debug.LogError("crew cannot found: " + prop);
				return;
			}
		}

		UpdateImage(true);
		if(crew)
			SetTitle(this.crew.GetTitle());
	}

	public Prop GetProp()
	{
		return prop;
	}

	public void Enable(bool enable = true)
	{
		UpdateImage(enable);
		// The icon follows only the caller's flag, but the stored enabled flag also needs
		// CanAccept(prop). So the icon can look coloured while both buttons stay disabled.
		this.enabled = enable && Game.game.crewCombat.CanAccept(prop);
	}

	public void SetVisibleQty(bool visible = true)
	{
		this.visibleQty = visible;
	}

	public void SetTitleVisible(bool visible = true)
	{
		title.gameObject.SetActive(visible);
	}

	public void VisibleQtyChange(bool enable = true)
	{
		this.visibleQtyChange = enable;
	}

	private void ClickMinus()
	{
		--qty;
		Clamp();
	}

	private void ClickPlus()
	{
		++qty;
		Clamp();
	}

	/// <summary>
	/// The current qty is re-clamped at once against the new limits.
	/// </summary>
	public void SetQtyLimits(int min, int max)
	{
		this.minqty = min;
		this.maxqty = max;
		Clamp();
	}

	public void SetQty(int qty)
	{
		this.qty = qty;
		Clamp();
	}

	public int GetQty()
	{
		return qty;
	}

	/// <summary>
	/// The min bound is applied before the max bound, so max wins when min exceeds max: with min 5,
	/// max 3 and qty 0, qty becomes 5 and then 3.
	/// </summary>
	private void Clamp()
	{
		if (qty < minqty)
			qty = minqty;
		if (qty > maxqty)
			qty = maxqty;

		// Signed mode formats through String.Sign and String.ColorizeSigned instead of plain
		// ToString.
		if (signedQty)
			qtyValue.text = String.ColorizeSigned(String.Sign(qty), Colorize.Paper);
		else
			qtyValue.text = qty.ToString();
	}

	public void SignedQty(bool signedQty = true)
	{
		this.signedQty = signedQty;
	}

	/// <summary>
	/// CanAccept is checked again on every call, so the plus button follows the current combat
	/// state rather than the value taken when Enable ran.
	/// </summary>
	private bool IsQtyIncrementEnabled()
	{
		if (!enabled)
			return false;
		if (!Game.game.crewCombat.CanAccept(prop))
			return false;
		if (qty >= maxqty)
			return false;
		return true;
	}

	/// <summary>
	/// Lowering the quantity needs only the enabled flag and room above minqty; CanAccept is not
	/// consulted.
	/// </summary>
	private bool IsQtyDecrementEnabled()
	{
		if (!enabled)
			return false;
		if (qty <= minqty)
			return false;
		return true;
	}

	public void Update()
	{
		qtyBox.SetActive(visibleQty);
		decor.SetActive(visibleQtyChange);
		buttonMinus.Visible(visibleQtyChange);
		buttonPlus.Visible(visibleQtyChange);
		// The buttons' enabled states are recomputed only while the buttons are shown.
		if (visibleQtyChange)
		{
			buttonMinus.Enable(IsQtyDecrementEnabled());
			buttonPlus.Enable(IsQtyIncrementEnabled());
		}
	}
}
