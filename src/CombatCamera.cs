/*
 * Camera state: target, current and shake positions, zoom, rotation, shake and smoothing values,
 * plus an instant-move flag.
 */
using UnityEngine;

public struct CombatCamera
{
  public Vector3 targetPosition;
  public Vector3 curPosition;
  public Vector3 shakePosition;
  public float zoom;
  public float rotation;
  public bool instantPosition;
  public float shake;
  public float smoothRotation;
  public float smoothPosition;
}
