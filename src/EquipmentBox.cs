/*
 * Serializable bundle of references for one equipment slot's UI: canvas, instance, holder, state
 * objects, title label, slot and tooltip link string.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

[System.Serializable]
public class EquipmentBox
{
   public Canvas canvas;
   public GameObject instance;
   public GameObject holder;
   public GameObject icon;
   public GameObject empty;
   public GameObject emptydrag;
   public GameObject mounted;
   public TextMeshProUGUI title;
   public EquipmentSlot slot;
   public string tooltiplink;
}
