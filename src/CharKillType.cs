/*
 * Kill modes. Normal is zero and the default, followed by Instant and Destroy.
 */
using UnityEngine;

internal enum CharKillType
{
  Normal,
  Instant,
  Destroy,
}
