/*
 * Four deployment sprites: one for the selected state and three colour variants.
 */
using UnityEngine;

internal struct DeployImages
{
  public Sprite selected;
  public Sprite gold;
  public Sprite gray;
  public Sprite red;
}
