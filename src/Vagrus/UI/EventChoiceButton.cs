/*
 * Builds one choice row of the event screen from a prefab and keeps its test-chance display in
 * step with two enhancement toggles. CreateButton loads the prefab, sets ChoiceIndex and calls
 * Setup, which writes the choice text, greys out a choice that can't be selected and lays out item
 * boxes for the first existing outcome of the choice. SetupBaseTest then shows the test difficulty
 * and the toggles, wiring their changes to caller callbacks. UpdateTestChance recomputes the
 * chance and each toggle's tooltip and interactability from the caravan's Resourcefulness and the
 * leader's perks.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Vagrus.UI
{
	public class EventChoiceButton : MonoBehaviour, IPointerEnterHandler
	{
		[SerializeField]
		[Header("Components")]
		Button button;
		[SerializeField]
		TextMeshProUGUI choiceText;
		[SerializeField]
		TextMeshProUGUI chanceText;
		[SerializeField]
		TextMeshProUGUI choiceIndexText;

		/// <summary>
		/// Enhancement toggles; they are hidden when the choice has no test, and the row's right
		/// padding changes with them.
		/// </summary>
		[SerializeField]
		Toggle RFButton1;
		[SerializeField]
		Toggle RFButton2;
		[SerializeField]
		LayoutGroup topLayoutGroup;
		/// <summary>
		/// Right padding for topLayoutGroup with the toggles shown or hidden; SetupBaseTest and
		/// CreateEndButton choose between the two.
		/// </summary>
		[SerializeField]
		int rightPaddingWithRFButtons;
		[SerializeField]
		int rightPaddingWithoutRFButtons;

		/// <summary>
		/// Setup swaps this image to choiceButtonDisabledSprite for an unselectable choice, and its
		/// first child text takes choiceButtonDisabledTextColor.
		/// </summary>
		[SerializeField]
		Image choiceButtonToDisable;
		[SerializeField]
		Sprite choiceButtonDisabledSprite;
		[SerializeField]
		Color choiceButtonDisabledTextColor;
		/// <summary>
		/// Container for item boxes, the merged item line and the total price box; it is activated
		/// when the first box or line is added.
		/// </summary>
		[SerializeField]
		Transform itemBoxParent;
		[SerializeField]
		RectTransform itemTextPrefab;
		[SerializeField]
		GameObject equipmentBoxPrefab;
		/// <summary>
		/// Applied to item images when the choice is not selectable.
		/// </summary>
		[SerializeField]
		Material inactiveEquipmentMaterial;

		[SerializeField]
		[Header("Colors")]
		private Color unselectableColor;

		/// <summary>
		/// Formatted description saved by Setup, even when test mode also shows the script.
		/// </summary>
		public string Text => choiceString;

		/// <summary>
		/// Set in Setup from CanSelectChoice; it stays false on buttons made by CreateEndButton.
		/// </summary>
		public bool Selectable { get; private set; }

		public int ChoiceIndex { get; private set; }

		/// <summary>
		/// Read straight from the toggles, so these also reflect states set without notification.
		/// </summary>
		public bool Enhanced1 => RFButton1.isOn;

		public bool Enhanced2 => RFButton2.isOn;

		/// <summary>
		/// True once SetupBaseTest receives a non-empty icon string; UpdateTestChance does nothing
		/// while this is false.
		/// </summary>
		public bool HasTest => !string.IsNullOrEmpty(testIconString);

		private Tooltip tooltip;
		private Game game;

		private string choiceString;

		/// <summary>
		/// Unenhanced chance, kept so UpdateTestChance recomputes from it each time and
		/// enhancements never stack on an already enhanced value.
		/// </summary>
		private int baseTestChance;
		private string testIconString;

		/// <summary>
		/// Returns null for a hidden choice that can't be selected outside test mode, so callers
		/// must allow for no button. index is the number shown on the row; choiceIndex goes to
		/// CanSelectChoice and into tooltip IDs.
		/// </summary>
		public static EventChoiceButton CreateButton(int index, int choiceIndex, Transform parent, EventChoice choice, GameEvent gameEvent, EventStep step, Game game, Tooltip tooltip, string dependencies, string additional)
		{
			bool isHidden = gameEvent.IsHiddenChoice(choice);
			bool selectable = gameEvent.CanSelectChoice(step, choice, choiceIndex);

			// Hide hidden endings
			if (isHidden && !selectable && !Game.IsTest())
				return null;

			// Create button
			EventChoiceButton result = Instantiate(Resources.Load<EventChoiceButton>("Event/Prefab/EventChoiceButton"));
			result.transform.SetParent(parent);
			result.transform.localScale = Vector3.one;

			// Perk rolls on separate line
			if (!string.IsNullOrEmpty(dependencies))
				dependencies += "\n";

			// Set before Setup because CreateItemBoxes, called from Setup, builds tooltip IDs such
			// as choiceItem_<ChoiceIndex>_<n> from it.
			result.ChoiceIndex = choiceIndex;
			result.Setup(index, choiceIndex, choice, gameEvent, step, game, tooltip, dependencies, additional);

			// Registered after Setup so the tooltip gets the finished text.
			tooltip.AddSourceText(result.choiceText);

			return result;
		}

		/// <summary>
		/// Makes a row labelled End, numbered I, with ChoiceIndex 1, no chance text and no toggles.
		/// Setup is not called, so tooltip stays null and Selectable stays false while the button
		/// remains clickable; game is set so the hover sound can play.
		/// </summary>
		public static EventChoiceButton CreateEndButton(Transform parent, Game game)
		{
			// Create button
			EventChoiceButton result = Instantiate(Resources.Load<EventChoiceButton>("Event/Prefab/EventChoiceButton"));
			result.transform.SetParent(parent);
			result.transform.localScale = Vector3.one;

			result.choiceText.text = "<size=46><b><smallcaps>End</smallcaps></b></size>";
			result.choiceIndexText.text = String.ToRoman(1);
			result.ChoiceIndex = 1;

			result.chanceText.gameObject.SetActive(false);

			result.topLayoutGroup.padding.right = result.rightPaddingWithoutRFButtons;
			result.RFButton1.gameObject.SetActive(false);
			result.RFButton2.gameObject.SetActive(false);

			result.game = game;

			return result;
		}

		/// <summary>
		/// Fills the row's text and item boxes, recomputing hidden state and selectability itself.
		/// The final text is dependencies, then the size-scaled choice text, then additional, then
		/// the closing tag. This puts dependencies outside the font scale and additional inside it.
		/// </summary>
		public void Setup(int index, int choiceIndex, EventChoice choice, GameEvent gameEvent, EventStep step, Game game, Tooltip tooltip,
			string dependencies, string additional)
		{
			this.tooltip = tooltip;
			this.game = game;

			bool isHidden = gameEvent.IsHiddenChoice(choice);
			Selectable = gameEvent.CanSelectChoice(step, choice, choiceIndex);

			string text = TextOpeningTag();

			// When reached through CreateButton, a hidden unselectable choice gets here only in
			// test mode, where it is flagged in a test block.
			if (isHidden && !Selectable)
				text += String.TestBlock("hidden\n");

			choiceString = Game.FormatText(choice.GetDescription());
			// Test mode shows the description and the trimmed script together. Otherwise the
			// formatted description is used, or the trimmed script when the raw description is
			// empty.
			if (Game.IsTest())
				text += choiceString + "\n" + String.TestBlock(choice.script.Trim());
			else text += choice.GetDescription().Length > 0 ? choiceString : choice.script.Trim();

			text = dependencies + text + additional + TextClosingTag();

			// Only the first outcome that exists contributes item boxes, checked in the order
			// next, success, fail, end, auto.
			if (choice.next.exists)
				CreateItemBoxes(step, choice.next, game.caravan, tooltip);
			else if (choice.success.exists)
				CreateItemBoxes(step, choice.success, game.caravan, tooltip);
			else if (choice.fail.exists)
				CreateItemBoxes(step, choice.fail, game.caravan, tooltip);
			else if (choice.end.exists)
				CreateItemBoxes(step, choice.end, game.caravan, tooltip);
			else if (choice.auto.exists)
				CreateItemBoxes(step, choice.auto, game.caravan, tooltip);

			if (!Selectable)
			{
				// Make unselectable event choice slightly red
				choiceText.faceColor = unselectableColor;

				// Disable button click
				button.enabled = false;

				// Disable button sprites
				choiceButtonToDisable.sprite = choiceButtonDisabledSprite;
				choiceButtonToDisable.GetComponentInChildren<TextMeshProUGUI>().color = choiceButtonDisabledTextColor;
			}

			choiceText.text = text;
			// The visible number comes from index, not choiceIndex, so the two can differ.
			choiceIndexText.text = String.ToRoman(index);
		}

		/// <summary>
		/// Call after Setup, since it uses tooltip and Selectable. Empty icons mean no test, so the
		/// chance text and toggles are hidden. Otherwise the difficulty text is shown and
		/// UpdateTestChance(false, false) sets the toggle states and tooltips. Listeners are
		/// cleared before adding, so repeated calls leave one handler per toggle, each given the
		/// new value and this button.
		/// </summary>
		public void SetupBaseTest(int testValue, string icons, Action<bool, EventChoiceButton> onEnhanceClick1, Action<bool, EventChoiceButton> onEnhanceClick2)
		{
			testIconString = icons;

			baseTestChance = testValue;

			if (!string.IsNullOrEmpty(testIconString))
			{
				chanceText.text = TextOpeningTag() + Game.GetTestDifficultyText(testValue, Selectable) + " " + icons + TextClosingTag();
				chanceText.gameObject.SetActive(true);

				tooltip.AddSourceText(chanceText);

				topLayoutGroup.padding.right = rightPaddingWithRFButtons;
				RFButton1.gameObject.SetActive(true);
				RFButton2.gameObject.SetActive(true);

				UpdateTestChance(false, false);
			}
			else
			{
				chanceText.gameObject.SetActive(false);

				topLayoutGroup.padding.right = rightPaddingWithoutRFButtons;
				RFButton1.gameObject.SetActive(false);
				RFButton2.gameObject.SetActive(false);
			}

			// These setters run before the old listeners are removed, so a toggle that was on
			// notifies the previous handlers when it is switched off.
			RFButton1.isOn = false;
			RFButton2.isOn = false;

			RFButton1.onValueChanged.RemoveAllListeners();
			RFButton1.onValueChanged.AddListener((val) => onEnhanceClick1(val, this));

			RFButton2.onValueChanged.RemoveAllListeners();
			RFButton2.onValueChanged.AddListener((val) => onEnhanceClick2(val, this));
		}

		/// <summary>
		/// Does nothing without a test. For an unselectable choice it turns both toggles off
		/// without notifying and locks them. Otherwise it recomputes the chance from baseTestChance
		/// and both flags, mirrors the flags onto the toggles, and refreshes the tooltip and
		/// interactability of each toggle that is off.
		/// </summary>
		public void UpdateTestChance(bool enhance1, bool enhance2)
		{
			int chance;

			if (!string.IsNullOrEmpty(testIconString))
			{
				if (!Selectable)
				{
					RFButton1.interactable = false;
					RFButton2.interactable = false;

					RFButton1.SetIsOnWithoutNotify(false);
					RFButton2.SetIsOnWithoutNotify(false);
					return;
				}

				chance = EventTweak.EnhancedTestChanceForceEnhance(baseTestChance, enhance1, enhance2);

				chanceText.text = TextOpeningTag() + Game.GetTestDifficultyText(chance, Selectable) + " " + testIconString + TextClosingTag();

				// Without notify, so the handlers added in SetupBaseTest don't fire for this
				// update.
				RFButton1.SetIsOnWithoutNotify(enhance1);
				RFButton2.SetIsOnWithoutNotify(enhance2);

				// rf stays 0, so requestedrf is just the cost of the enhancements already chosen.
				int rf = 0;

				int enhancerfcost = 0;
				if (enhance1)
					enhancerfcost += LeaderTweak.CostOfEnhance1;
				if (enhance2)
					enhancerfcost += LeaderTweak.CostOfEnhance2;
				int requestedrf = rf + enhancerfcost;
				// A toggle that is on keeps its state and earlier tooltip. An off toggle is
				// enabled only if Resourcefulness covers the chosen costs plus its own. For
				// example, if CostOfEnhance1 were 1 and CostOfEnhance2 were 2 with toggle 2 on,
				// toggle 1 would need at least 3.
				if (!enhance1)
				{
					if (game.caravan.GetProperty(Prop.Resourcefulness) >= requestedrf + LeaderTweak.CostOfEnhance1)
					{
						// %rf% takes the cost and %value% the bonus; both branches register under
						// the same link ID.
						string text = Tooltip.GetDescription("TestBoostButton");
						text = text.Replace("%rf%", LeaderTweak.CostOfEnhance1.ToString());
						text = text.Replace("%value%", LeaderTweak.EnhanceBonus1.ToString());
						tooltip.AddLink("event", "choiceEnhance_" + ChoiceIndex + "_RF1", text, GetRaycaster(RFButton1), RFButton1.gameObject);
						RFButton1.interactable = true;
					}
					else
					{
						string text = Tooltip.GetDescription("EnhanceButtonNoRF");
						text = text.Replace("%rf%", LeaderTweak.CostOfEnhance1.ToString());
						text = text.Replace("%value%", LeaderTweak.EnhanceBonus1.ToString());
						tooltip.AddLink("event", "choiceEnhance_" + ChoiceIndex + "_RF1", text, GetRaycaster(RFButton1), RFButton1.gameObject);
						RFButton1.interactable = false;
					}
				}

				if (!enhance2)
				{
					// Toggle 2 also needs the leader to hold the perk found by this UID; without
					// it the toggle stays disabled whatever the Resourcefulness.
					if (!game.leader.HasPerk(Perk.FindByUID("rec1PXIwdOV0sTwVl"), 1))
					{
						RFButton2.interactable = false;
						string text = Tooltip.GetDescription("EnhanceButtonNoPerk");
						text = text.Replace("%rf%", LeaderTweak.CostOfEnhance2.ToString());
						text = text.Replace("%value%", LeaderTweak.EnhanceBonus2.ToString());
						tooltip.AddLink("event", "choiceEnhance_" + ChoiceIndex + "_RF2", text, GetRaycaster(RFButton2), RFButton2.gameObject);
					}
					else
					{
						if (game.caravan.GetProperty(Prop.Resourcefulness) >= requestedrf + LeaderTweak.CostOfEnhance2)
						{
							string text = Tooltip.GetDescription("EnhanceButton");
							text = text.Replace("%rf%", LeaderTweak.CostOfEnhance2.ToString());
							text = text.Replace("%value%", LeaderTweak.EnhanceBonus2.ToString());
							tooltip.AddLink("event", "choiceEnhance_" + ChoiceIndex + "_RF2", text, GetRaycaster(RFButton2), RFButton2.gameObject);
							RFButton2.interactable = true;
						}
						else
						{
							string text = Tooltip.GetDescription("EnhanceButtonNoRF");
							text = text.Replace("%rf%", LeaderTweak.CostOfEnhance2.ToString());
							text = text.Replace("%value%", LeaderTweak.EnhanceBonus2.ToString());
							tooltip.AddLink("event", "choiceEnhance_" + ChoiceIndex + "_RF2", text, GetRaycaster(RFButton2), RFButton2.gameObject);
							RFButton2.interactable = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Adds a listener without removing earlier ones, so each call adds another handler to the
		/// same click.
		/// </summary>
		public void SetClickHandler(Action onClick)
		{
			button.onClick.AddListener(() => onClick());
		}

		/// <summary>
		/// Button.OnSubmit fires onClick only when the button is active and interactable, so a
		/// choice disabled in Setup ignores this call.
		/// </summary>
		public void Click()
		{
			button.OnSubmit(null);
		}

		/// <summary>
		/// Needs game to be set. If GetFontScalePercent returned 120, this would yield
		/// &lt;size=120%&gt;, which TextClosingTag closes.
		/// </summary>
		string TextOpeningTag()
		{
			// Use different font scale than the rest of the UI.
			return "<size=" + game.GetFontScalePercent() + "%>";
		}

		string TextClosingTag()
		{
			return "</size>";
		}

		/// <summary>
		/// Searches the component and its parents, inactive ones included, and returns the first
		/// raycaster found, or null when there is none.
		/// </summary>
		GameObject GetRaycaster(Component component)
		{
			GraphicRaycaster[] raycasters = component.GetComponentsInParent<GraphicRaycaster>(true);
			if (raycasters.Length == 0)
				return null;

			return raycasters[0].gameObject;
		}

		/// <summary>
		/// Lists what the outcome trades: one box per goods, equipment and gear entry, one shared
		/// text line for all items, and a total price box. An entry is shown only when it has a
		/// market block whose mode isn't None and a referenced object, and is not hidden outside
		/// test mode. boxCount numbers tooltip IDs across all lists so each stays unique within
		/// this choice.
		/// </summary>
		void CreateItemBoxes(EventStep step, ChoiceAction action, Caravan caravan, Tooltip tooltip)
		{
			int boxCount = 0;
			// The estimate replaces the default line only when evaluateMax is at least 2 or
			// evaluateTotal at least 4; a total of 3 with a max of 1 keeps the default.
			caravan.GetEvaluatePerkSumMax(out int evaluateTotal, out int evaluateMax);
			int totalWorth = 0;
			bool isBuy = false;
			foreach (GoodsAction goodsAction in action.goods)
			{
				if (goodsAction.marketBlock != null && goodsAction.goods && goodsAction.marketBlock.mode != PriceMode.None && (!goodsAction.hide || Game.IsTest()))
				{
					boxCount++;

					// A positive quantity means a purchase. isBuy is overwritten for each entry,
					// so the total box follows the last shown entry.
					isBuy = (goodsAction.marketBlock.qty > 0);

					// Use data from actual marketBlock
					string tooltipString = Tooltip.GetDescription(isBuy ? "BuyAction" : "SellAction");
					int price = goodsAction.goods.GetMarketPrice(goodsAction.marketBlock);
					int absQty = Mathf.Abs(goodsAction.marketBlock.qty);
					// totalWorth adds each shown entry's market price across all four lists.
					totalWorth += price;

					// Handle price estimate
					int priceRate = goodsAction.marketBlock.priceRate;
					string guestimate = "Not experienced enough to judge these prices";
					if (evaluateMax >= 2 || evaluateTotal >= 4)
						EventUI.GetEvaluatePrice(priceRate, evaluateTotal, evaluateMax, out guestimate);

					// Stacks round up, e.g. 25 units with a stack size of 10 make 3 stacks. Only
					// goods fill %stack% and %cargospace%; the other lists blank both.
					int stacks = Mathf.CeilToInt((float)absQty / (float)goodsAction.goods.GetStackSize());
					String.Replace(ref tooltipString, "%qty%", absQty);
					String.Replace(ref tooltipString, "%name%", goodsAction.goods.GetName());
					String.Replace(ref tooltipString, "%stack%", "(" + stacks + (stacks == 1 ? " stack)" : " stacks)"));
					String.Replace(ref tooltipString, "%money%", caravan.FormatMoney(price, true, true));
					String.Replace(ref tooltipString, "%actqty%", caravan.cargo.CountGoodsQty(goodsAction.goods, true, false, false));
					String.Replace(ref tooltipString, "%guestimate%", guestimate);
					String.Replace(ref tooltipString, "%cargospace%", "and have " + caravan.cargo.GetFreeSlots() + " free cargo slots");
					tooltipString = goodsAction.goods.GetTooltip() + "\n\n" + tooltipString;

					EventUI.FormatTooltipAfterDays(ref tooltipString, goodsAction.afterdays);

					AddEquipmentBox(absQty, goodsAction.goods.GetIcon(), tooltip, "choiceItem_" + ChoiceIndex + "_" + boxCount, tooltipString);
				}
			}

			string fullItemText = "";
			string fullItemTooltipString = "";
			foreach (ItemAction itemAction in action.items)
			{
				if (itemAction.marketBlock != null && itemAction.item && itemAction.marketBlock.mode != PriceMode.None && (!itemAction.hide || Game.IsTest()))
				{
					boxCount++;

					isBuy = (itemAction.marketBlock.qty > 0);

					// Use data from actual marketBlock
					fullItemTooltipString = Tooltip.GetDescription(isBuy ? "BuyAction" : "SellAction");
					int price = itemAction.item.GetMarketPrice(itemAction.marketBlock);
					int absQty = Mathf.Abs(itemAction.marketBlock.qty);
					totalWorth += price;

					// Handle price estimate
					int priceRate = itemAction.marketBlock.priceRate;
					string guestimate = "Not experienced enough to judge these prices";
					if (evaluateMax >= 2 || evaluateTotal >= 4)
						EventUI.GetEvaluatePrice(priceRate, evaluateTotal, evaluateMax, out guestimate);

					String.Replace(ref fullItemTooltipString, "%qty%", absQty);
					String.Replace(ref fullItemTooltipString, "%name%", itemAction.item.GetName());
					String.Replace(ref fullItemTooltipString, "%stack%", "");
					String.Replace(ref fullItemTooltipString, "%money%", caravan.FormatMoney(price, true, true));
					String.Replace(ref fullItemTooltipString, "%actqty%", caravan.itemHolder.GetCount(itemAction.item));
					String.Replace(ref fullItemTooltipString, "%guestimate%", guestimate);
					String.Replace(ref fullItemTooltipString, "%cargospace%", "");
					fullItemTooltipString = itemAction.item.GetTooltip() + "\n\n" + fullItemTooltipString;

					EventUI.FormatTooltipAfterDays(ref fullItemTooltipString, itemAction.afterdays);

					// A count prefix appears only above one; each item appends its icon sprite to
					// the shared line.
					if (absQty > 1)
						fullItemText += absQty + " <voffset=-5><size=150%><sprite=\"item_collector\" index=" + itemAction.item.iconIndex + "></size></voffset> ";
					else fullItemText += "<voffset=-5><size=150%><sprite=\"item_collector\" index=" + itemAction.item.iconIndex + "></size></voffset> ";
				}
			}

			if (!string.IsNullOrEmpty(fullItemText))
				AddItemText(fullItemText.Trim(), tooltip, "choiceItem_" + ChoiceIndex + "_" + boxCount, fullItemTooltipString);

			foreach (EquipmentAction equipmentAction in action.equipments)
			{
				if (equipmentAction.marketBlock != null && equipmentAction.equipment && equipmentAction.marketBlock.mode != PriceMode.None && (!equipmentAction.hide || Game.IsTest()))
				{
					boxCount++;

					isBuy = (equipmentAction.marketBlock.qty > 0);

					// Use data from actual marketBlock
					string tooltipString = Tooltip.GetDescription(isBuy ? "BuyAction" : "SellAction");
					int price = equipmentAction.equipment.GetMarketPrice(equipmentAction.marketBlock);
					int absQty = Mathf.Abs(equipmentAction.marketBlock.qty);
					totalWorth += price;

					// Handle price estimate
					int priceRate = equipmentAction.marketBlock.priceRate;
					string guestimate = "Not experienced enough to judge these prices";
					if (evaluateMax >= 2 || evaluateTotal >= 4)
						EventUI.GetEvaluatePrice(priceRate, evaluateTotal, evaluateMax, out guestimate);

					String.Replace(ref tooltipString, "%qty%", absQty);
					String.Replace(ref tooltipString, "%name%", equipmentAction.equipment.GetName());
					String.Replace(ref tooltipString, "%stack%", "");
					String.Replace(ref tooltipString, "%money%", caravan.FormatMoney(price, true, true));
					String.Replace(ref tooltipString, "%actqty%", caravan.equipmentHolder.GetCount(equipmentAction.equipment));
					String.Replace(ref tooltipString, "%guestimate%", guestimate);
					String.Replace(ref tooltipString, "%cargospace%", "");
					tooltipString = equipmentAction.equipment.GetTooltip() + "\n\n" + tooltipString;

					EventUI.FormatTooltipAfterDays(ref tooltipString, equipmentAction.afterdays);

					AddEquipmentBox(absQty, equipmentAction.equipment.GetIcon(), tooltip, "choiceItem_" + ChoiceIndex + "_" + boxCount, tooltipString);
				}
			}

			foreach (GearAction gearAction in action.gears)
			{
				if (gearAction.marketBlock != null && gearAction.gear && gearAction.marketBlock.mode != PriceMode.None && (!gearAction.hide || Game.IsTest()))
				{
					boxCount++;

					isBuy = (gearAction.marketBlock.qty > 0);

					// Use data from actual marketBlock
					string tooltipString = Tooltip.GetDescription(isBuy ? "BuyAction" : "SellAction");
					int price = gearAction.gear.GetMarketPrice(gearAction.marketBlock);
					int absQty = Mathf.Abs(gearAction.marketBlock.qty);
					totalWorth += price;

					// Handle price estimate
					int priceRate = gearAction.marketBlock.priceRate;
					string guestimate = "Not experienced enough to judge these prices";
					if (evaluateMax >= 2 || evaluateTotal >= 4)
						EventUI.GetEvaluatePrice(priceRate, evaluateTotal, evaluateMax, out guestimate);

					String.Replace(ref tooltipString, "%qty%", absQty);
					String.Replace(ref tooltipString, "%name%", gearAction.gear.GetName());
					String.Replace(ref tooltipString, "%stack%", "");
					String.Replace(ref tooltipString, "%money%", caravan.FormatMoney(price, true, true));
					String.Replace(ref tooltipString, "%actqty%", caravan.gearHolder.GetCount(gearAction.gear));
					String.Replace(ref tooltipString, "%guestimate%", guestimate);
					String.Replace(ref tooltipString, "%cargospace%", "");
					tooltipString = gearAction.gear.GetTooltip() + "\n\n" + tooltipString;

					EventUI.FormatTooltipAfterDays(ref tooltipString, gearAction.afterdays);

					AddEquipmentBox(absQty, gearAction.gear.GetIcon(), tooltip, "choiceItem_" + ChoiceIndex + "_" + boxCount, tooltipString);
				}
			}

			// A total box appears only when the summed price is nonzero. A buy total goes first
			// among the item boxes and a sell total last, with height fixed at 100.
			if (totalWorth != 0)
			{
				// Create total price box
				RectTransform totalPriceBox = Instantiate(Resources.Load<RectTransform>(isBuy ? "Event/Prefab/ChoiceTotalPriceBuy" : "Event/Prefab/ChoiceTotalPriceSell"));
				totalPriceBox.SetParent(itemBoxParent);
				totalPriceBox.localScale = Vector3.one;

				totalPriceBox.GetComponentInChildren<TextMeshProUGUI>().text = "  " + caravan.FormatMoney(totalWorth, false, false);

				totalPriceBox.sizeDelta = new Vector2(totalPriceBox.sizeDelta.x, 100f);

				if (isBuy)
					totalPriceBox.SetAsFirstSibling();
			}
		}

		/// <summary>
		/// Shows the image child and hides the sprite child; an unselectable choice draws the image
		/// with inactiveEquipmentMaterial.
		/// </summary>
		void AddEquipmentBox(int quantity, Sprite sprite, Tooltip tooltip, string tooltipID, string tooltipString)
		{
			Transform parent = EquipmentBoxSetup(quantity, tooltip, tooltipID, tooltipString);

			parent.Find("ItemSprite").gameObject.SetActive(false);

			Image image = parent.Find("ItemImage").GetComponent<Image>();
			image.sprite = sprite;
			if (!Selectable)
				image.material = inactiveEquipmentMaterial;
		}

		/// <summary>
		/// Activates the container and adds a box, showing the Circle count badge only when
		/// quantity isn't 1; Double is hidden in both cases. The layout is rebuilt immediately so
		/// the box has its final size in the same frame.
		/// </summary>
		Transform EquipmentBoxSetup(int quantity, Tooltip tooltip, string tooltipID, string tooltipString)
		{
			itemBoxParent.gameObject.SetActive(true);

			Transform setup = Instantiate(equipmentBoxPrefab).transform;
			setup.SetParent(itemBoxParent);
			setup.localScale = Vector3.one;

			if (quantity == 1)
			{
				setup.Find("Double").gameObject.SetActive(false);
				setup.Find("Single").gameObject.SetActive(true);
				setup.Find("Circle").gameObject.SetActive(false);
			}
			else
			{
				setup.Find("Double").gameObject.SetActive(false);
				setup.Find("Single").gameObject.SetActive(true);
				setup.Find("Circle").gameObject.SetActive(true);

				setup.Find("Circle/Val").GetComponent<TextMeshProUGUI>().text = quantity.ToString();
			}

			tooltip.AddLink("event", tooltipID, tooltipString, GetRaycaster(setup), setup.gameObject, true);

			LayoutRebuilder.ForceRebuildLayoutImmediate(setup.GetComponent<RectTransform>());

			return setup;
		}

		/// <summary>
		/// Same pattern as EquipmentBoxSetup, but uses the text prefab holding the merged item
		/// icons.
		/// </summary>
		void AddItemText(string text, Tooltip tooltip, string tooltipID, string tooltipString)
		{
			itemBoxParent.gameObject.SetActive(true);

			RectTransform item = Instantiate<RectTransform>(itemTextPrefab);
			item.SetParent(itemBoxParent);
			item.localScale = Vector3.one;

			item.GetComponentInChildren<TextMeshProUGUI>().text = text;

			tooltip.AddLink("event", tooltipID, tooltipString, GetRaycaster(item), item.gameObject, true);

			LayoutRebuilder.ForceRebuildLayoutImmediate(item);
		}

		/// <summary>
		/// game is null until Setup or CreateEndButton sets it; the null checks skip the sound
		/// until then.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			game?.sound?.EventHoverSfx();
		}
	}
}
