/*
 * Plain data holders for an equipment UI. CargoEquipmentData carries one scroll row's paired left
 * and right slot state together with shared tooltip text and canvas, and MountBox groups the state
 * objects, images and slot details of one mount box.
 */
using UnityEngine;
using UnityEngine.UI;

public class CargoEquipmentData : IScrollData
{
    public string leftTitle;
    public string rightTitle;
    public Sprite leftIcon;
    public Sprite rightIcon;
    public bool leftEmpty;
    public bool rightEmpty;
    public bool leftEmptyDrag;
    public bool rightEmptyDrag;
    public string tooltipText1;
    public string tooltipText2;
    public string tooltipPage;
    public bool isLeftEquippable;
    public bool isRightEquippable;
    public bool isLeftMounted;
    public bool isRightMounted;
    public EquipmentSlot leftSlot;
    public EquipmentSlot rightSlot;
    public Tooltip tooltip;
    public Canvas canvas;

    /// <summary>
    /// This is the row size member required by IScrollData; it is a plain settable property with no
    /// logic here.
    /// </summary>
    public float RowSize { get; set; }
}

public class MountBox
{
    public GameObject active;
    public GameObject inactive;
    public GameObject hover;
    public GameObject hoverRed;
    public Image icon;
    public Image emptyIcon;
    public Image shadow;

    public EquipmentCategory category;
    public bool filled;
    public int slotIndex;
    public string tooltiplink;
    public bool unlocked;
}
