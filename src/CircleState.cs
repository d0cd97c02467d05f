/// <summary>
/// Circle display states that combine empty or dragged, availability and highlight, plus Excluded,
/// Enemy and MustDeploy.
/// </summary>
public enum CircleState
{
  Empty,
  EmptyNotAvailable,
  EmptyHighlighted,
  EmptyNotAvailableHighlighted,
  Draggable,
  NotDraggable,
  Dragged,
  DraggedNotAvailable,
  DraggedNotAvailableHighlighted,
  DraggedHighlighted,
  Excluded,
  Enemy,
  MustDeploy,
}
