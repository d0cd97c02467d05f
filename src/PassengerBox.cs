/*
 * References for one passenger slot's UI: canvas, instance, holder, title, supply and fighters
 * labels, and the slot.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class PassengerBox
{
   public Canvas canvas;
   public GameObject instance;
   public GameObject holder;
   public TextMeshProUGUI title;
   public TextMeshProUGUI supply;
   public TextMeshProUGUI fighters;
   public PassengerSlot slot;

}
