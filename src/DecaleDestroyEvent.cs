/// <summary>
/// Decal destroy triggers: X, Y, rotation or scale comparisons, or the first animation in the
/// controller.
/// </summary>
public enum DecaleDestroyEvent
{
  None,
  GreaterThanX,
  GreaterThanY,
  LessThanX,
  LessThanY,
  GreaterThanRot,
  LessThanRot,
  GreaterThanScale,
  LessThanScale,
  AfterFirstAnimationInController,
}
