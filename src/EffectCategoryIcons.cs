/*
 * Four effect-category sprites for the buff, debuff, dot and imped icons.
 */
using UnityEngine;

internal struct EffectCategoryIcons
{
  public Sprite buff;
  public Sprite debuff;
  public Sprite dot;
  public Sprite imped;
}
