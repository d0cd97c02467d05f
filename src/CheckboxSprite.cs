/*
 * Checkbox sprite keys: four states for Level3 (0 to 3) and the same four for Level4 (4 to 7).
 */
using UnityEngine;
using UnityEngine.UI;

public enum CheckboxSprite
{
  Level3Assigned,
  Level3Ready,
  Level3Completed,
  Level3Failed,
  Level4Assigned,
  Level4Ready,
  Level4Completed,
  Level4Failed,
}
