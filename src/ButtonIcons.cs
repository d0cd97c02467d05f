/*
 * Groups three sprites for a button's active, inactive and not-available looks.
 */
using UnityEngine;


internal struct ButtonIcons
{
  public Sprite active;
  public Sprite inactive;
  public Sprite notavail;
}
