/*
 * Shows one gear item, or an empty slot, as a scroll-list cell, with its icon, name, lock markers,
 * an equipped marker and dimming when the given character fails the caravan's mount requirements
 * for it. The scroll view calls SetData, which casts the data to GearScrollData, fills the cell
 * through Set, rewires the pointer-down handler and registers a tooltip link. UpdateGear redoes
 * the requirement check and text for a character without replacing the gear. Pointer down and
 * click pass the cell to whatever handlers are subscribed.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Vagrus.UI
{
	public class GearDraggable : ScrollCellView, IPointerDownHandler, IPointerClickHandler
	{
		public Action<GearDraggable> PointerDownEvent;
		public Action<GearDraggable> PointerClickEvent;
		public Action<GearDraggable, UniGear> DragEndEvent;
		[SerializeField] private Image icon = null;
		[SerializeField] private GameObject emptyIcon = null;
		[SerializeField] private TextMeshProUGUI description = null;
		[SerializeField] private GameObject[] locks = null;
		[SerializeField] private CanvasGroup canvasGroup = null;
		[SerializeField] private GameObject equippedObject = null;
		[SerializeField] private Image shadow = null;
		[SerializeField] private Image hoverBlue = null;
		[SerializeField] private Image hoverRed = null;
		public int SlotIndex;
		UniGear gear;
		bool isLocked;
		bool isDisabled;
		public UniGear Unigear => gear;
		public Gear Gear => gear?.gear;
		/// <summary>
		/// Empty slots, locked cells and gear the character can't mount cannot be dragged.
		/// </summary>
		public bool CanDrag => gear != null && !isLocked && !isDisabled;
		public void Set(UniGear gear, bool locked, Character character)
		{
			this.gear = gear;
			isLocked = locked;
			// Reset here so a reused cell never keeps an earlier disabled state; with no character
			// the gear stays enabled.
			isDisabled = false;
			if (gear != null)
			{
				icon.gameObject.SetActive(true);
				icon.sprite = gear.gear.GetIcon();
				if (emptyIcon != null) emptyIcon.SetActive(false);
				if (description != null)
				{
					description.gameObject.SetActive(true);
					description.text = GetGearText();
				}
				if (character != null) isDisabled = !Game.game.caravan.gearHolder.CheckMountRequirements(gear.gear, character);
			}
			else
			{
				icon.gameObject.SetActive(false);
				if (emptyIcon != null) emptyIcon.SetActive(true);
				if (description != null) description.gameObject.SetActive(false);
			}
			if (equippedObject != null) equippedObject.SetActive(gear?.mountChar != null);
			// Every lock object follows the locked argument, empty slots included.
			foreach (GameObject item in locks) item.SetActive(locked);
			// Disabled cells draw at a third of full opacity.
			if (canvasGroup != null) canvasGroup.alpha = isDisabled ? 0.33f : 1;
		}
		public void UpdateGear(Character character)
		{
			if (gear != null && character != null) isDisabled = !Game.game.caravan.gearHolder.CheckMountRequirements(gear.gear, character);
			else isDisabled = false;
			if (description != null && gear != null) description.text = GetGearText();
			if (equippedObject != null) equippedObject.SetActive(gear?.mountChar != null);
			if (canvasGroup != null) canvasGroup.alpha = isDisabled ? 0.33f : 1;
		}
		public override void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier)
		{
			// Cleared before subscribing so a recycled cell stops calling the handler from its
			// previous data.
			PointerDownEvent = null;
			GearScrollData gearScrollData = (GearScrollData)data;
			Set(gearScrollData.gear, gearScrollData.locked, gearScrollData.character);
			PointerDownEvent += gearScrollData.PointerDownEvent;
			// The tooltip link id comes from cellIdentifier, so identifier "3" gives "gear_3".
			gearScrollData.tooltip.AddLink(gearScrollData.tooltipPage, $"gear_{cellIdentifier}", gearScrollData.tooltipText,
				gearScrollData.tooltip.gameObject, gameObject, doNotDestroy: true);
		}
		public void UpdateShadow(Color color)
		{
			// A fully transparent colour hides the shadow instead of drawing it; the activeSelf
			// checks skip toggling when already in that state.
			if (color.a == 0)
			{
				if (shadow.gameObject.activeSelf) shadow.gameObject.SetActive(false);
				return;
			}
			if (!shadow.gameObject.activeSelf) shadow.gameObject.SetActive(true);
			shadow.color = color;
		}
		public void UpdateHoverRed(bool enabled, float opacity)
		{
			hoverRed.gameObject.SetActive(enabled);
			hoverRed.color = new Color(1, 1, 1, opacity);
		}
		public void UpdateHoverBlue(bool enabled, float opacity)
		{
			hoverBlue.gameObject.SetActive(enabled);
			hoverBlue.color = new Color(1, 1, 1, opacity);
		}
		private string GetGearText()
		{
			// Gear mounted on a character gets a second, dark red line naming who uses it.
			if (gear.mountChar != null) return $"{gear.GetName()}\n<color=#a00>*In use by {gear.mountChar.GameName(false)}</color>";
			else return gear.GetName();
		}
		public void OnPointerDown(PointerEventData eventData)
		{
			PointerDownEvent?.Invoke(this);
		}
		public void OnPointerClick(PointerEventData eventData)
		{
			PointerClickEvent?.Invoke(this);
		}
	}
}
