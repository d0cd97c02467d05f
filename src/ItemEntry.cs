/*
 * Shows one item row on an offer screen: the left side holds the count the caravan keeps and the
 * right side the count offered. The constructor records whether the combat template wants the item
 * and how many the caravan holds at that moment. AddOffer and RemoveOffer keep the offer within
 * zero and that count. Update redraws the texts, button states and colours from these values.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class ItemEntry
{
	public GameObject instance;
	public TextMeshProUGUI leftTitle, rightTitle;
	public TextMeshProUGUI leftQty, rightQty;
	public ButtonUI buttonLeft, buttonRight;
	public Item item;
	public static float height = 84f;

	private int offer;
	private bool wanted;
	public int idx;
	public int myItems;

	public ItemEntry(Item item, int idx) 
	{
		this.item = item;
		this.idx = idx;

		CrewCombat crewCombat = Game.game.crewCombat;
		// An item counts as wanted only when a template exists, has a want list, and that list
		// contains the item.
		wanted = crewCombat.template && crewCombat.template.appeaseItemWant != null && crewCombat.template.appeaseItemWant.Contains(item);
		// The count is taken once here, so later changes to the caravan's items are not reflected.
		myItems = Game.game.caravan.itemHolder.GetCount(item);
	}

	public void AddOffer() 
	{
		if (offer < myItems)
			++offer;
	}

	public void RemoveOffer() 
	{
		if (offer > 0)
			--offer;
	}

	public int GetOffer() 
	{
		return offer;
	}

	/// <summary>
	/// The value is stored without the zero-to-myItems bounds that AddOffer and RemoveOffer apply.
	/// </summary>
	public void SetOffer(int offer) 
	{
		this.offer = offer;
	}

	public void Update()
	{
		string title = "<sprite=\"item_collector\" index=" + item.iconIndex + ">" + item.GetName();
		leftTitle.text = title;
		rightTitle.text = title;

		// For example, 5 items with 2 offered shows 3 on the left and 2 on the right.
		int leftVal = myItems - offer;
		int rightVal = offer;

		leftQty.text = leftVal.ToString();
		rightQty.text = rightVal.ToString();
		buttonLeft.Enable(rightVal > 0);
		buttonRight.Enable(leftVal > 0);

		// Wanted items are tinted blue and others are black. The left side dims to 0.33 only when
		// the caravan holds none at all, and the right side dims when nothing is offered.
		Color colorLeft = wanted ? new Color(0.173f, 0.463f, 0.678f, myItems > 0 ? 1f : 0.33f) : new (0f, 0f, 0f, myItems > 0 ? 1f : 0.33f);
		Color colorRight = wanted ? new Color(0.173f, 0.463f, 0.678f, offer > 0 ? 1f : 0.33f) : new (0f, 0f, 0f, offer > 0 ? 1f : 0.33f);
		leftTitle.color = colorLeft;
		rightTitle.color = colorRight;
		leftQty.color = colorLeft;
		rightQty.color = colorRight;
	}
}
