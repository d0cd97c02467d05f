/*
 * Fills one scroll row with up to two equipment slots taken from a CargoEquipmentData item. A
 * side's root is shown only when its slot is non-null, and its visuals are refreshed only while it
 * is shown. A tooltip link is registered for each side whether or not that side is visible.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CargoEquipmentCellView : ScrollCellView
{
   [Header("Left Equipment")] 
   [SerializeField] public GameObject leftEquipment;
   [SerializeField] public GameObject leftRaycastRect;
   [SerializeField] private TextMeshProUGUI leftTitle;
   [SerializeField] public Image leftIcon;
   [SerializeField] private GameObject leftEmpty;
   [SerializeField] private GameObject leftEmptyDrag;
   [SerializeField] private GameObject leftMounted;
   [SerializeField] private CanvasGroup leftCanvasGroup;

   [Header("Right Equipment")] 
   [SerializeField] public GameObject rightEquipment;
   [SerializeField] public GameObject rightRaycastRect;
   [SerializeField] private TextMeshProUGUI rightTitle;
   [SerializeField] public Image rightIcon;
   [SerializeField] private GameObject rightEmpty;
   [SerializeField] private GameObject rightEmptyDrag;
   [SerializeField] private GameObject rightMounted;
   [SerializeField] private CanvasGroup rightCanvasGroup;

	public override void SetData(IScrollData data, int dataIndex, int cellIndex, string cellIdentifier)
	{
		// The hard cast throws InvalidCastException if the scroller passes any other IScrollData
		// type to this cell.
		CargoEquipmentData thedata = (CargoEquipmentData)data;

		leftEquipment.SetActive(thedata.leftSlot != null);
		rightEquipment.SetActive(thedata.rightSlot != null);
		
		// This reads the flag set just above, so a hidden side keeps whatever title, icon and
		// states it showed before.
		if (leftEquipment.activeSelf)
		{
			leftTitle.text = thedata.leftTitle;
			leftIcon.sprite = thedata.leftIcon;
			leftEmpty.SetActive(thedata.leftEmpty);
			leftEmptyDrag.SetActive(thedata.leftEmptyDrag);
			leftMounted.SetActive(thedata.isLeftMounted);
			// Items that can't be equipped are drawn at 0.33 alpha instead of fully opaque.
			leftCanvasGroup.alpha = thedata.isLeftEquippable ? 1f : 0.33f;
		}

		// The link id joins a side prefix with cellIdentifier, so the left and right links of one
		// cell get different ids.
		thedata.tooltip.AddLink(thedata.tooltipPage, "equip_left" + cellIdentifier, thedata.tooltipText1, thedata.canvas.gameObject, leftRaycastRect, true);
		
		if (rightEquipment.activeSelf)
		{
			rightTitle.text = thedata.rightTitle;
			rightIcon.sprite = thedata.rightIcon;
			rightEmpty.SetActive(thedata.rightEmpty);
			rightEmptyDrag.SetActive(thedata.rightEmptyDrag);
			rightMounted.SetActive(thedata.isRightMounted);
			rightCanvasGroup.alpha = thedata.isRightEquippable ? 1f : 0.33f;
		}

		thedata.tooltip.AddLink(thedata.tooltipPage, "equip_right" + cellIdentifier, thedata.tooltipText2, thedata.canvas.gameObject, rightRaycastRect, true);
	}
}
